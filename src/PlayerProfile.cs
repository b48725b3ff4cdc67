/*
 * Serializable player record (name, country, wins, losses, ready flag) plus the key strings its
 * fields are stored under and a colour lookup.
 */
using UnityEngine;

[System.Serializable]
public class PlayerProfile
{
    public string Name;
    public string Country = "AM";
    public int Win;
    public int Lose;
    public bool Ready;

    public const string PLAYFAB_ID = "PlayfabId";
    public const string PLAYER_NAME = "Name";
    public const string PLAYER_COUNTRY = "Country";
    public const string PLAYER_WIN = "Win";
    public const string PLAYER_LOSE = "Lose";
    public const string PLAYER_READY = "IsPlayerReady";
    public const string PLAYER_LOADED_LEVEL = "PlayerLoadedLevel";

    /// <summary>
    /// Maps 0 to red and 1 to blue; any other value falls back to red.
    /// </summary>
    public static Color GetColor(int colorChoice) {
        switch (colorChoice)
        {
            case 0: return Color.red;
            case 1: return Color.blue;
            default: return Color.red;
        }
    }
}
