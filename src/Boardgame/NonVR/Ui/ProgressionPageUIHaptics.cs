/*
 * Plays a button-click haptic each time the referenced progress bar reports an unlock position
 * change, subscribing only while enabled. The haptic module is a static field set by
 * InjectHapticModule and shared by every instance. Until it is set, no haptic plays. PlayStation 5
 * uses its own haptic id.
 */
using Boardgame.Haptic;
using UnityEngine;
using IHapticModule = Boardgame.Haptic.IHapticModule;

namespace Boardgame.NonVR.Ui {
public class ProgressionPageUIHaptics : MonoBehaviour {
    public static void InjectHapticModule(IHapticModule hapticModule)
    {
        ProgressionPageUIHaptics.hapticModule = hapticModule;
    }

    public void OnEnable()
    {
        this.progressBarController.unlockPositionUpdated += this.OnUnlockPositionUpdated;
    }

    public void OnDisable()
    {
        this.progressBarController.unlockPositionUpdated -= this.OnUnlockPositionUpdated;
    }

    private void OnUnlockPositionUpdated(int _)
    {
        HapticId id = (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5) ? HapticId.ButtonClick_PS5 : HapticId.ButtonClick_Default;
        ProgressionPageUIHaptics.hapticModule?.Play(HapticHand.Unspecified, id, false);
    }

    [SerializeField]
    private NonVrProgressBarController progressBarController;

    private static IHapticModule hapticModule;
}
}
