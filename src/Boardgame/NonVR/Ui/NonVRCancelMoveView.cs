/*
 * Shows or hides a cancel-move prompt by toggling its own GameObject, and hides itself in Awake so
 * the prompt stays invisible until Show is called.
 */
using UnityEngine;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui
{
    public class NonVRCancelMoveView : MonoBehaviour
    {
        [SerializeField] LocalizedText localizer = null;
        [SerializeField] ControlPromptGlyph glyphProvider = null;

        const string fallbackMapping = "Esc - ";

        private void Awake()
        {
            Hide();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
