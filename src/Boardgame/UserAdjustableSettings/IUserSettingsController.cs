/*
 * Declares storage providers that load and save UserSettings by account id, reporting errors
 * through callbacks. It also declares the controller that reads, changes, resets and persists the
 * settings. The controller exposes audio volumes, hand preference, table tilt, vibration, basement
 * display, crossplay, AR, vignette and language as properties. It adds step, toggle and cycle
 * helpers and several grouped resets. LoadFromStorage and SaveUserSettingsToStorage take only
 * success and failure callbacks.
 */
using System;
using System.Collections.Generic;
using Localization;

namespace Boardgame.UserAdjustableSettings
{
    public enum LoadUserSettingsError
    {
        /// <summary>
        /// Kept apart from Unknown so a missing save can be told from a failed one.
        /// </summary>
        NoPreviousUserSettingsExist,
        Unknown,
    }

    public enum SaveUserSettingsError
    {
        Unknown,
    }

    public enum DeleteUserSettingsError
    {
        Unknown,
    }

    /// <summary>
    /// Both operations need the account id, while the controller's storage methods take only
    /// callbacks.
    /// </summary>
    public interface IUserSettingsProvider
    {
        void LoadUserSettings(string userAccountID, Action<UserSettings> onSuccess, Action<LoadUserSettingsError> onFail);
        void SaveUserSettings(string userAccountID, UserSettings userSettings, Action onSuccess, Action<SaveUserSettingsError> onFail);
    }

    public interface IUserSettingsController
    {
        bool TiltTable { get; set; }
        float MusicVolume { get; set; }
        UserSettings.Hand PreferredHand { get; set; }
        bool PrefersLeftHand { get; }
        bool PrefersRightHand { get; }
        float SFXVolume { get; set; }
        bool ShouldVibrate { get; set; }
        bool ShowBasement { get; set; }
        bool CrossplayEnabled { get; set; }
        bool UseAR { get; set; }
        UserSettings.BasementState BasementState { get; set; }
        UserSettings.BasementState LastBasementState { get; set; }
        bool UseVignette { get; set; }
        float VoiceChatVolume { get; set; }
        string LanguageLocaleCode { get; set; }
        void IncreaseVoiceChatVolume();
        void DecreaseVoiceChatVolume();
        void IncreaseMusicVolume();
        void DecreaseMusicVolume();
        void IncreaseSFXVolume();
        void DecreaseSFXVolume();
        void LoadFromStorage(Action onLoadSuccess, Action onLoadFail);
        void ResetAllSettingsToDefault();
        void ResetAudioDefaults();
        void ResetGameDefaults();
        void ResetHandDefaults();
        void ResetOtherDefaults();
        void SaveUserSettingsToStorage(Action onSaveSuccess, Action onSaveFail);
        void ToggleShowBasement();
        void NextBasementState();
        void PreviousBasementState();
        void ToggleTableTilt();
        void ToggleUseVignette();
        void ToggleCrossplay();
        List<LocalizedLanguageName> GetSelectableLanguages();
    }
}
