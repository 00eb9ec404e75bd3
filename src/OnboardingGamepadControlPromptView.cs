/*
 * Shows the gamepad picture and the action-specific object for a tutorial action on the given
 * controller type. The view remembers the two objects it turned on, so each new request, or
 * ClearDisplayedAction, can hide them first.
 */
using UnityEngine;
using Onboarding;
using Boardgame.NonVR;

public class OnboardingGamepadControlPromptView : MonoBehaviour
{
    [SerializeField] private GamepadActionImageMapping[] gamepadMappings;
    private GameObject currentlyShownGamepadObject;
    private GameObject currentlyShownActionObject;

    /// <summary>
    /// Hides and forgets both remembered objects. Each is skipped when nothing is remembered.
    /// </summary>
    public void ClearDisplayedAction()
    {
        if (currentlyShownGamepadObject != null)
        {
            currentlyShownGamepadObject.SetActive(false);
            currentlyShownGamepadObject = null;
        }
        if (currentlyShownActionObject != null)
        {
            currentlyShownActionObject.SetActive(false);
            currentlyShownActionObject = null;
        }
    }

    public bool TryDisplayActionMappingForGamepadType(ControllerType gamepadType, TutorialAction action)
    {
        // Clearing happens first, so any false return leaves nothing shown.
        ClearDisplayedAction();

        // Keyboard and mouse, and the Unknown action, never show a gamepad mapping.
        if (gamepadType == ControllerType.KeyboardAndMouse || action == TutorialAction.Unknown)
        {
            return false;
        }

        // The first mapping that lists the gamepad type decides the result. If it has no entry for
        // the action, the method returns false without checking later mappings.
        for (int i = 0, length = gamepadMappings.Length; i < length; i++)
        {
            GamepadActionImageMapping gamepadMapping = gamepadMappings[i];

            for (int j = 0, length1 = gamepadMapping.gamepadTypes.Length; j < length1; j++)
            {
                if (gamepadMapping.gamepadTypes[j] != gamepadType)
                {
                    continue;
                }
                
                for (int k = 0, length2 = gamepadMapping.actionImageMappings.Length; k < length2; k++)
                {
                    ActionToObjectMapping actionMapping = gamepadMapping.actionImageMappings[k];
                    if (actionMapping.action == action)
                    {
                        currentlyShownGamepadObject = gamepadMapping.gamepadObject;
                        currentlyShownActionObject = actionMapping.mappedObject;
                        // Both objects are remembered before they are shown, so the next call can
                        // hide them.
                        currentlyShownActionObject.SetActive(true);
                        currentlyShownGamepadObject.SetActive(true);
                        return true;
                    }
                }

                return false;
            }
        }

        return false;
    }

    [System.Serializable]
    public struct ActionToObjectMapping
    {
        public TutorialAction action;
        public GameObject mappedObject;
    }

    [System.Serializable]
    public struct GamepadActionImageMapping
    {
        public ControllerType[] gamepadTypes;
        public GameObject gamepadObject;
        public ActionToObjectMapping[] actionImageMappings;
    }
}
