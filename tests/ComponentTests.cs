/*
 * Checks parts of a freshly started game one at a time: background music and its single audio
 * manager, the lobby sound button, page links, camera aspect, popup clicks, animation events, the
 * shake effect and a chat player item. Tests drive the game through Runner commands or by invoking
 * its events and methods directly. They then assert on objects found by path or on the text of
 * Runner.Show.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class ComponentTests : GameTest
{
    [Fact]
    public void MusicMovesToAnotherClipAndASecondAudioManagerGoes()
    {
        var audio = AudioManager.instance;
        var first = audio.Background.clip;
        // The wait is the first clip's length plus the manager's gap before the next clip, so by
        // its end a different clip should be playing.
        Runner.Run("wait " + (first.length + audio.WaitUntilNextClip));
        Assert.NotEqual(first, audio.Background.clip);
        Assert.True(audio.Background.isPlaying);

        // Loading Login again brings a second AudioManager. The first must stay the instance, and
        // only one object of that name may remain.
        SceneManager.LoadSceneAsync("Login", LoadSceneMode.Additive);
        Runner.Run("wait 0.1");
        Assert.Same(audio, AudioManager.instance);
        Assert.Single(Engine.Objects, o => o.name == "AudioManager");
    }

    [Fact]
    public void TheSoundButtonSwitchesTheVolumeAndShowsIt()
    {
        LoginManager.instance.LoginSuccess.Invoke();
        Runner.Run("click Lobby/Sound");
        Assert.Contains(" (muted)", Runner.Show());
        Assert.NotNull(Find("Lobby/Sound/SoundOff"));
        Assert.Null(Find("Lobby/Sound/SoundOn"));

        // After a disconnect the volume is put back to full before logging in again, so the
        // rebuilt lobby must show the sound as on.
        LoginManager.instance.Disconnected.Invoke();
        AudioListener.volume = 1.0f;
        LoginManager.instance.LoginSuccess.Invoke();
        Assert.NotNull(Find("Lobby/Sound/SoundOn"));
        Assert.Null(Find("Lobby/Sound/SoundOff"));
    }

    [Fact]
    public void LinksAndLobbyButtonsOpenTheirPages()
    {
        // OpenURL is seen here only as printed lines, so standard output is captured for the
        // clicks and then restored with autoflush.
        var output = new StringWriter();
        Console.SetOut(output);
        Runner.Run("click Canvas/Login/OpenSignUp", "click Canvas/SignUp/TermsText@14", "click Canvas/SignUp/TermsText@20", "click Canvas/SignUp/TermsText@30");
        LoginManager.instance.LoginSuccess.Invoke();
        Runner.Run("click Lobby/HowToPlay", "click Lobby/Shop");
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

        // Six clicks are made but exactly four lines are expected, so two of them must print
        // nothing.
        Assert.Equal(new[] { "OpenURL https://example.com/terms", "OpenURL https://example.com/privacy", "OpenURL https://youtu.be/_KPKpRCwlqw", "OpenURL https://shop.example" },
            output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void EachSceneCameraGetsTheAspect()
    {
        LoadGame();
        foreach (var camera in new[] { "Main Camera", "Game Camera" })
            Assert.Equal(16.0f / 9.0f, Find(camera).GetComponent<Camera>().aspect);
    }

    [Fact]
    public void TheWaitingPopupTakesClicksOnlyWhileActive()
    {
        var popup = LoginManager.instance.WaitingPopupDialog;
        Assert.False(Runner.Click(popup, 0));
        popup.SetActive(true);
        Assert.True(Runner.Click(popup, 0));
    }

    [Fact]
    public void AnimationEventsCloseThePopupAndInvokeTheirEvent()
    {
        var popup = LoadGame().WinPopup;
        popup.gameObject.SetActive(true);
        popup.GetComponentInChildren<Animator>().Play("Close");
        Runner.Run("wait 0.6");
        Assert.False(popup.gameObject.activeSelf);

        var animationEvent = popup.transform.GetChild(0).GetComponent<AnimationEvent>();
        var invoked = -1;
        // Fresh events replace the handler's list so index 1 can be watched, and Func_Event(1)
        // must invoke that one.
        animationEvent.OnEvent = new[] { new UnityEvent(), new UnityEvent() };
        animationEvent.OnEvent[1].AddListener(() => invoked = 1);
        animationEvent.Func_Event(1);
        Assert.Equal(1, invoked);
    }

    [Fact]
    public void ShakeMovesTheFieldSidewaysThenPutsItBack()
    {
        Find("LicenseCheck").GetComponent<LicenseCheck>().OnFailed.Invoke();
        var field = Find("Canvas/License/ProductKey");
        var shake = field.GetComponent<ShakeEffect>();
        var rect = field.GetComponent<RectTransform>();
        var calls = "";
        shake.OnStart.AddListener(() => calls += "start ");
        shake.OnEnd.AddListener(() => calls += "end");
        Runner.Run("wait 0.1");

        shake.Shake();
        Runner.Run("wait 1");
        // One second in, the field shows as moved and only OnStart has fired. After 2.2 seconds in
        // all, it is back at zero and OnEnd has fired.
        Assert.Contains("[]  moved (", Runner.Show());
        Assert.Equal("start ", calls);
        Runner.Run("wait 1.2");
        Assert.Equal(Vector2.zero, rect.anchoredPosition);
        Assert.Equal("start end", calls);
    }

    [Fact]
    public void AChatPlayerItemShowsOneStatusAndReportsItsSelection()
    {
        var item = new GameObject("ChatPlayerItem").AddComponent<ChatPlayerItem>();
        item.OnlineObj = new GameObject("Online");
        item.OfflineObj = new GameObject("Offline");
        item.UpdateStatus(true);
        Assert.Equal((true, false), (item.OnlineObj.activeSelf, item.OfflineObj.activeSelf));
        item.UpdateStatus(false);
        Assert.Equal((false, true), (item.OnlineObj.activeSelf, item.OfflineObj.activeSelf));

        var selected = 0;
        ChatPlayerItem.OnClickItem = () => selected++;
        item.OnSelectPlayer();
        // OnClickItem is static, so it is cleared before the assert and no counter is left behind
        // for later tests.
        ChatPlayerItem.OnClickItem = null;
        Assert.Equal(1, selected);
    }
}
