/*
 * Plays controller haptics when a settings dropdown opens, closes or moves its highlight. It
 * chooses different haptic ids on PlayStation 5 than on other platforms.
 */
using Boardgame.Haptic;
using Boardgame.NonVR.Ui.Settings;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class DropdownUIHaptics : MonoBehaviour
    {
        /// <summary>
        /// Static, so one injected module serves every instance. Until InjectHapticModule is
        /// called, the null-conditional calls play nothing.
        /// </summary>
        private static IHapticModule hapticModule;

        [SerializeField]
        private NonVrSettingDropdownBase dropdown;

        public static void InjectHapticModule(IHapticModule hapticModule)
        {
            DropdownUIHaptics.hapticModule = hapticModule;
        }

        /// <summary>
        /// The dropdown field must be assigned before the component is enabled, since its callbacks
        /// are subscribed here.
        /// </summary>
        public void OnEnable()
        {
            // Opening and closing share one handler, so both play the same haptic.
            dropdown.openedCallback += OnOpenedOrClosed;
            dropdown.closedCallback += OnOpenedOrClosed;
            dropdown.highlightChangedCallback += OnHighlightChanged;
        }

        public void OnDisable()
        {
            dropdown.openedCallback -= OnOpenedOrClosed;
            dropdown.closedCallback -= OnOpenedOrClosed;
            dropdown.highlightChangedCallback -= OnHighlightChanged;
        }

        private void OnOpenedOrClosed(NonVrSettingDropdownBase _)
        {
            PlayOpenOrClose();
        }

        private void OnHighlightChanged(NonVrSettingDropdownBase _)
        {
            PlayHighlightChanged();
        }

        private void PlayOpenOrClose()
        {
            HapticId id = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ? HapticId.UIToggle : HapticId.UIClick;
            hapticModule?.Play(HapticHand.Unspecified, id);
        }

        private void PlayHighlightChanged()
        {
            HapticId id = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ? HapticId.UICancel : HapticId.UIHoverStarted;
            hapticModule?.Play(HapticHand.Unspecified, id);
        }
    }
}
