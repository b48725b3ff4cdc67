/*
 * Shows the win and loss totals passed in on a match-result popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePopup : MonoBehaviour
{
    public Text WinCount;
    public Text LoseCount;

    public void UpdateWinCount(int cnt)
    {
        WinCount.text = cnt.ToString();
    }

    public void UpdateLoseCount(int cnt)
    {
        LoseCount.text = cnt.ToString();
    }
}
