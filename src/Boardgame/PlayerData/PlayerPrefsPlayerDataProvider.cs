/*
 * Stores player data as JSON in Unity PlayerPrefs under a key made from the account ID, and
 * reports results through callbacks invoked before each method returns. A missing key and
 * unreadable JSON are both reported as NoPreviousDataExists, so the caller starts from fresh data.
 * Saves and deletes always report success.
 */
using System;
using UnityEngine;

namespace Boardgame.PlayerData
{
    public class PlayerPrefsPlayerDataProvider : IPlayerDataProvider
    {
        private const string LOG_CAT = "PlayerPrefsPlayerDataProvider";

        /// <summary>
        /// The account ID fills the placeholder, so ID abc gives the key abc_PlayerData.
        /// </summary>
        private const string PLAYER_PREFS_KEY = "{0}_PlayerData";
        /// <summary>
        /// Default passed to GetString, so a missing key returns it, and a stored string equal to
        /// it also reads as missing.
        /// </summary>
        private const string KEY_NOT_FOUND = "keynotfound";

        public void GetPlayerData(string userAccountID, Action<PlayerData> onSuccess, Action<GetDataError> onFail)
        {
            GetPlayerDataInternal(userAccountID, onSuccess, onFail);
        }

        private void GetPlayerDataInternal(string userAccountID, Action<PlayerData> onSuccess, Action<GetDataError> onFail)
        {
            string playerPrefsKey = CreatePlayerPrefsKey(userAccountID);

            Prototyping.RG.Log(LOG_CAT, "Loading player data with key " + playerPrefsKey);

            string json = PlayerPrefs.GetString(playerPrefsKey, KEY_NOT_FOUND);
            if (json == KEY_NOT_FOUND)
            {
                Prototyping.RG.Log(LOG_CAT, "No player data found");
                onFail?.Invoke(GetDataError.NoPreviousDataExists);
            }
            else
            {
                Prototyping.RG.Log(LOG_CAT, "Player data found");

                try
                {
                    // JsonUtility fills only serialized fields, and the controller calls Validate
                    // on the result afterwards.
                    PlayerData loadedData = JsonUtility.FromJson<PlayerData>(json);

                    onSuccess?.Invoke(loadedData);
                }
                catch (Exception ex)
                {
                    Prototyping.RG.LogError(LOG_CAT, $"Failed to load Player data: {ex}");
                    // A parse failure is logged and then reported as if nothing had been stored.
                    onFail?.Invoke(GetDataError.NoPreviousDataExists);
                }
            }
        }

        public void SavePlayerData(PlayerData playerData, Action onSuccess, Action<SaveDataError> onFail)
        {
            // The key comes from the data's own accountID, so that field decides where the data is
            // saved.
            string playerPrefsKey = CreatePlayerPrefsKey(playerData.accountID);

            Prototyping.RG.Log(LOG_CAT, "Saving player data with key " + playerPrefsKey);

            string json = JsonUtility.ToJson(playerData);
            PlayerPrefs.SetString(playerPrefsKey, json);
            // Writes the preferences to disk now rather than waiting for the application to quit.
            PlayerPrefs.Save();

            Prototyping.RG.Log(LOG_CAT, "Saving finished");

            onSuccess?.Invoke();
        }

        public void DeletePlayerData(string userAccountID, Action onSuccess, Action<DeleteDataError> onFail)
        {
            string playerPrefsKey = CreatePlayerPrefsKey(userAccountID);

            PlayerPrefs.DeleteKey(playerPrefsKey);
            PlayerPrefs.Save();

            Prototyping.RG.Log(LOG_CAT, "Deleted player data with key " + playerPrefsKey);

            onSuccess?.Invoke();
        }

        private string CreatePlayerPrefsKey(string userAccountID)
        {
            return string.Format(PLAYER_PREFS_KEY, userAccountID);
        }
    }
}
