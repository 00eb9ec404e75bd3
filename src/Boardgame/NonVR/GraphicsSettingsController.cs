/*
 * Applies the non-VR graphics settings to the running game: each setting is a type plus an integer
 * state, turned into post-processing profile toggles, camera and QualitySettings values, screen
 * mode and resolution, the target frame rate or the FPS view. Init instantiates a private
 * PostProcessVolume, replays all settings once they are loaded, then listens for single changes,
 * floor loads and UI state changes. A new floor swaps the volume's profile for the current game
 * type and replays every setting onto it. In Playing or Lobby a coroutine samples the frame rate
 * and turns effects off when the average is too low.
 */
using Boardgame.NonVR.PrefabRegistries;
using Boardgame.NonVR.Ui;
using Fidelity;
using Prototyping;
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame.NonVR.Ui.Settings;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Boardgame.NonVR
{
    [System.Serializable]
    public class GraphicsSettingsController : StartupBehaviour
    {
        #region Public Vars & Props
        /// <summary>
        /// Raised after a setting has been applied, but only for setting types ordered before
        /// AreasSettingsStart in NonVrSettingType.
        /// </summary>
        public Action<NonVrSettingType> graphicSettingApplied;
        #endregion

        #region Private Dependencies
        /// <summary>
        /// Overlay shown or hidden by the ShowFPS setting.
        /// </summary>
        FPSView fPSView;
        NonVrSettings settings;
        PostProcessLayer postProcessLayer; //Used to set Anti aliasing mode
        NonVrPrefabRegistry prefabRegistry;
        PostProcessVolume postProcessVolume;
        /// <summary>
        /// Setting definitions used to turn a state number into a display name and to look up the
        /// resolution data behind each ScreenResolution state.
        /// </summary>
        NonVrUserDefaultSettings defaultSettings;
        NonVrUserSettingsController settingsController;
        #endregion

        #region StartupBehaviour Methods
        public override void InternalSetup()
        {
        }

        public override void Init()
        {
            prefabRegistry = gameContext.nonVr.prefabRegistry;

            // The volume must exist before any setting is applied, because most cases below write
            // to its profile.
            postProcessVolume = GameObject.Instantiate(prefabRegistry.defaultPostProcessVolume);
            settings = gameContext.nonVr.settings;
            settingsController = gameContext.nonVr.userSettings;
            defaultSettings = gameContext.nonVr.settings.RuntimeDefaultGraphicsSettings;

            // Subscribed before the AreSettingsLoaded check, so a load that finishes later still
            // reaches OnSettingsLoaded; that handler unsubscribes itself after it runs.
            settingsController.SettingsLoaded += OnSettingsLoaded;

            // Fetched before the replay below, because the ShowFPS case calls into fPSView.
            fPSView = GlobalCanvasSystem.GetView(NonVrCanvasId.FPS).GetComponent<FPSView>();

            if (settingsController.AreSettingsLoaded)
            {
                // Settings were already loaded before this ran, so they are replayed now instead
                // of waiting for the event.
                OnSettingsLoaded(settingsController.Current);
            }

            // Single-setting changes are hooked only after the initial replay.
            settingsController.SettingChanged += OnSettingChanged;
            PieceAndTurnController.OnNewAdventureFloorLoaded += OnNewAdventureFloorLoaded;
            GlobalCanvasSystem.Instance.UiStateChanged += OnUiStateChanged;
            GlobalCanvasSystem.Instance.UiStateAboutToChange += OnUiStateAboutToChange;
        }

        /// <summary>
        /// Detaches from the load event and from the static floor-loaded event, which outlives this
        /// object.
        /// </summary>
        public void OnDestroy()
        {
            settingsController.SettingsLoaded -= OnSettingsLoaded;
            PieceAndTurnController.OnNewAdventureFloorLoaded -= OnNewAdventureFloorLoaded;
        }
        #endregion

        #region Public Methods

        #endregion

        #region Event Handlers
        /// <summary>
        /// Applies every stored setting in list order by passing each one to OnSettingChanged;
        /// InitializeScenePostProcessProfile also uses it to reapply everything after a profile
        /// swap. Removing the load handler first makes the load event one-shot, and removing a
        /// handler that is not attached does nothing, so later calls just replay the list.
        /// </summary>
        private void OnSettingsLoaded(NonVrUserSettings settings)
        {
            settingsController.SettingsLoaded -= OnSettingsLoaded;

            for (int i = 0; i < settings.settings.Count; i++)
            {
                OnSettingChanged(settings.settings[i]);
            }
        }

        /// <summary>
        /// Turns one setting into engine state; for most types state 0 means off and any non-zero
        /// state means on, while multi-level types map each state number to concrete values below.
        /// It also detaches the load handler, so once any setting has been applied the load event
        /// no longer triggers a full replay.
        /// </summary>
        private void OnSettingChanged(NonVrSetting setting)
        {
            settingsController.SettingsLoaded -= OnSettingsLoaded;
            LogSpam($"Setting <color=green>{setting.type}</color> will be set to: <color=green>{defaultSettings.GetStateName(setting.type, setting.state)}</color> ");
            switch (setting.type)
            {
                case NonVrSettingType.ColorGrading:
                    postProcessVolume.profile.GetSetting<ColorGrading>().enabled.value = setting.state != 0; // 0 == Disabled
                    break;
                case NonVrSettingType.MotionBlur:
                    postProcessVolume.profile.GetSetting<MotionBlur>().enabled.value = setting.state != 0; // 0 == Disabled
                    break;
                case NonVrSettingType.Bloom:
                    // State 0 disables bloom, state 1 enables it with fastMode, and any higher
                    // state enables it at full quality; Override also marks fastMode as overridden
                    // so the profile value takes effect.
                    Bloom bloomEffect = postProcessVolume.profile.GetSetting<Bloom>();
                    bloomEffect.enabled.value = setting.state != 0;

                    bool doLowQualityBloom = setting.state == 1; // 1 == Low
                    bloomEffect.fastMode.value = doLowQualityBloom;
                    bloomEffect.fastMode.Override(doLowQualityBloom);
                    break;
                case NonVrSettingType.HDR:
                    // HDR is written to allowHDR on RG.ActiveCamera rather than to the volume
                    // profile.
                    Prototyping.RG.ActiveCamera.allowHDR = setting.state != 0;
                    break;
                case NonVrSettingType.FullScreenMode:
                    ApplyFullScreenMode(setting.state);
                    break;
                case NonVrSettingType.AmbientOcclusion:
                    postProcessVolume.profile.GetSetting<AmbientOcclusion>().enabled.value = setting.state != 0; // 0 == Disabled
                    break;
                case NonVrSettingType.Vignette:
                    postProcessVolume.profile.GetSetting<Vignette>().enabled.value = setting.state != 0; // 0 == Disabled
                    break;
                case NonVrSettingType.AntiAliasing:
                    // The layer is looked up on every anti-aliasing change instead of being cached
                    // in Init.
                    FindPostProcessLayer();

                    // When IsRunningOnPlayStation5 is set the user's state is ignored in favour of
                    // MSAA x4 with no post-process AA, and the early return also skips the
                    // graphicSettingApplied event.
                    if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
                    {
                        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                        QualitySettings.antiAliasing = 4; // MSAAx4
                        return;
                    }

                    // MSAA (sample count 0, 2, 4 or 8) and post-process AA are set together: MSAA
                    // states set the layer to None and the FXAA and SMAA states set the sample
                    // count to 0, so only one method runs at a time. Example: state 3 gives MSAA
                    // x8 with no layer AA; state 5 gives SMAA with MSAA off. State 6 and any
                    // unknown state fall back to MSAA x4.
                    switch (setting.state)
                    {
                        case 6: // Doesn't apply for NonVr so we apply a default mode that should work for any platform.
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                            QualitySettings.antiAliasing = 4; // MSAAx4
                            break;
                        case 0: // Disabled
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                            QualitySettings.antiAliasing = 0; // Disabled
                            break;
                        case 1:
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                            QualitySettings.antiAliasing = 2; // MSAAx2
                            break;
                        case 2:
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                            QualitySettings.antiAliasing = 4; // MSAAx4
                            break;
                        case 3:
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                            QualitySettings.antiAliasing = 8; // MSAAx8
                            break;
                        case 4: // FXAA
                            QualitySettings.antiAliasing = 0; // Disabled
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                            break;
                        case 5: // SMMA
                            QualitySettings.antiAliasing = 0; // Disabled
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                            break;
                        default:
                            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                            QualitySettings.antiAliasing = 4; // MSAAx4
                            break;
                    }
                    break;
                case NonVrSettingType.vSync:
                    // vSync is left alone when IsRunningOnPlayStation5 is set; elsewhere only
                    // states 0 and 1 are handled, and any other state keeps the current
                    // vSyncCount.
                    if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
                        return;

                    switch (setting.state)
                    {
                        case 0:
                            QualitySettings.vSyncCount = 0;
                            break;
                        case 1:
                            QualitySettings.vSyncCount = 1;
                            break;
                    }
                    break;
                case NonVrSettingType.TextureQuality:
                    // The state is used directly as the mip limit: 0 keeps full-resolution
                    // textures, 1 halves their size, 2 quarters it.
                    QualitySettings.masterTextureLimit = setting.state;
                    break;
                case NonVrSettingType.ShowFPS:
                    fPSView.EnableView(setting.state != 0);
                    break;
                case NonVrSettingType.LimitFPS:
                    // When IsRunningOnPlayStation5 is set the cap is fixed at 60 whatever the
                    // state, after the current display mode is logged.
                    if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
                    {
                        Log($"Screen.currentResolution.refreshRate: {Screen.currentResolution.refreshRate}");
                        Log($"Screen.currentResolution.refreshRate: {Screen.currentResolution.width}x{Screen.currentResolution.height}");
                        Application.targetFrameRate = 60;
                        return;
                    }

                    // State 0 sets -1, leaving the frame rate to the platform default; state 1
                    // follows the display refresh rate, for example 144 on a 144 Hz display;
                    // states 2 to 7 are fixed caps from 30 to 300. Any other state keeps the
                    // current target.
                    switch (setting.state)
                    {
                        case 0:
                            Application.targetFrameRate = -1;
                            break;
                        case 1:
                            Application.targetFrameRate = Screen.currentResolution.refreshRate;
                            break;
                        case 2:
                            Application.targetFrameRate = 30;
                            break;
                        case 3:
                            Application.targetFrameRate = 60;
                            break;
                        case 4:
                            Application.targetFrameRate = 120;
                            break;
                        case 5:
                            Application.targetFrameRate = 144;
                            break;
                        case 6:
                            Application.targetFrameRate = 240;
                            break;
                        case 7:
                            Application.targetFrameRate = 300;
                            break;
                    }
                    break;
                case NonVrSettingType.ScreenResolution:
                    if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
                        return;
                    NonVrSettingDefinition resolutionsSettingDefinition = defaultSettings.GetSettingDefinition(setting.type);
                    // Skips the call when the state's display name already contains the current
                    // width and height as text, for example a name holding both "1920" and "1080"
                    // while the screen is 1920 by 1080.
                    if (resolutionsSettingDefinition.statesNames[setting.state].Contains(Screen.width.ToString())
                        && resolutionsSettingDefinition.statesNames[setting.state].Contains(Screen.height.ToString()))
                    {
                        LogSpam($"Resolution '{resolutionsSettingDefinition.statesNames[setting.state]}' already set");
                        break;
                    }

                    // SetResolution needs a full-screen flag, so the FullScreenMode state is read
                    // back from the stored settings rather than from the incoming setting.
                    FullScreenMode currentFullScreenMode = GetFullScreenMode(settingsController.Current.GetState(NonVrSettingType.FullScreenMode));

                    // customStatesData is indexed by the same state number as statesNames; the
                    // cast throws if the entry is not ScreenResolutionStateData.
                    ScreenResolutionStateData resolutionData = (ScreenResolutionStateData)resolutionsSettingDefinition.customStatesData[setting.state];
                    Log($"Setting resolution to '{resolutionData.width} x {resolutionData.height}' in " +
                        $"'{currentFullScreenMode}' mode");
                    // Exclusive full screen and full-screen window both count as full screen here;
                    // any other mode passes false.
                    Screen.SetResolution(resolutionData.width, resolutionData.height, currentFullScreenMode == FullScreenMode.ExclusiveFullScreen || currentFullScreenMode == FullScreenMode.FullScreenWindow);
                    break;
                case NonVrSettingType.TiltShift:
                    // State 0 disables tilt shift; states 1 to 4 raise downScale from 2 to 4 and
                    // lower curve from 5 to 3.5, and states 3 and 4 drop intensity from 2 to 1.
                    // States outside 1 to 4 leave those three parameters as they were.
                    var tiltShiftEffect = postProcessVolume.profile.GetSetting<TorneRen.TiltShift>();
                    tiltShiftEffect.enabled.value = setting.state != 0; // 0 == Disabled
                    switch (setting.state)
                    {
                        case 1:
                            tiltShiftEffect.downScale.value = 2;
                            tiltShiftEffect.curve.value = 5f;
                            tiltShiftEffect.intensity.value = 2f;
                            break;
                        case 2:
                            tiltShiftEffect.downScale.value = 3;
                            tiltShiftEffect.curve.value = 4f;
                            tiltShiftEffect.intensity.value = 2f;
                            break;
                        case 3:
                            tiltShiftEffect.downScale.value = 4;
                            tiltShiftEffect.curve.value = 3.7f;
                            tiltShiftEffect.intensity.value = 1f;
                            break;
                        case 4:
                            tiltShiftEffect.downScale.value = 4;
                            tiltShiftEffect.curve.value = 3.5f;
                            tiltShiftEffect.intensity.value = 1f;
                            break;
                    }


                    // Every state below 4 uses fastmode, including 0 where the effect is already
                    // disabled; only state 4 runs at full quality.
                    bool doLowQualityTiltShift = setting.state < 4; // 4 == Ultra
                    tiltShiftEffect.fastmode.value = doLowQualityTiltShift;
                    tiltShiftEffect.fastmode.Override(doLowQualityTiltShift);
                    break;
            }

            // The event fires only for types ordered before AreasSettingsStart, and the early
            // returns above leave the method without reaching it.
            if (setting.type < NonVrSettingType.AreasSettingsStart)
                graphicSettingApplied?.Invoke(setting.type);
        }

        private void FindPostProcessLayer()
        {
            postProcessLayer = RG.ActiveCamera.GetComponent<PostProcessLayer>();
        }

        /// <summary>
        /// Each new floor may belong to a different game type, so the volume gets that type's
        /// profile.
        /// </summary>
        private void OnNewAdventureFloorLoaded()
        {
            InitializeScenePostProcessProfile(gameContext.levelManager.GetCurrentGameType());
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Swaps in the profile bound to gameType, then replays every current setting, because the
        /// new profile carries its own effect toggles that would otherwise ignore the stored
        /// choices. GetProfile throws when the type has no binding.
        /// </summary>
        public void InitializeScenePostProcessProfile(LevelSequence.GameType gameType)
        {
            LogSpam($"Setting scene PostProcess profile set to {gameType}");
            postProcessVolume.profile = settings.effects.postProcessing.GetProfile(gameType);

            OnSettingsLoaded(settingsController.Current);
        }

        /// <summary>
        /// Full-screen mode is not changed in the editor or when IsRunningOnPlayStation5 is set.
        /// </summary>
        private void ApplyFullScreenMode(int state)
        {
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5 || Application.isEditor)
                return;

            Screen.fullScreenMode = GetFullScreenMode(state); ;
        }

        /// <summary>
        /// Casts the state straight to FullScreenMode, so state numbers follow that enum's order,
        /// with 0 as ExclusiveFullScreen and 1 as FullScreenWindow. A state at or beyond the number
        /// of enum values logs an error and falls back to ExclusiveFullScreen.
        /// </summary>
        private FullScreenMode GetFullScreenMode(int state)
        {
            if (Enum.GetValues(typeof(FullScreenMode)).Length > state)
            {
                return (FullScreenMode)state;
            }
            else
            {
                LogError("Defined full screen mode doesn't exist: " + state);
                return FullScreenMode.ExclusiveFullScreen;
            }
        }

        /// <summary>
        /// Restarts the FPS check each time the UI enters Playing or Lobby; any other state just
        /// stops it. Stopping by name only reaches coroutines started by name, so both calls use
        /// the string form.
        /// </summary>
        private void OnUiStateChanged(NonVrCanvasState newState)
        {
            StopCoroutine("CheckFPS");

            if (newState == NonVrCanvasState.Playing || newState == NonVrCanvasState.Lobby)
            {
                StartCoroutine("CheckFPS");
            }
        }

        /// <summary>
        /// Stops the check before the transition, so no samples are taken while the UI is changing.
        /// </summary>
        private void OnUiStateAboutToChange(NonVrCanvasState canvasState)
        {
            StopCoroutine("CheckFPS");
        }

        /// <summary>
        /// Waits 0.5 s, then takes 8 samples of settings.cameraControlSettings.FPS spaced 0.5 s
        /// apart (4 s / 8), so a verdict comes about 4.5 s after start. The threshold depends on
        /// the cap: the average must reach 45 unless the target is exactly 30, in which case 28 is
        /// enough.
        /// </summary>
        private IEnumerator CheckFPS()
        {
            Log("Check FPS stability - start");
            const float fpsChecks = 8;
            const float fpsCheckPeriod = 4;
            float fpsSum = 0;
            yield return new WaitForSecondsRealtime(0.5f); // Wait small amount of time before starting checks.

            for (int i = 0; i < fpsChecks; i++)
            {
                yield return new WaitForSecondsRealtime(fpsCheckPeriod / fpsChecks); // Wait small amout of time before new check.
                fpsSum += settings.cameraControlSettings.FPS; // Add new check.
            }

            // Example: samples summing to 320 average 40; with a 60 cap that is below 45 and
            // triggers the fallback, while with a 30 cap it passes.
            float averageFPS = fpsSum / fpsChecks; // Calculate avarage FPS.
            Log($"Check FPS stability - average FPS: {averageFPS}");

            if ((Application.targetFrameRate != 30 && averageFPS < 45) || // If FPS limited to 60 (or higher) and average FPS is less than 45
                (Application.targetFrameRate == 30 && averageFPS < 28)) // Or FPS limited to 30 and average FPS is less than ~28
            {
                Log("Check FPS stability - disabling Bloom, TiltShift, ColorGrading, AntiAliasing effect");
                // The effects are turned off by setting their states to 0 in the settings
                // controller rather than by writing to the profile here.
                settingsController.SetState(NonVrSettingType.Bloom, 0);
                settingsController.SetState(NonVrSettingType.TiltShift, 0);
                settingsController.SetState(NonVrSettingType.ColorGrading, 0);
                settingsController.SetState(NonVrSettingType.AntiAliasing, 0);
            }
        }

        private void LogSpam(string text)
        {
        }
        /// <summary>
        /// Prefixes each message with the runtime class name before passing it to RG.Log.
        /// </summary>
        private void Log(string text)
        {
            RG.Log($"[{GetType().Name}] - {text}");
        }
        private void LogWarning(string text)
        {
            RG.LogWarn($"[{GetType().Name}] - {text}");
        }
        private void LogError(string text)
        {
            RG.LogError($"[{GetType().Name}] - {text}");
        }
        #endregion
    }
}
