// Stand-in for the PlayFab client SDK: a local sign-in service whose accounts and user data live in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab.SharedModels;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown = 1,
        ConnectionError = 2,
        Success = 0,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        AccountBanned = 1002,
        InvalidUsernameOrPassword = 1003,
        InvalidEmailAddress = 1005,
        EmailAddressNotAvailable = 1006,
        InvalidUsername = 1007,
        InvalidPassword = 1008,
        UsernameNotAvailable = 1009,
        AccountAlreadyLinked = 1011,
        NotAuthenticated = 1074,
        NameNotAvailable = 1058,
        Profane = 1128,
        CloudScriptNotFound = 1339,
        NotImplemented = 1515,
        ServiceUnavailable = 1123
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public int HttpCode;
        public string HttpStatus;
        public object CustomData;

        public override string ToString() => GenerateErrorReport();

        public string GenerateErrorReport()
        {
            var sb = new StringBuilder();
            sb.Append(ApiEndpoint).Append(": ").Append(ErrorMessage ?? Error.ToString());
            if (ErrorDetails != null)
                foreach (var pair in ErrorDetails)
                    foreach (var msg in pair.Value)
                        sb.Append('\n').Append(pair.Key).Append(": ").Append(msg);
            return sb.ToString();
        }
    }

    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    /// <summary>The local service: accounts, display names and user data kept in one JSON file.</summary>
    internal static class LocalPlayFabService
    {
        internal class Account
        {
            public string PlayFabId;
            public string CustomId;
            public string SteamTicket;
            public string Username;
            public string Password;
            public string Email;
            public string DisplayName;
            public DateTime Created;
            public DateTime? LastLogin;
            public uint DataVersion;
            public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
            public List<ReportPlayerClientRequest> ReportsSent = new List<ReportPlayerClientRequest>();
        }

        internal class Store
        {
            public List<Account> Accounts = new List<Account>();
        }

        internal static Account LoggedIn;
        private static Store store;

        private static string FilePath => Path.Combine(UnityEngine.Application.persistentDataPath, "playfab_local_service.json");

        internal static Store Data
        {
            get
            {
                if (store != null) return store;
                try
                {
                    if (File.Exists(FilePath)) store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath));
                }
                catch (Exception e) { UnityEngine.Debug.LogWarning("PlayFab local data unreadable: " + e.Message); }
                return store ??= new Store();
            }
        }

        internal static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        internal static Account NewAccount()
        {
            var account = new Account { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), Created = DateTime.UtcNow };
            Data.Accounts.Add(account);
            return account;
        }

        internal static void Forget()
        {
            LoggedIn = null;
            store = null;
        }
    }

    public static class PlayFabClientAPI
    {
        private static void Reply<TResult>(TResult result, Action<TResult> resultCallback, object customData, PlayFabRequestCommon request)
            where TResult : PlayFabResultCommon
        {
            result.CustomData = customData;
            result.Request = request;
            UnityEngine.EngineLoop.Post(() => resultCallback?.Invoke(result));
        }

        private static void Fail(string api, PlayFabErrorCode code, string message, Action<PlayFabError> errorCallback, object customData,
            Dictionary<string, List<string>> details = null)
        {
            var error = new PlayFabError
            {
                ApiEndpoint = "/Client/" + api,
                Error = code,
                ErrorMessage = message,
                ErrorDetails = details,
                HttpCode = code == PlayFabErrorCode.NotAuthenticated ? 401 : code == PlayFabErrorCode.AccountNotFound ? 404 : 400,
                HttpStatus = code == PlayFabErrorCode.NotAuthenticated ? "Unauthorized" : code == PlayFabErrorCode.AccountNotFound ? "NotFound" : "BadRequest",
                CustomData = customData
            };
            UnityEngine.EngineLoop.Post(() => errorCallback?.Invoke(error));
        }

        private static bool CheckLoggedIn(string api, Action<PlayFabError> errorCallback, object customData)
        {
            if (LocalPlayFabService.LoggedIn != null) return true;
            Fail(api, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", errorCallback, customData);
            return false;
        }

        private static bool CheckTitle(string api, string titleId, Action<PlayFabError> errorCallback, object customData)
        {
            if (!string.IsNullOrEmpty(titleId ?? PlayFabSettings.TitleId)) return true;
            Fail(api, PlayFabErrorCode.InvalidParams, "Must have PlayFabSettings.TitleId set to call this method", errorCallback, customData);
            return false;
        }

        public static bool IsClientLoggedIn() => LocalPlayFabService.LoggedIn != null;

        private static LoginResult SignIn(LocalPlayFabService.Account account, bool created, GetPlayerCombinedInfoRequestParams info)
        {
            var previous = account.LastLogin;
            account.LastLogin = DateTime.UtcNow;
            LocalPlayFabService.LoggedIn = account;
            LocalPlayFabService.Save();
            var result = new LoginResult
            {
                PlayFabId = account.PlayFabId,
                SessionTicket = account.PlayFabId + "-" + Guid.NewGuid().ToString("N"),
                NewlyCreated = created,
                LastLoginTime = previous,
                EntityToken = new EntityTokenResponse
                {
                    Entity = new EntityKey { Id = account.PlayFabId, Type = "title_player_account" },
                    EntityToken = Guid.NewGuid().ToString("N"),
                    TokenExpiration = DateTime.UtcNow.AddHours(24)
                }
            };
            if (info != null)
            {
                // Only account info, user data, title data and virtual currency are filled in this
                // stub; GetPlayerStatistics and GetUserInventory are ignored, and the payload has
                // no fields for them.
                var payload = new GetPlayerCombinedInfoResultPayload();
                if (info.GetUserAccountInfo) payload.AccountInfo = AccountInfo(account);
                if (info.GetUserData)
                {
                    payload.UserData = SelectData(account, info.UserDataKeys);
                    payload.UserDataVersion = account.DataVersion;
                }
                // Title data and virtual currency always come back empty in this stub, while the
                // PlayFab service returns what the title and the player actually hold.
                if (info.GetTitleData) payload.TitleData = new Dictionary<string, string>();
                if (info.GetUserVirtualCurrency) payload.UserVirtualCurrency = new Dictionary<string, int>();
                result.InfoResultPayload = payload;
            }
            return result;
        }

        private static UserAccountInfo AccountInfo(LocalPlayFabService.Account account) => new UserAccountInfo
        {
            PlayFabId = account.PlayFabId,
            Created = account.Created,
            Username = account.Username,
            CustomIdInfo = account.CustomId == null ? null : new UserCustomIdInfo { CustomId = account.CustomId },
            SteamInfo = account.SteamTicket == null ? null : new UserSteamInfo(),
            PrivateInfo = new UserPrivateAccountInfo { Email = account.Email },
            TitleInfo = new UserTitleInfo { DisplayName = account.DisplayName, Created = account.Created, LastLogin = account.LastLogin, isBanned = false }
        };

        private static Dictionary<string, UserDataRecord> SelectData(LocalPlayFabService.Account account, List<string> keys)
        {
            var data = new Dictionary<string, UserDataRecord>();
            foreach (var pair in account.UserData)
                if (keys == null || keys.Count == 0 || keys.Contains(pair.Key))
                    data[pair.Key] = new UserDataRecord { Value = pair.Value.Value, LastUpdated = pair.Value.LastUpdated, Permission = pair.Value.Permission };
            return data;
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "LoginWithCustomID";
            if (!CheckTitle(api, request.TitleId, errorCallback, customData)) return;
            if (string.IsNullOrEmpty(request.CustomId))
            {
                Fail(api, PlayFabErrorCode.InvalidParams, "Invalid input parameters", errorCallback, customData,
                    new Dictionary<string, List<string>> { { "CustomId", new List<string> { "The CustomId field is required." } } });
                return;
            }
            var account = LocalPlayFabService.Data.Accounts.FirstOrDefault(a => a.CustomId == request.CustomId);
            var created = false;
            if (account == null)
            {
                if (request.CreateAccount == false)
                {
                    Fail(api, PlayFabErrorCode.AccountNotFound, "User not found", errorCallback, customData);
                    return;
                }
                account = LocalPlayFabService.NewAccount();
                account.CustomId = request.CustomId;
                created = true;
            }
            Reply(SignIn(account, created, request.InfoRequestParameters), resultCallback, customData, request);
        }

        public static void LoginWithSteam(LoginWithSteamRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "LoginWithSteam";
            if (!CheckTitle(api, request.TitleId, errorCallback, customData)) return;
            if (string.IsNullOrEmpty(request.SteamTicket))
            {
                Fail(api, PlayFabErrorCode.InvalidParams, "Invalid input parameters", errorCallback, customData,
                    new Dictionary<string, List<string>> { { "SteamTicket", new List<string> { "The SteamTicket field is required." } } });
                return;
            }
            // Accounts are matched by the exact ticket string in this stub, whereas PlayFab
            // validates the ticket with Steam and matches the Steam user it names; a different
            // ticket for the same player therefore finds no account here. An unset CreateAccount
            // also counts as false.
            var account = LocalPlayFabService.Data.Accounts.FirstOrDefault(a => a.SteamTicket == request.SteamTicket);
            var created = false;
            if (account == null)
            {
                if (request.CreateAccount != true)
                {
                    Fail(api, PlayFabErrorCode.AccountNotFound, "User not found", errorCallback, customData);
                    return;
                }
                account = LocalPlayFabService.NewAccount();
                account.SteamTicket = request.SteamTicket;
                created = true;
            }
            Reply(SignIn(account, created, request.InfoRequestParameters), resultCallback, customData, request);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "LoginWithPlayFab";
            if (!CheckTitle(api, request.TitleId, errorCallback, customData)) return;
            var account = LocalPlayFabService.Data.Accounts.FirstOrDefault(a =>
                a.Username != null && string.Equals(a.Username, request.Username, StringComparison.OrdinalIgnoreCase));
            if (account == null || account.Password != request.Password)
            {
                Fail(api, PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password", errorCallback, customData);
                return;
            }
            Reply(SignIn(account, false, request.InfoRequestParameters), resultCallback, customData, request);
        }

        private static Dictionary<string, List<string>> CheckCredentials(string username, string password, string email, out PlayFabErrorCode code)
        {
            code = PlayFabErrorCode.Success;
            if (string.IsNullOrEmpty(username) || username.Length < 3 || username.Length > 20 || !username.All(char.IsLetterOrDigit))
                code = PlayFabErrorCode.InvalidUsername;
            else if (string.IsNullOrEmpty(password) || password.Length < 6 || password.Length > 100)
                code = PlayFabErrorCode.InvalidPassword;
            else if (string.IsNullOrEmpty(email) || email.IndexOf('@') <= 0 || email.IndexOf('@') == email.Length - 1)
                code = PlayFabErrorCode.InvalidEmailAddress;
            else if (LocalPlayFabService.Data.Accounts.Any(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase)))
                code = PlayFabErrorCode.UsernameNotAvailable;
            else if (LocalPlayFabService.Data.Accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)))
                code = PlayFabErrorCode.EmailAddressNotAvailable;
            if (code == PlayFabErrorCode.InvalidUsername || code == PlayFabErrorCode.InvalidPassword || code == PlayFabErrorCode.InvalidEmailAddress)
            {
                var field = code == PlayFabErrorCode.InvalidUsername ? "Username" : code == PlayFabErrorCode.InvalidPassword ? "Password" : "Email";
                var details = new Dictionary<string, List<string>> { { field, new List<string> { field + " is not valid." } } };
                code = PlayFabErrorCode.InvalidParams;
                return details;
            }
            return null;
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "RegisterPlayFabUser";
            if (!CheckTitle(api, request.TitleId, errorCallback, customData)) return;
            // RequireBothUsernameAndEmail is ignored in this stub. Username, password and email
            // are always all checked, whereas in PlayFab a false flag lets the caller supply
            // either the username or the email.
            var details = CheckCredentials(request.Username, request.Password, request.Email, out var code);
            if (code != PlayFabErrorCode.Success)
            {
                Fail(api, code, code == PlayFabErrorCode.InvalidParams ? "Invalid input parameters" : code.ToString(), errorCallback, customData, details);
                return;
            }
            var account = LocalPlayFabService.NewAccount();
            account.Username = request.Username;
            account.Password = request.Password;
            account.Email = request.Email;
            account.DisplayName = request.DisplayName;
            var login = SignIn(account, true, null);
            Reply(new RegisterPlayFabUserResult { PlayFabId = account.PlayFabId, Username = account.Username, SessionTicket = login.SessionTicket, EntityToken = login.EntityToken },
                resultCallback, customData, request);
        }

        public static void AddUsernamePassword(AddUsernamePasswordRequest request, Action<AddUsernamePasswordResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "AddUsernamePassword";
            if (!CheckLoggedIn(api, errorCallback, customData)) return;
            var account = LocalPlayFabService.LoggedIn;
            if (account.Username != null)
            {
                Fail(api, PlayFabErrorCode.AccountAlreadyLinked, "This account already has a username and password", errorCallback, customData);
                return;
            }
            var details = CheckCredentials(request.Username, request.Password, request.Email, out var code);
            if (code != PlayFabErrorCode.Success)
            {
                Fail(api, code, code == PlayFabErrorCode.InvalidParams ? "Invalid input parameters" : code.ToString(), errorCallback, customData, details);
                return;
            }
            account.Username = request.Username;
            account.Password = request.Password;
            account.Email = request.Email;
            LocalPlayFabService.Save();
            Reply(new AddUsernamePasswordResult { Username = account.Username }, resultCallback, customData, request);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "UpdateUserTitleDisplayName";
            if (!CheckLoggedIn(api, errorCallback, customData)) return;
            var name = request.DisplayName;
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 25)
            {
                Fail(api, PlayFabErrorCode.InvalidParams, "Invalid input parameters", errorCallback, customData,
                    new Dictionary<string, List<string>> { { "DisplayName", new List<string> { "DisplayName must be between 3 and 25 characters." } } });
                return;
            }
            var account = LocalPlayFabService.LoggedIn;
            if (LocalPlayFabService.Data.Accounts.Any(a => a != account && a.PlayFabId != account.PlayFabId && a.DisplayName == name))
            {
                Fail(api, PlayFabErrorCode.NameNotAvailable, "Name not available", errorCallback, customData);
                return;
            }
            account.DisplayName = name;
            LocalPlayFabService.Save();
            Reply(new UpdateUserTitleDisplayNameResult { DisplayName = name }, resultCallback, customData, request);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "GetAccountInfo";
            if (!CheckLoggedIn(api, errorCallback, customData)) return;
            var account = LocalPlayFabService.LoggedIn;
            var accounts = LocalPlayFabService.Data.Accounts;
            if (!string.IsNullOrEmpty(request.PlayFabId)) account = accounts.FirstOrDefault(a => a.PlayFabId == request.PlayFabId);
            else if (!string.IsNullOrEmpty(request.Username)) account = accounts.FirstOrDefault(a => string.Equals(a.Username, request.Username, StringComparison.OrdinalIgnoreCase));
            else if (!string.IsNullOrEmpty(request.Email)) account = accounts.FirstOrDefault(a => string.Equals(a.Email, request.Email, StringComparison.OrdinalIgnoreCase));
            else if (!string.IsNullOrEmpty(request.TitleDisplayName)) account = accounts.FirstOrDefault(a => a.DisplayName == request.TitleDisplayName);
            if (account == null)
            {
                Fail(api, PlayFabErrorCode.AccountNotFound, "User not found", errorCallback, customData);
                return;
            }
            Reply(new GetAccountInfoResult { AccountInfo = AccountInfo(account) }, resultCallback, customData, request);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "GetUserData";
            if (!CheckLoggedIn(api, errorCallback, customData)) return;
            var account = string.IsNullOrEmpty(request.PlayFabId)
                ? LocalPlayFabService.LoggedIn
                : LocalPlayFabService.Data.Accounts.FirstOrDefault(a => a.PlayFabId == request.PlayFabId);
            if (account == null)
            {
                Fail(api, PlayFabErrorCode.AccountNotFound, "User not found", errorCallback, customData);
                return;
            }
            var data = SelectData(account, request.Keys);
            if (account != LocalPlayFabService.LoggedIn)
                foreach (var key in data.Where(p => p.Value.Permission != UserDataPermission.Public).Select(p => p.Key).ToList())
                    data.Remove(key);
            Reply(new GetUserDataResult { Data = data, DataVersion = account.DataVersion }, resultCallback, customData, request);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "UpdateUserData";
            if (!CheckLoggedIn(api, errorCallback, customData)) return;
            var account = LocalPlayFabService.LoggedIn;
            var now = DateTime.UtcNow;
            if (request.Data != null)
                foreach (var pair in request.Data)
                {
                    if (pair.Value == null) account.UserData.Remove(pair.Key);
                    else account.UserData[pair.Key] = new UserDataRecord { Value = pair.Value, LastUpdated = now, Permission = request.Permission ?? UserDataPermission.Private };
                }
            if (request.KeysToRemove != null)
                foreach (var key in request.KeysToRemove) account.UserData.Remove(key);
            account.DataVersion++;
            LocalPlayFabService.Save();
            Reply(new UpdateUserDataResult { DataVersion = account.DataVersion }, resultCallback, customData, request);
        }

        /// <summary>The local service holds no cloud scripts, so every call fails as with a title that lacks the script.</summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "ExecuteCloudScript";
            if (!CheckLoggedIn(api, errorCallback, customData)) return;
            // The function name is only echoed in the message. FunctionParameter,
            // GeneratePlayStreamEvent and SpecificRevision are never read.
            Fail(api, PlayFabErrorCode.CloudScriptNotFound, "Cloud script not found: " + request.FunctionName, errorCallback, customData);
        }

        public static void ReportPlayer(ReportPlayerClientRequest request, Action<ReportPlayerClientResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            const string api = "ReportPlayer";
            if (!CheckLoggedIn(api, errorCallback, customData)) return;
            if (string.IsNullOrEmpty(request.ReporteeId))
            {
                Fail(api, PlayFabErrorCode.InvalidParams, "Invalid input parameters", errorCallback, customData,
                    new Dictionary<string, List<string>> { { "ReporteeId", new List<string> { "The ReporteeId field is required." } } });
                return;
            }
            var account = LocalPlayFabService.LoggedIn;
            account.ReportsSent.Add(new ReportPlayerClientRequest { ReporteeId = request.ReporteeId, Comment = request.Comment });
            LocalPlayFabService.Save();
            Reply(new ReportPlayerClientResult { SubmissionsRemaining = Math.Max(0, 5 - account.ReportsSent.Count(r => r.ReporteeId == request.ReporteeId)) },
                resultCallback, customData, request);
        }
    }
}
