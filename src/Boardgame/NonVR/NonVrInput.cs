/*
 * Acts as the single-instance desktop input hub. It tracks whether the player navigates by pointer
 * or by gamepad buttons, which input context is active, and whether the pointer is over UI. Awake
 * wires up the sibling UnityInputProvider and PlayerInput components and the global canvas.
 * SetupGameContext must then run before gameplay contexts can be turned into input contexts.
 * Gameplay changes, canvas state changes and the per-frame checks in Update all go through
 * SetInputContext, and user invert and stick settings are pushed into the provider when they load
 * and whenever they change.
 */
using System;
using System.Collections.Generic;
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.Ui;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Boardgame.NonVR
{
	public class NonVrInput : SingleInstanceBehavior<NonVrInput>,
		IControlPromptGlyphProvider
	{
		/// <summary>
		/// Reads PointerController.Position, so while the cursor is locked this yields (-1, -1)
		/// rather than a real screen point.
		/// </summary>
		public static Vector3 MousePosition { get => PointerController.Position; }

		public InputSystem InputSystem { get; } = new InputSystem();

		[SerializeField]
		public DesktopInputSettings inputSettings;

		public static event Action<GameInputContextType> GameInputContextChanged;

		public DesktopInputSettings InputSettings => inputSettings;

		/// <summary>
		/// These and the other static accessors read through Instance, so they need the single
		/// instance to exist.
		/// </summary>
		public static bool IsKeyboardMouse => CurrentNavigationStyle == NavigationStyle.Pointer;

		public static bool IsGamepad => CurrentNavigationStyle == NavigationStyle.Buttons;

		/// <summary>
		/// Returns the value Update cached this frame, not a live raycast.
		/// </summary>
		public static bool IsPointerOverUIElement => Instance.isPointerOverUIElement;

		public static IKeyboardProvider Keyboard => Instance.unityInputProvider.KeyboardProvider;

		private UnityInputProvider unityInputProvider;
		private PlayerInput unityPlayerInput;
		private readonly EdgeScrollingController edgeScrollingController = new EdgeScrollingController();
		private GameInputContextType inputContextType;
		public GameInputContextType CurrentInputContext => inputContextType;

		public GameplayContextController GameplayContext { get; private set; }

		public Action<NavigationStyle> NavigationStyleChanged;
		public Action NavigationStyleResetsSelection;
		public Action NavigationStyleClearsSelection;
		public Action<ControllerType> ControllerTypeChanged;
		public Action NoGamepadConnected;
		public Action GamepadReconnected;

		/// <summary>
		/// Counts down in seconds and raises ShowNextBoundInput each time it passes zero;
		/// ResetBoundInputTimer restarts it at the full 1.6 s.
		/// </summary>
		private float timeUntilNextShowNextBoundInput;
		private const float boundInputDisplayTime = 1.6f;

		private InputDeviceColorController inputDeviceColorController;

		[SerializeField]
		public GamepadGlyphConfig[] gamepadGlyphConfigs;

		private bool isPointerOverUIElement;
		private bool wasGlobalCanvasInitialized;

		/// <summary>
		/// Starts unlocked, so the style can switch freely until
		/// SetWhetherNavigationStyleCanChange(false) locks it.
		/// </summary>
		private NavigationStyleLockState currentNavigationStyleLockState = NavigationStyleLockState.Unlocked;
		private NavigationStyle currentNavigationStyle = NavigationStyle.Pointer;

		public void SetDeviceColor(Color color)
		{
			unityInputProvider.SetDeviceColor(color);
		}

		public void ResetDeviceColor()
		{
			unityInputProvider.ResetDeviceColor();
		}

		private CameraOrTileHighlightContext cameraOrTileHighlightContext = CameraOrTileHighlightContext.Camera;
		public static CameraOrTileHighlightContext CameraOrTileHighlightContext => Instance.cameraOrTileHighlightContext;

		public static bool InNPCContext
		{
			get
			{
				// GameplayContext is created in Initialize, so this needs Awake to have run.
				var context = Instance.GameplayContext.currentContext;
				return context == GameplayContextType.NPCBasic || context == GameplayContextType.NPCCards;
			}
		}

		public static NavigationStyle CurrentNavigationStyle => Instance.currentNavigationStyle;

		public static event Action ControlMappingChanged;

		public static event Action ShowNextBoundInput;

		public bool IsNavigationStyleLocked => currentNavigationStyleLockState == NavigationStyleLockState.Locked;

		public override void Awake()
		{
			base.Awake();
			Initialize();
		}

		private void Update()
		{
			// Raycasts the UI at the pointer once per frame, so IsPointerOverUIElement stays a
			// cheap cached read.
			isPointerOverUIElement = CheckIfPointerIsOverUIElement();

			this.timeUntilNextShowNextBoundInput -= Time.deltaTime;
			if (this.timeUntilNextShowNextBoundInput < 0)
			{
				// Adding the interval instead of assigning it carries the overshoot forward and
				// keeps a steady cadence: a timer at 0.02 that loses 0.05 drops to -0.03 and then
				// becomes 1.57.
				this.timeUntilNextShowNextBoundInput += boundInputDisplayTime;
				ShowNextBoundInput?.Invoke();
			}

			edgeScrollingController.Update();

			if (IsGamepad)
			{
				// Staying locked in gamepad mode with no gamepad would leave the player without
				// input, so the lock drops to ForciblyUnlocked, which records that the lock should
				// return once a gamepad appears again.
				if (this.IsNavigationStyleLocked && Gamepad.current == null)
				{
					SetNavigationStyleLockState(NavigationStyleLockState.ForciblyUnlocked);
					this.NoGamepadConnected?.Invoke();
					RG.LogWarn("Game is locked in gamepad mode without any gamepad connected - forcibly re-enabling navigation style changes.");
				}
				else if (this.currentNavigationStyleLockState == NavigationStyleLockState.ForciblyUnlocked && Gamepad.current != null)
				{
					// Only the forcibly unlocked state re-locks on reconnection; a lock released
					// through SetWhetherNavigationStyleCanChange(true) stays Unlocked.
					SetNavigationStyleLockState(NavigationStyleLockState.Locked);
					this.GamepadReconnected?.Invoke();
					RG.LogWarn("Gamepad reconnected - returning to locked gamepad mode.");
				}
			}

			// With keyboard and mouse, Gameplay_OnlyCommon is not kept. Each frame it is swapped
			// back for the context the provider recorded before it.
			if (IsKeyboardMouse && this.CurrentInputContext == GameInputContextType.Gameplay_OnlyCommon)
			{
				this.RestorePreviousGameplayContext();
			}
		}

		private void ResetBoundInputTimer()
		{
			// Makes the next glyph show a full interval later and tells listeners the mapping
			// changed. It is called on the provider's RefreshGlyphs and on every style change.
			this.timeUntilNextShowNextBoundInput = boundInputDisplayTime;
			ControlMappingChanged?.Invoke();
		}

		public void SetWhetherNavigationStyleCanChange(bool canChange)
		{
			SetNavigationStyleLockState(canChange ? NavigationStyleLockState.Unlocked : NavigationStyleLockState.Locked);
		}

		private void SetNavigationStyleLockState(NavigationStyleLockState newState)
		{
			// Does nothing on the PlayStation 5 platform or without a PlayerInput component,
			// leaving the lock state as it was. Otherwise, locking also stops PlayerInput from
			// switching control schemes on its own, which is what keeps the style fixed.
			if (this.unityPlayerInput != null && MotherbrainGlobalVars.SelectedPlatform != MotherbrainPlatform.NonVrPlayStation5)
			{
				currentNavigationStyleLockState = newState;
				this.unityPlayerInput.neverAutoSwitchControlSchemes = this.IsNavigationStyleLocked;
			}
		}

		public bool CurrentNavigationStyleRequiresInitializedSelection()
		{
			return NavigationStyleRequiresInitializedSelection(CurrentNavigationStyle);
		}

		public void UpdateNavigationStyle(NavigationStyle navigationStyle)
		{
			// Listeners hear only of a real change. Switching to Buttons asks them to reset the
			// selection so something is focused, and switching to Pointer asks them to clear it.
			if (this.currentNavigationStyle != navigationStyle)
			{
				this.currentNavigationStyle = navigationStyle;
				this.NavigationStyleChanged?.Invoke(navigationStyle);
				if (navigationStyle == NavigationStyle.Buttons)
				{
					this.NavigationStyleResetsSelection?.Invoke();
				}
				if (navigationStyle == NavigationStyle.Pointer)
				{
					this.NavigationStyleClearsSelection?.Invoke();
				}

				ResetBoundInputTimer();
			}
		}

		public void ApplyUpdatedControlMapping()
		{
			ControlMappingChanged?.Invoke();
		}

		public ControllerType GetCurrentControllerType()
		{
			return this.unityInputProvider.GetCurrentControllerType();
		}

		public List<string> GetGlyphsForAction(InputActionType action)
		{
			return this.unityInputProvider.GetGlyphsForAction(action);
		}

		private static bool NavigationStyleRequiresInitializedSelection(NavigationStyle navigationStyle)
		{
			// Only button navigation needs a selected element up front; the pointer selects by
			// hovering.
			return navigationStyle == NavigationStyle.Buttons;
		}

		private void Initialize()
		{
			// Both components must sit on the same GameObject as this behaviour, since the calls
			// below use them directly.
			this.unityInputProvider = this.GetComponent<UnityInputProvider>();
			this.unityInputProvider.RefreshGlyphs += ResetBoundInputTimer;
			this.unityPlayerInput = this.GetComponent<PlayerInput>();
			this.GameplayContext = new GameplayContextController();

			// Does nothing yet if GlobalCanvasSystem has no instance.
			InitializeGlobalCanvas();

			// The field changes only through this action, which is why SetCameraControlContext
			// fires a Oneshot instead of assigning the field directly.
			this.InputSystem.Interactions.setCameraOrTileHighlightContext.performed += delegate (CameraOrTileHighlightContext context)
			{
				this.cameraOrTileHighlightContext = context;
			};

			// Starts the glyph cycle at a full interval and sends the first ControlMappingChanged.
			ResetBoundInputTimer();
		}

		private void OnUiStateChanged(NonVrCanvasState state)
		{
			// None clears the input context and any state other than Playing counts as a menu.
			// Playing is left alone because gameplay contexts drive the input while playing.
			if (state == NonVrCanvasState.None)
			{
				SetInputContext(GameInputContextType.None);
			}
			else if (state != NonVrCanvasState.Playing)
			{
				SetInputContext(GameInputContextType.Menus);
			}
		}

		public void Start()
		{
			// The provider is enabled in Start, after every Awake has run, and its controller type
			// changes are forwarded to this class's ControllerTypeChanged.
			this.unityInputProvider.enabled = true;
			this.unityInputProvider.ControllerTypeChanged += (ControllerType newType) => { this.ControllerTypeChanged?.Invoke(newType); };
		}

		/// <summary>
		/// Can be called directly from any BoardgameCanvasBehaviour initialization if its initialized before NonVrInput to ensure proper input contexts.
		/// </summary>
		public void InitializeGlobalCanvas()
		{
			// The flag keeps UiStateChanged from being subscribed twice when both this class and a
			// canvas call in.
			if (GlobalCanvasSystem.GetInstance() != null && !wasGlobalCanvasInitialized)
			{
				wasGlobalCanvasInitialized = true;
				this.unityInputProvider.InitializeGlobalCanvas();
				GlobalCanvasSystem.Instance.UiStateChanged += OnUiStateChanged;
			}
		}

		public void SetupGameContext(GameContext gameContext)
		{
			// Throws on any platform that is not a non-VR one, before subscribing to anything.
			if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				throw new Exception("Running unsupported platform");
			}
			GameplayContext.Initialize(gameContext);
			GameplayContext.GameplayContextChanged += OnGameplayContextChanged;
			edgeScrollingController.Initialize(gameContext);
			this.inputDeviceColorController = new InputDeviceColorController(gameContext);

			// Settings may load before or after this call, so they are applied now if ready and
			// otherwise once SettingsLoaded fires.
			if (gameContext.nonVr.userSettings.AreSettingsLoaded == true)
			{
				OnSettingsLoaded(gameContext.nonVr.userSettings.Current);
			}
			else
			{
				gameContext.nonVr.userSettings.SettingsLoaded += OnSettingsLoaded;
			}
			gameContext.nonVr.userSettings.SettingChanged += OnSettingChanged;
		}

		private void OnSettingsLoaded(NonVrUserSettings settings)
		{
			// Replays each input setting through OnSettingChanged, so the provider starts in the
			// same state that later single changes would produce.
			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Mouse_InvertCameraZoom));
			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Mouse_InvertGameplayCameraRotation));

			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Mouse_InvertAvatarCameraRotationHorizontal));
			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Mouse_InvertAvatarCameraRotationVertical));

			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Gamepad_InvertCameraZoom));
			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Gamepad_InvertGameplayCameraRotation));

			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Gamepad_InvertAvatarCameraRotationHorizontal));
			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Gamepad_InvertAvatarCameraRotationVertical));

			OnSettingChanged(settings.GetSetting(NonVrSettingType.Input_Gamepad_SwapSticks));
		}

		private void OnSettingChanged(NonVrSetting setting)
		{
			// A state of 0 keeps the default direction and any other value inverts it. The
			// defaults differ by device for gameplay rotation: 0 gives Left for the mouse but
			// Right for the stick. Setting types not listed here are ignored.
			switch (setting.type)
			{
				case NonVrSettingType.Input_Mouse_InvertCameraZoom:
					this.unityInputProvider.MouseScrollWheelDirection = (setting.state == 0) ? UnityInputProvider.VerticalDirection.Up : UnityInputProvider.VerticalDirection.Down;
					break;

				case NonVrSettingType.Input_Gamepad_InvertCameraZoom:
					this.unityInputProvider.CameraZoomStickDirection = ((setting.state == 0) ? UnityInputProvider.VerticalDirection.Up : UnityInputProvider.VerticalDirection.Down);
					break;

				case NonVrSettingType.Input_Mouse_InvertGameplayCameraRotation:
					this.unityInputProvider.CameraClockwiseRotationMouseDirection = ((setting.state == 0) ? UnityInputProvider.HorizontalDirection.Left : UnityInputProvider.HorizontalDirection.Right);
					break;

				case NonVrSettingType.Input_Gamepad_InvertGameplayCameraRotation:
					this.unityInputProvider.CameraClockwiseRotationStickDirection = ((setting.state == 0) ? UnityInputProvider.HorizontalDirection.Right : UnityInputProvider.HorizontalDirection.Left);
					break;

				case NonVrSettingType.Input_Mouse_InvertAvatarCameraRotationHorizontal:
					this.unityInputProvider.BasementViewLookRightMouseDirection = ((setting.state == 0) ? UnityInputProvider.HorizontalDirection.Left : UnityInputProvider.HorizontalDirection.Right);
					break;

				case NonVrSettingType.Input_Mouse_InvertAvatarCameraRotationVertical:
					this.unityInputProvider.BasementViewLookUpMouseDirection = (setting.state == 0) ? UnityInputProvider.VerticalDirection.Up : UnityInputProvider.VerticalDirection.Down;
					break;

				case NonVrSettingType.Input_Gamepad_InvertAvatarCameraRotationHorizontal:
					this.unityInputProvider.BasementViewLookRightGamepadStickDirection = ((setting.state == 0) ? UnityInputProvider.HorizontalDirection.Left : UnityInputProvider.HorizontalDirection.Right);
					break;

				case NonVrSettingType.Input_Gamepad_InvertAvatarCameraRotationVertical:
					this.unityInputProvider.BasementViewLookUpGamepadStickDirection = (setting.state == 0) ? UnityInputProvider.VerticalDirection.Up : UnityInputProvider.VerticalDirection.Down;
					break;

				case NonVrSettingType.Input_Gamepad_SwapSticks:
					// State 0 pans the camera with the left stick, and any other value with the
					// right stick.
					this.unityInputProvider.CameraPanStick = (setting.state == 0) ? UnityInputProvider.GamepadStick.Left : UnityInputProvider.GamepadStick.Right;
					break;
			}
		}

		private void OnGameplayContextChanged(GameplayContextType contextType)
		{
			// Maps each gameplay context to an input context, and Cards also resets the
			// camera-or-tile choice to Camera. None defers to the canvas state, so an open menu
			// keeps Menus and Playing leaves the context unchanged.
			switch (contextType)
			{
				case GameplayContextType.Board:
					SetInputContext(GameInputContextType.Gameplay_Interactions);
					break;

				case GameplayContextType.Cards:
					SetInputContext(GameInputContextType.Gameplay_Cards);
					SetCameraControlContext(NonVR.CameraOrTileHighlightContext.Camera);
					break;

				case GameplayContextType.Party:
					SetInputContext(GameInputContextType.Gameplay_PartyUI);
					break;

				case GameplayContextType.Dice:
					SetInputContext(GameInputContextType.Gameplay_RollDie);
					break;

				case GameplayContextType.OnlyCommon:
					SetInputContext(GameInputContextType.Gameplay_OnlyCommon);
					break;

				case GameplayContextType.NPCBasic:
					SetInputContext(GameInputContextType.Gameplay_NPC_Basic);
					break;

				case GameplayContextType.NPCCards:
					SetInputContext(GameInputContextType.Gameplay_NPC_Cards);
					break;

				case GameplayContextType.None:
					OnUiStateChanged(GlobalCanvasSystem.CurrentState);
					break;

				case GameplayContextType.PVPShop:
					SetInputContext(GameInputContextType.Menus);
					break;
			}
		}

		public void RestorePreviousGameplayContext()
		{
			// Reverses the OnGameplayContextChanged mapping from the provider's previous input
			// context. Gameplay_FixedCamera also maps to Board, and unlisted values such as Menus
			// keep the current gameplay context.
			var gameInput = unityInputProvider.PreviousGameInputContextType;
			var context = GameplayContext.currentContext;
			switch (gameInput)
			{
				case GameInputContextType.None:
					context = GameplayContextType.None;
					break;
				case GameInputContextType.Gameplay_Interactions:
					context = GameplayContextType.Board;
					break;
				case GameInputContextType.Gameplay_Cards:
					context = GameplayContextType.Cards;
					break;
				case GameInputContextType.Gameplay_RollDie:
					context = GameplayContextType.Dice;
					break;
				case GameInputContextType.Gameplay_PartyUI:
					context = GameplayContextType.Party;
					break;
				case GameInputContextType.Gameplay_FixedCamera:
					context = GameplayContextType.Board;
					break;
				case GameInputContextType.Gameplay_NPC_Basic:
					context = GameplayContextType.NPCBasic;
					break;
				case GameInputContextType.Gameplay_NPC_Cards:
					context = GameplayContextType.NPCCards;
					break;
				default:
					break;
			}

			GameplayContext.SetCurrentContext(context);
		}

		public void OnApplicationFocus(bool hasFocus)
		{
			InputSystem.Interactions.enableDrawing.Oneshot(false);
		}

		public void SetInputContext(GameInputContextType gameInputContextType)
		{
			// Logs and raises GameInputContextChanged only when the context actually differs, so
			// repeated calls with the same value are silent.
			if (this.inputContextType != gameInputContextType)
			{
				this.Log(string.Format("Setting input context to: <color=green>{0}</color>", gameInputContextType));
				this.inputContextType = gameInputContextType;
				GameInputContextChanged?.Invoke(inputContextType);
			}
		}

		public void SetCameraControlContext(CameraOrTileHighlightContext newContext)
		{
			if (this.cameraOrTileHighlightContext != newContext)
			{
				// With keyboard and mouse the request always becomes Camera, and the performed
				// handler set in Initialize stores the result.
				this.InputSystem.Interactions.setCameraOrTileHighlightContext.Oneshot(IsGamepad ? newContext : CameraOrTileHighlightContext.Camera);
			}
		}

		private bool CheckIfPointerIsOverUIElement()
		{
			List<RaycastResult> raycastResultsList = GetEventSystemRaycastResults();

			for (int i = 0; i < raycastResultsList.Count; i++)
			{
				if (raycastResultsList[i].gameObject.layer == 5) // IsPointAboveUiLayer
				{
					return true;
				}
			}
			return false;
		}

		private List<RaycastResult> GetEventSystemRaycastResults()
		{
			List<RaycastResult> raycastResults = new List<RaycastResult>();
			// Builds a fresh event at the pointer position and collects hits from every raycaster
			// known to the EventSystem, which requires EventSystem.current to exist.
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			eventData.position = MousePosition;
			EventSystem.current.RaycastAll(eventData, raycastResults);
			return raycastResults;
		}

		private void Log(string text)
		{
			RG.Log(GetType().Name, text);
		}

		private void LogWarning(string text)
		{
			RG.LogWarn(GetType().Name, text);
		}

		private void LogError(string text)
		{
			RG.LogError(GetType().Name, text);
		}


		/// <summary>
		/// IsNavigationStyleLocked is true only for Locked, so ForciblyUnlocked behaves as
		/// unlocked.
		/// </summary>
		private enum NavigationStyleLockState
		{
			Unlocked,
			Locked,
			ForciblyUnlocked // game is supposed to be locked in gamepad mode but there's no gamepad connected
		}
	}
}
