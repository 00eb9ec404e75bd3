/*
 * Fills in the intro's skip instruction once, in Awake. With hand tracking it shows the localized
 * hold-pinch string as raw text and returns early. Otherwise it puts the button name into template
 * argument 0.
 */
using Fidelity.Localization;
using Fidelity.Singleton;
using UnityEngine;

public class IntroSkipButtonInstruction : MonoBehaviour
{
    [SerializeField] private LocalizedText skipInstructionLocalizedText;
    [SerializeField] private string skipButtonName = "A";

    private void Awake()
    {
        if (MotherbrainGlobalVars.IsUsingHandTracking())
        {
            skipInstructionLocalizedText.ShowRawText(Singleton<Locale>.Instance.GetString("Ui/loadingLevel/intro/holdPinchSkip"));
            return;
        }

        skipButtonName = "A";
        skipInstructionLocalizedText.SetTemplateArgument(0, skipButtonName);
    }
}
