/*
 * Runs the hold-to-skip flow for onboarding. Tick polls a platform-specific hold input each frame.
 * Holding starts a skip, and a countdown text steps through dotsTexts over skipTime; releasing
 * stops it and fades the view out. When the countdown ends, or ForceSkip is called, the camera
 * fades out and the room is left. On desktop this happens after the loading screen has shown.
 * canSkip is cleared whenever a skip stops and is only set again once the fade-out completes. The
 * static SkipStarted and SkipFinished events let other components such as SkipOnboardingInfo
 * react.
 */
using UnityEngine;

namespace Boardgame.Onboarding
{
    public class SkipOnboardingController
    {
        public delegate void SkipFinishedDelegate(bool loadLobby);

        public delegate void SkipStartedDelegate();

        /// <summary>
        /// Total seconds the hold must last before the skip fires.
        /// </summary>
        private const float skipTime = 3f;

        private const float showSkipAnimeTime = 0.3f;

        private const float defaultDistance = 14f;

        private const float followSpeed = 7f;

        private const float defaultScale = 25f;

        private const string pathCanvas = "Canvas";

        private const string pathText = "/SkipProcess/Text (TMP)";

        /// <summary>
        /// Twelve countdown frames, four per digit, each padded to the same width.
        /// </summary>
        private readonly string[] dotsTexts = new string[12]
        {
            "3   ", "3.  ", "3.. ", "3...", "2   ", "2.  ", "2.. ", "2...", "1   ", "1.  ",
            "1.. ", "1..."
        };

        private bool canSkip;

        private bool isSkipping;

        private int dotAnimState;

        /// <summary>
        /// Seconds per countdown frame: 3 / (12 - 1) ≈ 0.273.
        /// </summary>
        private float skipStepSwitch;

        private float skipAnimStartTime;

        private Transform avatarRoot;

        private GameContext gameContext;

        private SkipOnboardingView view;

        public static event SkipFinishedDelegate SkipFinished;

        public static event SkipStartedDelegate SkipStarted;

        public SkipOnboardingController(SkipOnboardingView view, GameContext gameContext)
        {
            this.view = view;
            this.gameContext = gameContext;
            canSkip = true;
            if (view.isVR)
            {
                view.SetActive(false);
            }

            view.SetWhetherSkipping(isSkipping: false);
            view.Init(this);
        }

        public void Tick()
        {
            if (!canSkip)
            {
                return;
            }

            bool flag;
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                flag = GetNonVrSkipInput();
            }
            else if (MotherbrainGlobalVars.IsUsingHandTracking())
            {
                // Hand tracking needs both index pinches held; controllers accept the configured
                // leave button or the Space key.
                flag = Prototyping.RG.Input.GetButton(Prototyping.Button.LeftIndex, Prototyping.ButtonPhase.Holding) && Prototyping.RG.Input.GetButton(Prototyping.Button.RightIndex, Prototyping.ButtonPhase.Holding);
            }
            else
            {
                flag = Prototyping.RG.Input.GetButton(view.leaveButtonVR, Prototyping.ButtonPhase.Holding) || Input.GetKey(KeyCode.Space);
            }

            if (flag)
            {
                StartSkipping();
            }
            else
            {
                // StopSkipping does nothing unless a skip is in progress, so calling it every
                // frame without input is a no-op.
                StopSkipping(loadLobby: false);
            }

            if (!isSkipping)
            {
                return;
            }

            if (view.isVR)
            {
                CalculateTransform(Time.deltaTime * followSpeed);
            }

            // The frame advances at most once per tick, when elapsed time passes skipStepSwitch
            // times the current frame. Reaching frame 12 needs more than 11 × 0.273 ≈ 3.0 s, which
            // ends the skip and loads the lobby.
            if (Time.realtimeSinceStartup - skipAnimStartTime > skipStepSwitch * dotAnimState)
            {
                dotAnimState++;
                if (dotAnimState == dotsTexts.Length)
                {
                    StopSkipping(loadLobby: true);
                    return;
                }
            }

            view.skipProcessText.SetTemplateArgument(0, dotsTexts[dotAnimState]);
        }

        private bool GetNonVrSkipInput()
        {
            bool isSkipPressed = false;
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // IsStartedOrActive counts the press from its first frame, not only once it is
                // fully performed.
                isSkipPressed |= Fidelity.Singleton.SingleInstanceBehavior<Boardgame.NonVR.NonVrInput>.Instance.InputSystem.GameplayCommon.skipTutorial.IsStartedOrActive;
            }

            return isSkipPressed;
        }

        private void StartSkipping()
        {
            // Nothing starts without an avatar controller. In VR the avatar root supplies the
            // scale, and a lerp factor of 1 snaps the view into place.
            if (!isSkipping && gameContext.avatarController != null)
            {
                if (view.isVR)
                {
                    avatarRoot = gameContext.avatarController.GetAvatarRoot(PlayerHub.MyPlayerSlot);
                    CalculateTransform(1f);
                }

                SkipOnboardingController.SkipStarted?.Invoke();
                isSkipping = true;
                skipAnimStartTime = Time.realtimeSinceStartup;
                skipStepSwitch = skipTime / (dotsTexts.Length - 1);
                dotAnimState = 0;
                view.canvasGroup.alpha = 0f;
                view.SetWhetherSkipping(isSkipping: true);
                view.SetActive(active: true);
                // Fades the view in from alpha 0 to 1 over 0.3 s.
                LeanTween.value(0f, 1f, showSkipAnimeTime).setEaseInOutSine().setOnUpdate(OnUpdateAlphaAnim);
            }
        }

        private void StopSkipping(bool loadLobby)
        {
            if (!isSkipping)
            {
                return;
            }

            // Both flags drop together, so Tick stops polling until the fade-out completion sets
            // canSkip again; after a lobby load it stays false.
            isSkipping = (canSkip = false);
            SkipOnboardingController.SkipFinished?.Invoke(loadLobby);
            if (loadLobby)
            {
                gameContext.cameraFadeController.FadeOut(delegate
                {
                    LoadLobby();
                }, 0.4f);
            }
            else
            {
                // A released hold fades out from whatever alpha the fade-in had reached.
                LeanTween.value(view.canvasGroup.alpha, 0f, showSkipAnimeTime).setEaseInOutSine().setOnUpdate(OnUpdateAlphaAnim)
                    .setOnComplete(OnUpdateAlphaAnimComplete);
            }
        }

        private void LoadLobby()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // Desktop waits for the loading screen to finish showing before leaving; VR leaves
                // the room immediately.
                Boardgame.NonVR.Ui.GlobalCanvasSystem.GetCanvasData(Boardgame.NonVR.Ui.NonVrCanvasId.Loading).showAnimationComplete += OnShowedNonVRLoadingScreen;
                Boardgame.NonVR.Ui.GlobalCanvasSystem.SetLoadingState(false, false);
            }
            else
            {
                gameContext.gameStateMachine.LeaveRoom();
            }
        }

        private void OnShowedNonVRLoadingScreen()
        {
            Boardgame.NonVR.Ui.GlobalCanvasSystem.GetCanvasData(Boardgame.NonVR.Ui.NonVrCanvasId.Loading).showAnimationComplete -= OnShowedNonVRLoadingScreen;
            gameContext.gameStateMachine.LeaveRoom();
        }

        private void OnUpdateAlphaAnim(float alpha)
        {
            if (view.canvasGroup != null)
            {
                view.canvasGroup.alpha = alpha;
                if (alpha <= 0f)
                {
                    // The view is deactivated as soon as a fade reaches zero.
                    view.SetActive(active: false);
                }
            }
        }

        private void OnUpdateAlphaAnimComplete()
        {
            view.SetActive(view.canvasGroup.alpha >= 0f);
            // Skipping becomes possible again only after the fade-out has fully finished.
            canSkip = true;
        }

        private void CalculateTransform(float time)
        {
            Vector3 normalized = Vector3.ProjectOnPlane(Prototyping.RG.ActiveCamera.transform.forward, Vector3.up).normalized;
            // Distance and size scale with the avatar relative to 25. For example, an avatar scale
            // of 50 gives 14 × 50 / 25 = 28 units in front of the camera along its level forward
            // direction, and a view scale of 2.
            float distance = defaultDistance * avatarRoot.transform.localScale.x / defaultScale;
            view.transform.position = Vector3.Lerp(view.transform.position, Prototyping.RG.ActiveCamera.transform.position + normalized * distance, time);
            view.transform.localScale = Vector3.one * avatarRoot.transform.localScale.x / defaultScale;
            view.transform.LookAt(Prototyping.RG.ActiveCamera.transform);
        }

        public void ForceSkip()
        {
            // Forcing isSkipping lets StopSkipping proceed even when no hold is in progress.
            isSkipping = true;
            StopSkipping(loadLobby: true);
        }
    }
}
