/*
 * One row of a filtered player list: each Update method stores a field and shows it in its label,
 * the flag comes from LoginManager's country database, and a button sends a challenge chat message
 * to the row's player.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FilterPlayerEntry : MonoBehaviour
{
    public string PlayerID;
    public string Name;
    public string Country;
    public int Win;
    public int Lose;

    public GameObject Offline;

    //* Online
    public TextMeshProUGUI PlayerName;
    public TextMeshProUGUI PlayerWin;
    public TextMeshProUGUI PlayerLose;
    public Image PlayerCountry;

    //* Background Colors
    [Space(10)]
    public Color[] BackgroundColors;
    public Image BackgroundImage;

    public void SetOnline(bool bFlag)
    {
        Offline.SetActive(!bFlag);
    }

    public void SendChallengeRequest()
    {
        // The recipient gets challenge: followed by the local profile name.
        ChatManager.instance.SendMessage(PlayerID, "challenge:" + GameServer.Profile.Name);
    }

    public void UpdatePlayerName(string name)
    {
        Name = name;
        PlayerName.text = name;
    }

    public void UpdatePlayerWin(string value)
    {
        // value must be an integer string; int.Parse throws otherwise, before the label is
        // changed.
        Win = int.Parse(value);
        PlayerWin.text = value;
    }

    public void UpdatePlayerLose(string value)
    {
        Lose = int.Parse(value);
        PlayerLose.text = value;
    }

    public void UpdatePlayerCountry(string value)
    {
        Country = value;
        PlayerCountry.sprite = LoginManager.instance.CountryDatabase.GetCountrySprite(value);
    }

    public void UpdateBackgroundColor(int index)
    {
        // Row colors cycle through BackgroundColors by index.
        BackgroundImage.color = BackgroundColors[index % BackgroundColors.Length];
    }
}
