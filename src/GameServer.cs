/*
 * Process-wide static store for the signed-in player's PlayFab id, credentials, own and opponent
 * profiles and inbox items, with a helper that saves the player's own profile to PlayFab.
 */
using System.Collections.Generic;

public static class GameServer
{
    //* Static Properties
    public static string TitleID = "YOUR_PLAYFAB_TITLE_ID";
    public static string MyPlayfabID;
    public static string PlayerName;
    public static string PlayerPassword;
    public static PlayerProfile Profile = new PlayerProfile();
    public static PlayerProfile OpponentProfile = new PlayerProfile();
    public static Dictionary<string, string> InboxItemsList = new Dictionary<string, string>();

    //* Save User data to playfab server.
    public static void SetUserData()
    {
        // Win and Lose are stored as strings; Public permission lets other players read this data.
        PlayFab.ClientModels.UpdateUserDataRequest updateRequest = new PlayFab.ClientModels.UpdateUserDataRequest
        {
            Data = new Dictionary<string, string>
            {
                {"Name", Profile.Name},
                {"Win", Profile.Win.ToString()},
                {"Lose", Profile.Lose.ToString()},
                {"Country", Profile.Country}
            },
            Permission = PlayFab.ClientModels.UserDataPermission.Public
        };
        // A failed save is reported, not retried.
        PlayFab.PlayFabClientAPI.UpdateUserData(updateRequest, (result) => { }, (error) =>
        {
            UnityEngine.Debug.LogError("Error on set user data : " + error.GenerateErrorReport());
        });
    }
}
