/*
 * Shows the hold-to-skip hint as a pulsing canvas group. OnEnable sets the hint text for VR input,
 * using a pinch message under hand tracking and the button name otherwise. It then subscribes to
 * SkipStarted and can show the hint at once. EnableSkipInfo either pulses the hint and hides it,
 * or fades it out; infoAnimationId tracks the running tween so starting a new one cancels the old.
 * When a skip starts, the hint unsubscribes and hides.
 */
using Fidelity.Localization;
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.Onboarding
{
    public class SkipOnboardingInfo : MonoBehaviour
    {
        [SerializeField]
        private string leaveButtonName = "A";

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private LocalizedText holdButtonToLeaveLocalizedText;

        [SerializeField]
        private bool autoShowImmediately;

        private const int showAmount = 3;

        private int showed;

        private bool infoEnabled;

        private int infoAnimationId = -1;

        private LeanTweenType leanTweenType = LeanTweenType.easeInOutCirc;

        private void OnEnable()
        {
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                if (MotherbrainGlobalVars.IsUsingHandTracking())
                {
                    holdButtonToLeaveLocalizedText.ShowRawText(Singleton<Locale>.Instance.GetString("Ui/loadingLevel/intro/holdPinchSkip"));
                }
                else
                {
                    leaveButtonName = "A";
                    holdButtonToLeaveLocalizedText.SetTemplateArgument(0, leaveButtonName);
                }
            }

            // Removing before adding keeps a single subscription across repeated enables.
            SkipOnboardingController.SkipStarted -= OnSkipStarted;
            SkipOnboardingController.SkipStarted += OnSkipStarted;
            if (autoShowImmediately && GameHub.IsOnboarding)
            {
                // Clearing the flag makes sure the following EnableSkipInfo(true) is not ignored
                // as a repeat.
                infoEnabled = false;
                EnableSkipInfo(enable: true);
            }
        }

        private void OnDisable()
        {
            // Only the non-VR platform unsubscribes on disable; in VR the subscription lasts until
            // destroy.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                Cleanup();
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            SafelyCancelInfoAnimation();
            SkipOnboardingController.SkipStarted -= OnSkipStarted;
        }

        private void SafelyCancelInfoAnimation()
        {
            if (infoAnimationId >= 0)
            {
                LeanTween.cancel(infoAnimationId);
                infoAnimationId = -1;
            }
        }

        private void OnSkipStarted()
        {
            SkipOnboardingController.SkipStarted -= OnSkipStarted;
            SafelyCancelInfoAnimation();
            canvasGroup.gameObject.SetActive(value: false);
        }

        public void EnableSkipInfo(bool enable)
        {
            if (enable == infoEnabled)
            {
                return;
            }

            if (enable)
            {
                // The check runs before the increment, so the hint can be shown four times: showed
                // goes 0→1, 1→2, 2→3, 3→4, then 4 > 3 refuses.
                if (showed > showAmount)
                {
                    return;
                }

                showed++;
            }

            infoEnabled = enable;
            if (enable)
            {
                canvasGroup.gameObject.SetActive(enable);
                SafelyCancelInfoAnimation();
                // Pulses alpha toward 0.6 over 2 s in ping-pong loops, then hides the canvas when
                // the tween completes.
                infoAnimationId = LeanTween.value(canvasGroup.alpha, 0.6f, 2f).setLoopType(leanTweenType).setLoopPingPong(2)
                    .setOnUpdate(delegate(float alpha)
                    {
                        UpdateAlpha(alpha);
                    })
                    .setOnComplete(HideCanvas)
                    .id;
            }
            else
            {
                SafelyCancelInfoAnimation();
                // A short 0.2 s fade-out, then the canvas is hidden.
                infoAnimationId = LeanTween.value(canvasGroup.alpha, 0f, 0.2f).setOnUpdate(delegate(float alpha)
                {
                    UpdateAlpha(alpha);
                }).setOnComplete(HideCanvas).id;
            }
        }

        private void UpdateAlpha(float alpha)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }
        }

        public void ResetAnimation()
        {
            SafelyCancelInfoAnimation();
            HideCanvas();
        }

        private void HideCanvas()
        {
            UpdateAlpha(0f);
            canvasGroup?.gameObject.SetActive(value: false);
            // HideCanvas leaves infoEnabled unchanged, so after an auto-hide a further
            // EnableSkipInfo(true) is ignored until EnableSkipInfo(false) runs.
            infoAnimationId = -1;
        }
    }
}
