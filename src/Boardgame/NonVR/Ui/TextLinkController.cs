/*
 * Makes the TextMeshPro links in one text clickable and colors them on hover. Each LateUpdate
 * finds the link under the mouse. A left click while hovered either invokes a persistent
 * UnityEvent from a matching override, or opens the link's URL unless ignoreURL is set, and then
 * calls clickCallback. Highlighting rewrites the vertex colors of the link's characters.
 * ResetHighlights recolors every link on enable and whenever linkText changes, so the colors match
 * the new text.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Boardgame.NonVR.Ui
{
    public class TextLinkController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IClickCallback
    {
        [SerializeField] private TMP_Text linkText;
        [SerializeField] private bool ignoreURL;
        [SerializeField] private bool deselectOnClick;
        [SerializeField] private LinkOverride[] linkOverrides;

        [SerializeField] private Color32 linkDefaultColor = new Color32(6, 111, 108, 255);

        // link color, when hovered
        [SerializeField] private Color32 linkHighlightColor = new Color32(9, 158, 152, 255);

        /// <summary>
        /// The link under the mouse in the previous frame, or -1 for none; used to restore that
        /// link's color when the pointer moves off it.
        /// </summary>
        private int lastLinkID = -1;
        /// <summary>
        /// Set by pointer enter and exit on this object; clicks and hover coloring only apply while
        /// it is true.
        /// </summary>
        private bool hovered;

        public Action clickCallback { get; set; }

        private void OnEnable()
        {
            // TMP raises this event for every text object, so OnTextChanged filters it down to
            // linkText.
            TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
            ResetHighlights();
        }

        private void OnDisable()
        {
            TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
        }

        private void OnTextChanged(UnityEngine.Object target)
        {
            if (target == linkText)
                ResetHighlights();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
        }

        private void LateUpdate()
        {
            // A null camera makes TMP treat the mouse position as screen space, as for a Screen
            // Space Overlay canvas.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(linkText, Input.mousePosition, null);
            int linkCount = linkText.textInfo.linkCount;
            // With no links in the text, there is nothing to click or color.
            if (linkCount <= 0 || linkIndex > linkCount)
                return;
            if (hovered && Input.GetMouseButtonDown(0) &&
                linkIndex >= 0)
            {
                TMP_LinkInfo linkInfo = linkText.textInfo.linkInfo[linkIndex];

                // Without an override, the link's displayed text, not its link ID, is what gets
                // opened.
                string urlToOpen = linkInfo.GetLinkText();
                UnityEvent eventToCall = null;

                // Apply overrides to URL and UnityEvent
                for (int i = 0, iMax = linkOverrides.Length; i < iMax; i++)
                {
                    // The loop continues after a match, so a later override with the same index
                    // wins.
                    var linkOverride = linkOverrides[i];
                    if (linkOverride.linkIndex == linkIndex)
                    {
                        urlToOpen = linkOverride.useThisURL;
                        eventToCall = linkOverride.onClickEvent;
                    }
                }

                // Open the link
                if (eventToCall?.GetPersistentEventCount() > 0)
                {
                    // An override event with at least one persistent (Inspector-set) listener
                    // replaces opening the URL; listeners added only at runtime are not counted by
                    // GetPersistentEventCount.
                    eventToCall.Invoke();
                }
                else if (!ignoreURL)
                {
                    Application.OpenURL(urlToOpen);
                }

                // Runs on every link click, whichever branch was taken.
                clickCallback?.Invoke();

                if (deselectOnClick)
                {
                    // Clearing hovered and recoloring the clicked link drops its highlight
                    // straight after the click, and it stays unhighlighted until the next pointer
                    // enter or highlight reset.
                    hovered = false;
                    if (linkIndex >= 0)
                    {
                        TMP_LinkInfo clickedLinkInfo = linkText.textInfo.linkInfo[linkIndex];
                        UpdateLinkHighlight(clickedLinkInfo, false);
                    }
                }
            }

            // Colors only change when the link under the mouse changes. For example, moving from
            // link 0 to link 2 highlights 2 (if hovered) and restores 0. Moving off all links
            // gives -1 and only restores the old link.
            if (lastLinkID != linkIndex)
            {
                if (hovered && linkIndex >= 0)
                {
                    // Highlight new link
                    var linkInfo = linkText.textInfo.linkInfo[linkIndex];
                    UpdateLinkHighlight(linkInfo, true);
                }

                if (lastLinkID >= 0)
                {
                    // Restore previous link color
                    var linkInfo = linkText.textInfo.linkInfo[lastLinkID];
                    UpdateLinkHighlight(linkInfo, false);
                }
            }

            // Cache last link
            lastLinkID = linkIndex;
        }

        /// <summary>
        /// Each character is a quad of four vertices starting at vertexIndex in its material's
        /// mesh, so all four colors are set. UpdateVertexData then pushes the edited colors to the
        /// rendered mesh.
        /// </summary>
        private void UpdateLinkHighlight(TMP_LinkInfo linkInfo, bool isHighlighted)
        {
            int startCharacter = linkInfo.linkTextfirstCharacterIndex;
            Color32 desiredColor = isHighlighted ? linkHighlightColor : linkDefaultColor;

            for (int i = 0, iMax = linkInfo.linkTextLength; i < iMax; i++)
            {
                var linkCharacter = linkText.textInfo.characterInfo[startCharacter + i];

                int meshIndex = linkCharacter.materialReferenceIndex;
                int vertexIndex = linkCharacter.vertexIndex;

                Color32[] vertexColors = linkText.textInfo.meshInfo[meshIndex].colors32;

                for (int vertex = 0; vertex <= 3; vertex++)
                {
                    vertexColors[vertexIndex + vertex] = desiredColor;
                }
            }

            linkText.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        }

        public void AssignClickCallback(Action action)
        {
            clickCallback = action;
        }

        /// <summary>
        /// Paints the link under the mouse highlighted and every other link in the default color,
        /// and sets hovered to true only if the mouse is over a link.
        /// </summary>
        private void ResetHighlights()
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(linkText, Input.mousePosition, null);
            int linkCount = linkText.textInfo.linkCount;
            hovered = false;

            for (int i = 0; i < linkCount; i++)
            {
                var linkInfo = linkText.textInfo.linkInfo[i];
                bool highlight = i == linkIndex;

                UpdateLinkHighlight(linkInfo, highlight);

                if (highlight)
                    hovered = true;
            }
        }

        [Serializable]
        private struct LinkOverride
        {
            /// <summary>
            /// Position of the link in the text's linkInfo order, compared against the index found
            /// under the mouse.
            /// </summary>
            public int linkIndex;
            public string useThisURL;
            public UnityEvent onClickEvent;
        }
    }
}
