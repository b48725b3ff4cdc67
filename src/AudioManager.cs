/*
 * Keeps one background-music player alive across scene loads: the first instance survives and
 * later copies destroy themselves. It plays clips at random without repeating the previous one,
 * then reschedules itself by name after each clip's length plus a pause.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioSource Background;
    public AudioClip[] BackgroundClips;
    private int CurrentIndex;

    [Range(0, 5f)]
    public float WaitUntilNextClip = 1f;
    public static AudioManager instance;

    public void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            PlayNextBackgroundClip();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void PlayNextBackgroundClip()
    {
        // With one clip the loop is skipped and index 0 repeats; with more, it redraws until the
        // index differs from the last one played.
        while (BackgroundClips.Length > 1)
        {
            int index = UnityEngine.Random.Range(0, BackgroundClips.Length);
            if (CurrentIndex != index)
            {
                CurrentIndex = index;
                break;
            }
        }

        Background.clip = BackgroundClips[CurrentIndex];
        Background.PlayOneShot(BackgroundClips[CurrentIndex]);
        Invoke("PlayNextBackgroundClip", Background.clip.length + WaitUntilNextClip);
    }

    public void EnableBackgroundAudio(bool bEnable)
    {
        Background.gameObject.SetActive(bEnable);
    }
}
