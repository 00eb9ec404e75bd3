/*
 * Wraps a NonVrButton as a settings entry. It forwards clicks to the Clicked action, writes a
 * label into every localized text under the button, and mirrors the selection state into the
 * button animator.
 */
using TMPro;
using System;
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingButton : NonVrSettingBase
    {
        public Action Clicked = null;

        [SerializeField] protected NonVrButton button = null;

        protected LocalizedText[] buttonLocalizers = null;

        private bool initialized = false;

        protected override void Awake()
        {
            Initialize();
        }

        private void OnClick()
        {
            Clicked?.Invoke();
        }

        /// <summary>
        /// Sets the flag, hooks OnClick and caches every LocalizedText under the button, including
        /// inactive ones. SetButtonText calls this itself if Awake has not run yet.
        /// </summary>
        public void Initialize()
        {
            initialized = true;

            button.onClick.AddListener(OnClick);
            buttonLocalizers = button.GetComponentsInChildren<LocalizedText>(true);
        }

        public void SetButtonText(string label)
        {
            if (!initialized)
            {
                Initialize();
            }
            // The same label is shown in every cached localizer.
            for (int textIndex = 0, count = buttonLocalizers.Length; textIndex < count; textIndex += 1)
            {
                buttonLocalizers[textIndex].ShowString(label);
            }
        }

        /// <summary>
        /// Call this only after initialize.
        /// Use it to call/trigger button clicked externally.
        /// </summary>
        public void SimulateClick()
        {
            // Does nothing until Initialize has run.
            if (initialized)
            {
                OnClick();
            }
        }

        protected override void OnSelectStateChanged(bool newState)
        {
            // The selection state reaches the button only through the animator's "Selected" bool.
            button.animator.SetBool("Selected", newState);
        }
    }
}
