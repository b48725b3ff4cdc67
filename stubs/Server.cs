// Stand-in for the game's servers (PlayFab, Photon, Photon Chat): their shared state. It is one
// JSON file, state.json in the folder STUB_SERVER_DIR names (default stub-server), read and written
// whole under a lock file, so that game processes on this machine share it. Replies to a call run
// on a later frame, through a hidden handler object, as network replies would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Photon.Pun;
using UnityEngine;

namespace Stubs;

public class Account
{
    public string Id, Name, Password, Email, DisplayName, Token;
    public Dictionary<string, string> Data = new Dictionary<string, string>();
}

public class RoomState
{
    public string Name;
    public bool IsOpen = true, IsVisible = true;
    public int MaxPlayers;
    public List<int> Actors = new List<int>();
    public List<Message> Buffer = new List<Message>();
}

//* A Photon event or RPC ("#actor" addressed) or a chat message or status (user addressed).
public class Message
{
    public string To, From, Kind, Text;
    public int Value;
    public JsonElement[] Args;
}

public class ChatUser
{
    public bool Connected;
    public int Status;
    public List<string> Friends = new List<string>();
}

public class State
{
    public List<Account> Accounts = new List<Account>();
    public Dictionary<string, string> TitleData = new Dictionary<string, string>();
    public Dictionary<string, Dictionary<string, string>> Overrides = new Dictionary<string, Dictionary<string, string>>();
    public int LastActor;
    public Dictionary<int, string> Clients = new Dictionary<int, string>();
    public List<RoomState> Rooms = new List<RoomState>();
    public Dictionary<string, ChatUser> ChatUsers = new Dictionary<string, ChatUser>();
    public List<Message> Inbox = new List<Message>();

    public RoomState Room(string name)
    {
        return Rooms.Find(r => r.Name == name);
    }

    public List<Message> Take(string to)
    {
        var mine = Inbox.Where(m => m.To == to).ToList();
        Inbox.RemoveAll(mine.Contains);
        return mine;
    }
}

public static class Server
{
    static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
    static List<(int, Action)> replies = new List<(int, Action)>();
    static Handler handler;

    static string Folder { get { return Environment.GetEnvironmentVariable("STUB_SERVER_DIR") ?? "stub-server"; } }

    //* Reads the state, lets work change it and writes it back, all under the lock.
    public static T Use<T>(Func<State, T> work)
    {
        Directory.CreateDirectory(Folder);
        var path = Path.Combine(Folder, "state.json");
        using (Lock())
        {
            var text = File.Exists(path) ? File.ReadAllText(path) : "{}";
            var state = JsonSerializer.Deserialize<State>(text, options);
            var result = work(state);
            var after = JsonSerializer.Serialize(state, options);
            if (after != text)
                File.WriteAllText(path, after);
            return result;
        }
    }

    static FileStream Lock()
    {
        while (true)
        {
            try
            {
                return new FileStream(Path.Combine(Folder, "state.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                Thread.Sleep(1);
            }
        }
    }

    public static void Reply(Action reply)
    {
        if (handler == null)
        {
            var go = new GameObject("StubServer") { hideFlags = HideFlags.HideInHierarchy, scene = null };
            handler = go.AddComponent<Handler>();
        }
        replies.Add((Time.frameCount, reply));
    }

    //* Forgets this process's sessions, for a fresh start in the same process.
    public static void Reset()
    {
        Engine.DestroyAll();
        replies.Clear();
        PhotonNetwork.Reset();
        PlayFab.PlayFabClientAPI.SignedIn = null;
    }

    class Handler : MonoBehaviour
    {
        void Update()
        {
            foreach (var r in replies.Where(r => r.Item1 < Time.frameCount).ToList())
            {
                replies.Remove(r);
                r.Item2();
            }
            PhotonNetwork.Poll();
        }

        void OnApplicationQuit()
        {
            PhotonNetwork.Disconnect();
        }
    }
}
