// Stand-in for the PlayFab SDK (PlayFab, PlayFab.ClientModels, PlayFab.AdminModels): accounts, user
// data, title data and players, kept in the shared server state. The licence keys' internal data
// always refuses: it answers no data and keeps nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.AdminModels;
using PlayFab.ClientModels;
using Stubs;

namespace PlayFab
{
    /// <summary>
    /// An exception in this stub, with one message per field; the SDK's PlayFabError is a plain
    /// class whose ErrorDetails map each field to a list of messages.
    /// </summary>
    public class PlayFabError : Exception
    {
        internal string Call;
        Dictionary<string, string> details;

        public PlayFabError(string message, Dictionary<string, string> details = null) : base(message)
        {
            this.details = details ?? new Dictionary<string, string>();
        }

        public string GenerateErrorReport()
        {
            return Call + ": " + Message + string.Concat(details.Select(d => "\n" + d.Key + ": " + d.Value));
        }
    }

    public class EmptyResult
    {
    }

    public static class PlayFabSettings
    {
        /// <summary>
        /// Never checked by this stub; the SDK's login and registration calls fail while no TitleId
        /// is set.
        /// </summary>
        public static string TitleId;
    }

    public static class PlayFabClientAPI
    {
        internal static string SignedIn;

        //* Runs the call on the shared state now; its answer comes on a later frame.
        internal static void Call<T>(string call, Action<T> resultCallback, Action<PlayFabError> errorCallback, Func<State, T> work)
        {
            try
            {
                var result = Server.Use(work);
                Server.Reply(() => resultCallback(result));
            }
            catch (PlayFabError e)
            {
                e.Call = call;
                Server.Reply(() => errorCallback(e));
            }
        }

        static Account Me(State s)
        {
            return s.Accounts.Find(a => a.Id == SignedIn) ?? throw new PlayFabError("Must be logged in to call this method");
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("RegisterPlayFabUser", resultCallback, errorCallback, s =>
            {
                var details = new Dictionary<string, string>();
                if (string.IsNullOrEmpty(request.Username))
                    details["Username"] = "The Username field is required.";
                else if (s.Accounts.Any(a => a.Name == request.Username))
                    details["Username"] = "User name already exists.";
                if (string.IsNullOrEmpty(request.Email) || !request.Email.Contains("@"))
                    details["Email"] = "Email address is not valid.";
                else if (s.Accounts.Any(a => a.Email == request.Email))
                    details["Email"] = "Email address already exists.";
                // Only the lower bound is checked here; PlayFab also refuses passwords longer than
                // 100 characters, as the message says.
                if (request.Password == null || request.Password.Length < 6)
                    details["Password"] = "Password must be between 6 and 100 characters.";
                if (details.Count > 0)
                    throw new PlayFabError("Invalid input parameters", details);
                var account = new Account { Id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper(), Name = request.Username, Password = request.Password, Email = request.Email, DisplayName = request.DisplayName };
                s.Accounts.Add(account);
                SignedIn = account.Id;
                return new RegisterPlayFabUserResult { PlayFabId = account.Id };
            });
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("LoginWithPlayFab", resultCallback, errorCallback, s =>
            {
                var account = s.Accounts.Find(a => a.Name == request.Username && a.Password == request.Password) ?? throw new PlayFabError("Invalid username or password");
                SignedIn = account.Id;
                return new LoginResult { PlayFabId = account.Id };
            });
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetPhotonAuthenticationToken", resultCallback, errorCallback, s =>
            {
                var account = Me(s);
                account.Token = Guid.NewGuid().ToString("N");
                return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = account.Token };
            });
        }

        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // No email is sent; this only checks that some account has the address, whereas
            // PlayFab mails a recovery link.
            Call("SendAccountRecoveryEmail", resultCallback, errorCallback, s =>
            {
                if (string.IsNullOrEmpty(request.Email) || !s.Accounts.Any(a => a.Email == request.Email))
                    throw new PlayFabError("Email address not found");
                return new EmptyResult();
            });
        }

        public static void GetUserData(ClientModels.GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetUserData", resultCallback, errorCallback, s =>
            {
                // Any account's data can be read here, whatever permission it was saved with;
                // PlayFab returns only Public keys when another player's PlayFabId is given.
                var account = request.PlayFabId == null ? Me(s) : s.Accounts.Find(a => a.Id == request.PlayFabId) ?? throw new PlayFabError("User not found");
                var data = account.Data.Where(d => request.Keys == null || request.Keys.Contains(d.Key));
                return new GetUserDataResult { Data = data.ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value }) };
            });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("UpdateUserData", resultCallback, errorCallback, s =>
            {
                // The request's Permission is ignored; every key is stored alike.
                var account = Me(s);
                foreach (var d in request.Data)
                    account.Data[d.Key] = d.Value;
                return new EmptyResult();
            });
        }
    }

    /// <summary>
    /// Admin calls here need no developer key, unlike the SDK's admin API, which requires one set
    /// in PlayFabSettings.
    /// </summary>
    public static class PlayFabAdminAPI
    {
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabClientAPI.Call("GetTitleData", resultCallback, errorCallback, s =>
            {
                var label = request.OverrideLabel != null && s.Overrides.ContainsKey(request.OverrideLabel) ? s.Overrides[request.OverrideLabel] : new Dictionary<string, string>();
                var keys = request.Keys ?? s.TitleData.Keys.Concat(label.Keys).ToList();
                var data = new Dictionary<string, string>();
                foreach (var k in keys)
                    if (label.ContainsKey(k) || s.TitleData.ContainsKey(k))
                        data[k] = label.ContainsKey(k) ? label[k] : s.TitleData[k];
                return new GetTitleDataResult { Data = data };
            });
        }

        public static void SetTitleData(SetTitleDataRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabClientAPI.Call("SetTitleData", resultCallback, errorCallback, s =>
            {
                s.TitleData[request.Key] = request.Value;
                return new EmptyResult();
            });
        }

        public static void SetTitleDataAndOverrides(SetTitleDataAndOverridesRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabClientAPI.Call("SetTitleDataAndOverrides", resultCallback, errorCallback, s =>
            {
                if (!s.Overrides.ContainsKey(request.OverrideLabel))
                    s.Overrides[request.OverrideLabel] = new Dictionary<string, string>();
                foreach (var kv in request.KeyValues)
                    s.Overrides[request.OverrideLabel][kv.Key] = kv.Value;
                return new EmptyResult();
            });
        }

        //* The licence server: it knows no key and keeps none.
        public static void GetTitleInternalData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabClientAPI.Call("GetTitleInternalData", resultCallback, errorCallback, s => new GetTitleDataResult { Data = new Dictionary<string, string>() });
        }

        public static void SetTitleInternalData(SetTitleDataRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabClientAPI.Call("SetTitleInternalData", resultCallback, errorCallback, s => new EmptyResult());
        }

        public static void GetPlayersInSegment(GetPlayersInSegmentRequest request, Action<GetPlayersInSegmentResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // SegmentId is ignored and every account is listed at once; PlayFab returns only that
            // segment's players, in pages.
            PlayFabClientAPI.Call("GetPlayersInSegment", resultCallback, errorCallback, s => new GetPlayersInSegmentResult
            {
                ProfilesInSegment = s.Accounts.Count,
                PlayerProfiles = s.Accounts.Select(a => new PlayerProfile { PlayerId = a.Id }).ToList()
            });
        }
    }
}

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }

    public class RegisterPlayFabUserRequest
    {
        public string Email, Password, Username, DisplayName;
    }

    public class RegisterPlayFabUserResult
    {
        public string PlayFabId;
    }

    public class LoginWithPlayFabRequest
    {
        public string TitleId, Username, Password;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }

    public class GetPhotonAuthenticationTokenRequest
    {
        public string PhotonApplicationId;
    }

    public class GetPhotonAuthenticationTokenResult
    {
        public string PhotonCustomAuthenticationToken;
    }

    public class SendAccountRecoveryEmailRequest
    {
        public string Email, TitleId;
    }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class UserDataRecord
    {
        public string Value;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission Permission;
    }
}

namespace PlayFab.AdminModels
{
    public class GetTitleDataRequest
    {
        public List<string> Keys;
        public string OverrideLabel;
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;
    }

    public class SetTitleDataRequest
    {
        public string Key, Value;
    }

    public class TitleDataKeyValue
    {
        public string Key, Value;
    }

    public class SetTitleDataAndOverridesRequest
    {
        public List<TitleDataKeyValue> KeyValues;
        public string OverrideLabel;
    }

    public class GetPlayersInSegmentRequest
    {
        public string SegmentId;
    }

    public class PlayerProfile
    {
        public string PlayerId;
    }

    public class GetPlayersInSegmentResult
    {
        public int ProfilesInSegment;
        public List<PlayerProfile> PlayerProfiles;
    }
}
