// Stand-in for the Unity engine (UnityEngine): objects, components and their lifecycle, frames,
// Invoke, coroutines, input, raycasts, animators, audio, settings. Unity can't be had here; this
// runs the game's scripts the way the engine calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine;

public enum HideFlags { None, HideInHierarchy }
public enum KeyCode { None, Escape }
public enum RuntimePlatform { WindowsPlayer, WindowsEditor }

public class Object
{
    internal bool destroyed;
    public HideFlags hideFlags;
    public virtual string name { get; set; }

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b)
    {
        return ReferenceEquals(a is null || a.destroyed ? null : a, b is null || b.destroyed ? null : b);
    }

    public static bool operator !=(Object a, Object b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Only GameObjects made by Engine.Prefab can be copied: any other argument fails the cast or
    /// has no builder to call, whereas Unity clones any Object, components included, and returns
    /// the matching component of the copy.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        return (T)(Object)Engine.Instantiate((GameObject)(Object)original, parent);
    }

    public static void Destroy(Object obj, float t = 0.0f)
    {
        Engine.destroys.Add((obj, Time.time + t));
    }

    public static void DontDestroyOnLoad(Object target)
    {
        // Works on any object here; Unity applies it only to root objects and warns otherwise.
        var go = target as GameObject ?? ((Component)target).gameObject;
        go.scene = null;
    }
}

public sealed class GameObject : Object
{
    public string tag = "Untagged";
    public Transform transform;
    internal List<Component> components = new List<Component>();
    internal bool active = true;
    internal string scene;
    internal Action<GameObject> builder;

    public GameObject(string name, params Type[] types)
    {
        this.name = name;
        transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        Attach(transform);
        scene = Engine.buildingScene;
        Engine.objects.Add(this);
        if (Engine.building > 0)
            Engine.built.Add(this);
    }

    public bool activeSelf { get { return active; } }

    public bool activeInHierarchy
    {
        get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public void SetActive(bool value)
    {
        if (active == value)
            return;
        var was = activeInHierarchy;
        active = value;
        if (Engine.building > 0)
            return;
        if (!was && activeInHierarchy)
            Engine.Enable(this);
        else if (was && !activeInHierarchy)
            Engine.Disable(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T();
        Attach(c);
        if (Engine.building == 0 && c is MonoBehaviour && activeInHierarchy)
            Engine.Enable(this, false);
        return c;
    }

    void Attach(Component c)
    {
        c.gameObject = this;
        components.Add(c);
        // Unity's serialisation gives every UnityEvent field an instance.
        foreach (var f in c.GetType().GetFields().Where(f => typeof(UnityEventBase).IsAssignableFrom(f.FieldType)))
            if (f.GetValue(c) == null)
                f.SetValue(c, Activator.CreateInstance(f.FieldType));
    }

    public T GetComponent<T>()
    {
        return GetComponents<T>().FirstOrDefault();
    }

    public T[] GetComponents<T>()
    {
        return components.Where(c => !c.destroyed).OfType<T>().ToArray();
    }

    public T GetComponentInChildren<T>()
    {
        return GetComponentsInChildren<T>().FirstOrDefault();
    }

    public T[] GetComponentsInChildren<T>()
    {
        if (!activeInHierarchy)
            return new T[0];
        return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }
}

public class Component : Object
{
    public GameObject gameObject;

    public override string name
    {
        get { return gameObject.name; }
        set { gameObject.name = value; }
    }

    public Transform transform { get { return gameObject.transform; } }

    public T GetComponent<T>()
    {
        return gameObject.GetComponent<T>();
    }

    public T GetComponentInChildren<T>()
    {
        return gameObject.GetComponentInChildren<T>();
    }

    public T[] GetComponentsInChildren<T>()
    {
        return gameObject.GetComponentsInChildren<T>();
    }
}

public class Transform : Component, IEnumerable
{
    internal Transform parentTransform;
    internal List<Transform> children = new List<Transform>();
    public Vector3 localPosition;

    public Transform parent { get { return parentTransform; } }

    /// <summary>
    /// Keeps localPosition, so the world position moves with the new parent; Unity's SetParent
    /// keeps the world position by default.
    /// </summary>
    public void SetParent(Transform p)
    {
        parentTransform?.children.Remove(this);
        parentTransform = p;
        p?.children.Add(this);
    }

    /// <summary>
    /// Parents add only their offset here: rotation and scale, which Unity applies, do not exist.
    /// </summary>
    public Vector3 position
    {
        get { return parent == null ? localPosition : parent.position + localPosition; }
        set { localPosition = parent == null ? value : value - parent.position; }
    }

    public int childCount { get { return children.Count; } }

    public Transform GetChild(int index)
    {
        return children[index];
    }

    public int GetSiblingIndex()
    {
        return parent == null ? 0 : parent.children.IndexOf(this);
    }

    public IEnumerator GetEnumerator()
    {
        return children.ToList().GetEnumerator();
    }
}

public class RectTransform : Transform
{
    public Vector2 anchoredPosition;
}

public class Behaviour : Component
{
    bool isEnabled = true;

    public bool enabled
    {
        get { return isEnabled; }
        set
        {
            if (isEnabled == value)
                return;
            isEnabled = value;
            if (this is MonoBehaviour b && gameObject.activeInHierarchy && b.awoken)
                Engine.Switch(b, value);
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started, on;

    public void Invoke(string methodName, float time)
    {
        InvokeRepeating(methodName, time, 0.0f);
    }

    public void InvokeRepeating(string methodName, float time, float repeatRate)
    {
        Engine.invokes.Add(new Engine.Call { Owner = this, Method = methodName, Time = Time.time + time, Rate = repeatRate });
    }

    public void CancelInvoke(string methodName)
    {
        Engine.invokes.RemoveAll(c => c.Owner == this && c.Method == methodName);
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var c = new Coroutine { Owner = this, Routine = routine };
        Engine.routines.Add(c);
        Engine.Step(c);
        return c;
    }

    public Coroutine StartCoroutine(string methodName, object value)
    {
        // Here the method is always invoked with value as its only argument, so a parameterless
        // one throws; in Unity value is optional and parameterless methods start by name too.
        var c = StartCoroutine((IEnumerator)Engine.Find(GetType(), methodName).Invoke(this, new[] { value }));
        c.Name = methodName;
        return c;
    }

    //* As in Unity, only the coroutines started by name stop by name.
    public void StopCoroutine(string methodName)
    {
        Engine.routines.RemoveAll(c => c.Owner == this && c.Name == methodName);
    }

    public static void print(object message)
    {
        Debug.Log(message);
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new()
    {
        return new T();
    }
}

public class Coroutine
{
    internal MonoBehaviour Owner;
    internal IEnumerator Routine;
    internal string Name;
    internal float Until;
    internal int Frame;
}

public class WaitForSeconds
{
    internal float Seconds;

    public WaitForSeconds(float seconds)
    {
        Seconds = seconds;
    }
}

public class WaitUntil
{
    internal Func<bool> Predicate;

    public WaitUntil(Func<bool> predicate)
    {
        Predicate = predicate;
    }
}

public class WaitForFixedUpdate
{
}

//* The player loop: builds scenes and prefab copies, runs frames.
public static class Engine
{
    internal class Call
    {
        public MonoBehaviour Owner;
        public string Method;
        public float Time, Rate;
    }

    internal static List<GameObject> objects = new List<GameObject>();
    internal static List<GameObject> built = new List<GameObject>();
    internal static List<Call> invokes = new List<Call>();
    internal static List<Coroutine> routines = new List<Coroutine>();
    internal static List<(Object, float)> destroys = new List<(Object, float)>();
    internal static int building;
    internal static string buildingScene;
    static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    public static IEnumerable<GameObject> Objects { get { return objects.ToList(); } }

    //* Builds objects with their fields set first; then Awake and OnEnable run in creation order.
    public static void Build(string scene, Action build)
    {
        var outer = buildingScene;
        buildingScene = scene;
        building++;
        build();
        building--;
        buildingScene = outer;
        if (building > 0)
            return;
        var list = built.ToList();
        built.Clear();
        foreach (var go in list)
            if (go.activeInHierarchy)
                Enable(go, false);
    }

    //* A UI prefab: kept out of every scene, each copy made by its builder.
    public static GameObject Prefab(string name, Action<GameObject> build)
    {
        var go = new GameObject(name, typeof(RectTransform));
        objects.Remove(go);
        built.Remove(go);
        go.builder = build;
        return go;
    }

    internal static GameObject Instantiate(GameObject prefab, Transform parent)
    {
        GameObject copy = null;
        Build(parent.gameObject.scene, () =>
        {
            copy = new GameObject(prefab.name + "(Clone)", prefab.transform.GetType());
            copy.transform.SetParent(parent);
            prefab.builder(copy);
        });
        return copy;
    }

    internal static MethodInfo Find(Type type, string name)
    {
        if (methods.TryGetValue((type, name), out var m))
            return m;
        for (var t = type; t != null && m == null; t = t.BaseType)
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
        return methods[(type, name)] = m;
    }

    internal static void Send(MonoBehaviour b, string message, params object[] args)
    {
        var m = Find(b.GetType(), message);
        if (m != null && m.GetParameters().Length == args.Length)
            m.Invoke(b, args);
    }

    internal static void Enable(GameObject go, bool children = true)
    {
        foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && go.activeInHierarchy)
                Switch(b, true);
        }
        if (children)
            foreach (var c in go.transform.children.ToList())
                if (c.gameObject.active)
                    Enable(c.gameObject);
    }

    internal static void Disable(GameObject go)
    {
        foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
            Switch(b, false);
        foreach (var c in go.transform.children.ToList())
            if (c.gameObject.active)
                Disable(c.gameObject);
    }

    //* OnEnable and OnDisable alternate, once for each change.
    internal static void Switch(MonoBehaviour b, bool on)
    {
        if (b.on == on)
            return;
        b.on = on;
        Send(b, on ? "OnEnable" : "OnDisable");
    }

    static IEnumerable<MonoBehaviour> Running()
    {
        return objects.ToList().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>().ToList());
    }

    //* A frame: pending Starts, Updates, due Invokes, coroutines, animators, then destroys.
    public static void Frame()
    {
        Time.frameCount++;
        Time.time += Time.deltaTime;
        foreach (var b in Running().Where(b => b.enabled && !b.started).ToList())
        {
            b.started = true;
            Send(b, "Start");
        }
        // Only Start and Update are sent each frame; Unity's FixedUpdate and LateUpdate never run
        // here.
        foreach (var b in Running().Where(b => b.enabled && b.started))
            if (!b.destroyed && b.gameObject.activeInHierarchy)
                Send(b, "Update");
        foreach (var c in invokes.Where(c => c.Time <= Time.time).ToList())
        {
            invokes.Remove(c);
            if (c.Owner.destroyed)
                continue;
            if (c.Rate > 0)
            {
                c.Time += c.Rate;
                invokes.Add(c);
            }
            Find(c.Owner.GetType(), c.Method).Invoke(c.Owner, null);
        }
        foreach (var c in routines.ToList())
        {
            if (c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy)
                routines.Remove(c);
            else if (c.Frame < Time.frameCount && Time.time >= c.Until && (!(c.Routine.Current is WaitUntil w) || w.Predicate()))
                Step(c);
        }
        foreach (var o in objects.ToList().Where(o => o.activeInHierarchy))
            foreach (var a in o.GetComponents<Animator>())
                a.Tick();
        foreach (var d in destroys.Where(d => d.Item2 <= Time.time).ToList())
        {
            destroys.Remove(d);
            DestroyNow(d.Item1);
        }
        Input.Clear();
    }

    internal static void Step(Coroutine c)
    {
        if (!routines.Contains(c))
            return;
        c.Frame = Time.frameCount;
        if (!c.Routine.MoveNext())
        {
            routines.Remove(c);
            return;
        }
        // Only WaitForSeconds and WaitUntil hold a coroutine back; anything else yielded, a nested
        // Coroutine included, resumes it on the next frame, whereas Unity waits for a yielded
        // coroutine to finish.
        if (c.Routine.Current is WaitForSeconds s)
            c.Until = Time.time + s.Seconds;
    }

    internal static void DestroyNow(Object obj)
    {
        if (obj is null || obj.destroyed)
            return;
        if (obj is GameObject go)
        {
            if (go.activeInHierarchy)
                Disable(go);
            foreach (var c in go.transform.children.ToList())
                DestroyNow(c.gameObject);
            foreach (var c in go.components.ToList())
                DestroyNow(c);
            go.transform.SetParent(null);
            go.destroyed = true;
            objects.Remove(go);
            return;
        }
        var comp = (Component)obj;
        if (comp is MonoBehaviour b && b.awoken)
        {
            Switch(b, false);
            Send(b, "OnDestroy");
        }
        comp.destroyed = true;
    }

    internal static void Unload(string scene)
    {
        foreach (var go in objects.Where(o => o.scene == scene && o.transform.parent == null).ToList())
            Object.Destroy(go);
    }

    //* Application.Quit: OnApplicationQuit everywhere, then every object is destroyed.
    internal static void Quit()
    {
        foreach (var b in Running().Where(b => b.awoken))
            Send(b, "OnApplicationQuit");
        DestroyAll();
    }

    internal static void DestroyAll()
    {
        foreach (var go in objects.Where(o => o.transform.parent == null).ToList())
            DestroyNow(go);
        invokes.Clear();
        routines.Clear();
        destroys.Clear();
    }
}

public static class Time
{
    /// <summary>
    /// A fixed step: each Frame advances time by exactly this amount, however long it took; Unity
    /// measures the real elapsed time of each frame.
    /// </summary>
    public static float deltaTime = 1.0f / 30.0f;
    public static float fixedDeltaTime = 0.02f;
    public static float time;
    public static int frameCount;
}

public static class Input
{
    public static Vector3 mousePosition;
    static KeyCode keyDown;
    static bool mouseDown;

    //* Set by the player loop for one frame.
    public static void Press(KeyCode key, bool mouse, Vector3 position)
    {
        keyDown = key;
        mouseDown = mouse;
        mousePosition = position;
    }

    internal static void Clear()
    {
        keyDown = KeyCode.None;
        mouseDown = false;
        Physics.Target = null;
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return key != KeyCode.None && keyDown == key;
    }

    /// <summary>
    /// Only the left button (0) can be pressed here; Unity also reports the right and middle
    /// buttons.
    /// </summary>
    public static bool GetMouseButtonDown(int button)
    {
        return button == 0 && mouseDown;
    }
}

public struct Ray
{
}

public struct RaycastHit
{
    public Transform transform;
}

public static class Physics
{
    //* The 3D object that the typed click named, for this frame.
    public static GameObject Target;

    /// <summary>
    /// The ray is ignored and nothing is cast: the hit is the Target set for this frame if it is
    /// active, where Unity tests the ray against colliders.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hit)
    {
        hit = new RaycastHit { transform = Target != null && Target.activeInHierarchy ? Target.transform : null };
        return hit.transform != null;
    }
}

public class Camera : Behaviour
{
    public float aspect = 1.0f;

    public static Camera main
    {
        get { return Engine.Objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
    }

    public Ray ScreenPointToRay(Vector3 position)
    {
        // Always an empty ray here, since Raycast ignores it.
        return new Ray();
    }
}

public interface ICanvasRaycastFilter
{
    bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
}

//* Animation: states added by the scene; at a state's end its move, events and exits apply.
public struct AnimatorStateInfo
{
}

public class StateMachineBehaviour : ScriptableObject
{
    public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}

public class Animator : Behaviour
{
    class State
    {
        public string Name, Event;
        public float Length;
        public Transform Mover;
        public Vector3 Move;
        public object[] EventArgs;
        public StateMachineBehaviour[] Behaviours;
    }

    List<State> states = new List<State>();
    State playing;
    float elapsed;

    public void AddState(string name, float length, Transform mover, Vector3 move, string animationEvent, object[] eventArgs, params StateMachineBehaviour[] behaviours)
    {
        states.Add(new State { Name = name, Length = length, Mover = mover, Move = move, Event = animationEvent, EventArgs = eventArgs ?? new object[0], Behaviours = behaviours });
    }

    public void Play(string stateName)
    {
        if (!enabled)
            return;
        playing = states.FirstOrDefault(s => s.Name == stateName);
        elapsed = 0.0f;
    }

    /// <summary>
    /// A state runs once and stops at its end, where its move, event and exit behaviours all apply
    /// together; Unity samples clips every frame and fires each animation event at its own time.
    /// </summary>
    internal void Tick()
    {
        if (playing == null || !enabled)
            return;
        elapsed += Time.deltaTime;
        if (elapsed < playing.Length)
            return;
        var s = playing;
        playing = null;
        if (s.Mover != null)
            s.Mover.localPosition += s.Move;
        if (s.Event != null)
            foreach (var b in gameObject.GetComponents<MonoBehaviour>())
                Engine.Send(b, s.Event, s.EventArgs);
        foreach (var b in s.Behaviours)
            b.OnStateExit(this, new AnimatorStateInfo(), 0);
    }
}

//* Audio, art and materials: blank placeholders.
public class AudioClip : Object
{
    public float length;

    public AudioClip(string name, float length)
    {
        this.name = name;
        this.length = length;
    }
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    float playingUntil;

    /// <summary>
    /// Only PlayOneShot makes this true, for the clip's length; this stub has no Play, which
    /// Unity's AudioSource also offers.
    /// </summary>
    public bool isPlaying { get { return Time.time < playingUntil; } }

    public void PlayOneShot(AudioClip oneShot)
    {
        playingUntil = Time.time + oneShot.length;
    }
}

public static class AudioListener
{
    public static float volume = 1.0f;
}

public class Sprite : Object
{
    public Sprite(string name)
    {
        this.name = name;
    }
}

public class Material
{
    Dictionary<string, float> floats = new Dictionary<string, float>();

    public void SetFloat(string name, float value)
    {
        floats[name] = value;
    }
}

public class MeshRenderer : Component
{
    public Material material = new Material();
}

//* The platform: the Windows desktop player this game is built for.
public static class Application
{
    public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
    public static bool HasQuit;

    /// <summary>
    /// The process keeps running after this, with HasQuit set; in a Unity player Quit ends the
    /// application, and in the editor it does nothing.
    /// </summary>
    public static void Quit()
    {
        HasQuit = true;
        Engine.Quit();
    }

    public static void OpenURL(string url)
    {
        // Only prints the address; Unity opens it in the system's browser.
        Console.WriteLine("OpenURL " + url);
    }
}

public static class SystemInfo
{
    public static string deviceUniqueIdentifier
    {
        get
        {
            var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(id))).ToLower();
        }
    }
}

//* Kept in playerprefs.json in the working folder.
public static class PlayerPrefs
{
    static Dictionary<string, string> Load()
    {
        return File.Exists("playerprefs.json") ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText("playerprefs.json")) : new Dictionary<string, string>();
    }

    public static string GetString(string key, string defaultValue)
    {
        return Load().TryGetValue(key, out var v) ? v : defaultValue;
    }

    /// <summary>
    /// Written to the file at once, and every read loads the file again; Unity keeps prefs in
    /// memory and writes them on Save or quit, in the registry on Windows.
    /// </summary>
    public static void SetString(string key, string value)
    {
        var prefs = Load();
        prefs[key] = value;
        File.WriteAllText("playerprefs.json", JsonSerializer.Serialize(prefs));
    }
}

public static class Debug
{
    public static void Log(object message)
    {
        Console.Error.WriteLine(message);
    }

    public static void LogError(object message)
    {
        Console.Error.WriteLine(message);
    }
}

public static class Random
{
    static System.Random random = new System.Random();

    public static int Range(int min, int max)
    {
        return random.Next(min, max);
    }

    public static float Range(float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }
}

public struct Vector2
{
    public float x, y;
    public static Vector2 zero = new Vector2(0, 0);
    public static Vector2 right = new Vector2(1, 0);

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}

public struct Vector3
{
    public float x, y, z;
    public static Vector3 zero = new Vector3(0, 0, 0);

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
}

public struct Color
{
    public float r, g, b, a;
    public static Color red = new Color(1, 0, 0);
    public static Color blue = new Color(0, 0, 1);

    public Color(float r, float g, float b, float a = 1.0f)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}

//* Inspector attributes: no effect here.
public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
public class HideInInspector : Attribute { }
public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
