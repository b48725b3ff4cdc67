/*
 * Tests for the login scene as a player drives it: the device trial licence, sign-up, login,
 * password recovery, the lobby's player and country lists, logout and quit. Each test issues UI
 * commands through Runner with "click", "type", "select", "key" and "wait", then checks the screen
 * by object path through Find and Text. It also checks the stubbed server's account data through
 * Server.Use. Register creates accounts and Online marks them online, so these calls come before
 * LogIn in every test that needs other players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.AdminModels;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests : GameTest
{
    [Fact]
    public void TheTrialRunsSevenDaysFromTheFirstStartAndNoKeyPassesIt()
    {
        var license = Find("LicenseCheck").GetComponent<LicenseCheck>();
        Assert.Null(Find("Canvas/License"));
        Assert.NotNull(Find("Canvas/Login"));
        // 7 * 86400 is 604800 seconds; the lower bound of 604790 allows up to ten seconds to pass
        // between the first start and this check.
        Assert.InRange(license.RemainSeconds, 7 * 86400 - 10, 7 * 86400);

        Restart();
        Assert.NotNull(Find("Canvas/Login"));

        // Stores this device's first-start time as eight days ago, one day past the trial, so the
        // next Restart must show the licence screen instead of the login screen.
        PlayFabAdminAPI.SetTitleDataAndOverrides(new SetTitleDataAndOverridesRequest
        {
            KeyValues = new List<TitleDataKeyValue> { new TitleDataKeyValue { Key = SystemInfo.deviceUniqueIdentifier, Value = DateTime.UtcNow.AddDays(-8).ToString() } },
            OverrideLabel = "ProductKey"
        }, r => { }, e => { });
        Restart();
        Assert.NotNull(Find("Canvas/License"));
        Assert.Null(Find("Canvas/Login"));

        var shake = Find("Canvas/License/ProductKey").GetComponent<ShakeEffect>();
        // Both a well-formed but unknown key and an empty key must be rejected.
        foreach (var key in new[] { "ABCD-EFGH-1234", "" })
        {
            // The short wait lets the shake start before Enable is read.
            Runner.Run("type Canvas/License/ProductKey " + key, "click Canvas/License/Activate", "wait 0.2");
            Assert.True(shake.Enable);
            // Waiting two seconds confirms the rejection does not open the login screen later.
            Runner.Run("wait 2");
            Assert.Null(Find("Canvas/Login"));
        }
    }

    [Fact]
    public void SignUpStoresTheProfileAndGoesBackToLogin()
    {
        // Both toggles are clicked before SignUpButton because the button stays disabled until
        // Terms and Privacy are both on.
        Runner.Run("click Canvas/Login/OpenSignUp", "type Canvas/SignUp/SignupPlayerName alice", "type Canvas/SignUp/SignupNewPassword secret1",
            "type Canvas/SignUp/SignupConfirmPassword secret1", "type Canvas/SignUp/SignupEmail alice@mail.com", "select Canvas/SignUp/SignupCountry DE",
            "click Canvas/SignUp/Terms", "click Canvas/SignUp/Privacy", "click Canvas/SignUp/SignUpButton", "wait 1");

        Assert.Equal("Created your account successfully.", Text("Canvas/WaitingPopup/WaitingContent"));
        // After sign-up, the login fields are filled with the new name and password.
        Assert.Equal("alice", Find("Canvas/Login/LoginPlayerName").GetComponent<InputField>().text);
        Assert.Equal("secret1", Find("Canvas/Login/LoginPassword").GetComponent<InputField>().text);
        var data = Server.Use(s => s.Accounts.Single().Data);
        // A new profile starts with zero wins and zero losses and keeps the chosen country.
        Assert.Equal("alice 0 0 DE", data["Name"] + " " + data["Win"] + " " + data["Lose"] + " " + data["Country"]);
    }

    [Fact]
    public void SignUpNeedsBothTogglesAndShowsWhatIsWrong()
    {
        // Registering "alice" first makes the later sign-up under the same name fail with a
        // duplicate-name error.
        Register("alice", "DE");
        Runner.Run("click Canvas/Login/OpenSignUp", "click Canvas/SignUp/Terms");
        Assert.False(LoginManager.instance.SignUpButton.Interactable);
        Runner.Run("click Canvas/SignUp/Privacy");
        Assert.True(LoginManager.instance.SignUpButton.Interactable);
        // Turning Terms off again disables the button, so both toggles are needed at all times,
        // not only once.
        Runner.Run("click Canvas/SignUp/Terms");
        Assert.False(LoginManager.instance.SignUpButton.Interactable);

        // Terms is clicked to turn it back on, and the passwords differ only in their last letter,
        // so the mismatch check alone rejects the sign-up.
        Runner.Run("click Canvas/SignUp/Terms", "type Canvas/SignUp/SignupNewPassword abcdef",
            "type Canvas/SignUp/SignupConfirmPassword abcdeg", "click Canvas/SignUp/SignUpButton");
        Assert.Equal("Password Dismatch", Text("Canvas/WaitingPopup/WaitingContent"));

        // The two-second wait lets the mismatch popup close. This sign-up breaks three rules at
        // once: the name is taken, the email has no "@" and the password is only three characters
        // long.
        Runner.Run("type Canvas/SignUp/SignupPlayerName alice", "type Canvas/SignUp/SignupEmail alice.mail.com", "type Canvas/SignUp/SignupNewPassword abc",
            "type Canvas/SignUp/SignupConfirmPassword abc", "wait 2", "click Canvas/SignUp/SignUpButton", "wait 0.2");
        // All errors are shown together, one per line, each prefixed by its field.
        Assert.Equal("Username: User name already exists.\nEmail: Email address is not valid.\nPassword: Password must be between 6 and 100 characters.",
            Text("Canvas/WaitingPopup/WaitingContent"));
        // The rejected sign-up added no account; only the registered one remains.
        Assert.Single(Server.Use(s => s.Accounts));
    }

    [Fact]
    public void CountrySearchKeepsTheMatchingItemsAndAClickPicksOne()
    {
        Runner.Run("click Canvas/Login/OpenSignUp", "type Canvas/SignUp/CountryList/CountrySearch r");

        var items = Find("Canvas/SignUp/CountryList/Items").GetComponentsInChildren<CountrySelectItem>();
        // Typing "r" keeps only codes that contain it. Here those are FR and KR, in that order.
        Assert.Equal(new[] { "FR", "KR" }, items.Select(i => i.text));
        // Adjacent rows in the filtered list get different background colours.
        Assert.NotEqual(items[0].Background.color, items[1].Background.color);

        Runner.Run("click Canvas/SignUp/CountryList/Items/KR");
        Assert.Equal("KR", Find("Canvas/SignUp/SignupCountry/Label").GetComponent<Text>().text);
    }

    [Fact]
    public void LogInFillsTheLobbyAndTheNextStartRemembersThePlayer()
    {
        Register("alice", "DE");
        Register("bob", "KR");
        Register("carol", "KR");
        Register("dave", "FR");
        Online("bob");
        // A wrong password must fail with a popup, and the failed attempt must not stop the later
        // login.
        LogIn("alice", "wrong1");
        Assert.Equal("Login Failed", Text("Canvas/WaitingPopup/WaitingContent"));

        // dave's data can't be read once the members are listed: the lobby opens without him.
        Runner.Run(LogInCommands("alice").SkipLast(1).ToArray());
        Until(() => PlayfabLogin.instance.Authenticated);
        // dave is removed after authentication and before the wait lets the lobby load, so his
        // account is gone when the members are read.
        Server.Use(s => s.Accounts.RemoveAll(a => a.Name == "dave"));
        Runner.Run("wait 1");
        Assert.Equal("alice 0 0", Text("Lobby/MyName") + " " + Text("Lobby/MyWin") + " " + Text("Lobby/MyLose"));
        Assert.Equal("DE", Find("Lobby/MyCountry").GetComponent<Image>().sprite.name);
        // Only KR is listed: dave's FR entry is dropped, alice's own DE is not shown, and KR
        // counts bob online out of its two members, bob and carol.
        Assert.Equal("KR 1 2", Find("Lobby/Overviews/#0/Flag").GetComponent<Image>().sprite.name + " " + Text("Lobby/Overviews/#0/Online") + " " + Text("Lobby/Overviews/#0/Members"));
        Assert.Equal(1, Find("Lobby/Overviews").transform.childCount);
        // Logging in also connects the Photon client and marks alice's chat user as connected on
        // the server.
        Assert.True(PhotonLogin.instance.Connected);
        var alice = Id("alice");
        Assert.True(Server.Use(s => s.ChatUsers[alice].Connected));
        Assert.Null(Find("Canvas/WaitingPopup"));
        Assert.Null(Find("Canvas/Login"));

        Restart();
        // The next start fills in the remembered name but leaves the password empty, and the
        // password text is not in the saved prefs file.
        Assert.Equal("alice", Find("Canvas/Login/LoginPlayerName").GetComponent<InputField>().text);
        Assert.Equal("", Find("Canvas/Login/LoginPassword").GetComponent<InputField>().text);
        Assert.DoesNotContain("secret1", System.IO.File.ReadAllText("playerprefs.json"));
    }

    [Fact]
    public void ForgotPasswordSendsMailOnlyToAKnownAddress()
    {
        Register("alice", "DE");
        Runner.Run("type Canvas/Login/RecoveryEmail alice@mail.com", "click Canvas/Login/Recover", "wait 0.2");
        Assert.Equal("Mail Sent", Text("Canvas/WaitingPopup/WaitingContent"));

        // The two-second wait lets the first popup close before the second request.
        Runner.Run("wait 2", "type Canvas/Login/RecoveryEmail nobody@mail.com", "click Canvas/Login/Recover", "wait 0.2");
        Assert.Equal(" Email address not found", Text("Canvas/WaitingPopup/WaitingContent"));
    }

    [Fact]
    public void PlayerSearchListsTheMatchingPlayersByNameOrCountry()
    {
        Register("alice", "DE");
        Register("bob", "KR");
        Register("carol", "KR");
        Register("dave", "FR");
        Online("bob");
        LogIn("alice");

        // The name search for "o" matches bob and carol; alice, the searching player, and dave do
        // not contain the letter.
        Runner.Run("type Lobby/SearchInput o", "click Lobby/Search");
        var entries = Find("Lobby/Players").GetComponentsInChildren<FilterPlayerEntry>();
        Assert.Equal(new[] { "bob", "carol" }, entries.Select(e => e.PlayerName.text));
        Assert.Equal("0 0 KR", entries[0].PlayerWin.text + " " + entries[0].PlayerLose.text + " " + entries[0].PlayerCountry.sprite.name);
        // bob was marked online and carol was not, so only carol's Offline mark shows.
        Assert.Equal(new[] { false, true }, entries.Select(e => e.Offline.activeSelf));
        Assert.NotEqual(entries[0].BackgroundImage.color, entries[1].BackgroundImage.color);

        Runner.Run("type Lobby/SearchInput bo", "click Lobby/Search");
        Assert.Equal(new[] { "bob" }, Find("Lobby/Players").GetComponentsInChildren<FilterPlayerEntry>().Select(e => e.Name));

        // The country search matches "kr" against KR, so case does not matter.
        Runner.Run("select Lobby/SearchOption Country", "type Lobby/SearchInput kr", "click Lobby/Search");
        Assert.Equal(new[] { "bob", "carol" }, Find("Lobby/Players").GetComponentsInChildren<FilterPlayerEntry>().Select(e => e.Name));

        var france = Find("Lobby/Overviews").GetComponentsInChildren<CountryOverview>().Single(o => o.Country.sprite.name == "FR");
        // Clicking a country overview lists that country's players; FR has only dave.
        Runner.Click(france.gameObject, 0);
        Runner.Run("wait 0.1");
        Assert.Equal(new[] { "dave" }, Find("Lobby/Players").GetComponentsInChildren<FilterPlayerEntry>().Select(e => e.Name));
    }

    [Fact]
    public void RefreshReloadsMyProfileAndLogoutAsksFirst()
    {
        Register("alice", "DE");
        Register("bob", "KR");
        LogIn("alice");
        // The win count is changed on the server directly, so only a refresh can show it in the
        // lobby.
        Server.Use(s => s.Accounts.Find(a => a.Name == "alice").Data["Win"] = "4");
        Runner.Run("click Lobby/Refresh", "wait 0.1");
        Assert.Equal("4", Text("Lobby/MyWin"));

        // Answering No leaves the player in the lobby.
        Runner.Run("click Lobby/Logout", "click Canvas/ConfirmPopup/No", "wait 0.1");
        Assert.NotNull(Find("Canvas/Lobby"));
        Runner.Run("click Lobby/Logout");
        Assert.Equal("Are you sure want to log out?", Text("Canvas/ConfirmPopup/ConfirmContent"));
        Runner.Run("click Canvas/ConfirmPopup/Yes", "wait 2");
        Assert.NotNull(Find("Canvas/Login"));
        Assert.Null(Find("Canvas/Lobby"));
        // Logout empties the overview container, so logging in again shows exactly one overview
        // instead of stacking copies.
        Assert.Equal(0, PlayfabLogin.instance.CountryOverviewContainer.childCount);
        Assert.False(PhotonLogin.instance.Connected);
        // Logout also disconnects the only chat user on the server.
        Assert.False(Server.Use(s => s.ChatUsers.Values.Single().Connected));

        LogIn("alice");
        Assert.NotNull(Find("Canvas/Lobby"));
        Assert.Equal(1, Find("Lobby/Overviews").transform.childCount);
    }

    [Fact]
    public void QuitAsksFirstAndYesEndsTheProgram()
    {
        // Escape asks for confirmation just as the Quit button does.
        Runner.Run("key Escape");
        Assert.Equal("Are you sure wanna quit this game?", Text("Canvas/ConfirmPopup/ConfirmContent"));
        Runner.Run("click Canvas/ConfirmPopup/No", "wait 0.1");
        Assert.Null(Find("Canvas/ConfirmPopup"));

        Runner.Run("click Canvas/Login/Quit", "click Canvas/ConfirmPopup/Yes");
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void CountrySpritesAndOverviewCountsFollowTheirRules()
    {
        var db = Scenes.Countries;
        // A blank code resolves to the AM sprite, lowercase codes match the uppercase sprite
        // names, and an unknown code gives null.
        Assert.Equal("AM", db.GetCountrySprite(" ").name);
        Assert.Equal("KR", db.GetCountrySprite("kr").name);
        Assert.Null(db.GetCountrySprite("XX"));

        // The overview is built straight from the prefab, without a login, so only its counting is
        // tested.
        var overview = UnityEngine.Object.Instantiate(PlayfabLogin.instance.CountryOverviewPrefab, PlayfabLogin.instance.CountryOverviewContainer).GetComponent<CountryOverview>();
        // Repeated reports for the same id do not add to the counts. After "a" online twice and
        // "b" offline twice, one player is online out of two members.
        overview.UpdatePlayerById("a", true);
        overview.UpdatePlayerById("a", true);
        overview.UpdatePlayerById("b", false);
        overview.UpdatePlayerById("b", false);
        Assert.Equal("1 2", overview.OnlineNumber.text + " " + overview.MemberNumber.text);
        // Going offline lowers the online count, but "a" stays a member, so members stays at 2.
        overview.UpdatePlayerById("a", false);
        overview.UpdatePlayerById("a", false);
        Assert.Equal("0 2", overview.OnlineNumber.text + " " + overview.MemberNumber.text);
    }
}
