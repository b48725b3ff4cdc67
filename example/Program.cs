// The start: does the Unity player's part. It registers both scenes, builds the Login scene and
// runs the player loop at 30 frames a second, one typed command a line; `show` prints the text
// screen. The end of input quits as closing the window would.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Console.ReadLine blocks, so a background thread feeds lines into a BlockingCollection and
    /// the loop only polls it with TryTake. This keeps frames running while nothing is typed.
    /// </summary>
    public static void Main()
    {
        Start();
        var lines = new BlockingCollection<string>();
        // IsBackground lets the process end while this thread is still blocked in ReadLine after
        // the loop has quit.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            // IsCompleted becomes true only after CompleteAdding and once every queued line has
            // been taken, so all typed commands run before end of input quits.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        while (!Application.HasQuit)
        {
            // A command is taken only when no wait is counting down, and at most one per pass, so
            // each command gets at least one frame before the next.
            if (Runner.Idle && lines.TryTake(out var command))
                Runner.Do(command);
            else if (Runner.Idle && lines.IsCompleted)
                Application.Quit();
            // Quitting, by the quit command or by end of input, leaves before another frame runs.
            if (Application.HasQuit)
                break;
            Runner.Frame();
            // Frame N is due N*1000/30 ms after start. For frameCount 45 that is 1500 ms, so with
            // 1480 ms elapsed the loop sleeps 20 ms.
            var next = Time.frameCount * 1000.0 / 30.0;
            // After a late frame no sleep happens, so the following frames run back to back until
            // the schedule is met, instead of the lag adding up.
            if (next > clock.ElapsedMilliseconds)
                Thread.Sleep((int)(next - clock.ElapsedMilliseconds));
        }
    }

    public static void Start()
    {
        SceneManager.Register("Login", Scenes.Login);
        SceneManager.Register("Game", Scenes.Game);
        SceneManager.LoadSceneAsync("Login", LoadSceneMode.Additive);
    }
}

//* The typed commands and the text screen.
public static class Runner
{
    /// <summary>
    /// Frames still to run before the next command is taken; set by wait and counted down in Frame.
    /// </summary>
    static int waitFrames;

    public static bool Idle
    {
        get { return waitFrames == 0; }
    }

    /// <summary>
    /// One engine frame, then one tick off the wait. "wait 1" sets 30, so 30 frames pass before
    /// Idle is true again.
    /// </summary>
    public static void Frame()
    {
        Engine.Frame();
        if (waitFrames > 0)
            waitFrames--;
    }

    //* Runs commands one a frame, as the player loop does, without waiting for the clock.
    public static void Run(params string[] commands)
    {
        foreach (var c in commands)
        {
            Do(c);
            if (Application.HasQuit)
                return;
            // One frame always follows a command so its effect lands, and more follow while a wait
            // counts down; a quit returns before any of them.
            Frame();
            while (!Idle)
                Frame();
        }
    }

    public static void Do(string line)
    {
        // The command ends at the first space and the target at the next. "type LoginPlayerName
        // ann lee" gives target LoginPlayerName and value "ann lee", so values may hold spaces but
        // paths may not.
        var words = line.Trim().Split(' ', 2);
        var rest = words.Length > 1 ? words[1] : "";
        var target = rest.Split(' ', 2);
        var value = target.Length > 1 ? target[1] : "";
        switch (words[0])
        {
            case "click":
                // The part after @ is a sideways offset: "click TermsText@13" gives x 13. It is
                // used only when the click goes to a pointer click handler.
                var at = rest.Split('@');
                Click(Find(at[0]), at.Length > 1 ? float.Parse(at[1]) : 0.0f);
                break;
            case "type":
                // A legacy InputField is filled when present; otherwise the TMP field is set.
                var input = Find(target[0]);
                if (input?.GetComponent<InputField>() != null)
                    input.GetComponent<InputField>().text = value;
                else if (input != null)
                    input.GetComponent<TMP_InputField>().text = value;
                break;
            case "select":
                var dropdown = Find(target[0])?.GetComponent<Dropdown>();
                if (dropdown != null)
                    dropdown.value = dropdown.options.FindIndex(o => o.text == value);
                break;
            case "key":
                Input.Press(Enum.Parse<KeyCode>(rest), false, Input.mousePosition);
                break;
            case "wait":
                // Seconds become frames at 30 a second, and the cast truncates. "wait 0.5" holds
                // 15 frames, while "wait 0.02" gives 0 and no wait.
                waitFrames = (int)(float.Parse(rest) * 30);
                break;
            case "show":
                Console.Write(Show());
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    //* PATH: the first name is any active object of that name, each next one its child of that
    //* name, or #N for its child at sibling index N.
    public static GameObject Find(string path)
    {
        // The first name matches objects at any depth, and the first hit in Engine.Objects wins.
        // Later names search only direct active children. Items/#1 is AM, because the hidden
        // template Item holds sibling index 0.
        var names = path.Split('/');
        var go = Engine.Objects.FirstOrDefault(o => o.name == names[0] && o.activeInHierarchy && o.hideFlags == HideFlags.None);
        foreach (var name in names.Skip(1))
        {
            if (go == null)
                break;
            go = go.transform.Cast<Transform>().Select(t => t.gameObject)
                .FirstOrDefault(c => c.activeInHierarchy && (name.StartsWith("#") ? c.transform.GetSiblingIndex() == int.Parse(name.Substring(1)) : c.name == name));
        }
        // A missing step leaves go null and stops the walk, so one message names the whole path
        // and the caller gets null.
        if (go == null)
            Console.WriteLine("no active object " + path);
        return go;
    }

    //* Delivered only if every raycast filter on the object allows it.
    public static bool Click(GameObject go, float x)
    {
        // Every ICanvasRaycastFilter on the object is asked at Vector2.zero with the main camera.
        // A single refusal drops the click and returns false.
        if (go == null || go.GetComponents<ICanvasRaycastFilter>().Any(f => !f.IsRaycastLocationValid(Vector2.zero, Camera.main)))
            return false;
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        var handler = go.GetComponent<IPointerClickHandler>();
        // The first match decides: a Button wins over a Toggle, a handler or physics, so the Sound
        // object reaches SwitchSound through its added Button. A button that is not interactable
        // swallows the click but still returns true.
        if (button != null)
        {
            if (button.interactable)
                button.onClick.Invoke();
        }
        else if (toggle != null)
            toggle.isOn = !toggle.isOn;
        else if (handler != null)
        {
            // The mouse is placed at the object's position, moved x along world x. In the layout
            // of FindIntersectingLink that is character x; TermsText has 13 visible characters
            // before its first link, so @13 lands on that link.
            Input.mousePosition = go.transform.position + new Vector3(x, 0, 0);
            handler.OnPointerClick(new PointerEventData());
        }
        else
        {
            // Objects with none of these components, such as the piece bodies, get a press at
            // their world position through Input, with Physics.Target set to them.
            Physics.Target = go;
            Input.Press(KeyCode.None, true, go.transform.position);
        }
        return true;
    }

    //* Every active object with its path and what it shows.
    public static string Show()
    {
        var screen = "";
        foreach (var go in Engine.Objects.Where(o => o.activeInHierarchy && o.hideFlags == HideFlags.None))
        {
            // The path is rebuilt from the parents, in the form Find accepts.
            var path = go.name;
            for (var t = go.transform.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            // Legacy Text is preferred over TMP text; an input field's text is shown in brackets,
            // so a filled LoginPlayerName reads [ann].
            var text = go.GetComponent<Text>()?.text ?? go.GetComponent<TextMeshProUGUI>()?.text;
            var input = go.GetComponent<InputField>()?.text ?? go.GetComponent<TMP_InputField>()?.text;
            var image = go.GetComponent<Image>();
            var button = go.GetComponent<Button>();
            var toggle = go.GetComponent<Toggle>();
            var audio = go.GetComponent<AudioSource>();
            var rect = go.GetComponent<RectTransform>();
            if (text != null)
                path += "  \"" + text + "\"";
            if (input != null)
                path += "  [" + input + "]";
            if (image != null && image.sprite != null)
                path += "  sprite " + image.sprite.name;
            // Fill is listed only when it is above zero, so the game's Balance shows fill 0.50
            // from the start and an empty bar shows nothing.
            if (image != null && image.fillAmount > 0)
                path += "  fill " + image.fillAmount.ToString("0.00");
            if (toggle != null)
                path += toggle.isOn ? "  on" : "  off";
            if (button != null)
                path += button.interactable ? "  button" : "  button (not clickable)";
            // Only objects with a MeshRenderer, the piece bodies and previews, report a world
            // position.
            if (go.GetComponent<MeshRenderer>() != null)
                path += "  at " + go.transform.position;
            if (audio != null && audio.isPlaying)
                path += "  playing " + audio.clip.name + (AudioListener.volume == 0 ? " (muted)" : "");
            // An anchoredPosition of zero is left out; any other value prints as moved.
            if (rect != null && !rect.anchoredPosition.Equals(Vector2.zero))
                path += "  moved " + rect.anchoredPosition;
            screen += path + "\n";
        }
        return screen;
    }
}
