// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime): custom authentication against the PlayFab
// accounts, rooms, players and RPCs between game processes, kept in the shared server state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Photon.Realtime;
using Stubs;
using UnityEngine;

namespace Photon.Realtime
{
    public enum CustomAuthenticationType { Custom }
    public enum DisconnectCause { None, DisconnectByClientLogic }

    public class AuthenticationValues
    {
        public CustomAuthenticationType AuthType;
        internal Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public void AddAuthParameter(string key, string value)
        {
            Parameters[key] = value;
        }
    }

    public class Player
    {
        public int ActorNumber;
        public string NickName;
    }

    public class RoomOptions
    {
        public int MaxPlayers;
    }

    public class Room
    {
        internal string Name;

        /// <summary>
        /// Write-only in this stub; PUN's Room also lets IsOpen and IsVisible be read.
        /// </summary>
        public bool IsOpen
        {
            set { Server.Use(s => s.Room(Name).IsOpen = value); }
        }

        public bool IsVisible
        {
            set { Server.Use(s => s.Room(Name).IsVisible = value); }
        }
    }
}

namespace Photon.Pun
{
    /// <summary>
    /// Only Others and AllBuffered exist here; PUN's RpcTarget also offers All, MasterClient,
    /// OthersBuffered and the via-server targets.
    /// </summary>
    public enum RpcTarget { Others, AllBuffered }

    public class PunRPC : Attribute
    {
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.RPC(this, methodName, target, parameters);
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        /// <summary>
        /// Looked up on every access here; PUN's MonoBehaviourPun caches the PhotonView after the
        /// first lookup.
        /// </summary>
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }

        public virtual void OnEnable()
        {
            PhotonNetwork.Targets.Add(this);
        }

        public virtual void OnDisable()
        {
            PhotonNetwork.Targets.Remove(this);
        }

        public virtual void OnConnected() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnLeftRoom() { }
    }

    public class AppSettings
    {
        /// <summary>
        /// Fixed ids in this stub; in PUN these come from the PhotonServerSettings asset the
        /// project configures.
        /// </summary>
        public string AppIdRealtime = "realtime", AppIdChat = "chat";
    }

    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        public static AuthenticationValues AuthValues;
        public static Player LocalPlayer = new Player();
        public static bool AutomaticallySyncScene;
        public static ServerSettings PhotonServerSettings = new ServerSettings();
        internal static List<MonoBehaviourPunCallbacks> Targets = new List<MonoBehaviourPunCallbacks>();
        static string room;

        static string Me { get { return "#" + LocalPlayer.ActorNumber; } }

        static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            Server.Reply(() =>
            {
                foreach (var t in Targets.ToArray())
                    call(t);
            });
        }

        internal static void Reset()
        {
            LocalPlayer = new Player();
            AuthValues = null;
            room = null;
            Targets.Clear();
        }

        public static bool InRoom { get { return room != null; } }

        public static Room CurrentRoom { get { return InRoom ? new Room { Name = room } : null; } }

        //* The master is the earliest player still in the room.
        public static bool IsMasterClient
        {
            get { return InRoom && Server.Use(s => s.Room(room).Actors[0] == LocalPlayer.ActorNumber); }
        }

        public static Player[] PlayerList
        {
            get { return !InRoom ? new Player[0] : Server.Use(s => s.Room(room).Actors.Select(a => new Player { ActorNumber = a, NickName = s.Clients[a] }).ToArray()); }
        }

        /// <summary>
        /// Authentication is settled inside this call and the return is its outcome; in PUN the
        /// return only says whether connecting began, and a refused token shows up later through
        /// OnCustomAuthenticationFailed.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            var p = AuthValues?.Parameters ?? new Dictionary<string, string>();
            var actor = Server.Use(s =>
            {
                if (!p.ContainsKey("token") || !s.Accounts.Any(a => p.ContainsKey("username") && a.Id == p["username"] && a.Token == p["token"]))
                    return 0;
                s.Clients[++s.LastActor] = LocalPlayer.NickName;
                return s.LastActor;
            });
            if (actor == 0)
                Callback(t => t.OnCustomAuthenticationFailed("Custom authentication failed"));
            else
            {
                LocalPlayer.ActorNumber = actor;
                Callback(t => t.OnConnected());
            }
            return actor != 0;
        }

        public static void Disconnect()
        {
            if (LocalPlayer.ActorNumber == 0)
                return;
            Leave();
            Server.Use(s =>
            {
                s.Take(Me);
                return s.Clients.Remove(LocalPlayer.ActorNumber);
            });
            LocalPlayer.ActorNumber = 0;
            Callback(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }

        /// <summary>
        /// A taken name gives false here; in PUN the return only says whether the request could be
        /// sent, and the refusal arrives later through OnCreateRoomFailed.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions)
        {
            var created = Server.Use(s =>
            {
                if (s.Room(roomName) != null)
                    return false;
                s.Rooms.Add(new RoomState { Name = roomName, MaxPlayers = roomOptions.MaxPlayers, Actors = { LocalPlayer.ActorNumber } });
                return true;
            });
            if (!created)
            {
                Callback(t => t.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                return false;
            }
            room = roomName;
            Callback(t => t.OnCreatedRoom());
            Callback(t => t.OnJoinedRoom());
            return true;
        }

        /// <summary>
        /// Likewise a refused join returns false at once here, where PUN reports the refusal only
        /// later through OnJoinRoomFailed.
        /// </summary>
        public static bool JoinRoom(string roomName)
        {
            var refusal = Server.Use(s =>
            {
                var r = s.Room(roomName);
                if (r == null || !r.IsOpen || (r.MaxPlayers > 0 && r.Actors.Count >= r.MaxPlayers))
                    return r == null ? "Game does not exist" : r.IsOpen ? "Game full" : "Game closed";
                foreach (var a in r.Actors)
                    s.Inbox.Add(new Message { To = "#" + a, Kind = "entered", Value = LocalPlayer.ActorNumber, Text = LocalPlayer.NickName });
                r.Actors.Add(LocalPlayer.ActorNumber);
                s.Inbox.AddRange(r.Buffer.Select(b => new Message { To = Me, Kind = b.Kind, Value = b.Value, Text = b.Text, Args = b.Args }));
                return null;
            });
            if (refusal != null)
            {
                Callback(t => t.OnJoinRoomFailed(32758, refusal));
                return false;
            }
            room = roomName;
            Callback(t => t.OnJoinedRoom());
            return true;
        }

        public static bool LeaveRoom()
        {
            if (!InRoom)
                return false;
            Leave();
            Callback(t => t.OnLeftRoom());
            return true;
        }

        static void Leave()
        {
            if (!InRoom)
                return;
            Server.Use(s =>
            {
                var r = s.Room(room);
                r.Actors.Remove(LocalPlayer.ActorNumber);
                foreach (var a in r.Actors)
                    s.Inbox.Add(new Message { To = "#" + a, Kind = "left", Value = LocalPlayer.ActorNumber, Text = LocalPlayer.NickName });
                return r.Actors.Count > 0 || s.Rooms.Remove(r);
            });
            room = null;
        }

        public static void OpCleanRpcBuffer(PhotonView view)
        {
            if (InRoom)
                Server.Use(s => s.Room(room).Buffer.RemoveAll(b => b.Value == view.ViewID));
        }

        //* Sends the call to the other players in the room; AllBuffered also runs it here at once
        //* and keeps it for players who join later.
        internal static void RPC(PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            if (!InRoom)
            {
                Debug.LogError("RPC " + methodName + " can't be sent outside a room");
                return;
            }
            var args = parameters.Select(p => JsonSerializer.SerializeToElement(p, p.GetType())).ToArray();
            Server.Use(s =>
            {
                var r = s.Room(room);
                foreach (var a in r.Actors.Where(a => a != LocalPlayer.ActorNumber))
                    s.Inbox.Add(new Message { To = "#" + a, Kind = "rpc", Value = view.ViewID, Text = methodName, Args = args });
                if (target == RpcTarget.AllBuffered)
                    r.Buffer.Add(new Message { Kind = "rpc", Value = view.ViewID, Text = methodName, Args = args });
                return 0;
            });
            if (target == RpcTarget.AllBuffered)
                Execute(view.ViewID, methodName, args);
        }

        //* Runs a [PunRPC] method on this process's view of that ViewID, arguments converted to its
        //* parameter types.
        static void Execute(int viewID, string methodName, JsonElement[] args)
        {
            var view = Engine.Objects.SelectMany(o => o.GetComponents<PhotonView>()).FirstOrDefault(v => v.ViewID == viewID);
            if (view == null)
            {
                Debug.LogError("No PhotonView " + viewID + " for RPC " + methodName);
                return;
            }
            foreach (var b in view.gameObject.GetComponents<MonoBehaviour>())
            {
                var m = Engine.Find(b.GetType(), methodName);
                if (m != null && m.GetCustomAttribute<PunRPC>() != null)
                    m.Invoke(b, m.GetParameters().Select((p, i) => args[i].Deserialize(p.ParameterType)).ToArray());
            }
        }

        //* What the other players sent this one, delivered by the server handler each frame.
        internal static void Poll()
        {
            if (LocalPlayer.ActorNumber == 0)
                return;
            foreach (var m in Server.Use(s => s.Take(Me)))
            {
                var player = new Player { ActorNumber = m.Value, NickName = m.Text };
                if (m.Kind == "rpc")
                    Execute(m.Value, m.Text, m.Args);
                else
                    foreach (var t in Targets.ToArray())
                    {
                        if (m.Kind == "entered")
                            t.OnPlayerEnteredRoom(player);
                        else
                            t.OnPlayerLeftRoom(player);
                    }
            }
        }
    }
}
