/*
 * Runs one networked two-player match over Photon: it assigns sides by master-client status, hands
 * turns to the piece manager, animates the balance bar, records wins and losses, and handles
 * rematches and leaving. GameFinish ends a match by updating the shared GameServer profile,
 * broadcasting it through ChatManager and saving it to PlayFab. Rematches are a handshake over
 * RPCs between RepeatGame, SendRepeatRequestRPC, AcceptRepeatGame and AcceptRepeatGameRPC. Leaving
 * the room or disconnecting unloads the Game scene.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public enum GameState { Playing, NotPlaying }

public class GameManager : MonoBehaviourPunCallbacks
{
    [Header("Main Game Properties")]
    public GameState State;
    /// <summary>
    /// The local player's side, set in Initialize; its integer value also indexes Players.
    /// </summary>
    public PieceType PlayerID;

    //* Other Properties
    [Header("Others")]
    public Image GameBalanceSlider;
    public PlayerInspector[] Players;
    public PieceManager PieceMg;
    public GameObject YourTurn;
    public GameObject OpponentTurn;

    [Header("Popup Dialogues")]
    public GamePopup WinPopup;
    public GamePopup LosePopup;
    public GameObject ConfirmBackPopup;
    public GameObject ConfirmQuitPopup;
    public GameObject ConfirmRepeatPopup;
    public Ricimi.Popup WaitingPopup;

    public CountryDB CountryDatabase;
    public static GameManager instance;

    public CPC_CameraPath BlueToRedPath;
    public CPC_CameraPath RedToBluePath;

    /// <summary>
    /// Runs at start and again on every accepted rematch. The master client plays Red and everyone
    /// else Blue. Players[i] is the inspector of piece type i: the local profile goes to
    /// Players[(int)PlayerID] and the opponent to the other one.
    /// </summary>
    public void Initialize()
    {
        State = GameState.Playing;
        PieceMg.Initialize();

        foreach (PlayerInspector player in Players)
        {
            player.Initialize();
        }

        if (PhotonNetwork.IsMasterClient)
        {
            PlayerID = PieceType.Red;
            BlueToRedPath.PlayPath(3f);
        }
        else
        {
            PlayerID = PieceType.Blue;
            RedToBluePath.PlayPath(3f);
        }

        // Red moves first on every start and rematch, so only the master client begins with
        // interactive pieces.
        SwitchPlayer(PieceType.Red);

        Players[(int)PlayerID].UpdateCountryFlag(CountryDatabase.GetCountrySprite(GameServer.Profile.Country));
        Players[(int)PlayerID].UpdatePlayerName(GameServer.Profile.Name);
        Players[0].UpdateRemainCount(5);

        Players[1 - (int)PlayerID].UpdateCountryFlag(CountryDatabase.GetCountrySprite(GameServer.OpponentProfile.Country));
        Players[1 - (int)PlayerID].UpdatePlayerName(GameServer.OpponentProfile.Name);
        Players[1].UpdateRemainCount(0);
    }

    public void OnMovePiece(int index)
    {
        Players[index].DecreaseMoveCount();
    }

    /// <summary>
    /// Enables piece input only when nextID is the local side, shows the matching turn banner and
    /// resets that side's counter to 5 moves.
    /// </summary>
    public void SwitchPlayer(PieceType nextID)
    {
        //* Update turn ID
        if (PlayerID == nextID)
        {
            PieceMg.Interactable = true;
        }
        else
        {
            PieceMg.Interactable = false;
        }

        YourTurn.SetActive(PlayerID == nextID);
        OpponentTurn.SetActive(PlayerID != nextID);
        Players[(int)nextID].UpdateRemainCount(5);
    }

    public void UpdateBalanceSlider(float red, float blue)
    {
        // Coroutines started by name can only be stopped by name, so the running animation is
        // halted before a new one heads for red's share, e.g. red 3 and blue 1 give 0.75.
        StopCoroutine("Routine_AnimateUpdateSlider");
        StartCoroutine("Routine_AnimateUpdateSlider", red / (red + blue));
    }

    IEnumerator Routine_AnimateUpdateSlider(float newValue)
    {
        var time = 0.0f;
        // velocity is the whole gap per second; adding velocity times the fixed step for about one
        // second moves the fill by roughly that gap, e.g. 0.5 to 0.8 adds 0.006 per 0.02 s step.
        var velocity = newValue - GameBalanceSlider.fillAmount;
        while (time <= 1.0f)
        {
            GameBalanceSlider.fillAmount += velocity * Time.fixedDeltaTime;
            time += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
    }

    public void GameFinish(int winner)
    {
        // Winner codes are a piece type plus one; 0 skips the tally and popups but still saves,
        // broadcasts and ends the match.
        if (winner != 0)
        {
            if (winner == (int)PlayerID + 1)
            {
                GameServer.Profile.Win++;
               
                WinPopup.gameObject.SetActive(true);
                WinPopup.UpdateWinCount(GameServer.Profile.Win);
                WinPopup.UpdateLoseCount(GameServer.Profile.Lose);
            }
            else
            {
                GameServer.Profile.Lose++;

                LosePopup.gameObject.SetActive(true);
                LosePopup.UpdateWinCount(GameServer.Profile.Win);
                LosePopup.UpdateLoseCount(GameServer.Profile.Lose);
            }
        }

        //* Update user profile
        PlayfabLogin.instance.UpdateMyProfileUI();
        // Sends the new record to all chat peers as update:<id>:<wins>:<losses>.
        ChatManager.instance.BroadcastMessageToAll("update:" + GameServer.MyPlayfabID + ":" + GameServer.Profile.Win + ":" + GameServer.Profile.Lose);

        GameServer.SetUserData();

        YourTurn.SetActive(false);
        OpponentTurn.SetActive(false);
        PieceMg.Interactable = false;
        State = GameState.NotPlaying;
    }

    public void GoBackToLogin()
    {
        // Runs the quit bookkeeping first, so leaving mid-match is recorded as a loss before the
        // room is left.
        OnApplicationQuit();

        PhotonNetwork.LeaveRoom();
    }

    //* Waiting Popup - if there is no reaction from opponent.
    public void ActivateWaitingPopup(bool flag)
    {
        if (flag)
        {
            WaitingPopup.gameObject.SetActive(true);
        }
        else
        {
            WaitingPopup.Close();
        }
    }

    public void OnBackToLogin()
    {
        ConfirmBackPopup.SetActive(true);
    }

    public void OnQuitGame()
    {
        Application.Quit();
    }

    public void RepeatGame()
    {
        // First rematch step: the opponent is shown ConfirmRepeatPopup while this client waits.
        photonView.RPC("SendRepeatRequestRPC", RpcTarget.Others);

        ActivateWaitingPopup(true);
    }

    /// <summary>
    /// Runs on the player who answered the request: closes any result popup, restarts or leaves
    /// locally, then sends the answer to the requester.
    /// </summary>
    public void AcceptRepeatGame(bool result)
    {
        if (WinPopup.gameObject.activeSelf)
        {
            WinPopup.GetComponentInChildren<Animator>().Play("Close");
        }

        if (LosePopup.gameObject.activeSelf)
        {
            LosePopup.GetComponentInChildren<Animator>().Play("Close");
        }

        if (result)
        {
            Initialize();
        }
        else
        {
            PhotonNetwork.LeaveRoom();
        }

        photonView.RPC("AcceptRepeatGameRPC", RpcTarget.Others, result);
        ActivateWaitingPopup(false);
    }

    [PunRPC]
    void SendRepeatRequestRPC()
    {
        ConfirmRepeatPopup.SetActive(true);
    }

    [PunRPC]
    void AcceptRepeatGameRPC(bool rs)
    {
        // The requester's own popup closes too.
        foreach (GamePopup popup in new[] { WinPopup, LosePopup })
        {
            if (popup.gameObject.activeSelf)
                popup.GetComponentInChildren<Animator>().Play("Close");
        }

        if (rs)
        {
            Initialize();
        }
        else
        {
            PhotonNetwork.LeaveRoom();
        }
        ActivateWaitingPopup(false);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        LoginManager.instance.EnableBlockUI(false);
        SceneManager.UnloadSceneAsync("Game");
    }

    /// <summary>
    /// An opponent leaving mid-match counts as a win for this client; after a match, this client
    /// leaves as well.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        ActivateWaitingPopup(false);

        if (State == GameState.Playing)
        {
            GameFinish((int)PlayerID + 1);
        }else if(State == GameState.NotPlaying && PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    /// <summary>
    /// Unblocks the login UI and unloads the Game scene, the same cleanup as a disconnect.
    /// </summary>
    public override void OnLeftRoom()
    {
        LoginManager.instance.EnableBlockUI(false);
        SceneManager.UnloadSceneAsync("Game");
    }

    //* Any Events ==================================================================
    public void Awake()
    {
        instance = this;
    }

    public void Start()
    {
        Initialize();
    }

    public void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            ConfirmQuitPopup.SetActive(true);
        }
    }

    /// <summary>
    /// Quitting during a match counts as a loss, saved to PlayFab and broadcast like a finished
    /// game.
    /// </summary>
    public void OnApplicationQuit()
    {
        //* If I quit the game while the game is being played.
        if (State == GameState.Playing)
        {
            GameServer.Profile.Lose++;
            GameServer.SetUserData();
            ChatManager.instance.BroadcastMessageToAll("update:" + GameServer.MyPlayfabID + ":" + GameServer.Profile.Win + ":" + GameServer.Profile.Lose);
        }
    }
}
