// Stand-in for the PlayFab client SDK (request/result models): plain data classes with the fields the game uses.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon
    {
        public Dictionary<string, string> CustomTags;
    }

    public class PlayFabResultCommon
    {
        public object CustomData;
        public PlayFabRequestCommon Request;
        public override string ToString() => GetType().Name + " " + Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
    }
}

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }

    public class UserDataRecord
    {
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
        public string Value;
    }

    public class EntityKey
    {
        public string Id;
        public string Type;
    }

    public class EntityTokenResponse
    {
        public EntityKey Entity;
        public string EntityToken;
        public DateTime? TokenExpiration;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public DateTime Created;
        public DateTime? FirstLogin;
        public DateTime? LastLogin;
        public bool? isBanned;
    }

    public class UserCustomIdInfo { public string CustomId; }
    public class UserSteamInfo { public string SteamId; public string SteamName; }

    public class UserAccountInfo
    {
        public DateTime Created;
        public UserCustomIdInfo CustomIdInfo;
        public string PlayFabId;
        public UserSteamInfo SteamInfo;
        public UserTitleInfo TitleInfo;
        public string Username;
        public UserPrivateAccountInfo PrivateInfo;
    }

    public class UserPrivateAccountInfo { public string Email; }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerStatistics;
        public bool GetTitleData;
        public bool GetUserAccountInfo;
        public bool GetUserData;
        public bool GetUserInventory;
        public bool GetUserVirtualCurrency;
        public List<string> UserDataKeys;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public Dictionary<string, UserDataRecord> UserData;
        public uint UserDataVersion;
        public Dictionary<string, string> TitleData;
        public Dictionary<string, int> UserVirtualCurrency;
    }

    public class LoginResult : PlayFabResultCommon
    {
        public EntityTokenResponse EntityToken;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
        public DateTime? LastLoginTime;
        public bool NewlyCreated;
        public string PlayFabId;
        public string SessionTicket;
    }

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public bool? CreateAccount;
        public string CustomId;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
        public string TitleId;
    }

    public class LoginWithSteamRequest : PlayFabRequestCommon
    {
        public bool? CreateAccount;
        public string SteamTicket;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
        public string TitleId;
    }

    public class LoginWithPlayFabRequest : PlayFabRequestCommon
    {
        public string Username;
        public string Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
        public string TitleId;
    }

    public class RegisterPlayFabUserRequest : PlayFabRequestCommon
    {
        public string DisplayName;
        public string Email;
        public string Password;
        public bool? RequireBothUsernameAndEmail;
        public string TitleId;
        public string Username;
    }

    public class RegisterPlayFabUserResult : PlayFabResultCommon
    {
        public EntityTokenResponse EntityToken;
        public string PlayFabId;
        public string SessionTicket;
        public string Username;
    }

    public class AddUsernamePasswordRequest : PlayFabRequestCommon
    {
        public string Email;
        public string Password;
        public string Username;
    }

    public class AddUsernamePasswordResult : PlayFabResultCommon
    {
        public string Username;
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    public class GetAccountInfoRequest : PlayFabRequestCommon
    {
        public string Email;
        public string PlayFabId;
        public string TitleDisplayName;
        public string Username;
    }

    public class GetAccountInfoResult : PlayFabResultCommon
    {
        public UserAccountInfo AccountInfo;
    }

    public class GetUserDataRequest : PlayFabRequestCommon
    {
        public uint? IfChangedFromDataVersion;
        public List<string> Keys;
        public string PlayFabId;
    }

    public class GetUserDataResult : PlayFabResultCommon
    {
        public Dictionary<string, UserDataRecord> Data;
        public uint DataVersion;
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult : PlayFabResultCommon
    {
        public uint DataVersion;
    }

    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
        public string SpecificRevision;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }

    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        public ScriptExecutionError Error;
        public double ExecutionTimeSeconds;
        public string FunctionName;
        public object FunctionResult;
        public bool? FunctionResultTooLarge;
        public List<string> Logs;
        public int Revision;
    }

    public class ReportPlayerClientRequest : PlayFabRequestCommon
    {
        public string Comment;
        public string ReporteeId;
    }

    public class ReportPlayerClientResult : PlayFabResultCommon
    {
        public int SubmissionsRemaining;
    }
}
