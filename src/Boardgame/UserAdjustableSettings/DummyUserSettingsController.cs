/*
 * Implements the settings controller interface with fixed answers: getters return constant values
 * (right hand, volumes of 1, basement shown, en-US locale), setters discard what they are given,
 * and every void method does nothing, including load and save, which never invoke their callbacks.
 * CrossplayEnabled is the exception, being an auto-property that keeps whatever is assigned and
 * starts false.
 */
using System.Collections.Generic;
using Localization;

namespace Boardgame.UserAdjustableSettings
{
    public class DummyUserSettingsController : IUserSettingsController
    {
        public bool TiltTable {
            get => true;
            set {}
        }

        public float MusicVolume {
            get => 1;
            set {}
        }

        public UserSettings.Hand PreferredHand {
            get => UserSettings.Hand.RightHand;
            set {}
        }

        /// <summary>
        /// Kept consistent with PreferredHand, which always reports the right hand.
        /// </summary>
        public bool PrefersLeftHand => false;
        public bool PrefersRightHand => true;

        public float SFXVolume {
            get => 1;
            set {}
        }

        public bool ShouldVibrate {
            get => false;
            set {}
        }

        public bool ShowBasement {
            get => true;
            set {}
        }

        public bool CrossplayEnabled { get; set; }

        public bool UseAR {
            get => false;
            set {}
        }
        public UserSettings.BasementState BasementState {
            get => UserSettings.BasementState.Show;
            set {}
        }
        public UserSettings.BasementState LastBasementState {
            get => UserSettings.BasementState.Show;
            set {}
        }
        public bool UseVignette {
            get => true;
            set {}
        }
        public float VoiceChatVolume {
            get => 1;
            set {}
        }

        /// <summary>
        /// Built once in the constructor and returned by GetSelectableLanguages as the same list
        /// instance, so a caller that changes it changes what later calls see.
        /// </summary>
        private readonly List<LocalizedLanguageName> languageNames;

        public string LanguageLocaleCode
        {
            get => "en-US";
            set {}
        }

        public void DecreaseMusicVolume() {}

        public void DecreaseSFXVolume() {}

        public void DecreaseVoiceChatVolume() {}

        public void IncreaseMusicVolume() {}

        public void IncreaseSFXVolume() {}

        public void IncreaseVoiceChatVolume() {}

        public void LoadFromStorage(System.Action onLoadSuccess, System.Action onLoadFail) {}

        public void ResetAllSettingsToDefault() {}

        public void ResetAudioDefaults() {}

        public void ResetGameDefaults() {}

        public void ResetHandDefaults() {}

        public void ResetOtherDefaults() {}

        public void SaveUserSettingsToStorage(System.Action onSaveSuccess, System.Action onSaveFail) {}

        public void ToggleTableTilt() {}

        public void ToggleShowBasement() {}

        public void ToggleUseVignette() {}

        public void ToggleCrossplay() {}

        public List<LocalizedLanguageName> GetSelectableLanguages() => languageNames;

        public DummyUserSettingsController()
        {
            // Offers only English under en-US, matching the fixed LanguageLocaleCode.
            languageNames = new List<LocalizedLanguageName>
            {
                new() {locale = "en-US", languageName = "English"},
            };
        }

        public void NextBasementState() {}

        public void PreviousBasementState() {}
    }
}
