// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): connected users, friends with their
// online status and private messages between game processes, kept in the shared server state.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;

namespace ExitGames.Client.Photon.Chat;

public static class ChatUserStatus
{
    /// <summary>
    /// Only two statuses exist in this stub. Photon Chat's ChatUserStatus also defines others, such
    /// as Invisible and Away.
    /// </summary>
    public const int Offline = 0, Online = 2;
}

public class AuthenticationValues
{
    public string UserId;

    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }
}

public interface IChatClientListener
{
    void OnConnected();
    void OnPrivateMessage(string sender, object message, string channelName);
    void OnStatusUpdate(string user, int status, bool gotMessage, object message);
}

public class ChatClient
{
    IChatClientListener listener;
    string user;
    List<(int, Action)> pending = new List<(int, Action)>();

    public ChatClient(IChatClientListener listener)
    {
        this.listener = listener;
    }

    void Later(Action call)
    {
        pending.Add((Time.frameCount, call));
    }

    public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
    {
        user = authValues.UserId;
        Server.Use(s => s.ChatUsers[user] = new ChatUser { Connected = true, Status = ChatUserStatus.Online });
        Later(() => listener.OnConnected());
        return true;
    }

    //* Delivers the answers to earlier calls and what has arrived since the last call.
    public void Service()
    {
        if (user == null)
            return;
        foreach (var p in pending.Where(p => p.Item1 < Time.frameCount).ToList())
        {
            pending.Remove(p);
            p.Item2();
        }
        foreach (var m in Server.Use(s => s.Take(user)))
        {
            if (m.Kind == "status")
                listener.OnStatusUpdate(m.From, m.Value, false, null);
            else
                listener.OnPrivateMessage(m.From, m.Text, m.From + ":" + user);
        }
    }

    public void Disconnect()
    {
        if (user == null)
            return;
        SetOnlineStatus(ChatUserStatus.Offline);
        Server.Use(s =>
        {
            s.Take(user);
            return s.ChatUsers[user].Connected = false;
        });
        user = null;
        pending.Clear();
    }

    public bool SendPrivateMessage(string target, object message)
    {
        return Server.Use(s =>
        {
            if (!s.ChatUsers.TryGetValue(target, out var u) || !u.Connected)
                return false;
            // Only the target receives the message here, whereas Photon Chat also delivers a
            // private message back to its sender.
            s.Inbox.Add(new Message { To = target, From = user, Kind = "message", Text = message.ToString() });
            return true;
        });
    }

    //* Answered with those friends now online.
    public bool AddFriends(string[] friends)
    {
        var online = Server.Use(s =>
        {
            s.ChatUsers[user].Friends.AddRange(friends);
            return friends.Where(f => s.ChatUsers.TryGetValue(f, out var u) && u.Connected && u.Status != ChatUserStatus.Offline).ToList();
        });
        foreach (var f in online)
            Later(() => listener.OnStatusUpdate(f, ChatUserStatus.Online, false, null));
        return true;
    }

    //* Told to every connected user who has this one as a friend.
    public bool SetOnlineStatus(int status)
    {
        return Server.Use(s =>
        {
            s.ChatUsers[user].Status = status;
            foreach (var u in s.ChatUsers.Where(u => u.Key != user && u.Value.Connected && u.Value.Friends.Contains(user)))
                s.Inbox.Add(new Message { To = u.Key, From = user, Kind = "status", Value = status });
            return true;
        });
    }
}
