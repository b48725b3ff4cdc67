/*
 * Drives account access and the lobby through PlayFab and Photon. Login chains callbacks: PlayFab
 * login, then the player's own data and a Photon token, then Photon login and a lobby refresh.
 * UpdateLobbyPanel lists one segment's profiles and fetches each player's data. GetUserData fills
 * PlayersInfo and the per-country overview entries, and starts chat and the Photon lobby once
 * every expected member is loaded or skipped. The filter methods add and remove rows in
 * FilteredPlayers from the cached profiles. Awake must run first: it creates the dictionaries and
 * sets the static instance every caller goes through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PlayFab.ClientModels;
using UnityEngine.UI;
using Photon.Pun;
using PlayFab;
using TMPro;
using PlayFab.AdminModels;
using ExitGames.Client.Photon.Chat;

public enum SearchOption { SearchByName, SearchByCountry }

public class PlayfabLogin : MonoBehaviour
{
    [Header("Login")]
    public InputField LoginPlayerName;
    public InputField LoginPassword;
    [Header("Forgot Password")]
    public InputField RecoveryEmail;
    [Header("Sign Up")]
    public InputField SignupPlayerName;
    public InputField SignupNewPassword;
    public InputField SignupConfirmPassword;
    public InputField SignupEmail;
    public Dropdown SignupCountryDropdown;
    [Header("Lobby Panel")]
    public TextMeshProUGUI MyName;
    public Image MyCountry;
    public TextMeshProUGUI MyWin;
    public TextMeshProUGUI MyLose;
    [Space(5)]
    public GameObject CountryOverviewPrefab;
    public Transform CountryOverviewContainer;
    [Space(5)]
    public GameObject FilterPlayerPrefab;
    public Transform FilterPlayerContainer;

    /// <summary>
    /// Connected is set once the PlayFab login succeeds and blocks repeat Login calls;
    /// Authenticated is set only after the Photon token also arrives.
    /// </summary>
    public bool Connected;
    public bool Authenticated;
    public bool NewAccount;
    /// <summary>
    /// Custom authentication token that PlayFab returns for Photon, filled in Login's token
    /// callback.
    /// </summary>
    public string MyPhotonToken;
    public SearchOption SearchOption;

    /// <summary>
    /// Profiles of other players keyed by PlayFab ID; the local player's own profile goes to
    /// GameServer.Profile instead.
    /// </summary>
    private Dictionary<string, PlayerProfile> PlayersInfo;
    /// <summary>
    /// One overview entry per country code, created when the first player from that country is
    /// loaded.
    /// </summary>
    private Dictionary<string, CountryOverview> CountryOverviewList;
    /// <summary>
    /// Rows currently shown in the filter panel, keyed by PlayFab ID; each value owns a child
    /// object under FilterPlayerContainer.
    /// </summary>
    private Dictionary<string, FilterPlayerEntry> FilteredPlayers;
    public static PlayfabLogin instance;

    /// <summary>
    /// Reads through the singleton, so it only works after Awake has run on this component.
    /// </summary>
    public static Dictionary<string, PlayerProfile> playerList { get { return instance.PlayersInfo; } }

    public void Login()
    {
        // Failure callbacks reset Connected, so the user can retry after an error.
        if (Connected) return;

        GameServer.PlayerName = LoginPlayerName.text;
        GameServer.PlayerPassword = LoginPassword.text;

        LoginManager.instance.EnableWaitingPopup(true);
        LoginManager.instance.UpdateWaitingPopupContent("Connecting ...");

        var request = new LoginWithPlayFabRequest
        {
            TitleId = GameServer.TitleID,
            Username = GameServer.PlayerName,
            Password = GameServer.PlayerPassword
        };

        PlayFabClientAPI.LoginWithPlayFab(request, (result) => {
                Connected = true;
                GameServer.MyPlayfabID = result.PlayFabId;

                // Passing the lobby widgets makes the fetched name, wins, losses and flag appear
                // on the profile panel; this runs alongside the token request below.
                GetUserData(GameServer.MyPlayfabID, MyName,MyWin,MyLose,MyCountry);
                var tokenRequest = new GetPhotonAuthenticationTokenRequest()
                {
                    PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime
                };

                PlayFabClientAPI.GetPhotonAuthenticationToken(tokenRequest, (obj) =>
                {
                    MyPhotonToken = obj.PhotonCustomAuthenticationToken;
                    // Photon login uses the PlayFab username, and the lobby panel is refreshed
                    // only after both the PlayFab and token steps succeed.
                    PhotonLogin.instance.Login(GameServer.PlayerName);
                    Authenticated = true;
                    LoginManager.instance.UpdateLobbyPanel();
                }, (error) =>
                {
                    // A token failure also clears Connected, so the next Login starts over from
                    // the PlayFab step.
                    Connected = false;
                    Authenticated = false;
                    LoginManager.instance.UpdateWaitingPopupContent("Authentication Error");
                    LoginManager.instance.HideWaitingPopup(1.5f);
                });
        }, (error) => {
                Connected = false;
                LoginManager.instance.UpdateWaitingPopupContent("Login Failed");
                LoginManager.instance.HideWaitingPopup(1.5f);
        });

        // Saved right away, before either callback runs, so Awake refills the name field next time
        // even if the login fails.
        PlayerPrefs.SetString("Name", GameServer.PlayerName);
    }

    /// <summary>
    /// Clears every cache and destroys the spawned overview and filter rows, so a later login
    /// rebuilds them from scratch.
    /// </summary>
    public void Logout()
    {
        Connected = false;
        Authenticated = false;

        PlayersInfo.Clear();
        foreach (var e in CountryOverviewList.Values.ToArray())
            Destroy(e.gameObject);
        CountryOverviewList.Clear();
        foreach (var e in FilteredPlayers.Values.ToArray())
            Destroy(e.gameObject);
        FilteredPlayers.Clear();

        // Also ends the Photon and chat sessions that Login and GetUserData started.
        PhotonLogin.instance.Logout();
        ChatManager.instance.Logout();
    }

    // Account
    public void OnForgotPassword()
    {
        LoginManager.instance.EnableWaitingPopup(true);
        LoginManager.instance.UpdateWaitingPopupContent("Sending mail to recover your account");
        PlayFabClientAPI.SendAccountRecoveryEmail(new SendAccountRecoveryEmailRequest
        {
            Email = RecoveryEmail.text, TitleId = PlayFabSettings.TitleId
        }, result => {
            LoginManager.instance.UpdateWaitingPopupContent("Mail Sent");
            LoginManager.instance.HideWaitingPopup(1.5f);
        }, error => {
            // With a one-line report, the text between its first and second colon is shown.
            // Otherwise the first line is dropped and each later line contributes that same piece.
            // Example: "Header\nEmail: bad" shows " bad".
            var errors = error.GenerateErrorReport().Split('\n');
            if (errors.Length == 1)
                LoginManager.instance.UpdateWaitingPopupContent(error.GenerateErrorReport().Split(':')[1]);
            else
            {
                var result="";
                for (int i = 1; i < errors.Length; ++i)
                    result += errors[i].Split(':')[1] + (i != errors.Length - 1 ? "\n" : "");
                LoginManager.instance.UpdateWaitingPopupContent(result);
            }
            LoginManager.instance.HideWaitingPopup(1.5f);
        });
    }

    public void SignUp()
    {
        LoginManager.instance.EnableWaitingPopup(true);
        LoginManager.instance.UpdateWaitingPopupContent("Creating new account ...");
        // The check runs before any request, so a mismatch never reaches PlayFab.
        if (SignupNewPassword.text != SignupConfirmPassword.text)
        {
            LoginManager.instance.UpdateWaitingPopupContent("Password Dismatch");
            LoginManager.instance.HideWaitingPopup(2.0f);
            return;
        }

        var request = new RegisterPlayFabUserRequest {
            Email = SignupEmail.text,
            Password = SignupNewPassword.text,
            Username = SignupPlayerName.text,
            DisplayName = SignupPlayerName.text
        };

        PlayFabClientAPI.RegisterPlayFabUser(request, result => {
            // update local user profile
            GameServer.Profile = new PlayerProfile {
                Name = SignupPlayerName.text,
                Country = SignupCountryDropdown.captionText.text,
                Win = 0,
                Lose = 0
            };

            // update login panel and new account state
            LoginPlayerName.text = SignupPlayerName.text;
            LoginPassword.text = SignupNewPassword.text;
            NewAccount = true;
            GameServer.PlayerName = SignupPlayerName.text;
            GameServer.PlayerPassword = SignupNewPassword.text;

            // Runs only after GameServer.Profile, PlayerName and PlayerPassword have been set from
            // the form.
            GameServer.SetUserData();

            LoginManager.instance.UpdateWaitingPopupContent("Created your account successfully.");
            LoginManager.instance.HideWaitingPopup(1.5f);
            LoginManager.instance.SignupSuccess.Invoke();
        }, error =>
        {
            var errors = error.GenerateErrorReport().Split('\n');
            var result = "";
            // Unlike the recovery handler, whole lines are kept: a single-line report is shown as
            // is, and a longer one drops its first line.
            for (int i = errors.Length == 1 ? 0 : 1; i < errors.Length; ++i)
                result += errors[i] + (i != errors.Length - 1 ? "\n" : "");
            LoginManager.instance.UpdateWaitingPopupContent(result);
            LoginManager.instance.HideWaitingPopup(2.0f);
        });
    }

    /// <summary>
    /// Uses the admin API to list every profile in one fixed segment, stores the segment size as
    /// TotalMembers and starts one GetUserData per profile; the lobby opens later, when those
    /// replies have all been counted.
    /// </summary>
    public void UpdateLobbyPanel()
    {
        var request = new GetPlayersInSegmentRequest {
            SegmentId = "B8F6A7E07C9C97AC"
        };

        PlayFabAdminAPI.GetPlayersInSegment(request, result => {
            // Must be set before the loop, since each GetUserData reply compares PlayersInfo.Count
            // against it.
            LoginManager.instance.TotalMembers = result.ProfilesInSegment;
            foreach (var profile in result.PlayerProfiles)
                GetUserData(profile.PlayerId);
            LoginManager.instance.EnableWaitingPopup(true);
            LoginManager.instance.UpdateWaitingPopupContent("Loading server data ...");
        }, error => {
            LoginManager.instance.EnableWaitingPopup(true);
            LoginManager.instance.UpdateWaitingPopupContent("Failed to load players ...");
            // On failure the popup explains the error, and Logout runs one second later through
            // Unity's Invoke.
            Invoke(nameof(Logout), 1.0f);
        });
    }

    /// <summary>
    /// Requests the player's data with no key filter. Another player's data goes into PlayersInfo
    /// and their country entry; the local player's data goes into GameServer.Profile. Any widgets
    /// passed in are then filled from the stored strings.
    /// </summary>
    public void GetUserData(string id, TextMeshProUGUI playerName = null, TextMeshProUGUI playerWin = null, TextMeshProUGUI playerLose = null, Image playerCountry = null)
    {
        var request = new PlayFab.ClientModels.GetUserDataRequest { PlayFabId = id , Keys = null };
        PlayFabClientAPI.GetUserData(request, result =>
        {
            if (result.Data == null)
            {
                Debug.Log("No dataset found on this player.");
                return;
            }
            // All four keys must be present; a player missing any of them is removed from the
            // expected member count through SkipMember.
            if (!result.Data.ContainsKey(PlayerProfile.PLAYER_NAME) ||
                !result.Data.ContainsKey(PlayerProfile.PLAYER_WIN) ||
                !result.Data.ContainsKey(PlayerProfile.PLAYER_LOSE) ||
                !result.Data.ContainsKey(PlayerProfile.PLAYER_COUNTRY))
            {
                SkipMember(id);
                return;
            }

            var profile = new PlayerProfile
            {
                Name = result.Data[PlayerProfile.PLAYER_NAME].Value,
                Win = int.Parse(result.Data[PlayerProfile.PLAYER_WIN].Value),
                Lose = int.Parse(result.Data[PlayerProfile.PLAYER_LOSE].Value),
                Country = result.Data[PlayerProfile.PLAYER_COUNTRY].Value
            };

            // The local player's own record only updates GameServer.Profile and never counts
            // toward the lobby total.
            if (id != GameServer.MyPlayfabID)
            {
                if(!CountryOverviewList.ContainsKey(profile.Country))
                {
                    // The first player from a country creates its overview entry; later players
                    // from that country reuse it.
                    var objOverview = Instantiate(CountryOverviewPrefab, CountryOverviewContainer).GetComponent<CountryOverview>();
                    CountryOverviewList.Add(profile.Country, objOverview);
                }
                CountryOverviewList[profile.Country].UpdateCountryFlag(profile.Country);
                // The online state comes from Photon's online list at the moment this reply
                // arrives.
                CountryOverviewList[profile.Country].UpdatePlayerById(id, PhotonLogin.onlineList.Contains(id));

                // A repeat fetch only replaces the stored profile; the readiness check below runs
                // only when a new ID is added.
                if (PlayersInfo.ContainsKey(id))
                    PlayersInfo[id] = profile;
                else
                {
                    PlayersInfo.Add(id, profile);
                    // The minus one leaves room for the local player, whose profile never enters
                    // PlayersInfo. Example: with 10 members, chat login and the Photon lobby
                    // update start when the ninth other profile is added.
                    if (id != GameServer.MyPlayfabID && PlayersInfo.Count == LoginManager.instance.TotalMembers - 1)
                    {
                        ChatManager.instance.Login();
                        PhotonLogin.instance.UpdateLobbyPanel();
                    }
                }
            } else
                GameServer.Profile = profile;
            // The widgets get the raw stored strings, not the parsed profile values.
            if (playerName != null)
                playerName.text = result.Data[PlayerProfile.PLAYER_NAME].Value;
            if (playerWin != null)
                playerWin.text = result.Data[PlayerProfile.PLAYER_WIN].Value;
            if (playerLose != null)
                playerLose.text = result.Data[PlayerProfile.PLAYER_LOSE].Value;
            if (playerCountry != null)
                playerCountry.sprite = LoginManager.instance.CountryDatabase.GetCountrySprite(result.Data[PlayerProfile.PLAYER_COUNTRY].Value);
        }, (error) =>
        {
            Debug.LogError("Error on get user data : " + error.GenerateErrorReport());
            // A failed fetch for another player is skipped so it stops counting; a failure for the
            // local player is only logged.
            if (id != GameServer.MyPlayfabID)
                SkipMember(id);
        });
    }

    // A member whose data can't be read stops counting, so the lobby opens once the rest have loaded.
    void SkipMember(string id)
    {
        // Example: TotalMembers 10 with 8 profiles loaded; skipping one drops it to 9, so 8 == 9 -
        // 1 and the lobby opens.
        LoginManager.instance.TotalMembers--;
        if (id != GameServer.MyPlayfabID && PlayersInfo.Count == LoginManager.instance.TotalMembers - 1)
        {
            ChatManager.instance.Login();
            PhotonLogin.instance.UpdateLobbyPanel();
        }
    }

    /// <summary>
    /// Returns a copy, so callers can iterate while the dictionary changes.
    /// </summary>
    public string[] GetPlayerIds() { return PlayersInfo.Keys.ToArray(); }

    // For Overview Panel
    public void UpdateCountryOverviewPanel()
    {
        foreach (var e in CountryOverviewList.Values.ToArray())
            e.UpdateOverview();
    }

    // For Filter Panel
    public void UpdateFilterPanel()
    {
        foreach (var e in FilteredPlayers.Keys.ToArray())
        {
            // The online flags are taken from PhotonLogin.onlineList.
            if (PhotonLogin.onlineList.Contains(e)) FilteredPlayers[e].SetOnline(true);
            else FilteredPlayers[e].SetOnline(false);
        }

        // Each row is recoloured by its position under the container, so rows added or removed by
        // a filter match their new index.
        foreach (Transform e in FilterPlayerContainer)
            e.GetComponent<FilterPlayerEntry>().UpdateBackgroundColor(e.GetSiblingIndex());
    }

    /// <summary>
    /// Updates the panel in place: first removes rows whose country no longer matches, then adds
    /// cached players that now match, so rows that still match keep their objects. The match is a
    /// case-insensitive substring test, and an empty code matches every player.
    /// </summary>
    public void FilterPlayersByCountry(string countryCode)
    {
        foreach (var e in FilteredPlayers.Keys.ToArray())
        {
            // Example: code "us" matches a stored "US" because both sides are upper-cased.
            if(!FilteredPlayers[e].Country.ToUpper().Contains(countryCode.ToUpper()))
            {
                Destroy(FilteredPlayers[e].gameObject);
                // The keys were copied with ToArray first, so removing inside the loop is allowed.
                FilteredPlayers.Remove(e);
            }
        }

        foreach (var profile in PlayersInfo.Keys.ToArray())
        {
            if(!FilteredPlayers.ContainsKey(profile))
            {
                var p = PlayersInfo[profile];
                if (p.Country.ToUpper().Contains(countryCode.ToUpper()))
                {
                    var entry = Instantiate(FilterPlayerPrefab, FilterPlayerContainer).GetComponent<FilterPlayerEntry>();
                    entry.PlayerID = profile;
                    entry.UpdatePlayerName(p.Name);
                    entry.UpdatePlayerWin(p.Win.ToString());
                    entry.UpdatePlayerLose(p.Lose.ToString());
                    entry.UpdatePlayerCountry(p.Country);
                    FilteredPlayers.Add(profile, entry);
                }
            }
        }
        UpdateFilterPanel();
    }

    /// <summary>
    /// Same two-pass update as the country filter, but tested against player names.
    /// </summary>
    public void FilterPlayersByName(string sName)
    {
        foreach (var e in FilteredPlayers.Keys.ToArray())
        {
            if (!FilteredPlayers[e].Name.ToUpper().Contains(sName.ToUpper()))
            {
                Destroy(FilteredPlayers[e].gameObject);
                FilteredPlayers.Remove(e);
            }
        }

        foreach (var profile in PlayersInfo.Keys.ToArray())
        {
            if (!FilteredPlayers.ContainsKey(profile))
            {
                var p = PlayersInfo[profile];
                if (p.Name.ToUpper().Contains(sName.ToUpper()))
                {
                    var entry = Instantiate(FilterPlayerPrefab, FilterPlayerContainer).GetComponent<FilterPlayerEntry>();
                    entry.PlayerID = profile;
                    entry.UpdatePlayerName(p.Name);
                    entry.UpdatePlayerWin(p.Win.ToString());
                    entry.UpdatePlayerLose(p.Lose.ToString());
                    entry.UpdatePlayerCountry(p.Country);
                    FilteredPlayers.Add(profile, entry);
                }
            }
        }
        UpdateFilterPanel();
    }

    // Update My Profile Panel on Login Screen
    public void UpdateMyProfileUI()
    {
        // Reads GameServer.Profile, which GetUserData sets for the local player; the name and flag
        // are left as they are.
        MyWin.text = GameServer.Profile.Win.ToString();
        MyLose.text = GameServer.Profile.Lose.ToString();
    }

    // Update player profile in filtered list and players list
    public void UpdatePlayer(string id, string win, string lose)
    {
        // The filter row and the cached profile are updated separately; an ID found in neither is
        // ignored.
        if (FilteredPlayers.ContainsKey(id))
        {
            FilteredPlayers[id].UpdatePlayerWin(win);
            FilteredPlayers[id].UpdatePlayerLose(lose);
        }
        if (PlayersInfo.ContainsKey(id))
        {
            // Win and lose arrive as text and are parsed for the cache, while the row shows the
            // text as given.
            PlayersInfo[id].Win = int.Parse(win);
            PlayersInfo[id].Lose = int.Parse(lose);
        }
    }

    /// <summary>
    /// Index 0 selects name search and 1 country search, following the enum's order.
    /// </summary>
    public void UpdateSearchOption(int index) { SearchOption = (SearchOption)index; }

    public void SearchPlayers(InputField SearchInput)
    {
        // Any other SearchOption value leaves the panel unchanged.
        switch (SearchOption)
        {
            case SearchOption.SearchByName: FilterPlayersByName(SearchInput.text); break;
            case SearchOption.SearchByCountry: FilterPlayersByCountry(SearchInput.text);  break;
        }
    }

    // Update player entry's online state when player logged in or logged out
    public void UpdateFilteredPlayer(string id, bool online)
    {
        // Players not listed in the filter panel are ignored.
        if (!FilteredPlayers.ContainsKey(id)) return;
        FilteredPlayers[id].SetOnline(online);
    }

    // Update overview panel entry as player logged in or logged out
    public void UpdateCountryOverview(string id, bool online)
    {
        // An unknown ID triggers a data fetch, and that fetch places the player in its country
        // entry with the current online state, so the flag passed here is not used on that path.
        if (!PlayersInfo.ContainsKey(id))
        {
            GetUserData(id);
            return;
        }
        var country = PlayersInfo[id].Country;
        // If the player's country has no entry, the change is dropped.
        if (!CountryOverviewList.ContainsKey(country))
            return;
        CountryOverviewList[country].UpdatePlayerById(id,online);
    }

    public void UpdateMyProfile() { GetUserData(GameServer.MyPlayfabID, MyName, MyWin, MyLose, MyCountry); }

    private void Awake()
    {
        // Sets the singleton and creates the dictionaries that every later callback writes to,
        // then restores the name saved by the last Login.
        instance = this;
        PlayersInfo = new Dictionary<string, PlayerProfile>();
        CountryOverviewList = new Dictionary<string, CountryOverview>();
        FilteredPlayers = new Dictionary<string, FilterPlayerEntry>();
        LoginPlayerName.text = PlayerPrefs.GetString("Name", "");
    }

    private void OnEnable()
    {
        // Clicking a country overview filters the player list by that country; unsubscribing on
        // disable keeps the static event from calling a disabled or destroyed object.
        CountryOverview.OnClick += FilterPlayersByCountry;
    }

    private void OnDisable()
    {
        CountryOverview.OnClick -= FilterPlayersByCountry;
    }
}
