/*
 * A settings row that shows the glyph for an input action beside a localized prompt, using either
 * the generic or the hold wording.
 */
using Fidelity.Localization;
using UnityEngine;

#pragma warning disable 0649
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingControlMapping : NonVrSettingBase
    {
        [SerializeField]
        private LocalizedText controlMappingLocalizer;

        [SerializeField]
        private ControlPromptGlyph controlPromptGlyph;

        private bool showHoldPrompt;
        private const string genericPromptLocalizationString = "Ui/controlPrompts/generic";
        private const string holdPromptLocalizationString = "Ui/controlPrompts/genericHold";

        protected override void Awake()
        {
        }

        private void OnDestroy()
        {
        }

        public void SetAction(InputActionType action)
        {
            controlPromptGlyph.SetAction(action);
        }

        /// <summary>
        /// Calling with no argument shows the generic prompt; true switches to the hold wording.
        /// </summary>
        public void SetWhetherRequiresHold(bool requiresHold = false)
        {
            string promptKey = requiresHold ? holdPromptLocalizationString : genericPromptLocalizationString;

            controlMappingLocalizer.ShowString(promptKey);
        }
    }
}
