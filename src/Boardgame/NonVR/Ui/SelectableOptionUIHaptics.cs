/*
 * Plays a click haptic when the referenced selectable option becomes hovered, and ignores the
 * change back to not hovered. The handler is subscribed only while enabled. The static module is
 * shared and is called here without a null check, so InjectHapticModule must run before any hover.
 */
using Boardgame.Haptic;
using UnityEngine;
using IHapticModule = Boardgame.Haptic.IHapticModule;

namespace Boardgame.NonVR.Ui {
public class SelectableOptionUIHaptics : MonoBehaviour {
    public static void InjectHapticModule(IHapticModule hapticModule)
    {
        SelectableOptionUIHaptics.hapticModule = hapticModule;
    }

    public void OnEnable()
    {
        this.selectableOption.HoveredStateChanged += this.OnHoveredStateChanged;
    }

    public void OnDisable()
    {
        this.selectableOption.HoveredStateChanged -= this.OnHoveredStateChanged;
    }

    private void OnHoveredStateChanged(NonVrSelectableOptionBase _, bool newState)
    {
        // Leaving the hover state produces no haptic.
        if (!newState)
        {
            return;
        }
        HapticId id = (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5) ? HapticId.ButtonClick_PS5 : HapticId.ButtonClick_Default;
        SelectableOptionUIHaptics.hapticModule.Play(HapticHand.Unspecified, id, false);
    }

    [SerializeField]
    private NonVrSelectableOptionBase selectableOption;

    private static IHapticModule hapticModule;
}
}
