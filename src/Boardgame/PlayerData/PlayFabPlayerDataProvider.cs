/*
 * Stores three player values, experience, total playtime and cloud user name, as PlayFab user data
 * strings, and reads or clears them by key. Every public call first goes through AuthenticateUser,
 * which logs in with a custom id only when no PlayFab session exists and records the id in the
 * userId field. SavePlayerData relies on that field, so a get or delete must come first. The
 * public methods are async void and report only through their success and failure callbacks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PlayFab;
using PlayFab.ClientModels;
using Prototyping;
using EvbeDex.PlayFab;
using Debug = UnityEngine.Debug;

namespace Boardgame.PlayerData
{
    public class PlayFabPlayerDataProvider : IPlayerDataProvider
    {
        /// <summary>
        /// Set by every AuthenticateUser call, even one whose login fails; SavePlayerData reuses
        /// it.
        /// </summary>
        private string userId;

        /// <summary>
        /// Async void: callers cannot await this and exceptions are not returned to them. When
        /// sign-in fails onFail is invoked.
        /// </summary>
        public async void DeletePlayerData(string userAccountID, Action onSuccess, Action<DeleteDataError> onFail)
        {
            if (await AuthenticateUser(userAccountID) == false)
            {
                onFail?.Invoke(DeleteDataError.Unknown);
                return;
            }

            var dataDeleteRequest = new Dictionary<string, string>();
            // Each required key is sent with a null value in a single update request.
            foreach (var requiredValue in SynchronizedPlayerData.requiredIds)
            {
                dataDeleteRequest.Add(requiredValue, null);
            }

            PlayFabClientAPI.UpdateUserData(
                new UpdateUserDataRequest
                {
                    Data = dataDeleteRequest
                },
                (result) =>
                {
                    Log($"Player data successfully deleted");
                    onSuccess?.Invoke();
                },
                (error) =>
                {
                    LogError($"Failed to delete player data");
                    LogError(error.GenerateErrorReport());
                    onFail?.Invoke(DeleteDataError.Unknown);
                });
        }

        /// <summary>
        /// Fetches only the required keys and builds a PlayerData from them. A login failure
        /// reports PlayFabLoginError and a request failure reports PlayFabClientAPIError.
        /// </summary>
        public async void GetPlayerData(string userAccountID, Action<PlayerData> onSuccess, Action<GetDataError> onFail)
        {
            var didSucceed = await AuthenticateUser(userAccountID.ToString());
            
            if (didSucceed)
            {
                PlayFabClientAPI.GetUserData(
                    new GetUserDataRequest {Keys = new List<string>(SynchronizedPlayerData.requiredIds)},
                    (result) =>
                    {
                        Log($"Got user data - {result.Data.Count} items");
                        var playerData = new PlayerData();
                        // Defaults are loaded first, so any key that is missing or fails to parse
                        // keeps its default value.
                        playerData.LoadUnsynchronizedDefaults();

                        var synchronizedKeys = new List<string>();
                        foreach (var keyVal in result.Data)
                        {
                            Log($"user data: {keyVal.Key} - {keyVal.Value.Value}");
                            // Keys match case-insensitively. Example: "PlayerData.experience" with
                            // "1250" sets experience to 1250, while "12x" logs an error and leaves
                            // the default.
                            if (Compare(keyVal.Key, "PlayerData.experience"))
                            {
                                if (int.TryParse(keyVal.Value.Value, out var exp))
                                {
                                    playerData.experience = exp;
                                    synchronizedKeys.Add(keyVal.Key);
                                }
                                else
                                {
                                    LogError($"ERROR - failed to parse {keyVal.Value.Value}");
                                }
                            }
                            else if (Compare(keyVal.Key, "PlayerData.totalPlaytimeMinutes"))
                            {
                                if (int.TryParse(keyVal.Value.Value, out var totalPlaytimeMinutes))
                                {
                                    playerData.totalPlaytimeMinutes = totalPlaytimeMinutes;
                                    synchronizedKeys.Add(keyVal.Key);
                                }
                                else
                                {
                                    LogError($"ERROR - failed to parse {keyVal.Value.Value}");
                                }
                            }
                            else if (Compare(keyVal.Key, "PlayerData.cloudUserName"))
                            {
                                // An empty stored name is logged and skipped rather than copied.
                                if (!string.IsNullOrEmpty(keyVal.Value.Value))
                                {
                                    playerData.cloudUserName = keyVal.Value.Value;
                                    synchronizedKeys.Add(keyVal.Key);
                                }
                                else
                                {
                                    LogError($"ERROR - failed to get user name");
                                }
                            }
                        }

                        // Success is reported even when no key parsed, e.g. for a player with no
                        // stored data.
                        onSuccess?.Invoke(playerData);
                    },
                    (error) =>
                    {
                        LogError($"Got error retrieving user data:");
                        LogError(error.GenerateErrorReport());
                        onFail?.Invoke(GetDataError.PlayFabClientAPIError);
                    });
            }
            else
            {
                LogError("Failed to login PlayFab");
                onFail?.Invoke(GetDataError.PlayFabLoginError);
            }
        }

        public async void SavePlayerData(PlayerData playerData, Action onSuccess, Action<SaveDataError> onFail)
        {
            // Only an id remembered by an earlier AuthenticateUser call is used, so saving before
            // any get or delete logs an error and invokes onFail.
            if (string.IsNullOrEmpty(userId))
            {
                LogError("User id not set");
                onFail?.Invoke(SaveDataError.Unknown);
                return;
            }

            // Re-authenticates with the remembered id; when a session already exists this returns
            // true at once.
            var didSucceed = await AuthenticateUser(userId);
            
            if (didSucceed)
            {
                Log("Saving player data to cloud");

                // playFab allows non-null, >=2 length names, to limit complexity and exceptions we set this to "Unknown"
                var cloudAccountName = string.IsNullOrEmpty(playerData.accountName) ? "Unknown" : playerData.accountName;
                // These key names must match the ones GetPlayerData compares against. Values are
                // stored as strings, and GetPlayerData parses them back with int.TryParse.
                var dataUpdateRequest = new Dictionary<string, string>
                {
                    {"PlayerData.experience", playerData.experience.ToString()},
                    {"PlayerData.totalPlaytimeMinutes", playerData.totalPlaytimeMinutes.ToString()},
                    {"PlayerData.cloudUserName", cloudAccountName}
                };

                // A count mismatch is only logged; the upload still goes ahead.
                if (SynchronizedPlayerData.requiredIds.Length != dataUpdateRequest.Count)
                {
                    LogError("ERROR - Not all variables were added to upload data");
                }

                // onSuccess and onFail depend only on this request; the display-name update below
                // is sent without waiting, and its outcome reaches no callback.
                PlayFabClientAPI.UpdateUserData(
                    new UpdateUserDataRequest
                    {
                        Data = dataUpdateRequest
                    },
                    (result) =>
                    {
                        Log($"Successfully updated user data");
                        onSuccess?.Invoke();
                    },
                    (error) =>
                    {
                        LogError("Got error setting user data Ancestor to Arthur");
                        LogError(error.GenerateErrorReport());
                        onFail?.Invoke(SaveDataError.Unknown);
                    });

                // set the DisplayName on PlayFab
                PlayFabClientAPI.UpdateUserTitleDisplayName(
                    new UpdateUserTitleDisplayNameRequest {DisplayName = playerData.accountName},
                    displayNameResult => { Log("Successfully updated user display name"); },
                    displayNameError => { LogError("Update user title display name error: " + displayNameError.GenerateErrorReport()); });
            }
            else
            {
                onFail?.Invoke(SaveDataError.Unknown);
            }
        }
        
        /// <summary>
        /// Logs in with a custom id when no session exists, polling every 10 ms for up to 3000 ms,
        /// and returns true on a reply or false on timeout. An existing session returns true
        /// without checking which user it belongs to.
        /// </summary>
        private async Task<bool> AuthenticateUser(string userId)
        {
            // Stored before the login attempt, so a later save uses this id even if the login
            // fails.
            this.userId = userId;
            Log("userId set to " + userId);
            if (PlayFabClientAPI.IsClientLoggedIn() == false)
            {
                var playFabLoginData = new PlayFabLoginData(PlayFabReferenceData.GetDefaultEnvironment());
                // The title id is set globally before the login request is made.
                PlayFabSettings.TitleId = playFabLoginData.defaultPlayFabEnvironment;
                
                var loginData = new PlatformLoginData();
                loginData.loginProvider = LoginProvider.CustomId;
                loginData.platformUserId = userId;
                
                var loginFacade = new PlayFabLoginFacade(playFabLoginData, 10.0f, loginData);
                LoginResult loginResult = null;
                // The callback assigns the result; null means no reply has arrived yet.
                loginFacade.LoginWithCustomId(l => { loginResult = l; });
                
                var stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
                var timeout = 3000;
                while (loginResult == null && stopwatch.ElapsedMilliseconds < timeout)
                {
                    await Task.Delay(10);
                }
                
                stopwatch.Stop();
                if (loginResult != null)
                {
                    Log($"Login to PlayFab took {stopwatch.ElapsedMilliseconds}[ms]");
                    return true;
                }
                
                LogError("Failed to login PlayFab");
                return false;
            }
            
            Log("User already logged");
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Log(string msg)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void LogError(string msg)
        {
            // Prefixes errors with the class name; Log above has an empty body, so only errors are
            // written.
            RG.LogError($"[{this.GetType().Name}] - {msg}");
        }

        private bool Compare(string a, string b)
        {
            // Ordinal, case-insensitive match: "playerdata.EXPERIENCE" equals
            // "PlayerData.experience".
            return a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
