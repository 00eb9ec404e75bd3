/*
 * Shows a hold-to-skip countdown panel in front of the camera and reports when the player has held
 * a skip input long enough. Initialize must run first: it finds the canvas and text, loads the
 * localized strings and enables skipping. While skipping is allowed, each Update checks the VR,
 * keyboard and hand-tracking buttons. Holding starts the countdown and fades the panel in, and
 * releasing stops it with a failed result. Holding until the countdown ends stops it with success
 * and runs the after-skip action from the settings.
 */
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using InspectorToolkit;
using Prototyping;
using UnityEngine;
using UnityEngine.Events;

namespace Boardgame
{
    public class SkipStateController : MonoBehaviour
    {
        public delegate void SkipFinishedDelegate(bool loadLobby);

        public delegate void SkipStartedDelegate();

        /// <summary>
        /// Distance of the panel from the camera; a non-zero overrideDistance in the settings
        /// replaces it.
        /// </summary>
        [SerializeField]
        private float defaultDistance = 20f;

        private float defaultShowSkipAnimeTime = 0.3f;

        private float defaultFollowSpeed = 7f;

        private float defaultScale = 25f;

        private const float defaultSkipTime = 2f;

        /// <summary>
        /// Twelve countdown steps, four per shown digit; reaching the end of the array completes
        /// the skip.
        /// </summary>
        private readonly string[] dotsTexts = new string[12]
        {
            "3", "3", "3", "3", "2", "2", "2", "2", "1", "1",
            "1", "1"
        };

        /// <summary>
        /// Gates Update. It is cleared when an attempt ends and set again after the fade-out only
        /// if no skip succeeded.
        /// </summary>
        private bool canSkip;

        private bool isSkipping;

        private bool wasSkipped;

        private int dotAnimState;

        private float skipStepSwitch;

        private float skipAnimStartTime;

        private GameObject canvas;

        private LocalizedText skipProcessLocalizedText;

        private string skippingCountdownLocText;

        private string skippingLocText;

        private CanvasGroup canvasGroup;

        private Transform avatarRoot;

        private SkipStepSettings settings;

        private const string pathCanvas = "Canvas";

        private const string pathText = "/SkipProcess/Text (TMP)";

        public event SkipFinishedDelegate SkipFinished;
        public event SkipStartedDelegate SkipStarted;

        private void OnDestroy()
        {
            canSkip = false;
        }

        private void Update()
        {
            if (!canSkip)
            {
                return;
            }

            // Hand-tracking buttons count only while hand tracking is in use.
            bool isHandTrackingSkipHeld = MotherbrainGlobalVars.IsUsingHandTracking() && (RG.Input.GetButton(settings.handTrackingSkipButtonLeft, ButtonPhase.Holding) || RG.Input.GetButton(settings.handTrackingSkipButtonRight, ButtonPhase.Holding));
            if (RG.Input.GetButton(settings.vrSkipButton, ButtonPhase.Holding) || UnityEngine.Input.GetKey(settings.standaloneSkipButton) || isHandTrackingSkipHeld)
            {
                StartSkipping();
            }
            else
            {
                // Releasing every input ends an active attempt as a failure; when not skipping
                // this does nothing.
                StopSkipping(success: false);
            }

            if (isSkipping)
            {
                CalculateTransform(Time.deltaTime * defaultFollowSpeed);
                // skipStepSwitch is 2/11 s, so reaching step 12 needs more than 11 × 2/11 = 2 s of
                // real time, which timeScale does not affect.
                if (Time.realtimeSinceStartup - skipAnimStartTime > skipStepSwitch * (float)dotAnimState)
                {
                    dotAnimState++;
                    if (dotAnimState == dotsTexts.Length)
                    {
                        StopSkipping(success: true);
                        return;
                    }
                }

                // The countdown string is a format string with the current digit inserted.
                skipProcessLocalizedText.ShowRawText(string.Format(skippingCountdownLocText, dotsTexts[dotAnimState]));
            }
        }

        public void Initialize(SkipStepSettings newSettings)
        {
            // Children are found by fixed names, so the prefab needs Canvas and
            // Canvas/SkipProcess/Text (TMP).
            canvas = Find.ChildByName(this, "Canvas");
            canvasGroup = canvas.GetComponent<CanvasGroup>();
            skipProcessLocalizedText = Find.ComponentOnChild<LocalizedText>(this, "Canvas/SkipProcess/Text (TMP)");
            canvas.SetActive(value: false);
            if (newSettings.overrideDistance != 0f)
            {
                defaultDistance = newSettings.overrideDistance;
            }

            wasSkipped = false;
            settings = newSettings;
            skippingCountdownLocText = GetLocalization(settings.skippingIntroLocalizationKey);
            skippingLocText = GetLocalization(settings.introSkippedLocalizationKey);
            canSkip = true;
        }

        private string GetLocalization(string locKey)
        {
            return Singleton<Locale>.Instance.GetString(locKey);
        }

        private void StartSkipping()
        {
            if (!isSkipping)
            {
                isSkipping = true;
                this.SkipStarted?.Invoke();
                skipAnimStartTime = Time.realtimeSinceStartup;
                // Eleven intervals between the twelve steps spread the countdown over the 2 s skip
                // time.
                skipStepSwitch = 2f / (float)(dotsTexts.Length - 1);
                dotAnimState = 0;
                // A factor of 1 snaps the panel straight to its target place instead of easing it
                // there.
                CalculateTransform(1f);
                canvasGroup.alpha = 0f;
                canvas.SetActive(value: true);
                // Fades in to 0.8 alpha, not fully opaque.
                LeanTween.value(0f, 0.8f, defaultShowSkipAnimeTime).setEaseInOutSine().setOnUpdate(OnUpdateAlphaAnim);
            }
        }

        private void StopSkipping(bool success)
        {
            if (isSkipping)
            {
                // Clearing canSkip stops Update from starting a new attempt until the fade-out
                // completes.
                isSkipping = (canSkip = false);
                this.SkipFinished?.Invoke(success);
                if (success)
                {
                    skipProcessLocalizedText.ShowRawText(skippingLocText);
                    wasSkipped = true;
                    settings.afterSkipAction?.Invoke();
                }

                // Fades out from the current alpha, so releasing during the fade-in does not make
                // the panel jump.
                LeanTween.value(canvasGroup.alpha, 0f, defaultShowSkipAnimeTime).setEaseInOutSine().setOnUpdate(OnUpdateAlphaAnim).setOnComplete(OnUpdateAlphaAnimComplete);
            }
        }

        private void OnUpdateAlphaAnim(float alpha)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
                if (alpha <= 0f)
                {
                    canvas.SetActive(value: false);
                }
            }
        }

        private void OnUpdateAlphaAnimComplete()
        {
            canvas.SetActive(canvasGroup.alpha >= 0f);
            // After a failed attempt, skipping is re-enabled once the panel is hidden. A
            // successful skip keeps it off until Initialize runs again.
            if (!wasSkipped)
            {
                canSkip = true;
            }
        }

        private void CalculateTransform(float time)
        {
            // Uses the camera's horizontal view direction, so looking up or down does not raise or
            // lower the panel; time is the lerp factor, where 1 snaps and smaller values follow
            // smoothly.
            Vector3 flatViewDirection = Vector3.ProjectOnPlane(RG.ActiveCamera.transform.forward, Vector3.up).normalized;
            if (avatarRoot != null)
            {
                // With an avatar root, distance and scale follow its x scale relative to 25; for
                // example, a scale of 50 doubles both.
                float scaledDistance = defaultDistance * avatarRoot.transform.localScale.x / defaultScale;
                base.transform.position = Vector3.Lerp(base.transform.position, RG.ActiveCamera.transform.position + flatViewDirection * scaledDistance, time);
                base.transform.localScale = Vector3.one * avatarRoot.transform.localScale.x / defaultScale;
            }
            else
            {
                base.transform.position = Vector3.Lerp(base.transform.position, RG.ActiveCamera.transform.position + flatViewDirection * defaultDistance, time);
            }

            // Turns the panel to face the camera.
            base.transform.LookAt(RG.ActiveCamera.transform);
        }
    }
}
