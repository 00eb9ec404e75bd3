/*
 * Loads the user's stored settings at startup and applies their music volume to the mixer's
 * loading-music parameter, with a coroutine that callers can wait on. Initialize starts a callback
 * chain. It fetches the account ID unless one is cached, loads settings from player prefs for that
 * ID, then either stores the settings and sets the volume, or only marks the load as done. The
 * coroutine polls only the initialized flag, so success and every failure path, account ID errors
 * included, must end by setting it.
 */
using Boardgame.Networking;
using Boardgame.UserAdjustableSettings;
using System.Collections;
using UnityEngine;

namespace Boardgame.Audio
{
    public class StartupSceneAudioSetup : MonoBehaviour
    {
        [SerializeField]
        private MotherbrainSoundConfig soundConfig;

        /// <summary>
        /// Empty means no ID has been fetched yet; once set, later loads reuse it and skip the
        /// provider.
        /// </summary>
        private string userAccountID = string.Empty;

        private UserSettings userSettings;

        /// <summary>
        /// Set by both the success and the failure handler; it is the only exit condition of the
        /// Initialize loop.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Coroutine that finishes only after the settings load either succeeds or fails. If the
        /// account ID fetch reports an error, the load is treated as failed.
        /// </summary>
        public IEnumerator Initialize()
        {
            // If the providers call back at once, the flag is already true here and the loop does
            // not yield.
            LoadUserSettingsFromPrefsAndSetMusicVolume();
            while(initialized == false)
            {
                yield return null;
            }
        }

        public float GetMusicVolume()
        {
            // Before a load finishes, or after it fails, callers get full volume (1.0) instead of
            // a stored value.
            if(userSettings == null)
            {
                return 1.0f;
            }

            return userSettings.musicVolume;
        }

        private void SetLoadingVolume(float vol)
        {
            // Without loaded settings the mixer is left as it is.
            if(userSettings == null)
            {
                return;
            }

            // The mixer's current loadingVol value is read first and passed to the conversion as
            // its default dB.
            soundConfig.musicMixerGroup.audioMixer.GetFloat("loadingVol", out float defaultDb);

            float db = MotherbrainAudio.VolumeToDecibel(vol, defaultDb);
            soundConfig.musicMixerGroup.audioMixer.SetFloat("loadingVol", db);
        }

        private void LoadUserSettingsFromPrefsAndSetMusicVolume()
        {
            IAccountIDProvider accountIdProvider = AccountProviderFactory.CreateAccountIdProvider();
            IUserSettingsProvider userSettingsProvider = new PlayerPrefsUserSettingsProvider();

            LoadFromStorage((loadedUserSettings) =>
                { 
                    OnUserSettingsLoadFinished(loadedUserSettings);
                },
                OnUserSettingsLoadFailed, userSettingsProvider, accountIdProvider);
        }

        private void OnUserSettingsLoadFinished(UserSettings userSettings)
        {
            this.userSettings = userSettings;
            Log($"Startup scene user settings loaded successfully. Setting music volume: {userSettings.musicVolume}");
            SetLoadingVolume(userSettings.musicVolume);
            // Set last, so a waiting coroutine resumes only after the volume has been applied.
            initialized = true;
        }

        private void OnUserSettingsLoadFailed()
        {
            initialized = true;
        }

        private void LoadFromStorage(System.Action<UserSettings> onLoadSuccess, System.Action onLoadFail, IUserSettingsProvider userSettingsProvider, IAccountIDProvider accountIDProvider)
        {
            FetchAccountIDFromProvider(() =>
            {
                userSettingsProvider.LoadUserSettings(userAccountID, (userSettings) =>
                {
                    Log("User settings loaded successfully.");
                    onLoadSuccess?.Invoke(userSettings);
                },
                (errorCode) =>
                {
                    // Both error kinds end in the same failure callback; only the log message
                    // differs.
                    if (errorCode == LoadUserSettingsError.NoPreviousUserSettingsExist)
                    {
                        Log("No previous user settings found.");
                        onLoadFail?.Invoke();
                    }
                    else
                    {
                        Log("Failed to load user settings.");
                        onLoadFail?.Invoke();
                    }
                });
            }, accountIDProvider);
        }

        private void FetchAccountIDFromProvider(System.Action onFinishedFetching, IAccountIDProvider accountIDProvider)
        {
            // Either branch ends in onFinishedFetching when the ID is available; a provider error
            // skips it and goes straight to the failure handler.
            if (string.IsNullOrEmpty(userAccountID) == true)
            {
                Log("AccountID not set, will fetch from provider.");
                accountIDProvider.GetAccountID(id =>
                {
                    Log("AccountID fetched from provider successfully.");
                    userAccountID = id;
                    onFinishedFetching?.Invoke();
                },
                error =>
                {
                    // The load is treated as failed, so the startup wait is released.
                    Log("Unable to fetch account ID for user.");
                    OnUserSettingsLoadFailed();
                });
            }
            else
            {
                Log("AccountID already set, no need to fetch it from provider.");
                onFinishedFetching?.Invoke();
            }
        }

        private void Log(string message)
        {
            Prototyping.RG.Log($"[{GetType().Name}] {message}");
        }
    }
}
