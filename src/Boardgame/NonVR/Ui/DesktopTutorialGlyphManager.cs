/*
 * Drives the on-screen control glyphs for a tutorial step. SetGlyphsFromAction finds the input
 * actions mapped to a TutorialAction and hands them to the glyphs by position.
 * FormatTextWithGlyphs then fills the string.Format placeholders {0}, {1} and so on with each
 * glyph's current mapping text. Call SetGlyphsFromAction first so the text matches the step.
 */
using System.Collections.Generic;
using Onboarding;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class DesktopTutorialGlyphManager : MonoBehaviour
    {
        [SerializeField] private ControlPromptGlyph[] glyphs;
        [SerializeField] private InputActionsForTutorialActions[] actionMappings;


        public void SetGlyphsFromAction(TutorialAction tutorialAction)
        {
            var inputActions = GetInputActionsForTutorialAction(tutorialAction);
            // Glyphs beyond the number of mapped actions get Undefined. For example, 2 actions and 4
            // glyphs leave glyphs 2 and 3 blank.
            var actionCount = inputActions.Count;

            int glyphsCount = glyphs.Length;
            for (int i = 0; i < glyphsCount; i++)
            {
                glyphs[i].SetAction(i < actionCount ? inputActions[i] : InputActionType.Undefined, i);
            }
        }

        /// <summary>
        /// Scans the mappings in order and returns the input list of the first mapping whose
        /// tutorialActions contain the action, so an action listed in two mappings only ever gets
        /// the first. With no match it returns a new empty list, which sets every glyph to
        /// Undefined.
        /// </summary>
        private List<InputActionType> GetInputActionsForTutorialAction(TutorialAction tutorialAction)
        {
            var mappingsCount = actionMappings.Length;
            for (int i = 0; i < mappingsCount; i++)
            {
                var mapping = actionMappings[i];
                var tutorialActionsCount = mapping.tutorialActions.Length;
                for (int j = 0; j < tutorialActionsCount; j++)
                {
                    if (mapping.tutorialActions[j] == tutorialAction)
                        return mapping.inputActions;
                }
            }

            return new List<InputActionType>();
        }

        /// <summary>
        /// Placeholder i reads glyph i, so text such as "Press {0}" with one glyph shows that
        /// glyph's mapping. A placeholder index at or beyond glyphs.Length makes string.Format
        /// throw a FormatException.
        /// </summary>
        public string FormatTextWithGlyphs(string text)
        {
            int glyphsCount = glyphs.Length;
            string[] totalMappingsFormatted = new string[glyphs.Length];
            for (int i = 0; i < glyphsCount; i++)
            {
                totalMappingsFormatted[i] = glyphs[i].CurrentDisplayedMapping;
            }

            return string.Format(text, totalMappingsFormatted);
        }

        [System.Serializable]
        public struct InputActionsForTutorialActions
        {
            public TutorialAction[] tutorialActions;
            /// <summary>
            /// Order matters here: entry i is handed to glyph i.
            /// </summary>
            public List<InputActionType> inputActions;
        }
    }
}
