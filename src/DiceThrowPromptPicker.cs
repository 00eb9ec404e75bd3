/*
 * Shows one of two dice-throw prompts, keyboard-and-mouse or gamepad, and does so only on non-VR
 * platforms. OnEnable subscribes to controller changes and applies the current type at once, so
 * the right prompt shows before any change fires.
 */
using Fidelity.Singleton;
using Boardgame.NonVR;
using Boardgame.NonVR.Ui;
using UnityEngine;

public class DiceThrowPromptPicker : MonoBehaviour
{
    [SerializeField]
    private GameObject defaultText;
    [SerializeField]
    private GameObject gamepadText;

    public void OnEnable()
    {
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            return;

        NonVrInput.Instance.ControllerTypeChanged += OnControllerTypeChanged;
        OnControllerTypeChanged(NonVrInput.Instance.GetCurrentControllerType());
    }

    public void OnDisable()
    {
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            return;
        
        NonVrInput.Instance.ControllerTypeChanged -= OnControllerTypeChanged;
    }

    private void OnControllerTypeChanged(ControllerType newControllerType)
    {
        // Exactly one text is active, and every type other than KeyboardAndMouse gets the gamepad
        // text.
        defaultText.SetActive(newControllerType == ControllerType.KeyboardAndMouse);
        gamepadText.SetActive(newControllerType != ControllerType.KeyboardAndMouse);
    }
}
