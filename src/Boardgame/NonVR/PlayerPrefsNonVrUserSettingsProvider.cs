/*
 * Stores non-VR user settings as JSON in PlayerPrefs under a key built from the account ID. A load
 * reports NoPreviousUserSettingsExist when the key is absent and Unknown when the stored text
 * fails to parse. A save serializes the settings, writes them, flushes with PlayerPrefs.Save and
 * then reports success.
 */
using System;
using Boardgame.UserAdjustableSettings;
using Prototyping;
namespace Boardgame.NonVR
{
    public class PlayerPrefsNonVrUserSettingsProvider : INonVrUserSettingsProvider
    {
        private const string logCat = "PlayerPrefsNonVrUserSettingsProvider";
        private const string playerPrefsKeyStr = "{0}_UserNonVRSettings";
        /// <summary>
        /// Returned by GetString when the key is absent. Stored text exactly equal to this value
        /// would also read as missing.
        /// </summary>
        private const string keyNotFound = "UserSettingsNotFound";

        public void LoadNonVrUserSettings(string userAccountID, Action<NonVrUserSettings> onSuccess, Action<LoadUserSettingsError> onFail)
        {
            var key = CreatePlayerPrefsKey(userAccountID);
            RG.Log(logCat, $"Loading user settings with key {key}");

            string userSettingsJson = UnityEngine.PlayerPrefs.GetString(key: key, defaultValue: keyNotFound);

            if (userSettingsJson.Equals(keyNotFound))
            {
                RG.Log(logCat, $"No user settings found.");
                onFail?.Invoke(LoadUserSettingsError.NoPreviousUserSettingsExist);
            }
            else
            {
                RG.Log(logCat, $"User settings found.");
                try
                {
                    // JsonUtility throws on malformed JSON, and the catch below turns that into
                    // LoadUserSettingsError.Unknown.
                    var settings = UnityEngine.JsonUtility.FromJson<NonVrUserSettings>(userSettingsJson);
                    onSuccess?.Invoke(settings);
                }
                catch(Exception ex)
                {
                    RG.LogError(logCat, $"Failed to load settings. Reason: {ex.Message}");
                    onFail?.Invoke(LoadUserSettingsError.Unknown);
                }
                
            }
        }

        public void SaveNonVrUserSettings(string userAccountID, NonVrUserSettings userSettings, Action onSuccess, Action<SaveUserSettingsError> onFail)
        {
            var key = CreatePlayerPrefsKey(userAccountID);
            RG.Log(logCat, $"Saving user settings with key {key}");
            
            var userSettingsJson = UnityEngine.JsonUtility.ToJson(userSettings);
            UnityEngine.PlayerPrefs.SetString(key, userSettingsJson);
            // Writes preferences to storage immediately rather than waiting for the application to
            // quit.
            UnityEngine.PlayerPrefs.Save();

            RG.Log(logCat, $"Saving finished.");
            onSuccess?.Invoke();
        }

        private string CreatePlayerPrefsKey(string userAccountID)
        {
            // Each account ID gets its own key; for example, "abc" gives "abc_UserNonVRSettings".
            return string.Format(playerPrefsKeyStr, userAccountID);
        }
    }
}
