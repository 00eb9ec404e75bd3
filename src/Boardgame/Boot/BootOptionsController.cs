/*
 * Picks how the game boots, VR or non-VR, and loads the matching startup scene. Start asks the
 * native PSVR2 detection whether a headset is attached; if so, InitializeWithHmdConnected starts
 * the XR loader and boots straight into VR when the head device is valid and presence allows it,
 * otherwise the non-VR options view is shown. While that view is visible, CheckXRHeadsetPresence
 * polls for a headset and turns the launch-in-VR button on or off. A selection from the view comes
 * back through OnBootOptionSelected, which hides the view and runs TryToLoadStartupScene. The
 * isInitializingXR and xrInitialized flags are shared by every coroutine that starts XR, so only
 * one loader start runs at a time.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Boardgame.Boot;
using Boardgame.Data;
using Boardgame.Networking;
using Boardgame.NonVR;
using Boardgame.NonVR.Boot;
using Fidelity.Singleton;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.Management;

namespace Boardgame.Boot
{
    public class BootOptionsController : MonoBehaviour
    {
        [SerializeField] private NonVrInput nonVrInputPrefab;
        [SerializeField] private BootOptionsNonVrView nonVrViewPrefab;
        [SerializeField] private CanvasScaler nonVrCanvasScaler;
        [SerializeField] private Transform nonVrViewParent;

        private GlobalCanvasScalerController canvasScalerController;
        private IBootOptionsView bootOptionsView;

        private bool isInitializingXR;
        private bool xrInitialized;
        private bool nonVrBootOptionsAreInitialized;

        /// <summary>
        /// Handle to the running CheckXRHeadsetPresence coroutine; null means no polling is
        /// running, which lets OnOpenNonVrView start it at most once.
        /// </summary>
        private Coroutine checkHeadsetPresenceCoroutine;
        
        /// <summary>
        /// Time budget in seconds for each phase of the VR boot in TryToLoadStartupScene: 5 in the
        /// editor, 30 in a build.
        /// </summary>
        private static float Timeout =>
            Application.isEditor ? 5 : 30;

        private void Awake()
        {
            Cursor.visible = false;
            // The PS5 activities setup runs as its own coroutine alongside boot detection; Start
            // does not wait for it.
            StartCoroutine(Ps5ManagerFactory.GetOrCreatePs5Manager().SetUpActivities());
        }

        private IEnumerator Start()
        {
            // If user has the headset on, we don't need to show a selection screen and just boot in VR
            var runningNativeDetection = true;
            var hmdIsConnectedNativeState = false;
            // The detection reports through a callback, so the two locals serve as flags: the loop
            // below yields one frame at a time until the callback has cleared
            // runningNativeDetection.
            PSVR2HmdDetection.Run((hmdConnected) =>
            {
                hmdIsConnectedNativeState = hmdConnected;
                runningNativeDetection = false;
            });

            while (runningNativeDetection)
            {
                yield return null;
            }

            if (hmdIsConnectedNativeState)
            {
                yield return InitializeWithHmdConnected();
                yield break;
            }
            
            ShowNonVrBootOptions();
        }

        /// <summary>
        /// Confirms through Unity XR what the native check reported. Both outcomes lead somewhere:
        /// a VR scene load, or the non-VR menu.
        /// </summary>
        private IEnumerator InitializeWithHmdConnected()
        {
            yield return TryToInitializeXRLoader();
            
            // temp fix: delay the check for a while so xr systems initializes
            yield return new WaitForSeconds(2);

            if (IsXRHeadsetConnectedAndDetectsUserPresence())
            {
                Log("Skipping boot options view since VR headset is already connected and active");

                // This does not return to Start; if the VR load later times out,
                // TryToLoadStartupScene itself falls back to ShowNonVrBootOptions.
                yield return TryToLoadStartupScene(BootOptionType.VR);
            }
            else
            {
                ShowNonVrBootOptions();
            }
        }

        #region [NonVr Boot], only show options for supported boot mode

        /// <summary>
        /// Creates the non-VR input, view and canvas scaler only once; the flag makes repeated
        /// calls a no-op.
        /// </summary>
        private void InitializeNonVrBootOptions()
        {
            if (nonVrBootOptionsAreInitialized) return;

            Log("InitializeNonVrBootOptions");
            
            // So we can show NonVR ingame menus
            Instantiate(nonVrInputPrefab);

            bootOptionsView = Instantiate(nonVrViewPrefab, nonVrViewParent);
            
            canvasScalerController = new GlobalCanvasScalerController(nonVrCanvasScaler, canvasSystem: null);
            
            nonVrBootOptionsAreInitialized = true;
        }
        
        /// <summary>
        /// Also the fallback target whenever a VR boot attempt times out. The view must exist
        /// before the button state and canvas check run, hence the initialization first. The
        /// handler added here is removed again in OnBootOptionSelected.
        /// </summary>
        private void ShowNonVrBootOptions()
        {
            if (!nonVrBootOptionsAreInitialized)
            {
                InitializeNonVrBootOptions();
            }

            Log("ShowNonVrBootOptions");

            // The VR button starts disabled; only CheckXRHeadsetPresence turns it on once a
            // headset is confirmed.
            EnableLaunchInVrButton(false);
            
            canvasScalerController.CheckBigScreen();

            // OnOpenNonVrView runs only after the view's show animation finishes, so headset
            // polling and menu input begin once the menu is fully visible.
            bootOptionsView.Show(OnOpenNonVrView);
            bootOptionsView.BootOptionSelected += OnBootOptionSelected;
        }

        /// <summary>
        /// Runs once per Show. Polling is stopped first so it cannot toggle the VR button or start
        /// XR while the view hides and the scene changes.
        /// </summary>
        private void OnBootOptionSelected(BootOptionType bootOption)
        {
            if (checkHeadsetPresenceCoroutine != null)
            {
                StopCoroutine(checkHeadsetPresenceCoroutine);
                checkHeadsetPresenceCoroutine = null;
            }

            Log($"BootOptionSelected: {bootOption}");
            
            //Destroy input callbacks
            bootOptionsView.BootOptionSelected -= OnBootOptionSelected;

            //Prepare for close
            SingleInstanceBehavior<NonVrInput>.Instance.SetInputContext(GameInputContextType.None);

            // Hide current ui and initialize game
            bootOptionsView.Hide(() =>
            {
                // The non-VR menu input is kept across the single-mode scene load for the desktop
                // scene. XR is stopped because headset polling may already have started the
                // loader.
                if (bootOption == BootOptionType.NonVR)
                {
                    DontDestroyOnLoad(SingleInstanceBehavior<NonVrInput>.Instance.gameObject);
                    StopXR();
                }

                StartCoroutine(TryToLoadStartupScene(bootOption));
            });
        }

        private void OnOpenNonVrView()
        {
            // given that open non-vr it's likely that the non-vr user is non-vr.. run checkHeadsetPresence
            //  in case VR headset has been turned on for versus play etc
            if (checkHeadsetPresenceCoroutine == null)
            {
                checkHeadsetPresenceCoroutine = StartCoroutine(CheckXRHeadsetPresence());
            }

            SingleInstanceBehavior<NonVrInput>.Instance.SetInputContext(GameInputContextType.Menus);
        }
        #endregion

        /// <summary>
        /// Prepares platform state for the chosen mode, then replaces the boot scene. The VR branch
        /// has two timed phases: first wait for the XR loader, then wait for a valid head device.
        /// Each phase gets its own Timeout budget because the stopwatch is reset between them.
        /// Either timeout shows the non-VR menu again and exits without loading a scene.
        /// </summary>
        private IEnumerator TryToLoadStartupScene(BootOptionType bootOption)
        {
            Log($"Loading {bootOption} startup scene");

            switch (bootOption)
            {
                case BootOptionType.VR:
                {
                    // If another coroutine is already starting XR, this call returns at once and
                    // xrInitialized can still be false. The retry loop below covers both that case
                    // and a failed start.
                    yield return TryToInitializeXRLoader();
                    
                    var timoutCheck = new Stopwatch();
                    
                    // If it already initialized, this loop will not be run...
                    if(xrInitialized)
                    {
                        // It seems tricky to initialize VR directly after initialized non-vr camera... so wait a little...
                        yield return new WaitForSeconds(1.0f);
                    }
                    else
                    {
                        timoutCheck.Start();
                        while (!xrInitialized)
                        {
                            // The timeout is checked before each 2-second wait. In a build with
                            // Timeout 30, about 15 retries can run before giving up.
                            if (timoutCheck.Elapsed.TotalSeconds > Timeout)
                            {
                                LogError($"Failed to initialize VR in {timoutCheck.Elapsed.TotalSeconds}s");
                                ShowNonVrBootOptions();
                                timoutCheck.Stop();
                                yield break;
                            }

                            yield return new WaitForSeconds(2f);

                            yield return TryToInitializeXRLoader();
                        }
                    }

                    timoutCheck.Reset();
                    timoutCheck.Start();
                    
                    // Polls once per second until Unity XR reports a valid head device. Here the
                    // timeout is checked after each wait.
                    while (!IsXRHeadsetConnected(out var _))
                    {
                        yield return new WaitForSeconds(1);

                        if (timoutCheck.Elapsed.TotalSeconds > Timeout)
                        {
                            ShowNonVrBootOptions();
                            timoutCheck.Stop();
                            LogError($"Failed to detect VR headset in {timoutCheck.Elapsed.TotalSeconds}s. Cancelling loading VR scene");
                            yield break;
                        }
                    }

                    timoutCheck.Stop();
                    Log($"Initialized and detected VR in {timoutCheck.Elapsed.TotalMilliseconds}ms");
                    
                    // The non-VR input is destroyed before loading if it exists, so it is not
                    // carried into the VR scene.
                    if(SingleInstanceBehavior<NonVrInput>.GetInstance() != null)
                    {
                        Destroy(SingleInstanceBehavior<NonVrInput>.Instance.gameObject);
                    }

                    //Set default vSync for VR
                    QualitySettings.vSyncCount = 0; //Overhead may brake comfort, better if we control it

                    break;
                }

                case BootOptionType.NonVR:
                {
                    //Re-enable targetFrameRate & vSync for BigScreens
                    Application.targetFrameRate = 60;
                    // The desktop mode locks to 60 frames per second and syncs to every vertical
                    // blank.
                    QualitySettings.vSyncCount = 1;

                    break;
                }
            }

            MotherbrainSceneUtil.LoadScene(GetStartupSceneName(bootOption), LoadSceneMode.Single);
        }

        /// <summary>
        /// Maps a mode to its startup scene; any value other than VR or NonVR throws.
        /// </summary>
        private string GetStartupSceneName(BootOptionType bootOption)
        {
            switch (bootOption)
            {
                case BootOptionType.VR:
                    return "StartupPresto";
                case BootOptionType.NonVR:
                    return "StartupDesktop";
                default:
                    throw new NotImplementedException("Unsupported boot option");
            }
        }

        /// <summary>
        /// Returns false only in two cases: no valid head device, or presence reporting is
        /// supported and says no one is wearing it. For example, a connected headset without
        /// presence support returns true; one that supports presence but reports userPresent false
        /// returns false.
        /// </summary>
        private bool IsXRHeadsetConnectedAndDetectsUserPresence()
        {
            Log("[IsXRHeadsetConnectedAndDetectsUserPresence] - START");
            
            // Only check if a headset is connected since we can't check for user presence without having the headset connected AFAIK
            if (!IsXRHeadsetConnected(out var headset))
            {
                Log("[IsXRHeadsetConnectedAndDetectsUserPresence] - Headset is not connected");
                return false;
            }

            var userPresenceIsSupported = headset.TryGetFeatureValue(UnityEngine.XR.CommonUsages.userPresence, out var userPresent);
            var shouldBootIntoVR = (userPresenceIsSupported && userPresent)
                // even if user presence is not detected, fallback to VR boot so that most
                // users are welcomed into VR based on wearing the device.
                // docked users with devices mounted/attached to the system / desk may leave
                // dock into VR if the user presence cannot be tracked or validated.
                || !userPresenceIsSupported;
            
            Log($"[IsXRHeadsetConnectedAndDetectsUserPresence] - Presence feature is supported: {userPresenceIsSupported} --- UserPresent is: {userPresent} --- ShouldRunInVR: {shouldBootIntoVR}");

            return shouldBootIntoVR;
        }

        /// <summary>
        /// A device fetched for the Head node is always returned; isValid tells whether a real
        /// headset is behind it.
        /// </summary>
        private bool IsXRHeadsetConnected(out UnityEngine.XR.InputDevice headset)
        {
            headset = UnityEngine.XR.InputDevices.GetDeviceAtXRNode(UnityEngine.XR.XRNode.Head);
            return headset.isValid;
        }

        /// <summary>
        /// Loops only while the view is visible. Hide clears IsVisible, which ends the loop after
        /// the current pass. Each pass waits about one second, asks the native detection, and, if a
        /// headset is reported, starts XR (a no-op if already active). After a further second it
        /// enables the VR button only if Unity XR also sees a valid head device, then waits once
        /// more. Clearing the handle at the end lets a later Show restart polling.
        /// </summary>
        private IEnumerator CheckXRHeadsetPresence()
        {
            Log("Starting CheckXRHeadsetPresence");

            while (bootOptionsView.IsVisible)
            {
                yield return new WaitForSecondsRealtime(1); // --- Just add some delay----
                Log("CheckXRHeadsetPresence");

                var runningNativeDetection = true;
                var hmdIsConnectedNativeState = false;
                PSVR2HmdDetection.Run((hmdConnected) =>
                {
                    hmdIsConnectedNativeState = hmdConnected;
                    runningNativeDetection = false;
                });

                while (runningNativeDetection)
                {
                    yield return null;
                }

                // Mimic for testing purposes
                if (Application.isEditor && Input.GetKey(KeyCode.A))
                {
                    hmdIsConnectedNativeState = true;
                }

                if (hmdIsConnectedNativeState)
                {
                    Log("[CheckXRHeadsetPresence] headset is connected");
                    
                    yield return TryToInitializeXRLoader();
                    yield return new WaitForSecondsRealtime(1); // --- Just add some delay----
                    
                    // Double check
                    var deviceIsConnected = IsXRHeadsetConnected(out _);
                    EnableLaunchInVrButton(deviceIsConnected);
                }
                else
                {
                    EnableLaunchInVrButton(false);
                }
                
                yield return new WaitForSecondsRealtime(1); // --- Just add some delay----
            }

            checkHeadsetPresenceCoroutine = null;
        }


        private void EnableLaunchInVrButton(bool enable)
        {
            bootOptionsView.EnableLaunchInVrButton(enable);
        }
        
        /// <summary>
        /// Starts the XR loader and subsystems unless a start is already in progress or a loader is
        /// already active. In that case onSuccess gets false even though XR may be running, so
        /// false there does not mean failure. On a failed start isInitializingXR is cleared so a
        /// later call can retry, and xrInitialized stays false.
        /// </summary>
        private IEnumerator TryToInitializeXRLoader(Action<bool> onSuccess = null)
        {
            // If it is loading or already loaded, abort
            if (isInitializingXR || XRGeneralSettings.Instance.Manager.activeLoader != null)
            {
                onSuccess?.Invoke(false);
                yield break;
            }

            isInitializingXR = true;
            xrInitialized = false;

            Log($"Initializing XR...");
            yield return XRGeneralSettings.Instance.Manager.InitializeLoader();

            if (XRGeneralSettings.Instance.Manager.activeLoader == null)
            {
                yield return null;

                Log($"Initializing XR Failed. Check logs for details.");

                isInitializingXR = false;
                onSuccess?.Invoke(false);
            }
            else
            {
                Log($"Starting XR...");

                yield return null; //Initializing the loader, did not wait a frame to get initialize
                
                // Subsystems are started only after a loader has become active; each yield gives
                // the loader a frame before the next step.
                XRGeneralSettings.Instance.Manager.StartSubsystems();
                
                yield return null; //Initializing the loader, did not wait a frame to get initialize
                
                Log($"VR Setup complete!");

                xrInitialized = true;
                isInitializingXR = false;
                onSuccess?.Invoke(true);
            }
        }

        /// <summary>
        /// Does nothing when no loader is active. Otherwise the subsystems are stopped before the
        /// loader is deinitialized.
        /// </summary>
        private void StopXR()
        {
            if (XRGeneralSettings.Instance.Manager.activeLoader == null)
            {
                return;
            }

            Log($"Stopping XR...");
            XRGeneralSettings.Instance.Manager.StopSubsystems();
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();
            Log($"XR stopped completely.");

            xrInitialized = false;
        }

        private void Log(string log)
        {
        }
        
        private void LogError(string log)
        {
            UnityEngine.Debug.LogError($"[BootOptionsController] - {log}");
        }
    }
}
