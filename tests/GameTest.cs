using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using System.IO;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//* Each test starts the game as the example does, in a fresh working folder and server folder.
public abstract class GameTest : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("game").FullName;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("STUB_SERVER_DIR", Path.Combine(Dir, "server"));
        Directory.SetCurrentDirectory(Dir);
        Restart();
    }

    //* A later start of the game on this machine.
    protected static void Restart()
    {
        Server.Reset();
        GameServer.Profile = new PlayerProfile();
        GameServer.InboxItemsList.Clear();
        AudioListener.volume = 1.0f;
        Application.HasQuit = false;
        Program.Start();
        Runner.Run("wait 0.2");
    }

    public void Dispose()
    {
        Server.Reset();
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        Directory.Delete(Dir, true);
    }

    protected static GameObject Find(string path)
    {
        return Runner.Find(path);
    }

    protected static string Text(string path)
    {
        return Find(path).GetComponent<TextMeshProUGUI>().text;
    }

    protected static void SignUp(string name, string country, string password = "secret1", string email = null)
    {
        Runner.Run("click Canvas/Login/OpenSignUp", "type Canvas/SignUp/SignupPlayerName " + name,
            "type Canvas/SignUp/SignupNewPassword " + password, "type Canvas/SignUp/SignupConfirmPassword " + password,
            "type Canvas/SignUp/SignupEmail " + (email ?? name + "@mail.com"), "select Canvas/SignUp/SignupCountry " + country);
        foreach (var toggle in new[] { "Canvas/SignUp/Terms", "Canvas/SignUp/Privacy" })
            if (!Find(toggle).GetComponent<Toggle>().isOn)
                Runner.Run("click " + toggle);
        Runner.Run("click Canvas/SignUp/SignUpButton", "wait 1");
    }

    protected static void LogIn(string name, string password = "secret1")
    {
        Runner.Run("wait 1", "type Canvas/Login/LoginPlayerName " + name, "type Canvas/Login/LoginPassword " + password,
            "click Canvas/Login/LoginButton", "wait 1");
    }

    protected static string Id(string name)
    {
        return Server.Use(s => s.Accounts.Find(a => a.Name == name).Id);
    }

    //* Another player's chat client coming online, as their game's would.
    protected static ChatClient Online(string name, Listener listener = null)
    {
        var client = new ChatClient(listener ?? new Listener());
        client.Connect("chat", "1.0", new AuthenticationValues(Id(name)));
        client.SetOnlineStatus(ChatUserStatus.Online);
        return client;
    }

    protected class Listener : IChatClientListener
    {
        public List<string> Messages = new List<string>();

        public void OnConnected()
        {
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            Messages.Add(message.ToString());
        }

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
        }
    }

    protected static GameManager LoadGame()
    {
        SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive);
        Runner.Run("wait 0.1");
        return GameManager.instance;
    }
}
