/*
 * Keeps the live UserSettings, applies each change immediately, and persists it through an
 * injected settings provider keyed by the user's account ID. The constructor resets everything
 * from the template, so the controller is usable before any load. LoadFromStorage and
 * SaveUserSettingsToStorage first resolve the account ID through the account provider, then call
 * the settings provider; a successful load is copied through the public setters so their side
 * effects run. Volume setters clamp to 0..1 and push to the audio system, and locale changes go
 * through the localization facade.
 */
using System;
using System.Collections.Generic;
using Boardgame.Networking;
using Localization;
using Prototyping;
using UnityEngine;

namespace Boardgame.UserAdjustableSettings
{
    public class UserSettingsController : IUserSettingsController
    {
        private const string logCat = "UserSettingsController";
        private readonly UserSettingsTemplate defaultUserSettings;
        private readonly IUserSettingsProvider userSettingsProvider;
        private readonly IAccountIDProvider accountIDProvider;
        private readonly ILocalizationFacade localizationFacade;
        private string userAccountID = string.Empty;
        /// <summary>
        /// The single live settings object; a loaded UserSettings is copied into it rather than
        /// replacing it, and saving hands this same instance to the provider.
        /// </summary>
        private UserSettings settings;

        /// <summary>
        /// Read from the template on every use, not cached.
        /// </summary>
        private float VolumeStep => defaultUserSettings.VolumeStep;
        
        public UserSettings.Hand PreferredHand
        {
            get => settings.preferredHand;
            set => settings.preferredHand = value;
        }

        /// <summary>
        /// Camera counts as neither hand, so both of these can be false.
        /// </summary>
        public bool PrefersRightHand => PreferredHand == UserSettings.Hand.RightHand;
        public bool PrefersLeftHand => PreferredHand == UserSettings.Hand.LeftHand;
        public bool ShowBasement
        {
            get => settings.showBasement;
            set => settings.showBasement = value;
        }

        public bool UseAR
        {
            get => settings.useAR;
            set => settings.useAR = value;
        }
        /// <summary>
        /// Starts at Show from the UserSettings initializer and changes only through this setter
        /// and the next/previous basement methods.
        /// </summary>
        public UserSettings.BasementState BasementState
        {
            get => settings.basementState;
            set => settings.basementState = value;
        }
        public UserSettings.BasementState LastBasementState
        {
            get => settings.lastBasementState;
            set => settings.lastBasementState = value;
        }

        
        public bool ShouldVibrate
        {
            get => settings.shouldVibrate;
            set => settings.shouldVibrate = value;
        }

        public bool TiltTable
        {
            get => settings.tiltTable;
            set => settings.tiltTable = value;
        }

        /// <summary>
        /// Clamps before storing, so the stored value and the audio system get the same 0..1 value;
        /// for example, 1.2 becomes 1.
        /// </summary>
        public float MusicVolume
        {
            get => settings.musicVolume;
            set
            {
                settings.musicVolume = Mathf.Clamp(value, 0f, 1f);
                MotherbrainAudio.SetMusicVolume(settings.musicVolume);
            }
        }

        /// <summary>
        /// Same clamp-then-apply rule as MusicVolume, for sound effects.
        /// </summary>
        public float SFXVolume
        {
            get => settings.sfxVolume;
            set
            {
                settings.sfxVolume = Mathf.Clamp(value, 0f, 1f);
                MotherbrainAudio.SetSoundVolume(settings.sfxVolume);
            }
        }

        /// <summary>
        /// Same clamp-then-apply rule as MusicVolume, for voice chat.
        /// </summary>
        public float VoiceChatVolume
        {
            get => settings.voiceChatVolume;
            set
            {
                settings.voiceChatVolume = Mathf.Clamp(value, 0f, 1f);
                MotherbrainAudio.SetVoiceVolume(settings.voiceChatVolume);
            }
        }

        /// <summary>
        /// A value the localization facade does not report as available is silently ignored,
        /// leaving the current locale unchanged.
        /// </summary>
        public string LanguageLocaleCode
        {
            get => settings.languageLocaleCode;
            set
            {
                if (localizationFacade.IsLocaleAvailable(value))
                {
                    UpdateLocale(value);
                }
            }
        }

        /// <summary>
        /// Inverse view of hideRoomCode: setting true stores false.
        /// </summary>
        public bool ShowRoomCode
        {
            get => ! settings.hideRoomCode;
            set => settings.hideRoomCode = ! value;
        }

        public bool UseVignette
        {
            get => settings.useVignette;
            set => settings.useVignette = value;
        }

        public bool CrossplayEnabled
        {
            get => settings.crossplayEnabled;
            set => settings.crossplayEnabled = value;
        }

        public UserSettingsController(UserSettingsTemplate defaultUserSettings, IUserSettingsProvider userSettingsProvider,
            IAccountIDProvider accountIdProvider, ILocalizationFacade localizationFacade)
        {
            this.defaultUserSettings = defaultUserSettings;
            this.userSettingsProvider = userSettingsProvider;
            accountIDProvider = accountIdProvider;
            this.localizationFacade = localizationFacade;
            // Must exist before ResetAllSettingsToDefault, because every reset writes through
            // properties into this object.
            settings = new UserSettings();
            // Also pushes default volumes to the audio system and sets the facade's locale to its
            // default, so construction has outside effects.
            ResetAllSettingsToDefault();
        }

        /// <summary>
        /// Treats a missing saved entry as success, keeping the current values, so first-time users
        /// get onLoadSuccess; any other load error, or a failed account ID fetch, calls onLoadFail.
        /// </summary>
        public void LoadFromStorage(Action onLoadSuccess, Action onLoadFail)
        {
            FetchAccountIDFromProvider(() =>
            {
                Action<UserSettings> onSuccess = userSettings =>
                {
                    RG.Log(logCat, "User settings loaded successfully.");
                    // Applied before the success callback so listeners see the loaded values.
                    UpdateUserSettings(userSettings);
                    onLoadSuccess?.Invoke();
                };
                Action<LoadUserSettingsError> onFail = errorCode =>
                {
                    if (errorCode == LoadUserSettingsError.NoPreviousUserSettingsExist)
                    {
                        RG.Log(logCat, "No previous user settings found.");
                        onLoadSuccess?.Invoke();
                    }
                    else
                    {
                        RG.Log(logCat, "Failed to load user settings.");
                        onLoadFail?.Invoke();
                    }
                };

                userSettingsProvider.LoadUserSettings(userAccountID, onSuccess, onFail);
            }, () => onLoadFail?.Invoke());
        }

        /// <summary>
        /// Saves the live settings object itself; the provider's error code is dropped and only
        /// onSaveFail is called.
        /// </summary>
        public void SaveUserSettingsToStorage(Action onSaveSuccess, Action onSaveFail)
        {
            FetchAccountIDFromProvider(() =>
            {
                Action onSuccess = () => onSaveSuccess?.Invoke();
                Action<SaveUserSettingsError> onFail = errorCode => onSaveFail?.Invoke();
                userSettingsProvider.SaveUserSettings(userAccountID, settings, onSuccess, onFail);
            }, () => onSaveFail?.Invoke());
        }

        /// <summary>
        /// Fetches only while userAccountID is null or empty; once set, it is reused. On a provider
        /// error onFetchFailed runs, and onFinishedFetching never runs.
        /// </summary>
        private void FetchAccountIDFromProvider(Action onFinishedFetching, Action onFetchFailed)
        {
            if (string.IsNullOrEmpty(userAccountID))
            {
                RG.Log(logCat, "AccountID not set, will fetch from provider.");
                accountIDProvider.GetAccountID(id =>
                {
                    RG.Log(logCat, "AccountID fetched from provider successfully.");
                    // Stored before the continuation runs, because the load and save continuations
                    // read userAccountID from this field.
                    userAccountID = id;
                    onFinishedFetching?.Invoke();
                }, error =>
                {
                    RG.Log(logCat, "Unable to fetch account ID for user.");
                    onFetchFailed?.Invoke();
                });
            }
            else
            {
                RG.Log(logCat, "AccountID already set, no need to fetch it from provider.");
                onFinishedFetching?.Invoke();
            }
        }

        /// <summary>
        /// Copies field by field through the public setters instead of replacing the settings
        /// object, so loaded volumes are clamped and sent to the audio system like any other
        /// change.
        /// </summary>
        private void UpdateUserSettings(UserSettings newUserSettings)
        {
            UpdateAudioSettings(newUserSettings);
            UpdateHandSettings(newUserSettings);
            UpdateGameSettings(newUserSettings);
            UpdateOtherSettings(newUserSettings);
            UpdateLanguageSettingsAfterLoading(newUserSettings);
        }

        private void UpdateHandSettings(UserSettings newUserSettings)
        {
            PreferredHand = newUserSettings.preferredHand;
            ShouldVibrate = newUserSettings.shouldVibrate;
        }

        private void UpdateGameSettings(UserSettings newUserSettings)
        {
            ShowBasement = newUserSettings.showBasement;
            // Negated because the setter takes the shown state while the saved field holds the
            // hidden state.
            ShowRoomCode = ! newUserSettings.hideRoomCode;
            TiltTable = newUserSettings.tiltTable;
            CrossplayEnabled = newUserSettings.crossplayEnabled;
        }

        private void UpdateOtherSettings(UserSettings newUserSettings)
        {
            UseVignette = newUserSettings.useVignette;
        }
        
        private void UpdateAudioSettings(UserSettings newUserSettings)
        {
            MusicVolume = newUserSettings.musicVolume;
            SFXVolume = newUserSettings.sfxVolume;
            VoiceChatVolume = newUserSettings.voiceChatVolume;
        }

        private void UpdateLanguageSettingsAfterLoading(UserSettings newUserSettings)
        {
            // Unlike the LanguageLocaleCode setter, which ignores an unavailable code, loading
            // replaces it with the facade's default locale.
            if (! localizationFacade.IsLocaleAvailable(newUserSettings.languageLocaleCode))
            {
                RG.Log(logCat, $"Language locale '{newUserSettings.languageLocaleCode}' is not available. " +
                               "Resetting locale to default setting.");
                ResetLanguageDefaults();
            }
            else
            {
                UpdateLocale(newUserSettings.languageLocaleCode);
            }
        }

        /// <summary>
        /// Stores and applies any locale string without asking the facade whether it is available;
        /// the setter and the loader do that check first.
        /// </summary>
        public void UpdateLocale(string locale)
        {
            RG.Log(logCat, $"Changing language locale from '{settings.languageLocaleCode}' to '{locale}'");
            settings.languageLocaleCode = locale;
            localizationFacade.SetCurrentLocale(locale);
        }

        /// <summary>
        /// Resets the game, audio, hand, language and other groups; basement state, last basement
        /// state and UseAR belong to none of them.
        /// </summary>
        public void ResetAllSettingsToDefault()
        {
            ResetGameDefaults();
            ResetAudioDefaults();
            ResetHandDefaults();
            ResetLanguageDefaults();
            ResetOtherDefaults();
        }

        /// <summary>
        /// The template has no language value; the default comes from the localization facade.
        /// </summary>
        private void ResetLanguageDefaults()
        {
            UpdateLocale(localizationFacade.GetDefaultLocale());
        }

        /// <summary>
        /// ShowRoomCode goes through the inverted property on both sides, so the template's hide
        /// flag ends up stored unchanged.
        /// </summary>
        public void ResetGameDefaults()
        {
            ShowBasement = defaultUserSettings.ShowBasement;
            TiltTable = defaultUserSettings.TiltTable;
            ShowRoomCode = defaultUserSettings.ShowRoomCode;
            CrossplayEnabled = defaultUserSettings.CrossplayEnabled;
        }

        public void ResetAudioDefaults()
        {
            MusicVolume = defaultUserSettings.MusicVolume;
            SFXVolume = defaultUserSettings.SFXVolume;
            VoiceChatVolume = defaultUserSettings.VoiceChatVolume;
        }

        public void ResetHandDefaults()
        {
            PreferredHand = defaultUserSettings.PreferredHand;
            ShouldVibrate = defaultUserSettings.ShouldVibrate;
        }

        public void ResetOtherDefaults()
        {
            UseVignette = defaultUserSettings.UseVignette;
        }

        /// <summary>
        /// Steps pass through the clamping setter, so with a step of 0.1 a volume of 0.95 becomes
        /// 1, and a further increase stays at 1.
        /// </summary>
        public void IncreaseVoiceChatVolume()
        {
            VoiceChatVolume += VolumeStep;
        }

        /// <summary>
        /// Clamped at 0 the same way; 0.05 minus a 0.1 step gives 0.
        /// </summary>
        public void DecreaseVoiceChatVolume()
        {
            VoiceChatVolume -= VolumeStep;
        }

        /// <summary>
        /// Any value is accepted and clamped to 0..1 by the property.
        /// </summary>
        public void SetVoiceChatVolume(float volume)
        {
            VoiceChatVolume = volume;
        }

        public void IncreaseMusicVolume()
        {
            MusicVolume += VolumeStep;
        }

        public void DecreaseMusicVolume()
        {
            MusicVolume -= VolumeStep;
        }

        public void SetMusicVolume(float volume)
        {
            MusicVolume = volume;
        }

        public void IncreaseSFXVolume()
        {
            SFXVolume += VolumeStep;
        }

        public void DecreaseSFXVolume()
        {
            SFXVolume -= VolumeStep;
        }

        public void SetSFXVolume(float volume)
        {
            SFXVolume = volume;
        }

        /// <summary>
        /// Flips only the boolean; BasementState is not updated to match.
        /// </summary>
        public void ToggleShowBasement()
        {
            ShowBasement = !ShowBasement;
        }

        /// <summary>
        /// Cycles Show to Hide and Hide to Show, with AR leaving to Hide; ShowBasement is kept in
        /// step with the new state, and UseAR is always cleared, so this never enters AR.
        /// </summary>
        public void NextBasementState()
        {
            // Recorded before the change, so LastBasementState holds the state this call left.
            LastBasementState = BasementState;
            bool isOculus = MotherbrainGlobalVars.IsRunningOnQuest;
            if (BasementState == UserSettings.BasementState.Show)
            {
                BasementState = UserSettings.BasementState.Hide;
                ShowBasement = false;
            }
            else if (BasementState == UserSettings.BasementState.AR)
            {
                BasementState = UserSettings.BasementState.Hide;
                ShowBasement = false;
            }
            else if (BasementState == UserSettings.BasementState.Hide)
            {
                BasementState = UserSettings.BasementState.Show;
                ShowBasement = true;
            }
            UseAR = false;
        }

        /// <summary>
        /// Mirror of NextBasementState with the same two-state cycle, except that AR leaves to Show
        /// instead of Hide.
        /// </summary>
        public void PreviousBasementState()
        {
            LastBasementState = BasementState;
            bool isOculus = MotherbrainGlobalVars.IsRunningOnQuest;
            if (BasementState == UserSettings.BasementState.Hide)
            {
                BasementState = UserSettings.BasementState.Show;
                ShowBasement = true;
            }
            else if (BasementState == UserSettings.BasementState.AR)
            {
                BasementState = UserSettings.BasementState.Show;
                ShowBasement = true;
            }
            else if (BasementState == UserSettings.BasementState.Show)
            {
                BasementState = UserSettings.BasementState.Hide;
                ShowBasement = false;
            }
            UseAR = false;
        }
        
        public void ToggleShowRoomCode()
        {
            ShowRoomCode = !ShowRoomCode;
        }

        public void ToggleTableTilt()
        {
            TiltTable = !TiltTable;
        }

        public void ToggleUseVignette()
        {
            UseVignette = !UseVignette;
        }

        public void ToggleCrossplay()
        {
            CrossplayEnabled = ! CrossplayEnabled;
        }

        public List<LocalizedLanguageName> GetSelectableLanguages()
        {
            return localizationFacade.GetAvailableLocalizedLanguageNames();
        }
    }
}
