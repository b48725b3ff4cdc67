/*
 * Displays one chat-list player row with a name, a flag sprite and an online or offline marker,
 * and reports clicks through a static delegate shared by every row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatPlayerItem : MonoBehaviour
{
    public GameObject OfflineObj;
    public GameObject OnlineObj;
    public Image Country;
    public TextMeshProUGUI Name;

    public delegate void ChatPlayerItemEvent();

    //* Static Events
    public static ChatPlayerItemEvent OnClickItem;

    public void UpdateName(string sName)
    {
        Name.text = sName;
    }

    public void UpdateCountry(Sprite sSprite)
    {
        Country.sprite = sSprite;
    }

    public void UpdateStatus(bool bOnline)
    {
        OfflineObj.SetActive(!bOnline);
        OnlineObj.SetActive(bOnline);
    }

    public void OnSelectPlayer()
    {
        // The delegate carries no arguments, so the clicked row is not passed to listeners.
        OnClickItem();
    }
}
