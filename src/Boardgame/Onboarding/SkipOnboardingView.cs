/*
 * Holds the serialized references for the skip-onboarding UI that SkipOnboardingController drives:
 * the fade canvas group, the prompt and countdown texts, the VR flag and a cancel button.
 * SetWhetherSkipping shows exactly one of the two texts, so the prompt gives way to the countdown
 * while a skip runs.
 */
using UnityEngine;

using Fidelity.Localization;
using Prototyping;

namespace Boardgame.Onboarding
{
    public class SkipOnboardingView : MonoBehaviour
    {
        [SerializeField]
        public Button leaveButtonVR = Button.A;

        [Header("For fading in and out")]
        [SerializeField]
        public CanvasGroup canvasGroup;

        [Header("Textfield that shows 'Hold [button] to skip")]
        [SerializeField]
        public LocalizedText skipPromptText;

        [Header("Textfield that shows 'skipping in 3...'")]
        [SerializeField]
        public LocalizedText skipProcessText;

        [Header("if VR version then it needs to track head position and scale")]
        [SerializeField]
        public bool isVR;

        [SerializeField]
        private ClickableButton buttonCancel;

        /// <summary>
        /// On VR platforms the cancel button calls ForceSkip, which skips at once; its parent
        /// object is shown only when isVR is set.
        /// </summary>
        public void Init(SkipOnboardingController skipOnboardingController)
        {
            if (MotherbrainGlobalVars.IsRunningOnVRPlatform)
            {
                buttonCancel.clickCallback = skipOnboardingController.ForceSkip;
                buttonCancel.transform.parent.gameObject.SetActive(isVR);
            }
        }

        public void SetActive(bool active)
        {
            canvasGroup.gameObject.SetActive(active);
        }

        public void SetWhetherSkipping(bool isSkipping)
        {
            skipPromptText.gameObject.SetActive(!isSkipping);
            skipProcessText.gameObject.SetActive(isSkipping);
        }
    }
}
