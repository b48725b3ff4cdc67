/*
 * Wraps a Photon Chat client for the logged-in player. Login connects under the player's PlayFab
 * id, and Update pumps the client every frame so its callbacks run on the main thread. OnConnected
 * then befriends every known player, goes online, hides the waiting popup and ends the login by
 * raising LoginSuccess. Later friend status changes go to PhotonLogin, and private messages drive
 * challenges, game start and record updates. SendMessage and BroadcastMessageToAll need Login to
 * have run first. Awake stores the single instance in a static field, and OnDestroy disconnects.
 */
using ExitGames.Client.Photon.Chat;
using Photon.Pun;
using UnityEngine;

public class ChatManager : MonoBehaviour, IChatClientListener
{
    public static ChatManager instance;
    private ChatClient Client;

    public void Login()
    {
        Client = new ChatClient(this);
        // GameServer.MyPlayfabID must be set before Login, because it becomes the chat user id.
        // OnConnected arrives later, through Service.
        Client.Connect(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat, "1.0", new AuthenticationValues(GameServer.MyPlayfabID));
    }

    public void Logout()
    {
        if (Client != null)
            Client.Disconnect();
    }

    public void SendMessage(string id, string text)
    {
        // Client exists only after Login.
        Client.SendPrivateMessage(id, text);
    }

    public void BroadcastMessageToAll(string text)
    {
        foreach (string id in PhotonLogin.onlineList)
        {
            SendMessage(id, text);
        }
    }

    //* Chat Callbacks
    public void OnConnected()
    {
        // Friends can be added only once connected, so it happens here, with every known player
        // id.
        Client.AddFriends(PlayfabLogin.instance.GetPlayerIds());
        Client.SetOnlineStatus(ChatUserStatus.Online);

        LoginManager.instance.HideWaitingPopup();
        // The end of the login chain: the lobby opens.
        LoginManager.instance.LoginSuccess.Invoke();
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        PhotonLogin.instance.UpdatePlayerStatus(user, status == ChatUserStatus.Online);
    }

    /// <summary>
    /// Messages are kind:rest, e.g. "challenge:NAME", "accept:NAME", "created:ROOM" or
    /// "update:ID:WIN:LOSE".
    /// </summary>
    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        // The message is split at every colon. "update:abc:3:1" gives four parts and
        // UpdatePlayer("abc", "3", "1"); the other kinds use only parts[1].
        var parts = message.ToString().Split(':');

        switch (parts[0])
        {
            case "challenge":
                PhotonLogin.instance.GetChallengeRequest(sender, parts[1]);
                break;

            case "accept":
                // The opponent id and profile are set before StartGame runs.
                PhotonLogin.instance.OpponentPlayerId = sender;
                GameServer.OpponentProfile = PlayfabLogin.playerList[sender];
                PhotonLogin.instance.StartGame(parts[1]);
                break;

            case "created":
                PhotonLogin.instance.JoinGame(parts[1]);
                break;

            case "update":
                PlayfabLogin.instance.UpdatePlayer(parts[1], parts[2], parts[3]);
                break;
        }
    }

    //* Any Events ==================================================================
    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // Service runs only after Login has created the client; it delivers all the callbacks
        // above.
        if (Client != null)
            Client.Service();
    }

    void OnDestroy()
    {
        Logout();
    }
}
