// The two scenes, Login and Game, built with the objects, names and wiring of the Unity editor's
// scenes and prefabs, and the CountryDB asset. Art and clips are blank placeholders.
using System.Collections.Generic;
using BeautifulDissolves;
using Photon.Pun;
using Ricimi;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds both scenes in code, setting every field and listener here. The object names become the
/// paths that Runner.Find resolves and show prints, so renaming an object changes the commands that
/// reach it.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// This order fixes indexes: Countries' options and the country list rows both follow it, so AM
    /// is 0 and US is 5.
    /// </summary>
    public static readonly string[] CountryCodes = { "AM", "DE", "FR", "GB", "KR", "US" };
    static CountryDB countries;

    public static CountryDB Countries
    {
        get
        {
            // Created on first use and then shared, so LoginManager and GameManager hold the same
            // CountryDB. Each option's sprite is named by its code.
            if (countries == null)
            {
                countries = ScriptableObject.CreateInstance<CountryDB>();
                countries.Data = new List<Dropdown.OptionData>();
                foreach (var code in CountryCodes)
                    countries.Data.Add(new Dropdown.OptionData(code, new Sprite(code)));
            }
            return countries;
        }
    }

    //* Helpers
    static GameObject Make(string name, Transform parent, bool active = true, bool ui = true)
    {
        // UI objects get a RectTransform, which show reads for moved; scene objects get a plain
        // Transform, and a null parent makes a root. An inactive object hides its whole subtree
        // from Find and show.
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Always a UI object, created active.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }

    static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
    {
        var t = Add<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    static Button Btn(string name, Transform parent, UnityAction click)
    {
        var b = Add<Button>(name, parent);
        b.onClick.AddListener(click);
        return b;
    }

    static Dropdown Drop(string name, Transform parent)
    {
        var d = Add<Dropdown>(name, parent);
        // The Label child is the dropdown's caption Text.
        d.captionText = Add<Text>("Label", d.transform);
        return d;
    }

    /// <summary>
    /// The action shows one panel and then hides the other. Swapping the arguments gives the way
    /// back, as OpenSignUp and BackToLogin do.
    /// </summary>
    static UnityAction Switch(Transform show, Transform hide)
    {
        return () =>
        {
            show.gameObject.SetActive(true);
            hide.gameObject.SetActive(false);
        };
    }

    static Color[] Colors()
    {
        // A new array on each call, so no two items share one.
        return new[] { new Color(1, 1, 1), new Color(0.85f, 0.85f, 0.85f) };
    }

    //* Login scene
    public static void Login()
    {
        var cameraObject = Make("Main Camera", null, true, false);
        // The tag is what lets Camera.main, which Runner.Click passes to raycast filters, return
        // this camera.
        cameraObject.tag = "MainCamera";
        var camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<AspectRatioController>();
        var canvas = Make("Canvas", cameraObject.transform).transform;

        // Five components share the Managers object. Its ViewID of 1 stays distinct from 2 and 3
        // in the game scene.
        var managers = Make("Managers", null, true, false);
        var lm = managers.AddComponent<LoginManager>();
        var pf = managers.AddComponent<PlayfabLogin>();
        var ph = managers.AddComponent<PhotonLogin>();
        managers.AddComponent<PhotonView>().ViewID = 1;
        managers.AddComponent<ChatManager>();
        var license = Make("LicenseCheck", null, true, false).AddComponent<LicenseCheck>();
        var audio = Make("AudioManager", null, true, false).AddComponent<AudioManager>();
        audio.Background = Make("Background", audio.transform, true, false).AddComponent<AudioSource>();
        audio.BackgroundClips = new[] { new AudioClip("Background 1", 30), new AudioClip("Background 2", 40) };
        // BlockUI starts inactive and is a root object, outside the canvas.
        lm.BlockUI = Make("BlockUI", null, false);
        lm.SceneCamera = camera;
        lm.CountryDatabase = Countries;

        //* License
        var lic = Make("License", canvas).transform;
        license.YourID = Add<TMP_InputField>("YourID", lic);
        license.ProductKeyInput = Add<TMP_InputField>("ProductKey", lic);
        var shake = license.ProductKeyInput.gameObject.AddComponent<ShakeEffect>();
        // The lambda passes the ProductKey field itself, which is read when Activate is clicked.
        Btn("Activate", lic, () => license.CompareKeyInDatabase(license.ProductKeyInput));

        //* Login
        var login = Make("Login", canvas, false).transform;
        // Login, SignUp and Lobby start inactive, so License is the only panel shown until a
        // license event switches it.
        var signup = Make("SignUp", canvas, false).transform;
        var lobby = Make("Lobby", canvas, false).transform;
        pf.LoginPlayerName = Add<InputField>("LoginPlayerName", login);
        pf.LoginPassword = Add<InputField>("LoginPassword", login);
        Btn("LoginButton", login, lm.Login);
        pf.RecoveryEmail = Add<InputField>("RecoveryEmail", login);
        Btn("Recover", login, lm.OnForgotPassword);
        Btn("OpenSignUp", login, Switch(signup, login));
        Btn("Quit", login, lm.TryQuitGame);
        // Both start and failure show License over Login. Only success opens Login, and a wrong
        // key shakes the ProductKey field.
        license.OnStart.AddListener(Switch(lic, login));
        license.OnFailed.AddListener(Switch(lic, login));
        license.OnSuccess.AddListener(Switch(login, lic));
        license.OnProductKeyWrong.AddListener(shake.Shake);

        //* Sign up
        pf.SignupPlayerName = Add<InputField>("SignupPlayerName", signup);
        pf.SignupNewPassword = Add<InputField>("SignupNewPassword", signup);
        pf.SignupConfirmPassword = Add<InputField>("SignupConfirmPassword", signup);
        pf.SignupEmail = Add<InputField>("SignupEmail", signup);
        // One dropdown serves both: PlayfabLogin reads the sign-up country from it, and the
        // country rows set it through LoginManager.CountrySelect.
        pf.SignupCountryDropdown = lm.CountrySelect = Drop("SignupCountry", signup);
        var countryList = Make("CountryList", signup).transform;
        // Every change to the search text is passed to LoginManager.UpdateCountrySearch.
        Add<InputField>("CountrySearch", countryList).onValueChanged.AddListener(lm.UpdateCountrySearch);
        var items = Make("Items", countryList).transform;
        // The hidden template is sibling 0, so country i sits at sibling index i+1, while its row
        // still sets dropdown value i.
        CountryItem(items, "Item", 0, lm).gameObject.SetActive(false);
        for (int i = 0; i < CountryCodes.Length; ++i)
            CountryItem(items, CountryCodes[i], i, lm);
        Add<Toggle>("Terms", signup).onValueChanged.AddListener(lm.OnToggleTermsAndCondition);
        Add<Toggle>("Privacy", signup).onValueChanged.AddListener(lm.OnTogglePrivacyPolicy);
        var terms = Tmp("TermsText", signup, "I accept the <link=\"https://example.com/terms\">Terms</link> and the <link=\"https://example.com/privacy\">Privacy Policy</link>");
        terms.gameObject.AddComponent<OpenHyperlinks>().pCamera = camera;
        // AnimatedButton derives from Button, so Runner.Click treats SignUpButton as a button and
        // its interactable state decides whether the click goes through.
        lm.SignUpButton = Add<AnimatedButton>("SignUpButton", signup);
        lm.SignUpButton.onClick.AddListener(lm.SignUp);
        Btn("BackToLogin", signup, Switch(login, signup));
        // A successful sign-up brings the login panel back.
        lm.SignupSuccess.AddListener(Switch(login, signup));

        //* Lobby
        pf.MyName = Tmp("MyName", lobby);
        pf.MyWin = Tmp("MyWin", lobby);
        pf.MyLose = Tmp("MyLose", lobby);
        pf.MyCountry = Add<Image>("MyCountry", lobby);
        Btn("Refresh", lobby, pf.UpdateMyProfile);
        pf.CountryOverviewContainer = Make("Overviews", lobby).transform;
        pf.FilterPlayerContainer = Make("Players", lobby).transform;
        var search = Add<InputField>("SearchInput", lobby);
        var option = Drop("SearchOption", lobby);
        // Index 0 searches by name and 1 by country; the chosen index goes to UpdateSearchOption.
        option.options = new List<Dropdown.OptionData> { new Dropdown.OptionData("Name", null), new Dropdown.OptionData("Country", null) };
        option.onValueChanged.AddListener(pf.UpdateSearchOption);
        // The search field is captured, so its text is read when Search is clicked.
        Btn("Search", lobby, () => pf.SearchPlayers(search));
        ph.InboxItemsContainer = Make("Inbox", lobby).transform;
        Btn("Logout", lobby, lm.TryLogout);
        Btn("HowToPlay", lobby, lm.LearnHowtoPlay);
        Btn("Shop", lobby, lm.BrowseLanrimexShop);
        Btn("QuitGame", lobby, lm.TryQuitGame);
        var sound = Add<SoundButton>("Sound", lobby);
        // Runner.Click reaches the added Button, whose click runs SwitchSound; SoundOn and
        // SoundOff are the two objects it switches between.
        sound.gameObject.AddComponent<Button>().onClick.AddListener(sound.SwitchSound);
        sound.OnObject = Make("SoundOn", sound.transform);
        sound.OffObject = Make("SoundOff", sound.transform);
        // LoginSuccess, raised by ChatManager once chat connects, swaps Login for Lobby;
        // Disconnected swaps them back.
        lm.LoginSuccess.AddListener(Switch(lobby, login));
        lm.Disconnected.AddListener(Switch(login, lobby));

        //* Popups
        var waiting = Make("WaitingPopup", canvas, false);
        waiting.AddComponent<Popup>();
        waiting.AddComponent<IgnoreUiRaycastWhenInactive>();
        lm.WaitingPopupDialog = waiting;
        lm.WaitingPopupContent = Tmp("WaitingContent", waiting.transform);
        var confirm = Make("ConfirmPopup", canvas, false);
        confirm.AddComponent<Popup>();
        lm.ConfirmPopupDialog = confirm;
        lm.ConfirmPopupContent = Tmp("ConfirmContent", confirm.transform);
        // Agree runs before the popup is hidden.
        Btn("Yes", confirm.transform, () =>
        {
            lm.AgreeConfirmDialog();
            lm.HideConfirmPopup();
        });
        Btn("No", confirm.transform, () => lm.HideConfirmPopup());

        //* Prefabs
        pf.CountryOverviewPrefab = Engine.Prefab("CountryOverview", go =>
        {
            // Each builder adds the component to the prefab root go and creates its children under
            // it.
            var o = go.AddComponent<CountryOverview>();
            o.Country = Add<Image>("Flag", go.transform);
            o.OnlineNumber = Tmp("Online", go.transform);
            o.MemberNumber = Tmp("Members", go.transform);
            go.AddComponent<Button>().onClick.AddListener(o.ViewCountryPlayers);
        });
        pf.FilterPlayerPrefab = Engine.Prefab("FilterPlayerEntry", go =>
        {
            var e = go.AddComponent<FilterPlayerEntry>();
            e.PlayerName = Tmp("Name", go.transform);
            e.PlayerWin = Tmp("Win", go.transform);
            e.PlayerLose = Tmp("Lose", go.transform);
            e.PlayerCountry = Add<Image>("Country", go.transform);
            e.BackgroundImage = Add<Image>("Background", go.transform);
            e.BackgroundColors = Colors();
            e.Offline = Make("Offline", go.transform);
            // Challenge calls SendChallengeRequest on this entry.
            Btn("Challenge", go.transform, e.SendChallengeRequest);
        });
        ph.InboxItemPrefab = Engine.Prefab("InboxItem", go =>
        {
            var item = go.AddComponent<InboxItem>();
            item.PlayerName = Tmp("Name", go.transform);
            go.AddComponent<Animator>().AddState("PopupClose", 1.0f, null, Vector3.zero, null, null);
            // Accept and Decline both answer the challenge first and then close the item.
            Btn("Accept", go.transform, () =>
            {
                item.AcceptChallenge(true);
                item.Close();
            });
            Btn("Decline", go.transform, () =>
            {
                item.AcceptChallenge(false);
                item.Close();
            });
        });
    }

    static CountrySelectItem CountryItem(Transform items, string code, int index, LoginManager lm)
    {
        // The row is named by its country code, so a path such as Items/FR finds it.
        var go = Make(code, items);
        var item = go.AddComponent<CountrySelectItem>();
        item.Background = go.AddComponent<Image>();
        item.BackgroundColors = Colors();
        item.ContentText = Add<Text>("Text", go.transform);
        // The template keeps an empty text.
        item.ContentText.text = code == "Item" ? "" : code;
        // index is captured per row, so a click sets the dropdown to that country's place in
        // CountryCodes.
        go.AddComponent<Button>().onClick.AddListener(() => lm.CountrySelect.value = index);
        return item;
    }

    //* Game scene
    public static void Game()
    {
        var cameraObject = Make("Game Camera", null, true, false);
        // Also tagged MainCamera, so Camera.main finds it.
        cameraObject.tag = "MainCamera";
        var camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<AspectRatioController>();
        var redToBlue = Make("RedToBluePath", null, true, false).AddComponent<CPC_CameraPath>();
        redToBlue.selectedCamera = camera;
        // The two paths mirror each other along z at x 3 and height 8. In PlayPath, halfway
        // through the time s is 0.5, which puts the camera at (3, 8, 3).
        redToBlue.points = new[] { new Vector3(3, 8, -4), new Vector3(3, 8, 10) };
        var blueToRed = Make("BlueToRedPath", null, true, false).AddComponent<CPC_CameraPath>();
        blueToRed.selectedCamera = camera;
        blueToRed.points = new[] { new Vector3(3, 8, 10), new Vector3(3, 8, -4) };

        var inspectors = Make("PlayerInspectors", null).transform;
        var red = Inspector("RedPlayer", PieceType.Red, inspectors);
        var blue = Inspector("BluePlayer", PieceType.Blue, inspectors);

        var gm = Make("GameManager", null, true, false).AddComponent<GameManager>();
        // ViewIDs 2 and 3 differ from the Login scene's 1.
        gm.gameObject.AddComponent<PhotonView>().ViewID = 2;
        var pm = Make("PieceManager", null, true, false).AddComponent<PieceManager>();
        pm.gameObject.AddComponent<PhotonView>().ViewID = 3;
        gm.Players = new[] { red, blue };
        gm.PieceMg = pm;
        gm.CountryDatabase = Countries;
        gm.RedToBluePath = redToBlue;
        gm.BlueToRedPath = blueToRed;

        var board = Make("Board", null, true, false).transform;
        pm.GamePieces = new List<Piece>();
        // Fourteen pieces, seven a side: red on row 0 and blue on row 6, at x 0 to 6. The list
        // holds red 0 to 6 and then blue 0 to 6, so a piece's index is x, plus 7 for blue.
        foreach (var type in new[] { PieceType.Red, PieceType.Blue })
            for (int i = 0; i < 7; ++i)
                pm.GamePieces.Add(MakePiece(board, type, i, type == PieceType.Red ? 0 : 6));

        var ui = Make("GameCanvas", null).transform;
        gm.GameBalanceSlider = Add<Image>("Balance", ui);
        // The balance bar starts at the middle, 0.5.
        gm.GameBalanceSlider.fillAmount = 0.5f;
        gm.YourTurn = Make("YourTurn", ui);
        gm.OpponentTurn = Make("OpponentTurn", ui);
        Btn("Back", ui, gm.OnBackToLogin);
        gm.WinPopup = GamePopup("WinPopup", ui, gm);
        gm.LosePopup = GamePopup("LosePopup", ui, gm);
        // Back and Quit do nothing on No, while Repeat answers AcceptRepeatGame either way.
        gm.ConfirmBackPopup = Confirm("ConfirmBackPopup", ui, gm.GoBackToLogin, () => { });
        gm.ConfirmQuitPopup = Confirm("ConfirmQuitPopup", ui, gm.OnQuitGame, () => { });
        gm.ConfirmRepeatPopup = Confirm("ConfirmRepeatPopup", ui, () => gm.AcceptRepeatGame(true), () => gm.AcceptRepeatGame(false));
        gm.WaitingPopup = Make("GameWaitingPopup", ui, false).AddComponent<Popup>();
    }

    static PlayerInspector Inspector(string name, PieceType id, Transform parent)
    {
        var p = Add<PlayerInspector>(name, parent);
        p.PlayerID = id;
        p.CountryFlag = Add<Image>("Flag", p.transform);
        p.PlayerName = Add<Text>("Name", p.transform);
        p.RemainCount = Add<Text>("Remain", p.transform);
        return p;
    }

    //* A piece at board (x, y), world (x, 0, y): its body, four moves and four previews.
    static Piece MakePiece(Transform board, PieceType type, int x, int y)
    {
        // Names come out as "Red Piece 3". Blue piece 3 sits at board (3, 6), which is world (3,
        // 0, 6).
        var go = Make(type + " Piece " + x, board, true, false);
        go.transform.localPosition = new Vector3(x, 0, y);
        var piece = go.AddComponent<Piece>();
        piece.Type = type;
        piece.Position = new Vector2(x, y);
        var body = Make("Body", go.transform, true, false);
        // The body is tagged Red Piece or Blue Piece by side. It has no UI component, so
        // Runner.Click reaches it by the physics path.
        body.tag = type + " Piece";
        body.AddComponent<MeshRenderer>();
        // The piece is deactivated when its dissolve finishes.
        body.AddComponent<Dissolve>().OnDissolveFinish.AddListener(piece.DeactivatePiece);
        piece.BodyTransform = body.transform;
        piece.PieceAnimator = go.AddComponent<Animator>();
        Move(piece, "MoveUp", 0, 1);
        Move(piece, "MoveDown", 0, -1);
        Move(piece, "MoveLeft", -1, 0);
        Move(piece, "MoveRight", 1, 0);
        // The previews are ordered right, left, up, down, unlike the move states, so code that
        // indexes PreviewPieces must follow this order.
        piece.PreviewPieces = new[] { Preview(go, "Preview Right", 1, 0), Preview(go, "Preview Left", -1, 0), Preview(go, "Preview Up", 0, 1), Preview(go, "Preview Down", 0, -1) };
        return piece;
    }

    static void Move(Piece piece, string state, int dx, int dy)
    {
        var exit = ScriptableObject.CreateInstance<PieceStateMachine>();
        exit.delta = new Vector2(dx, dy);
        // The state gets the world offset (dx, 0, dy) for the board step (dx, dy), because board y
        // is world z. The exit behaviour holds the same step as delta.
        piece.PieceAnimator.AddState(state, 0.5f, piece.BodyTransform, new Vector3(dx, 0, dy), null, null, exit);
    }

    static GameObject Preview(GameObject piece, string name, int dx, int dy)
    {
        // Previews start hidden and sit one unit from the piece in their direction.
        var go = Make(name, piece.transform, false, false);
        go.tag = "Preview Piece";
        go.AddComponent<MeshRenderer>();
        go.transform.localPosition = new Vector3(dx, 0, dy);
        return go;
    }

    static GamePopup GamePopup(string name, Transform parent, GameManager gm)
    {
        var go = Make(name, parent, false);
        var popup = go.AddComponent<GamePopup>();
        var panel = Make("Panel", go.transform);
        // The Close state carries the event name Func_OnFinished. The AnimationEvent on the same
        // panel hides the whole popup when OnFinished is raised.
        panel.AddComponent<Animator>().AddState("Close", 0.5f, null, Vector3.zero, "Func_OnFinished", null);
        panel.AddComponent<AnimationEvent>().OnFinished.AddListener(() => go.SetActive(false));
        popup.WinCount = Add<Text>("WinCount", go.transform);
        popup.LoseCount = Add<Text>("LoseCount", go.transform);
        Btn("Repeat", go.transform, gm.RepeatGame);
        // Leave goes back the same way the Back button does.
        Btn("Leave", go.transform, gm.OnBackToLogin);
        return popup;
    }

    static GameObject Confirm(string name, Transform parent, UnityAction yes, UnityAction no)
    {
        var go = Make(name, parent, false);
        Btn("Yes", go.transform, () =>
        {
            // The popup hides itself before the action runs, so an action that shows it again
            // leaves it shown.
            go.SetActive(false);
            yes();
        });
        Btn("No", go.transform, () =>
        {
            go.SetActive(false);
            no();
        });
        return go;
    }
}
