// Stand-in for Unity's UI, events, event system and scene manager (UnityEngine.UI,
// UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.SceneManagement).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var l in listeners.ToArray())
                l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var l in listeners.ToArray())
                l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        //* The start registers each scene's builder under its name.
        public static void Register(string sceneName, Action build)
        {
            scenes[sceneName] = build;
        }

        /// <summary>
        /// The mode is ignored and nothing is returned, unlike Unity, whose LoadSceneAsync returns
        /// an AsyncOperation and, for Single, unloads the other scenes.
        /// </summary>
        public static void LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Engine.Build(sceneName, scenes[sceneName]);
        }

        public static void UnloadSceneAsync(string sceneName)
        {
            Engine.Unload(sceneName);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color;
        public float fillAmount;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        /// <summary>
        /// onClick starts null here, unlike Unity, where a Button always has an event object, so
        /// listeners can be added only after one is assigned.
        /// </summary>
        public UnityEvent onClick;
    }

    //* A control whose value change is told to its listeners.
    public class ValueControl<T> : MonoBehaviour
    {
        protected T current;
        public UnityEvent<T> onValueChanged;

        protected void Change(T value)
        {
            if (Equals(current, value))
                return;
            current = value;
            onValueChanged.Invoke(value);
        }
    }

    public class Toggle : ValueControl<bool>
    {
        public bool isOn
        {
            get { return current; }
            set { Change(value); }
        }
    }

    public class InputField : ValueControl<string>
    {
        public string text
        {
            get { return current ?? ""; }
            set { Change(value); }
        }
    }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }
        }

        List<OptionData> optionList = new List<OptionData>();
        int index;
        public Text captionText;
        public UnityEvent<int> onValueChanged;

        public List<OptionData> options
        {
            get { return optionList; }
            set
            {
                optionList = value;
                Refresh();
            }
        }

        public int value
        {
            get { return index; }
            set
            {
                // Here the value is not clamped to the option indexes, unlike Unity's Dropdown.
                if (index == value)
                    return;
                index = value;
                Refresh();
                onValueChanged.Invoke(value);
            }
        }

        void Refresh()
        {
            if (captionText != null && index < optionList.Count)
                captionText.text = optionList[index].text;
        }
    }
}
