/*
 * Plays a click haptic when the EventSystem selects this object and an unclick haptic when it is
 * submitted. The static module is set through InjectHapticModule and shared by every instance. If
 * it is unset, nothing plays. PlayStation 5 gets its own haptic ids.
 */
using Boardgame.Haptic;
using UnityEngine;
using UnityEngine.EventSystems;
using IHapticModule = Boardgame.Haptic.IHapticModule;

namespace Boardgame.NonVR.Ui {
public class SelectSubmitUIHaptics : MonoBehaviour, ISelectHandler, IEventSystemHandler, ISubmitHandler {
    public static void InjectHapticModule(IHapticModule hapticModule)
    {
        SelectSubmitUIHaptics.hapticModule = hapticModule;
    }

    public void OnSelect(BaseEventData eventData)
    {
        HapticId id = (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5) ? HapticId.ButtonClick_PS5 : HapticId.ButtonClick_Default;
        SelectSubmitUIHaptics.hapticModule?.Play(HapticHand.Unspecified, id, false);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        HapticId id = (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5) ? HapticId.ButtonUnClick_PS5 : HapticId.ButtonUnClick_Default;
        SelectSubmitUIHaptics.hapticModule?.Play(HapticHand.Unspecified, id, false);
    }

    private static IHapticModule hapticModule;
}
}
