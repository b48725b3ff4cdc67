/*
 * One challenge entry in the inbox: it shows the challenger's name, forwards accept or decline
 * with the stored id to PhotonLogin, and closes with an animation.
 */
using UnityEngine;
using TMPro;

public class InboxItem : MonoBehaviour
{
    public string OpponentId;
    public string OpponentName;
    public TextMeshProUGUI PlayerName;

    public void UpdatePlayerName(string id, string name)
    {
        OpponentId = id;
        OpponentName = name;
        PlayerName.text = name;
    }

    public void AcceptChallenge(bool bValue)
    {
        PhotonLogin.instance.AcceptChallenge(bValue, OpponentId);
    }

    public void Close()
    {
        GetComponent<Animator>().Play("PopupClose");
        // The delay lets the PopupClose animation play before the object is destroyed.
        Destroy(gameObject, 1.2f);
    }
}
