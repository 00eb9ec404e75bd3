/*
 * Runs the desktop (non-VR) camera by building one behavior object per camera state, switching
 * which one is active, and each frame handing the smoothed delta time to the active behavior once
 * the in-game camera is initialized. Setup has two stages: InternalSetup creates the target
 * registry and hooks scene load and unload, then Init, which needs gameContext, builds the
 * behaviors, the highlight controller and the settings data and subscribes to turn, level, input
 * and user-setting events. Registering the local player's piece starts the focus initialization
 * outside shop levels, and a scene unload clears it so the next level initializes again. Update
 * also samples frame rate and camera motion into the shared settings object.
 */
using Fidelity;
using Boardgame.NonVR.Ui;
using Prototyping;
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Data;
using Boardgame.LevelLoading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Boardgame.NonVR.CameraControl
{
  public class DesktopCameraBehaviorSystem : StartupSingleInstanceBehaviour<DesktopCameraBehaviorSystem>
  {
    /// <summary>
    /// Created in InternalSetup rather than Init, so it already exists when Init subscribes to
    /// PlayerLocalPieceRegistered.
    /// </summary>
    public CameraTargetsData TargetsData { get; private set; }
    public GameContext GameContext
    {
      get { return gameContext; }
    }

    /// <summary>
    /// RegisterTarget and UnregisterTarget raise these events, and Init attaches this class's own
    /// handlers that add the target to TargetsData or remove it.
    /// </summary>
    public delegate void CameraTargetDelegate(CameraTargetBase target);
    public event CameraTargetDelegate UnregisterCameraTarget;
    public event CameraTargetDelegate RegisterCameraTarget;

    public CameraBehaviorFocus cameraBehaviorFocus;

    /// <summary>
    /// Declared const so OnSettingChanged can use them as switch case labels.
    /// </summary>
    private const NonVrSettingType cameraProfileSetting = NonVrSettingType.CameraProfile;
    private const NonVrSettingType highlightsPriorityLevelSetting = NonVrSettingType.CameraHighlightsPriorityLevel;
    /// <summary>
    /// Both intervals are in seconds of real time: frame rate is averaged every half second and
    /// camera motion is sampled every 0.05 seconds.
    /// </summary>
    private const float fpsUpdateInterval = 0.5f;
    private const float cameraVelocityUpdateInterval = 0.05f;

    /// <summary>
    /// Holds one instantaneous frames-per-second sample per frame until the next averaging pass
    /// empties it.
    /// </summary>
    private readonly List<float> fpsCache = new List<float>();

    /// <summary>
    /// Initializing is set while the focus behavior eases into a new level, and Initialized is set
    /// only by the completion callback; ProcessCameraOrientation skips behavior updates until
    /// Initialized is true.
    /// </summary>
    private bool inGameCameraInitialized = false;
    private bool inGameCameraIsInitializing = false;

    private float deltaTime;
    private float fpsLastUpdate;
    private float cameraVelocityLastUpdate;
    private Vector3 cameraPreviousPosition;
    private Quaternion cameraPreviousRotation;

    private Transform cameraRoot;
    private FPSView fPSView;

    private NonVrCameraUtils utils;
    private CameraControlSettings settings;
    private DesktopInputSettings inputSettings;

    public override void InternalSetup()
    {
      base.InternalSetup();
      TargetsData = new CameraTargetsData();
      SceneManager.sceneLoaded += OnSceneLoaded;
      SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    public override void Init()
    {
      settings = gameContext.nonVr.settings.cameraControlSettings;

      settings.Data = new NonVrCameraData();
      // The user-preferred data starts at the configured default distance, while the live data
      // starts from a fresh object.
      settings.UserPreferred = new NonVrCameraData() { Distance = settings.defaultDistance };

      inputSettings = gameContext.nonVr.settings.desktopInputSettings;

      RegisterCameraTarget += OnRegisterCameraTarget;
      UnregisterCameraTarget += OnUnregisterCameraTarget;

      TargetsData.PlayerLocalPieceRegistered += OnPlayerLocalPieceRegistered;
      LevelManager.OnUnloadLevel += OnUnloadLevel;

      PieceAndTurnController.OnNewTurn += NewTurn;

      // Profile 0 is the fallback until a stored user setting selects another profile.
      settings.CurrentPitchAngleApproachProfileId = 0;
      settings.SetActiveControlScheme(settings.defaultControlScheme);

      utils = new NonVrCameraUtils(gameContext, RG.ActiveCamera);

      settings.Highlights = new CameraHighlightsController(utils);

      settings.cameraBehaviors = new Dictionary<CameraBehaviorState, CameraBehaviorBase>
      {
          {CameraBehaviorState.FixedPosition, new CameraBehaviorFixedPosition(utils)},
          {CameraBehaviorState.Freedom, new CameraBehaviorFreedom(utils)},
          {CameraBehaviorState.Focus, new CameraBehaviorFocus(utils)},
          {CameraBehaviorState.Cinematic, new CameraBehaviorCinematic(utils)},
      };

      // The cast throws unless the behavior stored under defaultFocusBehavior is a
      // CameraBehaviorFocus.
      cameraBehaviorFocus = (CameraBehaviorFocus)settings.cameraBehaviors[settings.defaultFocusBehavior];
      // With mode None, ProcessCameraOrientation refuses to update any behavior until something
      // sets a real focus mode.
      settings.CameraFocusMode = FocusCameraMode.None;

      cameraRoot = RG.ActiveCamera.transform;
      settings.FreeCameraPosition = cameraRoot.position;

      fPSView = GlobalCanvasSystem.GetView(NonVrCanvasId.FPS).GetComponent<FPSView>();
      settings.ScreenDefaultRefreshRate = Screen.currentResolution.refreshRate;

      NonVrUserSettingsController userSettingsController = gameContext.nonVr.userSettings;

      // Stored values are applied at once when already loaded, and later changes arrive through
      // the SettingChanged subscription below.
      if (userSettingsController.AreSettingsLoaded)
      {
        OnSettingChanged(userSettingsController.Current.GetSetting(cameraProfileSetting));
        OnSettingChanged(userSettingsController.Current.GetSetting(highlightsPriorityLevelSetting));
      }

      userSettingsController.SettingChanged += OnSettingChanged;
      NonVRCameraHighlight.FixedFocusPosition += SetFixedFocusOnPosition;
      NonVRCameraHighlight.FixedFocusTile += SetFixedFocusOnTile;
      // The lookFromAvatar input passes true to enter the first-person fixed position view and
      // false to leave it.
      Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.GameplayCommon.lookFromAvatar.performed += HandleFixedPositionBehaviorState;
    }

    private void OnPlayerLocalPieceRegistered(CameraTargetBase myLocalPiece)
    {
      myLocalPiece.grabbable.OnGrabStatusChanged += OnGrabStatusChanged;

      LevelDefinition.LevelType levelType = gameContext.levelManager.GetCurrentLevelType();
      // Runs at most once per scene, because both flags block it until OnSceneUnloaded clears
      // them, and never in a shop level.
      if (!inGameCameraInitialized && !inGameCameraIsInitializing && levelType != LevelDefinition.LevelType.Shop)
      {
        InitializeCameraInNewLevel(myLocalPiece, levelType);
      }
    }

    private void InitializeCameraInNewLevel(CameraTargetBase target, LevelDefinition.LevelType levelType)
    {
      inGameCameraIsInitializing = true;
      settings.IsScreenFocused = true;

      // Forced so the default behavior is deactivated and reactivated even when settings still
      // holds that state from the previous level.
      SetCurrentBehavior(settings.defaultFocusBehavior, true);

      // Initialization finishes only through the focus behavior's callback, so if the default
      // behavior is not focus, Initialized stays false and no behavior gets updated.
      if (settings.IsCurrentBehaviorFocus)
      {
        cameraBehaviorFocus.Reset();
        cameraBehaviorFocus.Initialize(target, levelType, OnInitializeCameraInNewLevelComplete);
      }
    }

    private void OnInitializeCameraInNewLevelComplete()
    {
      inGameCameraInitialized = true;
      inGameCameraIsInitializing = false;
    }

    /// <summary>
    /// Toggles between focus and free, while fixed position and cinematic states leave it
    /// unchanged.
    /// </summary>
    private void SwitchBehavior()
    {
      if (settings.IsCurrentBehaviorFocus)
      {
        SwitchToFreeBehavior();
      }
      else if (settings.IsCurrentBehaviorFree)
      {
        SwitchToFocusBehavior();
      }
    }

    private void SwitchToFocusBehavior()
    {
      // Both switch directions negate the pitch, so a round trip restores it, for example 30
      // becomes -30 in free mode and 30 again in focus.
      settings.Data.PitchAngle = -settings.Data.PitchAngle;

      cameraBehaviorFocus.SetupInitialFocusPosition(TargetsData.ThisTurnCharacter);
      cameraBehaviorFocus.SetTarget(TargetsData.ThisTurnCharacter, CameraHighlightPriority.Immediately);

      SetCurrentBehavior(settings.defaultFocusBehavior);
    }

    private void SwitchToFreeBehavior()
    {
      // Storing the current position lets the free behavior start where the camera already is.
      settings.FreeCameraPosition = cameraRoot.position;
      settings.Data.PitchAngle = -settings.Data.PitchAngle;

      SetCurrentBehavior(CameraBehaviorState.Freedom);
    }

    private void HandleFixedPositionBehaviorState(bool enable)
    {
      // Entering is ignored during onboarding or when already fixed, and leaving needs the fixed
      // state with no cancel in progress, so a repeated release does not start a second cancel.
      if (enable && settings.CurrentBehavior != CameraBehaviorState.FixedPosition && !GameHub.IsOnboarding)
      {
        MotherbrainAudio.OnNonVrFirstPersonViewEnter(NonVRCameraAudio.Transform);
        SetCurrentBehavior(CameraBehaviorState.FixedPosition);
      }
      else if (!enable && settings.CurrentBehavior == CameraBehaviorState.FixedPosition && !settings.cameraBehaviors[CameraBehaviorState.FixedPosition].IsCancelingBehavior)
      {
        MotherbrainAudio.OnNonVrFirstPersonViewExit(NonVRCameraAudio.Transform);
        // The default focus behavior becomes active only once the fixed position behavior reports
        // that its cancel has finished.
        settings.cameraBehaviors[CameraBehaviorState.FixedPosition].Cancel(() => SetCurrentBehavior(settings.defaultFocusBehavior));
      }
    }

    private void SetCurrentBehavior(CameraBehaviorState newBehavior, bool force = false)
    {
      // Does nothing for the current state unless forced, and a forced call to the same state
      // deactivates and then reactivates that behavior.
      if (!(settings.CurrentBehavior == newBehavior) || force)
      {
        // The dictionary holds only the four states built in Init, so any other state here throws
        // KeyNotFoundException.
        settings.cameraBehaviors[settings.CurrentBehavior].Activate(false);
        settings.SetCurrentBehavior = newBehavior;
        settings.cameraBehaviors[settings.CurrentBehavior].Activate(true);
      }
    }

    private void NewTurn(int pieceId)
    {
      // Only the local player's turns update ThisTurnCharacter, so it keeps the last local
      // character during opponents' turns.
      if (gameContext.pieceAndTurnController.IsPlayersTurn())
      {
        TargetsData.SetThisTurnCharacter(pieceId);
      }
    }

    private void OnRegisterCameraTarget(CameraTargetBase target)
    {
      TargetsData.AddTarget(target);
    }

    private void OnUnregisterCameraTarget(CameraTargetBase target)
    {
      TargetsData.RemoveTarget(target);
    }

    private void OnDisable()
    {
      // OnDestroy removes these handlers again, and removing a handler that is no longer attached
      // has no effect in C#.
      SceneManager.sceneLoaded -= OnSceneLoaded;
      SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    private void OnApplicationFocus(bool focus)
    {
      settings.IsScreenFocused = focus;
    }

    public override void OnDestroy()
    {
      SceneManager.sceneLoaded -= OnSceneLoaded;
      LevelManager.OnUnloadLevel -= OnUnloadLevel;
      SceneManager.sceneUnloaded -= OnSceneUnloaded;

      PieceAndTurnController.OnNewTurn -= NewTurn;
      TargetsData.PlayerLocalPieceRegistered -= OnPlayerLocalPieceRegistered;
      base.OnDestroy();
    }

    private void OnSceneUnloaded(Scene scene)
    {
      // Clearing both flags lets the next level's local-piece registration initialize the camera
      // again.
      inGameCameraInitialized = false;
      inGameCameraIsInitializing = false;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
      // A newly loaded scene counts as focused, and the camera is put back at its parent's origin.
      OnApplicationFocus(true);
      ResetCamera();
    }

    private void OnUnloadLevel()
    {
      ResetCamera();
      cameraBehaviorFocus.Reset();
    }

    private void ResetCamera()
    {
      // Only the local pose is zeroed, so the camera's world pose follows whatever its parent is.
      RG.ActiveCamera.transform.localPosition = Vector3.zero;
      RG.ActiveCamera.transform.localRotation = Quaternion.identity;
    }

    private void Update()
    {
      deltaTime = Time.smoothDeltaTime;

      fpsCache.Add(1f / Time.deltaTime);
      if (Time.realtimeSinceStartup - fpsLastUpdate > fpsUpdateInterval)
      {
        fpsLastUpdate = Time.realtimeSinceStartup;
        float avg = 0f;
        for (int i = 0; i < fpsCache.Count; i++)
        {
          avg += fpsCache[i];
        }

        // The average is capped only when a target above 30 is set, for example samples 58, 62 and
        // 66 average 62 and become 60 under a target of 60, while the default target of -1 leaves
        // it uncapped.
        if (Application.targetFrameRate > 30)
        {
          settings.FPS = Mathf.Clamp(Mathf.CeilToInt(avg / fpsCache.Count), 0, Application.targetFrameRate);
        }
        else
        {
          settings.FPS = Mathf.CeilToInt(avg / fpsCache.Count);
        }
        // A ratio of measured frame rate to the reference rate, for the behaviors to scale their
        // motion by.
        settings.FPSRelatedMultiplier = settings.FPS / settings.defaultFPSForCalculations;
        fpsCache.Clear();

        if (fPSView != null && fPSView.ViewEnabled)
        {
          fPSView.SetValue((int)settings.FPS);
        }
      }

      if (Time.realtimeSinceStartup - cameraVelocityLastUpdate > cameraVelocityUpdateInterval)
      {
        cameraVelocityLastUpdate = Time.realtimeSinceStartup;

        // This is the distance moved since the previous sample about 0.05 seconds earlier, not a
        // speed per second; the angular value is likewise the degrees turned in that window.
        settings.CameraVelocityMagnitude = (RG.ActiveCamera.transform.position - cameraPreviousPosition).magnitude;
        cameraPreviousPosition = RG.ActiveCamera.transform.position;

        settings.AngularVelocityMagnitude = Quaternion.Angle(RG.ActiveCamera.transform.rotation, cameraPreviousRotation);
        cameraPreviousRotation = RG.ActiveCamera.transform.rotation;
      }

      ProcessCameraOrientation();
    }

    public void EnablePVPSpectatorMode()
    {
      // Marks the camera initialized right away, because the completion call clears the
      // initializing flag, then lifts the free camera 10 units and forces the free behavior in
      // free-target mode.
      inGameCameraIsInitializing = true;
      settings.IsScreenFocused = true;
      settings.FreeCameraPosition = cameraRoot.position + Vector3.up * 10f;
      settings.Data.PitchAngle = -settings.Data.PitchAngle;
      settings.CameraFocusMode = FocusCameraMode.FreeTarget;
      OnInitializeCameraInNewLevelComplete();

      SetCurrentBehavior(CameraBehaviorState.Freedom, true);

      cameraBehaviorFocus.SetFocusFreeTargetMode();
    }

    public void EnablePVPFocusMode()
    {
      // Same immediate initialization as spectator mode, but the camera stays at its position and
      // the focus behavior is forced in action-animation mode.
      inGameCameraIsInitializing = true;
      settings.IsScreenFocused = true;
      settings.FreeCameraPosition = cameraRoot.position;
      settings.Data.PitchAngle = -settings.Data.PitchAngle;
      settings.CameraFocusMode = FocusCameraMode.ActionAnimation;
      OnInitializeCameraInNewLevelComplete();

      SetCurrentBehavior(CameraBehaviorState.Focus, true);
    }

    private void ProcessCameraOrientation()
    {
      if (!inGameCameraInitialized)
      {
        CameraOrientationProcessingCanceled();
        return;
      }

      // Computed before the blocking checks so the height stays current while input is blocked.
      settings.CameraHeight = cameraRoot.position.y - settings.CameraFocusPosition.y;

      // Behaviors pause while a gameplay-blocking view or the console is open or the focus mode is
      // FixedAnimation or None, and each paused frame also leaves the fixed position view.
      if (GlobalCanvasSystem.IsAnyViewEnabled(inputSettings.blockInGameplayInput) || GlobalCanvasSystem.IsViewEnabled(NonVrCanvasId.Console) ||
          settings.CameraFocusMode == FocusCameraMode.FixedAnimation || settings.CameraFocusMode == FocusCameraMode.None)
      {
        CameraOrientationProcessingCanceled();
        return;
      }

      settings.cameraBehaviors[settings.CurrentBehavior].Update(deltaTime);
    }

    private void CameraOrientationProcessingCanceled()
    {
      HandleFixedPositionBehaviorState(false);
    }

    public bool IsCameraAnimating()
    {
      // Reports true whenever the focus behavior is inactive or uninitialized, so the free and
      // fixed position states always count as animating.
      return !cameraBehaviorFocus.IsActiveAndInitialized || cameraBehaviorFocus.animations.IsRunning;
    }

    private void OnGrabStatusChanged(Grabbable who, HandId handId, bool status)
    {
      foreach (CameraBehaviorBase b in settings.cameraBehaviors.Values)
      {
        b.CallGrabStatusChanged(who, status);
      }
    }

    public void UnregisterTarget(CameraTargetBase target)
    {
      UnregisterCameraTarget?.Invoke(target);
    }

    public void RegisterTarget(CameraTargetBase target)
    {
      RegisterCameraTarget?.Invoke(target);
    }

    /// <summary>
    /// Fixed focus requests are ignored unless the focus behavior is the current one.
    /// </summary>
    public void SetFixedFocusOnPosition(Vector3 position, float yawAngle, float distance)
    {
      if (settings.CurrentBehavior == CameraBehaviorState.Focus)
      {
        cameraBehaviorFocus.RunFixedFocusAnimation(position, yawAngle, distance);
      }
    }

    public void SetFocus(Vector3 position)
    {
      if (settings.CurrentBehavior == CameraBehaviorState.Focus)
      {
        cameraBehaviorFocus.SetFocus(position);
      }
    }

    public void SetFixedFocusOnTile(IntPoint2D tile, float yawAngle, float distance)
    {
      if (settings.CurrentBehavior == CameraBehaviorState.Focus)
      {
        // The tile is converted to the board's local position before reusing the position
        // overload.
        Vector3 tilePos = gameContext.boardModel.GetLocalPosForTile(tile);
        SetFixedFocusOnPosition(tilePos, yawAngle, distance);
      }
    }

    public string DebugCurrentCameraViewAngle()
    {
      return cameraBehaviorFocus.DebugGetCameraAngleAndDistance();
    }

    private void OnSettingChanged(NonVrSetting setting)
    {
      switch (setting.type)
      {
        case cameraProfileSetting:
          // An index outside the profile list is logged and falls back to profile 0, for example
          // state 5 with three profiles.
          if (setting.state >= 0 && setting.state < settings.pitchAngleApproachProfiles.Count)
          {
            SwitchCameraPitchProfile(setting.state);
          }
          else
          {
            LogError(string.Format("Undefined camera pitch angle profile with index {0}", setting.state));
            SwitchCameraPitchProfile(0);
          }

          break;
        case highlightsPriorityLevelSetting:
          // States with no matching enum value are logged and fall back to showing all highlights.
          if (Enum.IsDefined(typeof(ShowHighlightPriorityLevel), setting.state))
          {
            settings.HighlightsPriorityLevel = (ShowHighlightPriorityLevel)setting.state;
          }
          else
          {
            LogError($"Missing highlight priority level for state '{setting.state}'");
            settings.HighlightsPriorityLevel = ShowHighlightPriorityLevel.All;
          }

          break;
      }
    }

    public void SetCameraFocusYPositionCache(float height)
    {
      cameraBehaviorFocus.SetCameraFocusYPositionCache(height);
    }

    private void SwitchCameraPitchProfile(int newProfile)
    {
      if (settings.CurrentPitchAngleApproachProfileId != newProfile)
      {
        settings.CurrentPitchAngleApproachProfileId = newProfile;
      }
    }

    private void Log(string text)
    {
    }

    private void LogWarning(string text)
    {
    }

    private void LogError(string text)
    {
      // Prefixes the message with the runtime class name.
      RG.LogError($"{GetType().Name}: {text}");
    }
  }
}
