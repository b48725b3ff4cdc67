using System;
using System.IO;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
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
            "type Canvas/SignUp/SignupEmail " + (email ?? name + "@mail.com"), "select Canvas/SignUp/SignupCountry " + country,
            "click Canvas/SignUp/Terms", "click Canvas/SignUp/Privacy", "click Canvas/SignUp/SignUpButton", "wait 2");
    }

    protected static void LogIn(string name, string password = "secret1")
    {
        Runner.Run("type Canvas/Login/LoginPlayerName " + name, "type Canvas/Login/LoginPassword " + password,
            "click Canvas/Login/LoginButton", "wait 2");
    }

    protected static GameManager LoadGame()
    {
        SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive);
        Runner.Run("wait 0.1");
        return GameManager.instance;
    }
}
