/*
 * Builds and wires together a set of VR subsystems when the Unity object starts. Their order is
 * set by constructor dependencies: fade, then cameras and XR, then settings, audio, movement,
 * networking and debugging. It ticks them every frame and moves between game states by loading
 * each state's scene additively. A state switch stops the current state, fades out, unloads its
 * scene, then loads the next scene, hands the scene's data component to the new state and fades
 * back in. Deep-link requests wait in a small state machine until no switch is running, and then
 * exit the current state. Below the entry class are an audio manager that turns 0–1 volumes into
 * mixer decibels and three stores that persist volume settings through the host integration
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Legacy;
using Bowser.PaintingRoom;
using Bowser.Platform;
using Bowser.Settings;
using Fidelity.Authentication;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.CrashReportHandler;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
namespace Bowser.GameIntegration;

/// <summary>
/// Serves as the single owner of the subsystems created in Start. Game-state changes go through
/// SwitchState, and while one runs, currentGameState is null, so the per-frame ticks skip it.
/// </summary>
public class Entrypoint : MonoBehaviour, IMultiplayerIntegrationListener, IEntrypoint
{
	/// <summary>
	/// Holds a deep-link request until Update can act on it. This class only ever fills
	/// hostGameDeepLinkData.
	/// </summary>
	private class PendingDeepLinkTarget
	{
		public int? targetFloor;

		public BowserRoom targetRoom;

		public string customId;

		public DeepLinkData hostGameDeepLinkData;
	}

	/// <summary>
	/// Moves from None to Pending in RequestDeepLinkToHostGame, from Pending to Executing in Update
	/// when it calls ExitByDeepLink, and back to None in ReadyToDeepLink.
	/// </summary>
	private enum DeepLinkState
	{
		None,
		Pending,
		Executing
	}

	public enum Location
	{
		DemeoGame,
		Menu,
		HobbyShop
	}

	public ProjectSettingsOverrideData projectSettingsOverrideData;

	public FadeData fadeData;

	public AlertData alertData;

	public TeleportData teleportData;

	public SmoothMovementData smoothMovementData;

	public NavMeshProximityHandler navMeshProximityHandler;

	public BowserShaderWarmupData shaderWarmupData;

	public DebugControllerData debugControllerData;

	public MultiplayerIntegrationData multiplayerIntegrationData;

	public BowserTrailerManagerData bowserTrailerManagerData;

	public CameraManagerData cameraManagerData;

	public LoadingVisualsData loadingVisualsData;

	public BowserIntegration bowserIntegration;

	public BowserMotherbrainAudioManagerData audioManagerData;

	public HeightAdjustCameraData heightAdjustCameraData;

	public PerformanceWidget performanceWidgetPrefab;

	public LayerSettings layerSettings;

	private ProjectSettingsOverride projectSettingsOverride;

	private NetworkManager networkManager;

	private AuthenticationService authenticationService;

	private XRPluginManager xrPluginManager;

	private BowserShaderWarmup shaderWarmup;

	private SettingsManager settingsManager;

	private Bowser.PaintingRoom.Settings paintingRoomSettings;

	private LoadingVisualsHandler loadingVisualsHandler;

	private DoorTriggerHandler doorTriggerHandler;

	private Fade fade;

	private Alert alert;

	private MovementManager movement;

	private MovementBlockRequestManager movementBlockRequestManager;

	private Teleport teleport;

	private SmoothMovement smoothMovement;

	private BowserXR bowserXR;

	private MotherbrainBowserTracking tracking;

	private IBowserRoomTracking roomTracking;

	private DebugController debugController;

	private MultiplayerIntegrationManager multiplayerIntegrationManager;

	private BowserTrailerManager trailerManager;

	private PerformanceManager performanceManager;

	private CameraManager cameraManager;

	private HeightAdjustCameraManager heightAdjustCameraManager;

	private Camera mainCamera;

	private BowserMotherbrainAudioManager audioManager;

	private PerformanceWidget performanceWidget;

	private BowserRouting bowserRouting;

	/// <summary>
	/// Set at the start of SwitchState and cleared only after the new state's onStart callback has
	/// run. While it is set, Update holds back a pending deep link.
	/// </summary>
	private bool isSwitchingGameState;

	private DeepLinkState deepLinkState;

	private PendingDeepLinkTarget pendingDeepLinkTarget;

	private bool leavingBowser;

	private IGameState currentGameState;

	/// <summary>
	/// Records which scene belongs to each loaded state so UnloadScene can find the scene to
	/// unload. LoadSceneCoroutine adds the entry and UnloadScene removes it.
	/// </summary>
	private Dictionary<IGameState, Scene> gameStateScenes;

	/// <summary>
	/// Cleared when joining a room fails. While it is true, Update will not act on a pending deep
	/// link.
	/// </summary>
	private bool waitingForNetworkedRoom;

	private const string UNITY_REPORTING_IN_BOWSER_KEY = "InBowser";

	public IGameState CurrentGameState => currentGameState;

	private void Start()
	{
		// Marks crash reports as coming from inside this mode. OnDestroy clears the mark by
		// setting the value to null.
		CrashReportHandler.SetUserMetadata("InBowser", "true");
		projectSettingsOverride = new ProjectSettingsOverride(projectSettingsOverrideData);
		// The host settings stay overridden until ExitBowser restores them, and it does so only
		// inside the fade-out callback.
		projectSettingsOverride.OverrideHostGameProjectSettings();
		fade = new Fade(fadeData);
		// Fade has to exist first because the camera manager, alert, teleport and smooth movement
		// all take it in their constructors.
		cameraManager = new CameraManager(cameraManagerData, fade);
		mainCamera = cameraManager.MainCamera;
		xrPluginManager = new XRPluginManager();
		// XR is started synchronously so that the camera rig exists before BowserXR receives the
		// main camera's parent transform.
		xrPluginManager.InitializeXRSynchronously();
		trailerManager = new BowserTrailerManager(bowserTrailerManagerData, mainCamera);
		bowserXR = new BowserXR(mainCamera.transform.parent, mainCamera.gameObject, trailerManager);
		settingsManager = new SettingsManager();
		IBowserIntegrationSettings settings = bowserIntegration.GetSettings();
		// Each volume setting is backed by a store that reads and writes the integration settings.
		// The second argument is the setting's starting value.
		settingsManager.RegisterSetting("Bowser.MusicVolume", new Setting<float>(new MusicVolumeUserSettingsHandler(settings), settings.MusicVolume));
		settingsManager.RegisterSetting("Bowser.SfxVolume", new Setting<float>(new SFXVolumeUserSettingsHandler(settings), settings.MusicVolume));
		settingsManager.RegisterSetting("Bowser.VoiceVolume", new Setting<float>(new VoiceVolumeUserSettingsHandler(settings), settings.VoiceChatVolume));
		paintingRoomSettings = new Bowser.PaintingRoom.Settings();
		doorTriggerHandler = new DoorTriggerHandler();
		// The view starts fully faded out at Scene priority. LoadSceneCoroutine clears that
		// priority and fades in once the first state's scene is ready.
		fade.FadeOutImmediately();
		fade.SetPriorityLevel(Fade.Priority.Scene);
		alert = new Alert(alertData, fade, cameraManager);
		// AddCallbackAndCallNow runs the callback at once with the current value, so the camera
		// manager already knows the sitting or standing mode before any state starts.
		settingsManager.AddEnumSetting("Bowser.StandingMode", SitStandingMode.Standing).AddCallbackAndCallNow(delegate(SitStandingMode sitStanding)
		{
			cameraManager.OnStandingChanged(sitStanding == SitStandingMode.Standing);
		});
		heightAdjustCameraManager = new HeightAdjustCameraManager(heightAdjustCameraData);
		paintingRoomSettings.seatedHeightAdjustment.onChanged += heightAdjustCameraManager.OnHeightAdjustChanged;
		audioManager = new BowserMotherbrainAudioManager(audioManagerData, settings.MaxMusicDBValue, settings.MaxSoundDBValue, settings.MaxChatVolume);
		// Because each callback also runs immediately, the mixers match the saved volumes as soon
		// as the audio manager exists.
		settingsManager.GetSetting<float>("Bowser.MusicVolume").AddCallbackAndCallNow(audioManager.MusicVolumeChanged);
		settingsManager.GetSetting<float>("Bowser.SfxVolume").AddCallbackAndCallNow(audioManager.SFXVolumeChanged);
		settingsManager.GetSetting<float>("Bowser.VoiceVolume").AddCallbackAndCallNow(audioManager.VoiceVolumeChanged);
		teleport = new Teleport(teleportData, navMeshProximityHandler, doorTriggerHandler, fade, layerSettings.teleportBeamLayerMask);
		smoothMovement = new SmoothMovement(smoothMovementData, navMeshProximityHandler, doorTriggerHandler, fade);
		SmoothMovementDataController dataController = new SmoothMovementDataController(smoothMovementData);
		settingsManager.AddEnumSetting("Bowser.SmoothMovement.Speed", SmoothMovementData.SpeedSetting.Medium).AddCallbackAndCallNow(dataController.SetMovementSpeed);
		settingsManager.AddEnumSetting("Bowser.SmoothMovement.MoveType", SmoothMovementData.MoveType.HeadsetDirection).AddCallbackAndCallNow(dataController.SetSmoothMovementType);
		settingsManager.AddEnumSetting("Bowser.SmoothMovement.Handedness", SmoothMovementData.FixedInputControllerMode.Right).AddCallbackAndCallNow(dataController.SetControllerMode);
		settingsManager.AddEnumSetting("Bowser.SmoothMovement.TurnType", SmoothMovementData.TurnType.SnapTurn).AddCallbackAndCallNow(dataController.SetSnapTurnEnabled);
		settingsManager.AddEnumSetting("Bowser.SmoothMovement.TurnSpeed", SmoothMovementData.TurnSpeedSetting.Medium).AddCallbackAndCallNow(dataController.SetTurnSpeed);
		movementBlockRequestManager = new MovementBlockRequestManager();
		movement = new MovementManager(teleport, smoothMovement, movementBlockRequestManager);
		// The block manager and the movement manager refer to each other, so the listener can only
		// be set once both objects exist.
		movementBlockRequestManager.SetBlockRequestListener(movement);
		settingsManager.AddEnumSetting("Bowser.MovementType", MovementManager.MovementType.Teleport).AddCallbackAndCallNow(movement.SetMovementType);
		tracking = new MotherbrainBowserTracking();
		roomTracking = tracking;
		// roomTracking and tracking are the same object, reached through the room-tracking
		// interface.
		roomTracking.OnBowserLaunched();
		multiplayerIntegrationManager = new MultiplayerIntegrationManager(multiplayerIntegrationData, bowserIntegration, this);
		multiplayerIntegrationManager.Setup();
		performanceManager = new PerformanceManager();
		BowserPlatformInfo platformInfo = BowserPlatformUtil.GetPlatformInfo();
		BowserLog.Log($"Bowser.Entrypoint Platform = {platformInfo}", this);
		performanceManager.SetPlatform(platformInfo);
		networkManager = new NetworkManager(tracking);
		networkManager.SetupConnection();
		// OnDestroy removes this handler before it stops the network manager.
		networkManager.onFailedToJoinRoom += OnFailedToJoinRoom;
		bowserRouting = new BowserRouting(networkManager, bowserIntegration).Start();
		HttpAuthenticationClient httpAuthenticationClient = new HttpAuthenticationClient(new HttpClient(Debug.unityLogger, new System.Threading.CancellationTokenSource()), "https://auth.example/authTokens");
		authenticationService = new AuthenticationService(httpAuthenticationClient, new AuthenticationService.PlatformCredentialsProvider());
		authenticationService.Start();
		string baseName = GetType().Name;
		// All debug buttons are registered under the class name, so OnDestroy can remove them
		// together with ClearDebugElementsFrom.
		debugController = new DebugController(debugControllerData, teleportData.xrRig.transform);
		DebugMenu debugMenu = debugController.DebugMenu;
		debugMenu.AddButton(baseName, "Trailer Mode", delegate
		{
			// Each press flips the flag in place on the shared data object.
			bowserTrailerManagerData.trailerMode = !bowserTrailerManagerData.trailerMode;
		});
		debugMenu.AddButton(baseName, "Free Camera", delegate
		{
			bowserTrailerManagerData.freeModeCamera = !bowserTrailerManagerData.freeModeCamera;
		});
		debugMenu.AddButton(baseName, "Set sitting mode", delegate
		{
			// These buttons set values through the settings manager, so the callbacks registered
			// above fire just as they would for a user change.
			settingsManager.GetSetting<SitStandingMode>("Bowser.StandingMode").SetValue(SitStandingMode.Sitting);
		});
		debugMenu.AddButton(baseName, "Set standing mode", delegate
		{
			settingsManager.GetSetting<SitStandingMode>("Bowser.StandingMode").SetValue(SitStandingMode.Standing);
		});
		debugMenu.AddButton(baseName, "Set Movement to Teleport", delegate
		{
			settingsManager.GetSetting<MovementManager.MovementType>("Bowser.MovementType").SetValue(MovementManager.MovementType.Teleport);
		});
		debugMenu.AddButton(baseName, "Set Movement to SmoothMovement", delegate
		{
			settingsManager.GetSetting<MovementManager.MovementType>("Bowser.MovementType").SetValue(MovementManager.MovementType.Smooth);
		});
		debugMenu.AddButton(baseName, "Enable Performance Widget", PerformanceWidgetEnable);
		debugMenu.AddButton(baseName, "Disable Performance Widget", PerformanceWidgetDisable);
		alert.AddDebugging(baseName, debugMenu);
		debugMenu.AddSeparator(baseName);
		shaderWarmup = new BowserShaderWarmup(shaderWarmupData);
		loadingVisualsHandler = new LoadingVisualsHandler(loadingVisualsData);
		loadingVisualsHandler.CreateLoadingVisuals();
		// The dictionary must exist before the connect call, because entering the first state
		// stores that state's scene in it.
		gameStateScenes = new Dictionary<IGameState, Scene>();
		// The first game state is only entered when routing invokes this callback after connecting
		// to a network room.
		bowserRouting.ConnectToNetworkRoomWithCallback(GoToHobbyShop);
	}

	/// <summary>
	/// Subsystems tick in a fixed order, and the current state ticks between the debug controller
	/// and the multiplayer manager.
	/// </summary>
	private void Update()
	{
		bowserXR.Tick();
		trailerManager.Tick();
		networkManager.Tick();
		alert.Tick();
		movement.Tick();
		debugController.Tick();
		currentGameState?.Tick();
		multiplayerIntegrationManager.Tick();
		// A pending deep link runs only when no switch is in progress, no room is being awaited
		// and a state is active. During a switch currentGameState is null, which also blocks it.
		if (deepLinkState == DeepLinkState.Pending && !isSwitchingGameState && !waitingForNetworkedRoom && currentGameState != null)
		{
			// Setting the state to Executing stops the next frame from calling ExitByDeepLink a
			// second time.
			deepLinkState = DeepLinkState.Executing;
			BowserLog.Log($"Pending deep link detected, exiting current game state {currentGameState} ...", this);
			currentGameState.ExitByDeepLink();
		}
	}

	private void FixedUpdate()
	{
		currentGameState?.FixedTick();
	}

	private void LateUpdate()
	{
		currentGameState?.LateTick();
	}

	private void OnDestroy()
	{
		// The current state is stopped before the shared subsystems it was given are stopped.
		currentGameState?.Stop();
		doorTriggerHandler.Stop();
		bowserXR.Stop();
		xrPluginManager.Stop();
		multiplayerIntegrationManager.Stop();
		debugController.DebugMenu.ClearDebugElementsFrom(GetType().Name);
		gameStateScenes.Clear();
		bowserRouting.End();
		if (networkManager != null)
		{
			networkManager.onFailedToJoinRoom -= OnFailedToJoinRoom;
			networkManager.Stop();
			networkManager = null;
		}
		CrashReportHandler.SetUserMetadata("InBowser", null);
	}

	private void OnApplicationQuit()
	{
		BowserApplication.IsQuitting = true;
	}

	/// <summary>
	/// Reports that the player has left, blocks movement and fades out at Bowser priority. Project
	/// settings are restored and the player is sent back to the host game only after the fade
	/// finishes.
	/// </summary>
	public void ExitBowser(IBowserRoomTracking.ExitReason exitReason)
	{
		BowserLog.Log($"Exit Bowser {exitReason}", this);
		roomTracking.OnLeftRoom();
		roomTracking.OnBowserClosed(exitReason);
		movement.ForceMoveAndTurnDisabled(forceDisabled: true);
		// Uses the origin as the exit position if the main camera has already been destroyed.
		BowserMotherbrainTriggerHandler.OnPlayerLeftHobbyShop((!(mainCamera == null)) ? mainCamera.transform.position : Vector3.zero);
		BowserMotherbrainTriggerHandler.StopHobbyShopAmbience();
		fade.ClearPriorityLevel();
		fade.FadeOut(Fade.Priority.Bowser, delegate
		{
			projectSettingsOverride.RestoreHostGameProjectSettings();
			bowserRouting.LeaveRoomAndReturnToHost(exitReason);
		});
	}

	private void OnFailedToJoinRoom(NetworkErrorCode errorCode)
	{
		waitingForNetworkedRoom = false;
	}

	private void GoToHobbyShop()
	{
		// The new state receives the shared subsystems created in Start.
		GameStateHobbyShop gss = new GameStateHobbyShop(this, settingsManager, paintingRoomSettings, heightAdjustCameraManager, debugController.DebugMenu, fade, doorTriggerHandler, movement, teleport, alert, tracking, networkManager, performanceManager, multiplayerIntegrationManager, cameraManager, authenticationService, layerSettings, movementBlockRequestManager, bowserIntegration);
		SwitchState(gss, delegate(GameStateHobbyShopData data)
		{
			// Start receives the data component found in the loaded scene. It runs before
			// currentGameState is set, so the state is not ticked until it has started.
			gss.Start(data);
		});
	}

	/// <summary>
	/// A new request replaces any earlier pending one and resets the state to Pending, even if a
	/// previous link is already executing.
	/// </summary>
	public void RequestDeepLinkToHostGame(DeepLinkData deepLinkData)
	{
		BowserLog.Log($"Requesting deep link to host game with destination = {deepLinkData.destination}, room id {deepLinkData.roomId}, match id {deepLinkData.matchId}, current state is {deepLinkState}", this);
		pendingDeepLinkTarget = new PendingDeepLinkTarget
		{
			hostGameDeepLinkData = deepLinkData
		};
		deepLinkState = DeepLinkState.Pending;
	}

	/// <summary>
	/// Expects a pending target to exist, because the target is read without a null check. The
	/// payload goes to the host only when host deep-link data is present, but the target and state
	/// are reset in every case.
	/// </summary>
	public void ReadyToDeepLink()
	{
		if (pendingDeepLinkTarget.hostGameDeepLinkData != null)
		{
			DeepLinkData hostGameDeepLinkData = pendingDeepLinkTarget.hostGameDeepLinkData;
			BowserLog.Log("Ready to deep link, trying to move to host game! destination = " + hostGameDeepLinkData.destination + ", room id " + hostGameDeepLinkData.roomId + ", match id " + hostGameDeepLinkData.matchId, this);
			bowserIntegration.SetPayloadToHostGameFromBowser(hostGameDeepLinkData);
		}
		pendingDeepLinkTarget = null;
		deepLinkState = DeepLinkState.None;
	}

	/// <summary>
	/// Disables alerts, forces movement off and turns debugging off for the whole switch. Nothing
	/// in this method turns them back on. Stopping and loading run as two chained coroutines, and
	/// currentGameState is set only after onStart has run.
	/// </summary>
	private void SwitchState<T>(IGameState newState, Action<T> onStart) where T : GameStateData
	{
		alert.SetAlertEnabled(enabled: false, checkIfAlarmIsPlaying: false);
		movement.ForceMoveAndTurnDisabled(forceDisabled: true);
		debugController.SetDebuggingEnabled(enabled: false);
		isSwitchingGameState = true;
		StopCurrentState(delegate
		{
			LoadScene(newState, delegate(T data)
			{
				onStart?.Invoke(data);
				currentGameState = newState;
				isSwitchingGameState = false;
			});
		});
	}

	private void StopCurrentState(Action onDone)
	{
		StartCoroutine(StopCurrentStateCoroutine(onDone));
	}

	private void LoadScene<T>(IGameState gameState, Action<T> onLoadBeforeFade, bool activateOnLoad = true, bool setActiveScene = true) where T : GameStateData
	{
		StartCoroutine(LoadSceneCoroutine(gameState, onLoadBeforeFade, activateOnLoad, setActiveScene));
	}

	/// <summary>
	/// Clears currentGameState and waits one frame before calling Stop, so the stopping state gets
	/// no further ticks. With no current state, as on the first switch, onDone runs straight away.
	/// </summary>
	private IEnumerator StopCurrentStateCoroutine(Action onDone)
	{
		if (currentGameState != null)
		{
			IGameState unloadGameState = currentGameState;
			currentGameState = null;
			yield return null;
			unloadGameState.Stop();
			yield return UnloadScene(unloadGameState);
		}
		onDone?.Invoke();
	}

	private IEnumerator UnloadScene(IGameState gameState)
	{
		// A state with no recorded scene is logged as an error and nothing is unloaded. The caller
		// still continues to onDone.
		if (!gameStateScenes.TryGetValue(gameState, out var gameScene))
		{
			BowserLog.LogError($"Scene for game state {gameState} (name: {gameState.GetSceneName()}) isn't loaded so can't be unloaded", this);
			yield break;
		}
		// The fade-out has to finish before the unload starts, so the loop polls once per frame
		// until the fade callback clears the flag.
		bool isFading = true;
		fade.FadeOut(Fade.Priority.Bowser, delegate
		{
			isFading = false;
		});
		while (isFading)
		{
			yield return null;
		}
		yield return SceneManager.UnloadSceneAsync(gameScene);
		gameStateScenes.Remove(gameState);
	}

	private IEnumerator LoadSceneCoroutine<T>(IGameState gameState, Action<T> onLoadBeforeFade, bool activateOnLoad, bool setActiveScene) where T : GameStateData
	{
		string sceneName = gameState.GetSceneName();
		// The scene is loaded additively, so this object's own scene stays loaded next to it.
		AsyncOperation loadScene = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		loadScene.allowSceneActivation = activateOnLoad;
		yield return loadScene;
		// The scene is looked up by name after loading and stored against its state for later
		// unloading.
		Scene scene = SceneManager.GetSceneByName(sceneName);
		gameStateScenes[gameState] = scene;
		if (setActiveScene)
		{
			SceneManager.SetActiveScene(scene);
		}
		GameObject[] rootObjects = scene.GetRootGameObjects();
		// The first root object carrying a T component wins. If no root object has one, the
		// callback receives null.
		T dataHolder = null;
		foreach (GameObject go in rootObjects)
		{
			dataHolder = go.GetComponent<T>();
			if (dataHolder != null)
			{
				break;
			}
		}
		// Each yield spreads the light-probe rebuild, the shader warmup and the start callback
		// over separate frames.
		yield return null;
		// Rebuilds the light-probe tetrahedralization so probes from the newly added scene are
		// included.
		LightProbes.Tetrahedralize();
		yield return null;
		shaderWarmup.WarmupShaders(sceneName);
		yield return null;
		onLoadBeforeFade?.Invoke(dataHolder);
		loadingVisualsHandler.DestroyLoadingVisuals();
		// Clears the priority level before fading in at Bowser priority.
		fade.ClearPriorityLevel();
		fade.FadeIn(Fade.Priority.Bowser, null, 2f, 0f);
	}

	public void LeaveCurrentOnlineSession()
	{
		BowserLog.Log("Received leave current session request", this);
		// Leaving the online session is handled as a full exit with the multiplayer-action reason.
		ExitBowser(IBowserRoomTracking.ExitReason.MultiplayerAction);
	}

	public void SendToHostGame(DeepLinkData deepLinkData)
	{
		BowserLog.Log("Deep link to host game detected, sending player to host game!", this);
		// Does not switch anything directly. It only queues the request, which Update acts on when
		// it is allowed to.
		RequestDeepLinkToHostGame(deepLinkData);
	}

	/// <summary>
	/// Unity's bool check on the field is false for a destroyed widget. So after a disable, which
	/// destroys the widget, the next enable creates a new one from the prefab.
	/// </summary>
	public void PerformanceWidgetEnable()
	{
		if (performanceWidget)
		{
			performanceWidget.gameObject.SetActive(value: true);
		}
		else
		{
			performanceWidget = Instantiate(performanceWidgetPrefab);
		}
	}

	public void PerformanceWidgetDisable()
	{
		if (performanceWidget)
		{
			Destroy(performanceWidget.gameObject);
		}
	}
}
/// <summary>
/// Converts 0–1 volume values into decibel values and writes them to the exposed parameters of the
/// mixer groups held in the data object.
/// </summary>
public class BowserMotherbrainAudioManager
{
	private const string MIXER_PROPERTY_MUSICVOL = "musicVol";

	private const string MIXER_PROPERTY_SFXVOL = "soundVol";

	private const string MIXER_PROPERTY_RETROBOXVOL = "bowserRetroboxVol";

	private const string MIXER_PROPERTY_VOICEVOL = "bowserVoiceVol";

	private const float MIN_MIXER_DB_VALUE = -80f;

	private float maxMusicDBValue;

	private float maxSoundValue;

	private float maxRetroboxDBValue;

	private float maxChatDBValue;

	private BowserMotherbrainAudioManagerData data;

	public BowserMotherbrainAudioManager(BowserMotherbrainAudioManagerData data, float maxMusicDBValue, float maxSoundValue, float maxChatDBValue)
	{
		this.data = data;
		// Unlike the other maximums, the retrobox maximum is the value the mixer parameter holds
		// when this object is constructed.
		data.retroboxMixer.audioMixer.GetFloat("bowserRetroboxVol", out this.maxRetroboxDBValue);
		this.maxMusicDBValue = maxMusicDBValue;
		this.maxSoundValue = maxSoundValue;
		this.maxChatDBValue = maxChatDBValue;
	}

	public void MusicVolumeChanged(float newVolume)
	{
		float dbValue = VolumeToDecibel(newVolume, maxMusicDBValue);
		SetVolume(data.musicMixer, dbValue, "musicVol");
	}

	public void SFXVolumeChanged(float newVolume)
	{
		float dbValue = VolumeToDecibel(newVolume, maxSoundValue);
		SetVolume(data.sfxMixer, dbValue, "soundVol");
		// The SFX volume drives two mixers: the sound mixer with its own maximum and the retrobox
		// mixer with the maximum read at construction.
		float dbValue2 = VolumeToDecibel(newVolume, maxRetroboxDBValue);
		SetVolume(data.retroboxMixer, dbValue2, "bowserRetroboxVol");
	}

	public void VoiceVolumeChanged(float newVolume)
	{
		float dbValue = VolumeToDecibel(newVolume, maxChatDBValue);
		SetVolume(data.voiceMixer, dbValue, "bowserVoiceVol");
	}

	/// <summary>
	/// Converts amplitude to dB as 20·log10(volume) minus |maxDB|, then clamps to the range -80 to
	/// maxDB. For example, volume 0.5 with maxDB -10 gives -6.02 - 10 = -16.02, and volume 1 gives
	/// -10. Volume 0 gives log10(0) = negative infinity, which clamps to -80.
	/// </summary>
	private float VolumeToDecibel(float volume, float maxDB)
	{
		volume = Mathf.Clamp(volume, 0f, 1f);
		return Mathf.Clamp(20f * Mathf.Log10(Mathf.Clamp01(volume)) - Mathf.Abs(maxDB), -80f, maxDB);
	}

	private void SetVolume(AudioMixerGroup mixerGroup, float dbValue, string mixerGroupProperty)
	{
		mixerGroup.audioMixer.SetFloat(mixerGroupProperty, dbValue);
	}
}
/// <summary>
/// Stores the music volume in the integration settings. Save writes the value and persists the user
/// settings at once. Load returns the stored value and ignores defaultValue.
/// </summary>
public class MusicVolumeUserSettingsHandler : ISettingsDataStore<float>
{
	private IBowserIntegrationSettings bowserIntegrationSettings;

	public string Key => "Bowser.MusicVolume";

	public MusicVolumeUserSettingsHandler(IBowserIntegrationSettings bowserIntegrationSettings)
	{
		this.bowserIntegrationSettings = bowserIntegrationSettings;
	}

	public void Save(float value)
	{
		bowserIntegrationSettings.MusicVolume = value;
		bowserIntegrationSettings.SaveUserSettings();
	}

	public float Load(float defaultValue)
	{
		return bowserIntegrationSettings.MusicVolume;
	}
}
/// <summary>
/// Same pattern for the SFX volume: Save persists immediately, and Load returns the stored value
/// without using defaultValue.
/// </summary>
public class SFXVolumeUserSettingsHandler : ISettingsDataStore<float>
{
	private IBowserIntegrationSettings bowserIntegrationSettings;

	public string Key => "Bowser.SfxVolume";

	public SFXVolumeUserSettingsHandler(IBowserIntegrationSettings bowserIntegrationSettings)
	{
		this.bowserIntegrationSettings = bowserIntegrationSettings;
	}

	public void Save(float value)
	{
		bowserIntegrationSettings.SFXVolume = value;
		bowserIntegrationSettings.SaveUserSettings();
	}

	public float Load(float defaultValue)
	{
		return bowserIntegrationSettings.SFXVolume;
	}
}
/// <summary>
/// Same pattern for the voice chat volume: Save writes and persists, and Load returns the stored
/// value regardless of defaultValue.
/// </summary>
public class VoiceVolumeUserSettingsHandler : ISettingsDataStore<float>
{
	private IBowserIntegrationSettings bowserIntegrationSettings;

	public string Key => "Bowser.VoiceVolume";

	public VoiceVolumeUserSettingsHandler(IBowserIntegrationSettings bowserIntegrationSettings)
	{
		this.bowserIntegrationSettings = bowserIntegrationSettings;
	}

	public void Save(float value)
	{
		bowserIntegrationSettings.VoiceChatVolume = value;
		bowserIntegrationSettings.SaveUserSettings();
	}

	public float Load(float defaultValue)
	{
		return bowserIntegrationSettings.VoiceChatVolume;
	}
}
