/*
 * Runs the non-VR startup as one coroutine, each stage waiting for the one before. The stages are:
 * common boot, canvas setup, loading the startup audio settings, a consent gate, news
 * initialization, an intro video on a clean boot only, and finally the loading state. BootCommon
 * reports the clean-boot decision through a callback.
 */
using Boardgame.Audio;
using Boardgame.NonVR.Ui;
using Bowser;
using NewsFlash;
using Prototyping;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;


namespace Boardgame.NonVR
{
    public class NonVrBoot : MonoBehaviour
    {
        public bool testEnableReleaseMode = false;
        public bool isRunningPVP = false;

        private const bool performCleanBoot = true;

        [SerializeField] private PlatformEnvironmentSetup platformEnvironmentSetup;
        [SerializeField] private GlobalCanvasSystem globalCanvas;

        [SerializeField] private VideoPlayer bootVideo;
        [SerializeField] private NewsFlashInitializer newsInitializer;

        /// <summary>
        /// Set by the video's end handler; the intro stage waits on it.
        /// </summary>
        private bool loopPointReached;
        private StartupSceneAudioSetup startupSceneAudio;

        IEnumerator Start()
        {
            bool cleanBoot = false;

            // The last callback delivers whether this boot is clean; if it never fires, cleanBoot
            // stays false and the intro is skipped.
            yield return StartCoroutine(BootCommon.Start(testEnableReleaseMode, isRunningPVP,
                                                      platformEnvironmentSetup, _ => { }, true, val => cleanBoot = val));

            Debug.Log($"~~~RUNNING PLATFORM {MotherbrainGlobalVars.SelectedPlatform}~~~");

            globalCanvas.Initialize();


            // Waits one frame after canvas setup before marking the boot sequence complete.
            yield return null;

            MotherbrainGlobalVars.BootSequenceCompleted = true;

            // StartupSceneAudioSetup must be on the same GameObject; the yield resumes once its
            // settings load has either finished or failed.
            startupSceneAudio = GetComponent<StartupSceneAudioSetup>();
            yield return startupSceneAudio.Initialize();

            NonVrGDPRController gdprController = globalCanvas.GetComponentInChildren<NonVrGDPRController>(true);
            // The consent screen appears only when a controller exists and consent is not yet
            // given; the code polls every frame, then waits the configured delay.
            if(gdprController != null && gdprController.IsGDPRAccepted() == false)
            {
                GlobalCanvasSystem.SetState(NonVrCanvasState.GDPR);

                gdprController.AnimateGdprView();

                while (!gdprController.IsGDPRAccepted()) yield return null;

                yield return new WaitForSeconds(gdprController.GetDelayAfterGDPRAccepted());
            }

            newsInitializer.InitializeNewsFlash();

            if (cleanBoot)
            {
                GlobalCanvasSystem.SetState(NonVrCanvasState.Intro);

                bootVideo.Play();
                // The handler is attached just after Play, and the loop below spins until the
                // video reaches its end.
                bootVideo.loopPointReached += OnLoopPointReached;

                while (!loopPointReached) { yield return null; }
            }

            GlobalCanvasSystem.RunLoading();
        }

        private void OnLoopPointReached(VideoPlayer source)
        {
            GlobalCanvasSystem.SetState(NonVrCanvasState.Intro);
            loopPointReached = true;
        }
    }
}
