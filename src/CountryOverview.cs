/*
 * Shows one country's flag with counts of known members and of those online. Status reports per
 * player id are kept in a dictionary, and nOnlineNumber changes only on a real offline-to-online
 * or online-to-offline transition, so repeated reports do not double-count. Clicking raises the
 * static OnClick with the code stored by UpdateCountryFlag.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CountryOverview : MonoBehaviour
{
    public delegate void CountryOverviewEvent(string code);
    public static CountryOverviewEvent OnClick;

    private Dictionary<string, bool> PlayersStatus = new Dictionary<string, bool>();

    public int playerCount
    {
        get
        {
            return PlayersStatus.Count;
        }
    }

    public int nOnlineNumber;
    private string CountryCode;

    public Image Country;
    public TextMeshProUGUI OnlineNumber;
    public TextMeshProUGUI MemberNumber;

    public void UpdateCountryFlag(string code)
    {
        CountryCode = code;
        Country.sprite = LoginManager.instance.CountryDatabase.GetCountrySprite(code);
    }

    public void UpdatePlayerById(string id, bool online)
    {
        if (!PlayersStatus.ContainsKey(id))
        {
            // A new id adds one member and, if online, one online player; the member label is
            // refreshed only for new ids.
            if (online)
                nOnlineNumber++;

            PlayersStatus.Add(id, online);

            //* Update Member count
            MemberNumber.text = PlayersStatus.Count.ToString();
        }
        else
        {
            // Example: an id reported online adds 1, reported online again adds nothing, then
            // reported offline subtracts 1.
            if (online && !PlayersStatus[id])
            {
                ++nOnlineNumber;
            }
            else if (!online && PlayersStatus[id])
            {
                --nOnlineNumber;
            }
            PlayersStatus[id] = online;
        }

        OnlineNumber.text = nOnlineNumber.ToString();
    }

    public void UpdateOverview()
    {
        OnlineNumber.text = nOnlineNumber.ToString();
        MemberNumber.text = PlayersStatus.Count.ToString();
    }

    public void ViewCountryPlayers()
    {
        OnClick(CountryCode);
    }
}
