/*
 * Shows one player's flag, name and remaining-move count, and hands the turn to the other colour
 * once that count reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInspector : MonoBehaviour
{
    public PieceType PlayerID;
    public int MoveCount;
    public Image CountryFlag;
    public Text PlayerName;
    public Text RemainCount;

    public void Initialize() {
        UpdatePlayerName("");
        UpdateRemainCount(5);
    }

    public void DecreaseMoveCount()
    {
        MoveCount--;
        UpdateRemainCount(MoveCount);
        // The turn passes exactly when the count reaches zero, so a player starting at 5 gets five
        // moves.
        if (MoveCount == 0)
        {
            // Switch To Other Player
            GameManager.instance.SwitchPlayer((PlayerID == PieceType.Red ? PieceType.Blue : PieceType.Red));
        }
    }

    public void UpdateCountryFlag(Sprite s) { CountryFlag.sprite = s; }
    public void UpdatePlayerName(string s) { PlayerName.text = s; }
    /// <summary>
    /// Also writes MoveCount, so setting the label resets the counter; Initialize uses this to
    /// start at 5.
    /// </summary>
    public void UpdateRemainCount(int cnt) { RemainCount.text = cnt.ToString() ; MoveCount = cnt; }

    // Start is called before the first frame update
    public void Start()
    {
        Initialize();
    }
}
