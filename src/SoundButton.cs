/*
 * Toggles the global volume between full and silent, and resyncs the on/off icons to the current
 * volume whenever enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundButton : MonoBehaviour
{
    public GameObject OnObject;
    public GameObject OffObject;
    public void SwitchSound() {
        bool sound = OnObject.activeSelf;
        OnObject.SetActive(!sound);
        OffObject.SetActive(sound);
        // Flips 1 to 0 and 0 to 1; a partial volume such as 0.3 becomes 0.7.
        AudioListener.volume = 1 - AudioListener.volume;
    }

    // Start is called before the first frame update
    public void Start()
    {

    }
    
     public void OnEnable()
    {
        bool sound = true;
        // Any volume above zero counts as on.
        if (AudioListener.volume > 0.0f)
        {
            sound = true;
        }
        else {
            sound = false;
        }
        OnObject.SetActive(sound);
        OffObject.SetActive(!sound);
    }
}
