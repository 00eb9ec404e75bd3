/*
 * Plays a single UI haptic every time its object is enabled, using a module injected once into a
 * static field shared by all instances; nothing plays before injection.
 */
using Boardgame.Haptic;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class EnableSubmitUIHaptics : MonoBehaviour
    {
        private static IHapticModule hapticModule;

        public static void InjectHapticModule(IHapticModule hapticModule)
        {
            EnableSubmitUIHaptics.hapticModule = hapticModule;
        }

        public void OnEnable()
        {
            HapticId id = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ? HapticId.UICancel : HapticId.UIHoverStarted;
            hapticModule?.Play(HapticHand.Unspecified, id);
        }
    }
}
