/*
 * Binds three sliders to the user audio volumes. Each slider works on a 0–100 scale: every value
 * change is divided by 100 and sent to the settings controller, and settings are saved when a drag
 * ends. RefreshView multiplies the stored volumes back up for display. Each time the page is
 * enabled it asks for the audio input sources to be updated and redraws. While enabled, it also
 * redraws whenever those sources change.
 */
using Boardgame.UserAdjustableSettings;
using Fidelity;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.Ui.Settings
{
    // This view controls the display and publishes the values for the audio settings. The slider value changes are applied immediately.
    public class NonVrAudioSettingsPageController : NonVrSettingsPageControllerBase
    {
        [SerializeField]
        private NonVrSettingSlider musicVolumeSetting;
        [SerializeField]
        private NonVrSettingSlider sfxVolumeSetting;

        [SerializeField] private NonVrSettingSlider voiceChatVolumeSetting;

        /// <summary>
        /// Converts between slider and stored scale, e.g. stored 0.5 shows as 50 and slider 75 is
        /// stored as 0.75.
        /// </summary>
        private const float valueMultiplier = 100f;

        private bool isViewEnabled;

        public override NonVrSettingsViewController.SettingsCategory Category => NonVrSettingsViewController.SettingsCategory.audio;

        public override void Initialize(GameContext gameContext)
        {
            base.Initialize(gameContext);
            // Subscribed once at initialization; OnAudioInputSourcesChanged checks isViewEnabled,
            // so a hidden page ignores the event.
            gameContext.nonVr.userSettings.AudioInputSorcesChanged += OnAudioInputSourcesChanged;
        }

        public override void LoadSettingsVisuals()
        {
            base.LoadSettingsVisuals();
            var gameUserSettingsController = gameContext.userSettingsController;

            // The volume is applied on every slider step so it is heard immediately, while saving
            // runs once per drag on EndDragging rather than on each value change.
            musicVolumeSetting.ValueChanged += (volume) => { gameUserSettingsController.SetMusicVolume(volume / valueMultiplier); };
            musicVolumeSetting.EndDragging += (volume) => { SaveVrSettings(); };

            sfxVolumeSetting.ValueChanged += (volume) => { gameUserSettingsController.SetSFXVolume(volume / valueMultiplier); };
            sfxVolumeSetting.EndDragging += (volume) => { SaveVrSettings(); };

            voiceChatVolumeSetting.ValueChanged += (volume) => { gameUserSettingsController.SetVoiceChatVolume(volume / valueMultiplier); };
            voiceChatVolumeSetting.EndDragging += (volume) => { SaveVrSettings(); };
        }

        protected override void RefreshView()
        {
            UserSettingsController userSettingsController = UserVrSettingsController;
            musicVolumeSetting.SetValue(userSettingsController.MusicVolume * valueMultiplier);
            sfxVolumeSetting.SetValue(userSettingsController.SFXVolume * valueMultiplier);
            voiceChatVolumeSetting.SetValue(userSettingsController.VoiceChatVolume * valueMultiplier);
        }

        private void OnAudioInputSourcesChanged()
        {
            if (isViewEnabled)
            {
                 UpdateAllVisuals();
            }
        }

        protected override void OnEnable()
        {
            // Set before UpdateAudioInputSources, so an AudioInputSorcesChanged raised during that
            // call already passes the isViewEnabled check.
            isViewEnabled = true;
            gameContext.nonVr.userSettings.UpdateAudioInputSources(false);
            UpdateAllVisuals();
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            isViewEnabled = false;
            base.OnDisable();
        }

        private void Log(string msg)
        {
            RG.Log($"[{GetType().Name}] {msg}");
        }

        private void LogError(string msg)
        {
            RG.LogError($"[{GetType().Name}] {msg}");
        }

        protected override void ResetToDefaultSettings()
        {
            // Defaults are restored and saved before the base reset, so anything the base does
            // afterwards sees the saved default volumes.
            UserVrSettingsController.ResetAudioDefaults();
            SaveVrSettings();
            base.ResetToDefaultSettings();
        }
    }
}
