/*
 * Drives the game master figure in the onboarding intro. On wake it decides whether the skin and
 * light switch appear. For a tutorial started after boot it moves the figure's renderers onto
 * their own layer and takes over the active camera's culling mask. PlayPullAnimation blacks out
 * the view and SwitchLightEvent brings the saved mask back a frame later. PlayVfxEvent and
 * FinishedEvent then settle the figure and hide the switch, and a skip that loads the lobby while
 * still dark restores the mask instead.
 */
using Prototyping;
using UnityEngine;
using Fidelity.Singleton;
using Boardgame;
using Boardgame.Onboarding;

namespace Onboarding
{
    public class GameMasterAnimator : SingleInstanceBehavior<GameMasterAnimator>
    {
        public delegate void GameMasterAnimatorDelegate();

        private GameContext gameContext;

        /// <summary>
        /// Assigned as a layer index (layer 2), not used as a bit mask.
        /// </summary>
        public const int gameMasterLayer = 1 << 1;

        [SerializeField]
        private GameObject gameMasterSkin;
        [SerializeField]
        private GameObject lightSwitch;
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private ParticleSystem disappearVfx;

        /// <summary>
        /// Culling mask captured in PrepareFirstIntro, before any blackout, and written back when
        /// the light turns on or a skip loads the lobby.
        /// </summary>
        private int defaultMask;
        private const string pullTrigger = "PullTrigger";

        /// <summary>
        /// Starts false, meaning dark. It flips at most once per subscription, because
        /// OnSwitchLightCor removes its own handler first.
        /// </summary>
        private bool isLightOn;

        /// <summary>
        /// Raised by SwitchLightEvent. Its only listener here is added in PrepareFirstIntro, so
        /// without that call raising it changes nothing.
        /// </summary>
        public event GameMasterAnimatorDelegate SwitchLight;
        public event GameMasterAnimatorDelegate Finished;

        public override void Awake()
        {
            base.Awake();

            // Either an automatic tutorial start or the ForceGameMasterIntro config flag counts as
            // the tutorial case for everything below.
            bool isTutorial = MotherbrainGlobalVars.HasAutoStartTutorial || AlmeTo.Config.Bool("ForceGameMasterIntro");

            // On non-VR platforms the skin is always shown; in VR it is shown only in the tutorial
            // case.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                this.SetSkinEnabled(true);
            else
                this.SetSkinEnabled(isTutorial);

            this.lightSwitch.SetActive(isTutorial);

            // Both conditions are needed before the intro wiring runs. Otherwise no handlers are
            // attached and the light and skip events leave the camera alone.
            if (MotherbrainGlobalVars.BootSequenceCompleted && isTutorial) PrepareFirstIntro();
        }

        private void PrepareFirstIntro()
        {
            // Saved before anything touches the mask, so the normal view can be restored later.
            this.defaultMask = Prototyping.RG.ActiveCamera.cullingMask;
            this.SwitchLight += this.OnSwitchLight;
            this.Finished += this.OnFinished;

            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            // Puts every active child renderer of the figure on gameMasterLayer.
            foreach (Renderer r in renderers)
                r.gameObject.layer = gameMasterLayer;

            SkipOnboardingController.SkipFinished += OnSkipFinished;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Removing a handler that was never added does nothing in C#, so this is correct
            // whether or not PrepareFirstIntro ran.
            SkipOnboardingController.SkipFinished -= OnSkipFinished;
        }

        public void SetSkinEnabled(bool enable)
        {
            this.gameMasterSkin.SetActive(enable);
        }

        private void OnSwitchLight()
        {
            StartCoroutine(this.OnSwitchLightCor());
        }

        //Frame delay is needed so the light switch animation can finish
        private System.Collections.IEnumerator OnSwitchLightCor()
        {
            // Unsubscribing before the toggle makes only the first SwitchLight change the light.
            this.SwitchLight -= this.OnSwitchLight;

            yield return null;

            // The first run flips false to true, so it restores defaultMask and ends the blackout
            // set by PlayPullAnimation.
            this.isLightOn = !this.isLightOn;

            if (this.isLightOn)
                Prototyping.RG.ActiveCamera.cullingMask = this.defaultMask;
            else
                Prototyping.RG.ActiveCamera.cullingMask = 1 << 2; //Environment layer / CullingMask so see blackscreen
        }

        private void OnFinished()
        {
            this.Finished -= this.OnFinished;
        }

        public void PlayPullAnimation(GameContext gameContext)
        {
            this.animator.SetTrigger(pullTrigger);
            Prototyping.RG.ActiveCamera.cullingMask = 1 << 2; //Environment mask = blackscreen

            // The blackout mask is applied either way; the fade only runs when the context
            // supplies a controller.
            if (gameContext.cameraFadeController != null)
            {
                gameContext.cameraFadeController.FadeIn(.4f);
            }
        }

        public void SwitchLightEvent()
        {
            this.SwitchLight?.Invoke();
        }

        public void FinishedEvent()
        {
            // The switch is hidden before listeners run, even if the intro was never prepared.
            this.lightSwitch.SetActive(false);
            this.Finished?.Invoke();
        }

        public void PlayVfxEvent()
        {
            this.disappearVfx.Play();

            // With the light on the skin is hidden; while still dark it stays visible.
            SetSkinEnabled(!this.isLightOn);
        }

        private void OnSkipFinished(bool loadLobby)
        {
            // Only a lobby load with the view still dark needs the mask back. In every other case
            // the handler stays attached until OnDestroy.
            if (loadLobby && !this.isLightOn)
            {
                SkipOnboardingController.SkipFinished -= OnSkipFinished;

                Prototyping.RG.ActiveCamera.cullingMask = this.defaultMask;
            }

        }
    }
}
