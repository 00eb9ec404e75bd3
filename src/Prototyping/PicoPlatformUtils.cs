/*
 * Provides platform account lookups and moves saved player data and user settings from older
 * account keys to the current one. InitPlatform reports success at once, and the ID and name
 * fetches then report failure with a fallback value, so their callbacks run synchronously inside
 * the call. The two WithLegacyRecovery methods take load, save and delete operations as delegates
 * and chain them. They load under the current ID, then under the digits-only legacy ID, and
 * finally, for player data only, under FALLBACK_ACCOUNT_ID. A record found under an older key is
 * saved under the current ID.
 */
using System;
using Boardgame.UserAdjustableSettings;
using Boardgame;
using System.Net.WebSockets;
using Fidelity.VersionInfo;
using UnityEngine.Networking;
using Boardgame.PlayerData;
using Photon.Pun;
using System.Linq;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Version = System.Version;
using Fidelity.Telemetry;
using UnityEngine;

namespace Prototyping {
	public class PicoPlatformUtils : MonoBehaviour 
	{
        /// <summary>
        /// Returned as the ID when no account ID is available. It is also the key of the recovery
        /// record that player data is merged from or adopted.
        /// </summary>
        public const string FALLBACK_ACCOUNT_ID = "0";
        private const string LOG_TAG = "PicoPlatformUtils";

        static bool isRunning;
        static bool isInitialized;
        static bool initWasSuccessful;

        private static readonly string MINIMUM_PLATFORM_LOGIN_PUI = "5.0.0";
        public static void InitPlatform(Action<bool> callback) {
            // Records success and calls back synchronously with true.
            initWasSuccessful = true;
            callback(initWasSuccessful);
        }

        public static void GetPicoAccountID(Action<bool, string> callback) {
            if (!isInitialized) {
                RG.Log(LOG_TAG, "Fetch ID: platform not initialized... do initialize");

                // Platform not initialized, do initialize and try again when done
                InitPlatform((initWasSuccessful) => {
                    if (!initWasSuccessful) {
                        RG.Log(LOG_TAG, "Could not fetch account ID, init platform failed");
                        callback(false, FALLBACK_ACCOUNT_ID);
                        return;
                    }

                    RG.Log(LOG_TAG, "Platform initialized, fetching name!");

                    GetPicoAccountIDInternal(callback);
                });
            } else {
                GetPicoAccountIDInternal(callback);
            }
        }

        
        private static void GetPicoAccountIDInternal(Action<bool, string> callback) {
            // Reports failure with the fallback ID, so callers must treat the ID as unusable when
            // the flag is false.
            callback(false, FALLBACK_ACCOUNT_ID);
        }

        public static void GetPicoAccountName(Action<bool, string> callback) {
            if (!isInitialized) {
                RG.Log(LOG_TAG, "Fetch name: platform not initialized... do initialize");

                // Platform not initialized, do initialize and try again when done
                InitPlatform((initWasSuccessful) => {
                    if (!initWasSuccessful) {
                        RG.Log(LOG_TAG, "Could not fetch name, init platform failed");
                        callback(false, "Could not initialize platform");
                        return;
                    }

                    RG.Log(LOG_TAG, "Platform initialized, fetching name!");

                    GetPicoAccountNameInternal(callback);
                });
            } else {
                GetPicoAccountNameInternal(callback);
            }
        }

        private static void GetPicoAccountNameInternal(Action<bool, string> callback) {
            // Reports failure, with an error message in place of a name.
            callback(false, "Could not retrieve user object");
        }

        /// <summary>
        /// Take a Pico user id (pure string, 17+ digits) and convert it into the legacy format (int64) 
        /// </summary>
        public static string UserIdToLegacyId(string userId) {
            string onlyNumeric = "";
            // Keeps only ASCII digits, so "ab12c3" gives "123".
            foreach (char c in userId) {
                if ("0123456789".Contains(c)) {
                    onlyNumeric += c;
                }
            }

            Debug.Log("[UserIdToLegacyId] User ID " + userId + " converted to " + onlyNumeric);

            string legacyId = userId;
            try {
                // Parsing and printing drops leading zeros, so "00123" gives "123". A userId with
                // no digits makes ToUInt64 throw FormatException, which propagates to the caller.
                legacyId = System.Convert.ToUInt64(onlyNumeric).ToString();
            } catch (OverflowException) {
                Debug.Log("[UserIdToLegacyId] User ID " + onlyNumeric + " too long, keeping user ID");
                // Digit strings above the UInt64 range keep the original user ID.
                legacyId = userId;
            }

            return legacyId;
        }

        // --------------------------------------- PlayerData ---------------------------------------

        public static void GetPlayerDataWithLegacyRecovery(string userAccountID, Action<PlayerData> onSuccess, Action<GetDataError> onFail, Action<string/* (nonLegacy, not 0) */, Action<PlayerData>, Action<GetDataError>> getPlayerDataFunc, Action<PlayerData, Action, Action<SaveDataError>> savePlayerDataFunc, Action<string, Action, Action<DeleteDataError>> deletePlayerDataFunc) {
            // Stored in a variable so the legacy path can reuse it after recovering a record,
            // which lets that record be merged with the recovery data too.
            Action<PlayerData> onPlayerDataFound = (playerData) => {
                if (playerData.accountID == FALLBACK_ACCOUNT_ID) {
                    // We already have a data object w/ the recovery ID (shouldn't happen, but we don't need to merge with it)

                    RG.Log(LOG_TAG, "Is already using recovery data, don't try to merge with it");
                    onSuccess?.Invoke(playerData);
                    return;
                } else {
                    // We have data for the account, but want to check if there's recovery data that could be merged with it
                    
                    RG.Log(LOG_TAG, "Try recover data for merging...");

                    // Try recovering from the FALLBACK_ACCOUNT_ID properly
                    getPlayerDataFunc(FALLBACK_ACCOUNT_ID, 
                    (recoveredData) => {
                        // Only experience and playtime are summed, so 1200 XP plus 300 XP gives
                        // 1500. All other fields keep the account's values.
                        int mergedXP = playerData.experience + recoveredData.experience;
                        int mergedTotalPlaytimeMinutes = playerData.totalPlaytimeMinutes + recoveredData.totalPlaytimeMinutes;
                        RG.Log(LOG_TAG, "Merging data with recovered data: " + string.Format("XP: {0} + {1} = {2}, ", playerData.experience, recoveredData.experience, mergedXP) + string.Format("Playtime: {0} + {1} = {2}", playerData.totalPlaytimeMinutes, recoveredData.totalPlaytimeMinutes, mergedTotalPlaytimeMinutes) );

                        playerData.experience = mergedXP;
                        playerData.totalPlaytimeMinutes = mergedTotalPlaytimeMinutes;
                        // Save after data has been merged
                        // Delete recovery data once merged and saved
                        savePlayerDataFunc(playerData, () => { deletePlayerDataFunc(FALLBACK_ACCOUNT_ID, () => {}, (_) => {}); }, (_) => {});

                        // The recovery record is deleted only in the save's success callback, so a
                        // failed save leaves it in place. Save and delete errors are ignored, and
                        // onSuccess does not wait for either.
                        onSuccess?.Invoke(playerData);
                        return;
                    }, (error) => {
                        // No recovery data, nothing to merge, leave as-is
                        RG.Log(LOG_TAG, "No recovery data to merge with");
                        // Any load error here, not only a missing record, is treated as having no
                        // recovery data.
                        onSuccess?.Invoke(playerData);
                        return;
                    });
                }
            };

            // Any error from the first load, whatever its kind, starts the legacy lookup.
            getPlayerDataFunc(userAccountID, onPlayerDataFound, (_) => {
                // We do not have data for the player, maybe w/ the new ID, so we want to try to recover from legacy
                string legacyAccountID = UserIdToLegacyId(userAccountID);
                RG.Log(LOG_TAG, "Try loading data for legacy account ID " + legacyAccountID + " instead...");
                getPlayerDataFunc(legacyAccountID,
                (playerData) => {
                    // Successfully recovered!
                    playerData.accountID = userAccountID;
                    RG.Log(LOG_TAG, "Loaded data for legacy account ID " + legacyAccountID + ". Overwrite with new account ID...");
                    // The record was re-keyed to the current ID just above, so this save writes it
                    // under the new account. The legacy record is deleted only after that save
                    // succeeds.
                    savePlayerDataFunc(playerData, () => { deletePlayerDataFunc(legacyAccountID, () => {}, (_) => {}); }, (_) => {});
                    // Going through onPlayerDataFound means a recovered legacy record is also
                    // merged with any recovery data.
                    onPlayerDataFound(playerData); // Continue as if the data had been found under the new account ID
                }, (_) => {
                    // No data under the legacy ID either, try recovering from the recovery account
                    RG.Log(LOG_TAG, "Try using recovery data...");
                    // This is the last attempt: if this load fails, onFail receives its error
                    // alone, and errors from the two earlier loads are discarded.
                    getPlayerDataFunc(FALLBACK_ACCOUNT_ID, (recoveredData) => {
                        RG.Log(LOG_TAG, "Recovered data. Overwrite with new account ID...");
                        // The recovery record is adopted whole under the current ID, with no
                        // merging, and is deleted once it has been saved.
                        recoveredData.accountID = userAccountID;
                        savePlayerDataFunc(recoveredData, () => { deletePlayerDataFunc(FALLBACK_ACCOUNT_ID, () => {}, (_) => {}); }, (_) => {});
                        onSuccess?.Invoke(recoveredData);
                        return;
                    }, onFail);
                    return;
                });
            });
        }


        // --------------------------------------- UserSettings ---------------------------------------

        public static void LoadUserSettingsWithLegacyRecovery(string userAccountID, Action<UserSettings> onSuccess, Action<LoadUserSettingsError> onFail, Action<string, Action<UserSettings>, Action<LoadUserSettingsError>> loadUserSettingsFunc, Action<string, UserSettings, Action, Action<SaveUserSettingsError>> saveUserSettingsFunc, Action<string, Action, Action<DeleteUserSettingsError>> deleteUserSettingsFunc) {
            // Follows the same chain as player data, without the recovery-record step or merging.
            // Settings found under the current ID go straight to onSuccess.
            loadUserSettingsFunc(userAccountID, onSuccess, (_) => {
                string legacyAccountID = UserIdToLegacyId(userAccountID);
                RG.Log(LOG_TAG, "Try loading settings for legacy account ID " + legacyAccountID + " instead...");
                // If this legacy load also fails, onFail receives its error.
                loadUserSettingsFunc(legacyAccountID, 
                (userSettings) => {
                    RG.Log(LOG_TAG, "Loaded settings for legacy account ID " + legacyAccountID + ". Overwrite with new account ID...");
                    // The account ID is passed to the save separately from the settings. The
                    // legacy settings are deleted only after the save succeeds.
                    saveUserSettingsFunc(userAccountID, userSettings, () => { deleteUserSettingsFunc(legacyAccountID, () => {}, (_) => {}); }, (_) => {});
                    onSuccess?.Invoke(userSettings);
                    return;
                }, onFail);
                return;
            });
        }
	}
}
