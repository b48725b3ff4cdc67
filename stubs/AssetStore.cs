// Stand-ins for the asset-store packages the scripts use: TextMesh Pro (TMPro), the Ricimi UI kit,
// Beautiful Dissolves and the camera path tool (CPC_CameraPath).
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";

        //* Links of <link="id">…</link>, placed by their characters in the text without tags.
        public TMP_TextInfo textInfo
        {
            // In this stub only linkInfo is filled, and it is recomputed on every get. TextMesh
            // Pro's textInfo also holds character, word and line data, filled when the text mesh
            // is generated.
            get
            {
                var links = new List<TMP_LinkInfo>();
                int visible = 0, last = 0;
                foreach (Match m in Regex.Matches(text, "<[^>]*>"))
                {
                    visible += m.Index - last;
                    last = m.Index + m.Length;
                    if (m.Value.StartsWith("<link=\""))
                        links.Add(new TMP_LinkInfo { Id = m.Value.Substring(7, m.Value.Length - 9), First = visible });
                    else if (m.Value == "</link>")
                        links[links.Count - 1].Length = visible - links[links.Count - 1].First;
                }
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
    }

    public class TMP_LinkInfo
    {
        internal string Id;
        internal int First, Length;

        public string GetLinkID()
        {
            return Id;
        }
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }

    public static class TMP_TextUtilities
    {
        //* A plain layout: one line, one unit a character, from the text's position.
        public static int FindIntersectingLink(TextMeshProUGUI text, Vector3 position, Camera camera)
        {
            // The camera argument is ignored here; TextMesh Pro uses it to map the position onto
            // the text.
            var index = (int)System.Math.Floor(position.x - text.transform.position.x);
            var links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; ++i)
                if (index >= links[i].First && index < links[i].First + links[i].Length)
                    return i;
            return -1;
        }
    }
}

namespace Ricimi
{
    public class AnimatedButton : UnityEngine.UI.Button
    {
        public bool Interactable
        {
            get { return interactable; }
            set { interactable = value; }
        }
    }

    public class Popup : MonoBehaviour
    {
        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}

namespace BeautifulDissolves
{
    public class Dissolve : MonoBehaviour
    {
        public float DissolveTime = 0.5f;
        public UnityEvent OnDissolveFinish;

        public void TriggerDissolve()
        {
            StartCoroutine(Routine_Dissolve());
        }

        IEnumerator Routine_Dissolve()
        {
            var material = GetComponent<MeshRenderer>().material;
            for (var t = 0.0f; t < DissolveTime; t += Time.deltaTime)
            {
                material.SetFloat("_DissolveAmount", t / DissolveTime);
                yield return null;
            }
            material.SetFloat("_DissolveAmount", 1.0f);
            OnDissolveFinish.Invoke();
        }
    }
}

public class CPC_CameraPath : MonoBehaviour
{
    public Camera selectedCamera;
    public Vector3[] points;

    public void PlayPath(float time)
    {
        StartCoroutine(Routine_PlayPath(time));
    }

    IEnumerator Routine_PlayPath(float time)
    {
        for (var t = 0.0f; t < time; t += Time.deltaTime)
        {
            var s = t / time * (points.Length - 1);
            var i = (int)s;
            selectedCamera.transform.position = points[i] + (points[i + 1] - points[i]) * (s - i);
            yield return null;
        }
        selectedCamera.transform.position = points[points.Length - 1];
    }
}
