/*
 * Each test instance makes its own temporary folder, points the stub server at a folder inside it,
 * makes it current and starts the game; Dispose resets the server and deletes the folder. Helpers
 * register accounts and read them back through Server.Use, log in by typing into the login screen,
 * bring other players online over chat, load the game scene and place pieces. Until and Pause run
 * this game's frames in real time. Peer relies on them while a second copy of the example, sharing
 * the server folder, is driven through its standard input and watched on its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ExitGames.Client.Photon.Chat;
using PlayFab;
using PlayFab.ClientModels;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//* Each test starts the game as the example does, in a fresh working folder and server folder.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, so no test sees another's files.
    /// </summary>
    protected readonly string Dir = Directory.CreateTempSubdirectory("game").FullName;

    protected GameTest()
    {
        // The variable is set before Restart so the game's server starts on this test's folder.
        // Peer processes inherit it by default and so share the same server.
        Environment.SetEnvironmentVariable("STUB_SERVER_DIR", Path.Combine(Dir, "server"));
        Directory.SetCurrentDirectory(Dir);
        Restart();
    }

    //* A later start of the game on this machine.
    protected static void Restart()
    {
        // Static state from the previous run is cleared so the game starts as after a new launch.
        // Restart itself touches no files in Dir, so they carry over.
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
        // The current folder is moved out of Dir first, as a process's current folder may not be
        // deletable.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        Directory.Delete(Dir, true);
    }

    protected static GameObject Find(string path)
    {
        return Runner.Find(path);
    }

    protected static string Text(string path)
    {
        return Find(path)?.GetComponent<TextMeshProUGUI>().text;
    }

    //* A member signed up as the game does it, through the account server.
    protected static void Register(string name, string country)
    {
        // Both requests ignore their results. The data gives the member zero wins and losses and
        // the given country.
        PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { Username = name, Email = name + "@mail.com", Password = "secret1" }, r => { }, e => { });
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "Name", name }, { "Win", "0" }, { "Lose", "0" }, { "Country", country } } }, r => { }, e => { });
    }

    protected static string[] LogInCommands(string name, string password = "secret1")
    {
        return new[] { "wait 1", "type Canvas/Login/LoginPlayerName " + name, "type Canvas/Login/LoginPassword " + password, "click Canvas/Login/LoginButton", "wait 1" };
    }

    protected static void LogIn(string name, string password = "secret1")
    {
        Runner.Run(LogInCommands(name, password));
    }

    protected static string Id(string name)
    {
        return Server.Use(s => s.Accounts.Find(a => a.Name == name).Id);
    }

    protected static string Data(string name, string key)
    {
        return Server.Use(s => s.Accounts.Find(a => a.Name == name).Data[key]);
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

    //* Restarts the game, sets pieces on squares, then lets move run and end.
    protected static void Play(Action move, params (Piece piece, int x, int y)[] places)
    {
        // Places are given in board squares. A piece at (2, 3) gets Position (2, 3) and sits at
        // world (2, 0, 3), and the 1.2 second wait afterwards lets the move end.
        GameManager.instance.Initialize();
        foreach (var (piece, x, y) in places)
        {
            piece.Position = new Vector2(x, y);
            piece.transform.position = new Vector3(x, 0, y);
        }
        move();
        Runner.Run("wait 1.2");
    }

    //* Runs this game's frames in real time until the condition holds.
    protected static void Until(Func<bool> condition)
    {
        // The condition is checked before each frame, so one that already holds runs no frame.
        // Otherwise a frame runs every 30 ms or so, and the test fails after 30 seconds.
        for (var start = DateTime.Now; !condition(); Thread.Sleep(30))
        {
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(30), "timed out");
            Runner.Frame();
        }
    }

    protected static void Pause(double seconds)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        Until(() => DateTime.Now > end);
    }

    //* The other player: a second example process on the same server folder, typed to.
    protected class Peer : IDisposable
    {
        readonly Process process;
        string screen = "";

        public Peer(params string[] commands)
        {
            // The copy runs the build folder's Example.dll but in its own working folder, so its
            // local files stay apart from this game's.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                WorkingDirectory = Directory.CreateTempSubdirectory("peer").FullName,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            process = Process.Start(info);
            // Output arrives on another thread, so the buffer is touched only under the lock. The
            // null that ends the stream adds an empty line.
            process.OutputDataReceived += (s, e) =>
            {
                lock (this)
                    screen += e.Data + "\n";
            };
            process.BeginOutputReadLine();
            Type(commands);
        }

        public void Type(params string[] commands)
        {
            foreach (var c in commands)
                process.StandardInput.WriteLine(c);
            process.StandardInput.Flush();
        }

        //* The other's text screen, shown anew while this game runs.
        public string Screen()
        {
            // The buffer is emptied before show is sent, and this game keeps running for 0.3
            // seconds while the other answers. The result is that reply plus any other output in
            // between.
            lock (this)
                screen = "";
            Type("show");
            Pause(0.3);
            lock (this)
                return screen;
        }

        //* Runs this game until the other's screen has the line.
        public void Sees(string line)
        {
            Until(() => Screen().Contains(line));
        }

        //* Runs this game until the screens shown so far have the line.
        public void Saw(string line)
        {
            // Unlike Sees, this sends no show. It only watches output gathered since Screen last
            // emptied the buffer, or since start.
            Until(() =>
            {
                lock (this)
                    return screen.Contains(line);
            });
        }

        public void Lacks(string line)
        {
            Until(() => !Screen().Contains(line));
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            // Closing its input ends the command stream. A copy still running after ten seconds is
            // killed before its folder is removed.
            if (!process.WaitForExit(10000))
                process.Kill();
            Directory.Delete(process.StartInfo.WorkingDirectory, true);
        }
    }
}
