/*
 * Stores per-account user settings in Unity PlayerPrefs as JSON under a key built from the account
 * ID. Loading reads the string with a sentinel default, reporting a missing entry through onFail
 * with NoPreviousUserSettingsExist and otherwise deserializing and passing the result to
 * onSuccess. Saving serializes, writes and flushes PlayerPrefs, then calls onSuccess. The work is
 * synchronous, so any callback runs before the method returns.
 */
using System;
using Prototyping;
using UnityEngine;

namespace Boardgame.UserAdjustableSettings
{
    public class PlayerPrefsUserSettingsProvider : IUserSettingsProvider
    {
        private const string logCat = "PlayerPrefsUserSettingsProvider";
        /// <summary>
        /// Format pattern for the storage key; for example, account ID abc123 gives
        /// abc123_UserSettings.
        /// </summary>
        private const string playerPrefsKeyStr = "{0}_UserSettings";
        /// <summary>
        /// Returned by GetString when no entry exists, so equality with it marks the
        /// missing-settings case.
        /// </summary>
        private const string keyNotFound = "UserSettingsNotFound";

        public void LoadUserSettings(string userAccountID, Action<UserSettings> onSuccess,
            Action<LoadUserSettingsError> onFail)
        {
            LoadUserSettingsInternal(userAccountID, onSuccess, onFail);
        }

        public void LoadUserSettingsInternal(string userAccountID, Action<UserSettings> onSuccess,
            Action<LoadUserSettingsError> onFail)
        {
            var playerPrefsKey = CreatePlayerPrefsKey(userAccountID);
            RG.Log(logCat, $"Loading user settings with key {playerPrefsKey}");

            var loadedUserSettingsAsJson = PlayerPrefs.GetString(playerPrefsKey, keyNotFound);

            if (loadedUserSettingsAsJson == keyNotFound)
            {
                RG.Log(logCat, "No user settings found.");
                onFail?.Invoke(LoadUserSettingsError.NoPreviousUserSettingsExist);
            }
            else
            {
                RG.Log(logCat, "User settings found.");
                var userSettings = JsonUtility.FromJson<UserSettings>(loadedUserSettingsAsJson);
                onSuccess?.Invoke(userSettings);
            }
        }

        public void SaveUserSettings(string userAccountID, UserSettings userSettings, Action onSuccess,
            Action<SaveUserSettingsError> onFail)
        {
            var playerPrefsKey = CreatePlayerPrefsKey(userAccountID);
            RG.Log(logCat, $"Saving user settings with key {playerPrefsKey}");

            var userSettingsAsJson = JsonUtility.ToJson(userSettings);
            PlayerPrefs.SetString(playerPrefsKey, userSettingsAsJson);
            PlayerPrefs.Save();

            RG.Log(logCat, "Saving finished.");
            onSuccess?.Invoke();
        }

        private void DeleteUserSettings(string userAccountID, Action onSuccess, Action<DeleteUserSettingsError> onFail)
        {
            var playerPrefsKey = CreatePlayerPrefsKey(userAccountID);
            PlayerPrefs.DeleteKey(playerPrefsKey);
            RG.Log(logCat, $"Deleted user settings with key {playerPrefsKey}");
            onSuccess?.Invoke();
        }

        /// <summary>
        /// A null or empty account ID yields just _UserSettings, one key shared by all such
        /// callers.
        /// </summary>
        private string CreatePlayerPrefsKey(string userAccountID) => string.Format(playerPrefsKeyStr, userAccountID) ;
    }
}
