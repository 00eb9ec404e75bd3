/*
 * Shows the input glyph bound to one action inside a localized prompt by writing it into a chosen
 * template argument of a LocalizedText. The glyph list comes from the NonVrInput singleton and is
 * fetched again whenever control mappings change. The ShowNextBoundInput tick cycles through
 * several bindings unless only the first is wanted. Subscriptions are made in OnEnable and removed
 * in OnDisable, and OnEnable also refreshes once so the prompt is right before any event fires.
 */
using Fidelity.Localization;
using UnityEngine;
using System.Collections.Generic;
using Fidelity;

namespace Boardgame.NonVR.Ui
{
    public class ControlPromptGlyph : MonoBehaviour
    {
        [SerializeField]
        private LocalizedText promptLocalizer;

        [SerializeField]
        private InputActionType actionToDisplay;

        [Tooltip("The index of the template argument in the localized string to modify")]
        [SerializeField]
        private int targetTemplateArgumentIndex;

        [Header("Text Injection")]
        [SerializeField]
        private string insertBefore;
        [SerializeField]
        private string insertAfter;
        [SerializeField]
        private bool onlyDisplayFirstBinding = true;
        public string CurrentDisplayedMapping
        {
            get
            {
                int numMappings = displayedMappings.Count;

                // Yields an empty string instead of throwing when no glyph is bound or the index
                // is out of range.
                string displayedMapping = (numMappings > 0 && displayedMappingIndex < numMappings) ? displayedMappings[displayedMappingIndex] : "";

                if ((NonVrInput.IsKeyboardMouse && overrideColorForKeyboardMouse) || (NonVrInput.IsGamepad && overrideColorForGamepad))
                {
                    // Wraps the glyph in a rich-text color tag built from the override's RGB hex;
                    // the override's alpha is not included.
                    displayedMapping = "<color=#" + ColorUtility.ToHtmlStringRGB(colorOverride) + ">" + displayedMapping + "</color>";
                }

                return displayedMapping;
            }
        }

        /// <summary>
        /// The prefix and suffix text are added only for keyboard and mouse; gamepad glyphs get
        /// neither.
        /// </summary>
        public string CurrentDisplayedMappingWithAffixes => NonVrInput.IsKeyboardMouse ? (insertBefore + CurrentDisplayedMapping + insertAfter) : CurrentDisplayedMapping;

        private List<string> displayedMappings = new();

        private int displayedMappingIndex = 0;

        [Header("Color Overrides")]
        [SerializeField]
        private bool overrideColorForKeyboardMouse;
        [SerializeField]
        private bool overrideColorForGamepad;
        [SerializeField]
        private Color colorOverride;

        /// <summary>
        /// A negative newIndex, which is the default, keeps the current template argument index.
        /// The glyph list is fetched again at once either way.
        /// </summary>
        public void SetAction(InputActionType newAction, int newIndex = -1)
        {
            actionToDisplay = newAction;

            if (newIndex >= 0)
                targetTemplateArgumentIndex = newIndex;

            OnMappingChanged();
        }

        private void OnEnable()
        {
            NonVrInput.ControlMappingChanged += OnMappingChanged;
            NonVrInput.ShowNextBoundInput += OnMappingDisplayTick;

            OnMappingChanged();
        }

        private void OnDisable()
        {
            NonVrInput.ControlMappingChanged -= OnMappingChanged;
            NonVrInput.ShowNextBoundInput -= OnMappingDisplayTick;
        }

        private void OnMappingChanged()
        {
            // Fetching a new list restarts the cycling from the first glyph.
            displayedMappings = Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.GetGlyphsForAction(actionToDisplay);
            displayedMappingIndex = 0;
            UpdateDisplayedMapping();
        }

        private void OnMappingDisplayTick()
        {
            if (onlyDisplayFirstBinding)
            {
                displayedMappingIndex = 0;
            }
            else
            {
                displayedMappingIndex++;
            }

            // Wraps back to the first glyph: with three glyphs at index 2, a tick makes it 3,
            // which resets to 0. An empty list keeps the index at 0.
            if (displayedMappingIndex >= displayedMappings.Count)
                displayedMappingIndex = 0;

            UpdateDisplayedMapping();
        }

        private void UpdateDisplayedMapping()
        {
            if (promptLocalizer != null)
            {
                promptLocalizer.SetTemplateArgument(targetTemplateArgumentIndex, CurrentDisplayedMappingWithAffixes);
            }
        }
    }
}
