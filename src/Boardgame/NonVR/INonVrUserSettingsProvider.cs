/*
 * Loads and saves non-VR user settings for an account id, reporting through success callbacks or
 * typed load and save errors.
 */
using System;

namespace Boardgame.NonVR
{
    public interface INonVrUserSettingsProvider
    {
        void LoadNonVrUserSettings(string userAccountID, Action<NonVrUserSettings> onSuccess, Action<UserAdjustableSettings.LoadUserSettingsError> onFail);
        void SaveNonVrUserSettings(string userAccountID, NonVrUserSettings userSettings, Action onSuccess, Action<UserAdjustableSettings.SaveUserSettingsError> onFail);
    }
}
