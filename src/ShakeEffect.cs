/*
 * Jitters a UI element sideways around its starting anchored position for ShakeTime seconds after
 * Shake, firing OnStart at the beginning and OnEnd once it snaps back.
 */
using UnityEngine;

public class ShakeEffect : MonoBehaviour
{
    public float ShakeTime = 2.0f;
    public float ShakeAmount = 5.0f;
    public bool Enable;

    private float ElapsedTime;
    private RectTransform rt;
    private Vector2 originalPosition;

    public UnityEngine.Events.UnityEvent OnStart;
    public UnityEngine.Events.UnityEvent OnEnd;

    // Start is called before the first frame update
    void Start()
    {
        rt = GetComponent<RectTransform>();
        originalPosition = rt.anchoredPosition;
    }

    public void Shake()
    {
        Enable = true;
        OnStart.Invoke();
    }

    // Update is called once per frame
    void Update()
    {
        if (!Enable)
            return;
        ElapsedTime += Time.deltaTime;
        // A fresh random offset is picked each frame; with ShakeAmount 5 the element lands
        // anywhere within 5 units left or right.
        rt.anchoredPosition = originalPosition + Vector2.right * Random.Range(-ShakeAmount, ShakeAmount);
        if (ElapsedTime >= ShakeTime)
        {
            ElapsedTime = 0;
            rt.anchoredPosition = originalPosition;
            Enable = false;
            OnEnd.Invoke();
        }
    }
}
