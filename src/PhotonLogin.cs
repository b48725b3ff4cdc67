/*
 * Connects to Photon with custom authentication and runs the flow from a challenge to a two-player
 * match. Login passes the PlayFab ID and Photon token from PlayfabLogin, and Photon callbacks
 * report progress in LoginManager's waiting popup. Challenges are kept in
 * GameServer.InboxItemsList and mirrored by InboxItem objects under InboxItemsContainer. Accepting
 * sends an "accept:" chat message. StartGame creates a room whose name OnCreatedRoom sends to
 * OpponentPlayerId with a "created:" prefix, and JoinGame joins a room by name. When the master
 * client sees two players, it closes the room and loads the Game scene on every client through a
 * buffered RPC.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Ricimi;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PhotonLogin : MonoBehaviourPunCallbacks
{
    public static PhotonLogin instance;
    public bool Connected;
    public string RoomName;

    [Header("Inbox Panel")]
    public GameObject InboxItemPrefab;
    public Transform InboxItemsContainer;

    public string OpponentPlayerId;
    public List<string> OnlinePlayerList;

    public static List<string> onlineList {
        // Reads through the static instance, so it throws if no PhotonLogin has awoken.
        get { return instance.OnlinePlayerList; }
    }

    public void Login(string name)
    {
        LoginManager.instance.UpdateWaitingPopupContent("Connecting to game server...");

        // Auth values are sent while connecting, so they must be set before ConnectUsingSettings.
        PhotonNetwork.AuthValues = new AuthenticationValues();
        PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Custom;
        PhotonNetwork.AuthValues.AddAuthParameter("username", GameServer.MyPlayfabID);
        PhotonNetwork.AuthValues.AddAuthParameter("token", PlayfabLogin.instance.MyPhotonToken);

        PhotonNetwork.LocalPlayer.NickName = name;

        PhotonNetwork.ConnectUsingSettings();
    }

    public void Logout()
    {
        // Does nothing unless OnConnected has run and OnDisconnected has not run since.
        if (!Connected)
            return;

        LoginManager.instance.EnableWaitingPopup(true);
        LoginManager.instance.UpdateWaitingPopupContent("Disconnecting...");

        PhotonNetwork.Disconnect();
    }

    public void GetChallengeRequest(string opponentId, string opponentName)
    {
        // A repeat challenge from the same opponent is ignored while the first is still in the
        // inbox.
        if (GameServer.InboxItemsList.ContainsKey(opponentId))
            return;

        var item = Instantiate(InboxItemPrefab, InboxItemsContainer);
        item.GetComponent<InboxItem>().UpdatePlayerName(opponentId, opponentName);

        GameServer.InboxItemsList.Add(opponentId, opponentName);
    }

    public void AcceptChallenge(bool accept, string id)
    {
        if (!GameServer.InboxItemsList.ContainsKey(id))
            return;

        // The entry is removed whether the challenge is accepted or declined; its InboxItem object
        // stays until UpdateInboxPanel runs.
        GameServer.InboxItemsList.Remove(id);

        if (accept)
        {
            // Accepting an opponent missing from OnlinePlayerList only removes the inbox entry.
            if (!OnlinePlayerList.Contains(id))
                return;

            OpponentPlayerId = id;
            GameServer.OpponentProfile = PlayfabLogin.playerList[id];

            ChatManager.instance.SendMessage(id, "accept:" + GameServer.PlayerName);

            LoginManager.instance.EnableWaitingPopup(true);
            LoginManager.instance.UpdateWaitingPopupContent(GameServer.PlayerName + " vs " + PlayfabLogin.playerList[id].Name);
        }
    }

    public void StartGame(string opponentName)
    {
        LoginManager.instance.EnableWaitingPopup(true);
        LoginManager.instance.UpdateWaitingPopupContent(GameServer.PlayerName + " vs " + opponentName);

        // Random.Range with ints excludes the upper bound, so the name ends in a five-digit number
        // from 10000 to 99999.
        RoomName = GameServer.PlayerName + Random.Range(10000, 100000);
        RoomOptions options = new RoomOptions() { MaxPlayers = 2 };
        PhotonNetwork.CreateRoom(RoomName, options);
    }

    public void JoinGame(string roomName)
    {
        RoomName = roomName;
        PhotonNetwork.JoinRoom(roomName);
        LoginManager.instance.UpdateWaitingPopupContent("Starting Game ...");
    }

    public void UpdateLobbyPanel()
    {
        PlayfabLogin.instance.UpdateCountryOverviewPanel();
        UpdateInboxPanel();
    }

    public void UpdateInboxPanel()
    {
        List<string> onlineItems = new List<string>();

        // First destroys items whose ID is no longer in the dictionary, then adds an item for each
        // entry that has none.
        var items = InboxItemsContainer.GetComponentsInChildren<InboxItem>();

        foreach (InboxItem item in items)
        {
            if (GameServer.InboxItemsList.ContainsKey(item.OpponentId))
            {
                onlineItems.Add(item.OpponentId);
            }
            else
            {
                Destroy(item.gameObject);
            }
        }

        var itemKeys = GameServer.InboxItemsList.Keys.ToArray();

        foreach (string key in itemKeys)
        {
            if (!onlineItems.Contains(key))
            {
                var item = Instantiate(InboxItemPrefab, InboxItemsContainer);
                item.GetComponent<InboxItem>().UpdatePlayerName(key, GameServer.InboxItemsList[key]);
            }
        }
    }

    public void UpdatePlayerStatus(string id, bool online)
    {
        // 로그인 한 이후만 활성화
        if (PlayfabLogin.instance != null)
        {
            PlayfabLogin.instance.UpdateCountryOverview(id, online);
            PlayfabLogin.instance.UpdateFilteredPlayer(id, online);
        }

        // Keeps OnlinePlayerList free of duplicate IDs.
        if (online && !OnlinePlayerList.Contains(id))
        {
            OnlinePlayerList.Add(id);
        }
        else if (!online && OnlinePlayerList.Contains(id))
        {
            OnlinePlayerList.Remove(id);
        }
    }

    [PunRPC]
    void NetworkedLoadScene(string name, bool add)
    {
        // On every client, true shows the block UI and loads the scene additively; false hides it
        // and unloads the scene.
        LoginManager.instance.EnableBlockUI(add);

        if (add)
            SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        else
            SceneManager.UnloadSceneAsync(name);
    }
    public void NetworkedLoadSceneWrapper(string name, bool add)
    {
        // Clearing this view's buffered RPCs first means late joiners replay only the latest load
        // or unload call.
        PhotonNetwork.OpCleanRpcBuffer(photonView);
        photonView.RPC("NetworkedLoadScene", RpcTarget.AllBuffered, name, add);
    }

    #region Photon Callback

    public override void OnConnected()
    {
        Connected = true;
        LoginManager.instance.UpdateWaitingPopupContent("Connected successfully.");
    }

    public override void OnCustomAuthenticationFailed(string debugMessage)
    {
        LoginManager.instance.UpdateWaitingPopupContent("Authentication Failed");
        LoginManager.instance.HideWaitingPopup(1);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        Connected = false;
        LoginManager.instance.UpdateWaitingPopupContent("Disconnected ...");
        LoginManager.instance.HideWaitingPopup(1);
        LoginManager.instance.Disconnected.Invoke();
    }

    public override void OnCreatedRoom()
    {
        LoginManager.instance.UpdateWaitingPopupContent("Starting Game ...");

        ChatManager.instance.SendMessage(OpponentPlayerId, "created:" + RoomName);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        LoginManager.instance.UpdateWaitingPopupContent("Create room failed. Recreating now ...");

        // Each failure tries again with a new random name.
        RoomName = GameServer.PlayerName + Random.Range(10000, 100000);
        RoomOptions options = new RoomOptions() { MaxPlayers = 2 };
        PhotonNetwork.CreateRoom(RoomName, options);
    }

    public override void OnJoinedRoom()
    {

    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.LogError(message);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        // Only the master client acts, and only at two players; closing and hiding the room keeps
        // others out before the scene loads.
        if (PhotonNetwork.IsMasterClient && PhotonNetwork.PlayerList.Length == 2)
        {
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
            NetworkedLoadSceneWrapper("Game", true);
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (PhotonNetwork.InRoom)
        {
            // Any departure ends the match for the remaining player by leaving the room.
            PhotonNetwork.LeaveRoom();
        }

        LoginManager.instance.UpdateWaitingPopupContent("Opponent disconnected ...");
        LoginManager.instance.HideWaitingPopup(1);
    }

    #endregion

    void Awake()
    {
        instance = this;
        // Set in Awake so it is in effect before any connection starts.
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    void Start()
    {
        // Start replaces the list, dropping any entries serialized in the inspector.
        OnlinePlayerList = new List<string>();
    }
}
