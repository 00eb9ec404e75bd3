/*
 * Progression service backed by PlayerPrefs. Each add reads the stored int under its key, adds the
 * amount, writes and saves it, and passes the new total, not the amount added, to onSuccess. Each
 * get passes the stored value. Every call answers synchronously through onSuccess.
 */
using System;
using UnityEngine;

namespace Boardgame.PVP.Progression
{
    /// <summary>
    /// Service implementation that stores data in Player Prefs, for testing purposes.
    /// </summary>
    public sealed class PlayerPrefsProgressionService : IProgressionService
    {
        private const string ExperienceKey = "ProgressionExperience";
        private const string CurrencyKey = "ProgressionCurrency";

        public void TryAddExperience(Experience amount, Action<Experience> onSuccess, Action onFailure = null)
        {
            int amountInStorage = AddToPlayerPrefs(ExperienceKey, amount.Amount);
            onSuccess?.Invoke(new Experience(amountInStorage));
        }

        public void TryAddCurrency(Currency amount, Action<Currency> onSuccess, Action onFailure = null)
        {
            onSuccess?.Invoke(new Currency(AddToPlayerPrefs(CurrencyKey, amount.Amount)));
        }

        public void TryGetExperience(Action<Experience> onSuccess, Action onFailure = null)
        {
            int amountInStorage = PlayerPrefs.GetInt(ExperienceKey);
            onSuccess?.Invoke(new Experience(amountInStorage));
        }

        public void TryGetCurrency(Action<Currency> onSuccess, Action onFailure = null)
        {
            onSuccess?.Invoke(new Currency(PlayerPrefs.GetInt(CurrencyKey)));
        }

        private int AddToPlayerPrefs(string key, int amount)
        {
            // GetInt gives 0 for a missing key, so a first add of 50 stores and returns 50;
            // negative amounts lower the total.
            int amountInStorage = PlayerPrefs.GetInt(key) + amount;
            PlayerPrefs.SetInt(key, amountInStorage);
            PlayerPrefs.Save();

            return amountInStorage;
        }
    }
}
