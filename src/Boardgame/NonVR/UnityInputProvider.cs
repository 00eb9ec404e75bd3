/*
 * Bridges the Unity Input System actions in actionAsset to the game's own input facade, which is
 * taken from the NonVrInput singleton, and builds button glyph text for on-screen prompts. Awake
 * looks up every map and action by name and applies the None context; OnEnable then attaches the
 * action handlers once, so the lookups must succeed before any handler is bound. Discrete presses
 * reach the facade through those handlers as Oneshot, Start or Cancel calls, while Update pushes
 * stick, mouse and zoom values every frame. Context changes enable one set of action maps and
 * disable the rest. The public direction and stick properties rewrite binding overrides, and the
 * glyph lookup later reads them through effective paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.InputActions;
using JetBrains.Annotations;
using Prototyping.Logging;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.XR;
using RG = Prototyping.RG;

namespace Boardgame.NonVR
{
	/// <summary>
	/// Expects a PlayerInput component on the same GameObject, because Awake reads it and the
	/// control scheme switches in OnUiStateChanged go through it.
	/// </summary>
	public class UnityInputProvider : MonoBehaviour,
	                                  IControlPromptGlyphProvider
	{
		/// <summary>
		/// Every map is looked up in this asset by InitActions during Awake. If it is null, the
		/// exception is caught and logged there, and every map and action field after that point
		/// stays null.
		/// </summary>
		public InputActionAsset actionAsset;
		public IKeyboardProvider KeyboardProvider { get; private set; }
		/// <summary>
		/// Raised from OnInputChanged when a newly paired device lets UpdateCurrentControllerType
		/// set a controller type, so listeners can rebuild prompts from GetGlyphsForAction.
		/// </summary>
		public event Action RefreshGlyphs;
		/// <summary>
		/// Raised each time UpdateCurrentControllerType succeeds, even when the detected type is
		/// the same as before.
		/// </summary>
		public event Action<ControllerType> ControllerTypeChanged;
		
		/// <summary>
		/// Actions switched off one by one through DisableAction. RestoreDisabledActions enables
		/// them all and empties the set, so an action that was disabled twice is restored once.
		/// </summary>
		private readonly HashSet<InputAction> disabledInputActions = new HashSet<InputAction>();
		/// <summary>
		/// Every map returned by FindMap. OnGameInputContextChanged walks this set and enables or
		/// disables each map in it, so a map only takes part in context switching if it was looked
		/// up here.
		/// </summary>
		private HashSet<InputActionMap> actionMaps = new HashSet<InputActionMap>();
		/// <summary>
		/// Replaced by the set of maps chosen in the most recent OnGameInputContextChanged call.
		/// </summary>
		private HashSet<InputActionMap> activeActionMaps = new HashSet<InputActionMap>();

		/// <summary>
		/// These names must match the control scheme names in the asset. GetNavigationStyleFromName
		/// maps them to navigation styles and throws on any other name.
		/// </summary>
		public const string ControlSchemeNameKeyboardMouse = "Keyboard&Mouse";
		public const string ControlSchemeNameGamepad       = "Gamepad";

		/// <summary>
		/// The game's input facade, taken from NonVrInput in Awake. The handlers and Update forward
		/// to its sub-groups, such as FocusCamera, Menu, Cards and Interactions.
		/// </summary>
		private InputSystem inputSystem;
		private InputAction movePointerAction;
		private InputAction moveTileHoverAction;
		private InputAction submitInteractionAction;
		private InputAction cancelInteractionAction;
		private InputAction skipTurnAction;
		private InputAction moveFocusCameraAction;
		/// <summary>
		/// The mouse pan and rotate actions only carry values while their matching Enable…Mouse
		/// action is held, because the handlers in SetupFocusCameraInputActions enable them on
		/// press and disable them on release.
		/// </summary>
		private InputAction moveFocusCameraMouseAction;
		private InputAction enableMoveFocusCameraMouseAction;
		private InputAction rotateFocusCameraAction;
		private InputAction rotateFocusCameraMouseAction;
		private InputAction enableRotateFocusCameraMouseAction;
		private InputAction distanceAction;
		private InputAction upDownAction;
		private InputAction nextTargetAction;
		private InputAction previousTargetAction;
		private InputAction refocusTargetAction;
		private InputAction switchBehaviourAction;
		private InputAction slowDownInputAction;
		/// <summary>
		/// Forwarded as focusHero.Oneshot with the indices 0 to 3, in slot order.
		/// </summary>
		private InputAction heroSlot1Action, heroSlot2Action, heroSlot3Action, heroSlot4Action;
		private InputAction lookFixedCameraAction;
		private InputAction enableHoldLookFromAvatarAction;
		private InputAction enableToggleLookFromAvatarAction;
		private InputAction cameraOrTileHighlightContextSwitchAction;
		private InputAction rollDieAction;
		private InputAction cancelDieRollAction;
		private InputAction commonSubmitAction;
		private InputAction commonCancelAction;
		private InputAction skipTutorialAction;
		private InputAction drawAction;
		private InputAction switchDrawModeAction;
		private InputAction pingAction;
		private InputAction boardInteractionsSwitchToCardsViewAction;
		private InputAction boardInteractionsSwitchToPartyViewAction;
		private InputAction boardInteractionsSwitchToNPCViewAction;
		private InputAction pointerMoveAction;
		private InputAction pointerInteractAction;
		private InputAction pointerGrabAction;
		private InputAction navigateAction;
		private InputAction submitAction;
		private InputAction cancelAction;
		private InputAction infoAction;
		private InputAction viewStatusesAction;
		private InputAction changeTabAction;
		private InputAction changeSelectionAction;
		private InputAction pushToTalkAction;
		private InputAction pauseAction;
		private InputAction scrollAction;
		private InputAction cardsNavigateAction;
		private InputAction cardsCancelAction;
		private InputAction cardsMouseCancelAction;
		private InputAction cardsSubmitAction;
		private InputAction cardsMoveAction;
		private InputAction trashCardAction;
		private InputAction cardsTrade;
		private InputAction cardsNextCardHand, cardsPreviousCardHand;
		private InputAction leftShiftAction;
		private InputAction leftAltAction;
		private InputAction leftControlAction;
		private InputAction testCameraAnimationFixedFocusAction;
		private InputAction testCameraAnimationEntranceAction;
		private InputAction testCameraAnimationCustomSceneAction;
		private InputAction testCameraExternalAnimationAction;
		private InputAction hostMigrationIfMasterClientAction;
		private InputAction disconnectLocalPlayerAction;
		private InputAction toggleGameConsoleAction;

		/// <summary>
		/// Read by Update and by SetupPartyUIInputActions. They belong to gameplayPartyUIMap, which
		/// is only enabled in the Gameplay_PartyUI context.
		/// </summary>
		private InputAction partyUINavigateAction;
		private InputAction partyUISubmitAction;
		private InputAction partyUICancelAction;

		/// <summary>
		/// These are the maps that OnGameInputContextChanged picks from for each context.
		/// InitActions fills them through FindMap, which also registers each one in actionMaps.
		/// </summary>
		private InputActionMap commonGameplayActionMap;
		private InputActionMap focusCameraActionMap;
		private InputActionMap fixedCameraActionMap;
		private InputActionMap interactionsActionMap;
		private InputActionMap pointerActionMap;
		private InputActionMap menuActionMap;
		private InputActionMap commonActionMap;
		private InputActionMap debugActionMap;
		private InputActionMap cardsHandMap;
		private InputActionMap rollDieMap;
		private InputActionMap gameplayPartyUIMap;

		/// <summary>
		/// Visibility and lock are always set together: a visible pointer is unlocked and a hidden
		/// pointer is locked. The mouse camera drag handlers use this.
		/// </summary>
		static void SetPointerVisible(bool show)
		{
			PointerController.Visible = show;
			PointerController.Locked  = !show;
		}

		/// <summary>
		/// Turns an axis value into -1, 0 or 1 with StickDeadzone as the threshold. For example,
		/// 0.05 gives 0.05 - 0.1 &lt; 0 and returns 0, 0.4 returns 1, and -0.7 returns -1. Exactly
		/// 0.1 is not below the threshold and returns 1.
		/// </summary>
		static float ClampAxisToBooleanValues(float value)
		{
			if (Mathf.Abs(value) - StickDeadzone < 0f)
			{
				return 0f;
			}

			return value > 0f ? 1f : -1f;
		}

		/// <summary>
		/// These flags are true while the mouse pan or rotate button is held. The pointer reappears
		/// only when both are false, and OnGameInputContextChanged clears both.
		/// </summary>
		private bool isPanningCamera;
		private bool isRotatingCamera;
		/// <summary>
		/// Shared by the hold and toggle avatar-view handlers, so either input can end a view that
		/// the other started. ResetFixedCameraState also clears it.
		/// </summary>
		private bool isUsingAvatarView;
		private bool isInitialized;
		/// <summary>
		/// Ensures OnEnable attaches the action handlers only on the first enable. Adding them
		/// again would fire each forward more than once per press.
		/// </summary>
		private bool areActionHandlersSetUp;

		/// <summary>
		/// Stays default and invalid until InitializeUserControlScheme finds a user, so every valid
		/// check fails before that.
		/// </summary>
		private InputUser                currentUser;
		private GameInputContextType     currentGameInputContext;
		/// <summary>
		/// The context to return to when the console closes. OnGameInputContextChanged only
		/// overwrites it when leaving a context other than Console.
		/// </summary>
		private GameInputContextType     previousGameInputContextType;
		/// <summary>
		/// Set from the first paired device of currentUser. It decides the keyboard or gamepad
		/// branch in GetGlyphsForAction and whether the avatar hold handlers touch the pointer.
		/// </summary>
		private ControllerType           currentControllerType;
		private PlayerInput              playerInput;

		/// <summary>
		/// A smoothed mouse rotation value that Update carries from frame to frame, so rotation
		/// eases toward the mouse value instead of jumping.
		/// </summary>
		private float rotateCache;

		public GameInputContextType PreviousGameInputContextType => previousGameInputContextType;

		public enum GamepadStick
		{
			Left,
			Right
		}

		/// <summary>
		/// The default is Left, so assigning Left before any change returns early and leaves the
		/// bindings untouched.
		/// </summary>
		private GamepadStick cameraPanStick;
		/// <summary>
		/// Binding 0 of each action listed below is treated as its gamepad binding. Choosing Right
		/// moves panning, tile hover and card movement to the right stick, and moves zoom, rotation
		/// and avatar look onto the left stick. Choosing Left clears those path overrides again.
		/// </summary>
		public GamepadStick CameraPanStick
		{
			get => cameraPanStick;
			set
			{
				if (value == cameraPanStick)
				{
					return;
				}
				cameraPanStick = value;
				
				if (value == GamepadStick.Left)
				{
					// Only the override path is cleared. The interaction and processor overrides
					// are copied back, so inversion settings survive the swap.
					ClearPathOverridesOnFirstBinding(moveFocusCameraAction);
					ClearPathOverridesOnFirstBinding(moveTileHoverAction);
					ClearPathOverridesOnFirstBinding(cardsMoveAction);
					ClearPathOverridesOnFirstBinding(distanceAction);
					ClearPathOverridesOnFirstBinding(rotateFocusCameraAction);
					ClearPathOverridesOnFirstBinding(lookFixedCameraAction);
					ClearPathOverridesOnFirstBinding(enableToggleLookFromAvatarAction);
				}
				else
				{
					SetPathOverrideOverrideOnFirstBinding(moveFocusCameraAction, "<Gamepad>/rightStick");
					SetPathOverrideOverrideOnFirstBinding(moveTileHoverAction, "<Gamepad>/rightStick");
					SetPathOverrideOverrideOnFirstBinding(cardsMoveAction, "<Gamepad>/rightStick");
					// With panning on the right stick, zoom uses the left stick's y axis and
					// rotation its x axis. The glyph lookup strips the axis segment from these
					// paths again.
					SetPathOverrideOverrideOnFirstBinding(distanceAction, "<Gamepad>/leftStick/y");
					SetPathOverrideOverrideOnFirstBinding(rotateFocusCameraAction, "<Gamepad>/leftStick/x");
					SetPathOverrideOverrideOnFirstBinding(lookFixedCameraAction, "<Gamepad>/leftStick");
					SetPathOverrideOverrideOnFirstBinding(enableToggleLookFromAvatarAction, "<Gamepad>/leftStickPress");
				}
			}
		}

		/// <summary>
		/// ApplyBindingOverride with an index replaces all override fields of that binding. The
		/// current interaction and processor overrides are copied so that only the path changes.
		/// Binding 0 must exist, or the indexer throws.
		/// </summary>
		private void SetPathOverrideOverrideOnFirstBinding(InputAction inputAction, string overridePath)
		{
			inputAction.ApplyBindingOverride(0, new InputBinding
			{
				overridePath         = overridePath,
				overrideInteractions = inputAction.bindings[0].overrideInteractions,
				overrideProcessors   = inputAction.bindings[0].overrideProcessors
			});
		}
		
		/// <summary>
		/// A null overridePath makes binding 0 use the path from the asset again, while its
		/// interaction and processor overrides stay.
		/// </summary>
		private void ClearPathOverridesOnFirstBinding(InputAction inputAction)
		{
			inputAction.ApplyBindingOverride(0, new InputBinding
			{
				overridePath         = null,
				overrideInteractions = inputAction.bindings[0].overrideInteractions,
				overrideProcessors   = inputAction.bindings[0].overrideProcessors
			});
		}

		public enum VerticalDirection
		{
			Up,
			Down
		}
		
		public enum HorizontalDirection
		{
			Left,
			Right
		}

		/// <summary>
		/// The default is Up, which means no inversion. The setter returns early for an unchanged
		/// value, so nothing is applied until the value really changes.
		/// </summary>
		private VerticalDirection cameraStickZoomDirection;
		/// <summary>
		/// Controls binding 0 of distanceAction, which the stick swap treats as the gamepad
		/// binding. Down appends an invert processor, and Up removes all processor overrides on
		/// that binding.
		/// </summary>
		public VerticalDirection CameraZoomStickDirection
		{
			get => cameraStickZoomDirection;
			set
			{
				if (value == cameraStickZoomDirection)
				{
					return;
				}

				cameraStickZoomDirection = value;

				if (value == VerticalDirection.Up)
				{
					ClearProcessorOverridesOnBinding(distanceAction, 0);
				}
				else
				{ 
					ApplyInvertProcessorOverrideToBinding(distanceAction, 0);
				}

			}
		}

		/// <summary>
		/// The default is Left, which is the uninverted state for stick rotation. Choosing Right
		/// adds the invert processor to binding 0 of rotateFocusCameraAction.
		/// </summary>
		private HorizontalDirection cameraClockwiseStickRotationDirection;
		public HorizontalDirection CameraClockwiseRotationStickDirection
		{
			get => cameraClockwiseStickRotationDirection;
			set
			{
				
				if (value == cameraClockwiseStickRotationDirection)
				{
					return;
				}

				cameraClockwiseStickRotationDirection = value;
				
				if (value == HorizontalDirection.Left)
				{
					ClearProcessorOverridesOnBinding(rotateFocusCameraAction, 0);
				}
				else
				{
					ApplyInvertProcessorOverrideToBinding(rotateFocusCameraAction, 0);
				}

			}
		}

		/// <summary>
		/// The mouse rotation default is Right, which is the uninverted state. This is the opposite
		/// of the stick rotation default.
		/// </summary>
		private HorizontalDirection cameraClockwiseRotationMouseDirection = HorizontalDirection.Right;

		/// <summary>
		/// Controls binding 1 of distanceAction, the second binding after the stick. Down inverts
		/// it and Up clears its processor overrides.
		/// </summary>
		private VerticalDirection mouseScrollZoomDirection;
		public VerticalDirection MouseScrollWheelDirection
		{
			get => mouseScrollZoomDirection;
			set
			{
				if (value == mouseScrollZoomDirection)
				{
					return;
				}

				mouseScrollZoomDirection = value;

				if (value == VerticalDirection.Up)
				{
					ClearProcessorOverridesOnBinding(distanceAction, 1);
				}
				else
				{ 
					ApplyInvertProcessorOverrideToBinding(distanceAction, 1);
				}

			}
		}
		
		public HorizontalDirection CameraClockwiseRotationMouseDirection
		{
			get => cameraClockwiseRotationMouseDirection;
			set
			{
				if (value == cameraClockwiseRotationMouseDirection)
				{
					return;
				}

				cameraClockwiseRotationMouseDirection = value;
				
				if (value == HorizontalDirection.Right)
				{
					ClearProcessorOverridesOnBinding(rotateFocusCameraMouseAction, 0);
				}
				else
				{
					ApplyInvertProcessorOverrideToBinding(rotateFocusCameraMouseAction, 0);
				}

			}
		}

		/// <summary>
		/// The basement look axes share one invertVector2 processor on lookFixedCameraAction. Each
		/// setter therefore rewrites both axes, with index 0 for the gamepad and index 1 for the
		/// mouse.
		/// </summary>
		private VerticalDirection basementViewLookUpGamepadStickDirection;
		public VerticalDirection BasementViewLookUpGamepadStickDirection
		{
			get => basementViewLookUpGamepadStickDirection;
			set
			{
				if (value == basementViewLookUpGamepadStickDirection)
				{
					return;
				}

				basementViewLookUpGamepadStickDirection = value;
				// The stored horizontal value is passed along, so changing only the vertical
				// direction keeps an earlier horizontal inversion.
				SetBasementViewInversionProcessors(basementViewLookRightGamepadStickDirection, basementViewLookUpGamepadStickDirection, 0);
			}
		}
		
		/// <summary>
		/// Right means the x axis is not inverted, and Left inverts it.
		/// </summary>
		private HorizontalDirection basementViewLookRightGamepadStickDirection = HorizontalDirection.Right;

		public HorizontalDirection BasementViewLookRightGamepadStickDirection
		{
			get => basementViewLookRightGamepadStickDirection;
			set
			{
				if (value == basementViewLookRightGamepadStickDirection)
				{
					return;
				}

				basementViewLookRightGamepadStickDirection = value;
				SetBasementViewInversionProcessors(basementViewLookRightGamepadStickDirection, basementViewLookUpGamepadStickDirection, 0);
			}
		}
		
		private VerticalDirection basementViewLookUpMouseDirection;
		public VerticalDirection BasementViewLookUpMouseDirection
		{
			get => basementViewLookUpMouseDirection;
			set
			{
				if (value == basementViewLookUpMouseDirection)
				{
					return;
				}

				basementViewLookUpMouseDirection = value;
				SetBasementViewInversionProcessors(basementViewLookRightMouseDirection, basementViewLookUpMouseDirection, 1);
			}
		}
		
		private HorizontalDirection basementViewLookRightMouseDirection = HorizontalDirection.Right;

		/// <summary>
		/// Unlike the other setters, this one has no early return, so it rewrites the processors on
		/// every assignment, even for an unchanged value.
		/// </summary>
		public HorizontalDirection BasementViewLookRightMouseDirection
		{
			get => basementViewLookRightMouseDirection;
			set
			{
				basementViewLookRightMouseDirection = value;
				SetBasementViewInversionProcessors(basementViewLookRightMouseDirection, basementViewLookUpMouseDirection, 1);
			}
		}

		/// <summary>
		/// Clears first and then applies, so the binding carries exactly one invertVector2
		/// override. For example, Left with Down gives invertX=True and invertY=True, and Right
		/// with Up still applies the processor with both values False.
		/// </summary>
		void SetBasementViewInversionProcessors(HorizontalDirection horizontalDirection, VerticalDirection verticalDirection, int inputBindingIndex)
		{
			ClearProcessorOverridesOnBinding(lookFixedCameraAction, inputBindingIndex);
			var invertX = horizontalDirection == HorizontalDirection.Left;
            var invertY = verticalDirection == VerticalDirection.Down;
            ApplyInvertVector2ProcessorOverrideToBinding(lookFixedCameraAction, invertX, invertY, inputBindingIndex);
		}

		/// <summary>
		/// The new override is built from the binding's base processors from the asset rather than
		/// from its current override, so repeated calls do not stack. For example,
		/// "scale(factor=2)" becomes "scale(factor=2),invert" each time.
		/// </summary>
		void ApplyInvertProcessorOverrideToBinding(InputAction inputAction, int bindingIndex)
		{
			inputAction.ApplyBindingOverride(bindingIndex, new InputBinding
			{
				overridePath         = inputAction.bindings[bindingIndex].overridePath,
				overrideInteractions = inputAction.bindings[bindingIndex].overrideInteractions,
				overrideProcessors   = inputAction.bindings[bindingIndex].processors + ",invert"
			});
		}

		/// <summary>
		/// Builds a processor string from the base processors plus invertVector2 with bool.ToString
		/// values. For example, invertX true and invertY false gives
		/// "…,invertVector2(invertX=True,invertY=False)".
		/// </summary>
		void ApplyInvertVector2ProcessorOverrideToBinding(InputAction inputAction, bool invertX, bool invertY, int bindingIndex)
		{
			inputAction.ApplyBindingOverride(bindingIndex, new InputBinding
            {
                overridePath         = inputAction.bindings[bindingIndex].overridePath,
                overrideInteractions = inputAction.bindings[bindingIndex].overrideInteractions,
                overrideProcessors   = $"{inputAction.bindings[bindingIndex].processors},invertVector2(invertX={invertX},invertY={invertY})"
            });
		}

		/// <summary>
		/// A null processor override brings back the asset's processors for that binding, which
		/// removes any inversion applied above. The path and interaction overrides are kept.
		/// </summary>
		void ClearProcessorOverridesOnBinding(InputAction inputAction, int bindingIndex)
		{
			inputAction.ApplyBindingOverride(bindingIndex, new InputBinding
			{
				overridePath         = inputAction.bindings[bindingIndex].overridePath,
				overrideInteractions = inputAction.bindings[bindingIndex].overrideInteractions,
				overrideProcessors   = null
			});
		}

		/// <summary>
		/// Returns false, leaving currentControllerType unchanged, when there is no valid user or
		/// the user has no paired device. Otherwise only the first paired device decides the type,
		/// and listeners are notified.
		/// </summary>
		private bool UpdateCurrentControllerType()
		{
			if (!currentUser.valid)
			{
				return false;
			}

			if (currentUser.pairedDevices.Count <= 0)
			{
				return false;
			}

			currentControllerType = GetControllerType(currentUser.pairedDevices[0]);
			ControllerTypeChanged?.Invoke(currentControllerType);
			return true;
		}

		/// <summary>
		/// The case order matters: DualSenseGamepadHID derives from DualShockGamepad in the Input
		/// System, so its case must come before the DualShock case. Devices that match no case
		/// count as GenericGamepad.
		/// </summary>
		ControllerType GetControllerType(InputDevice inputDevice)
		{
			ControllerType controllerType;

			switch (inputDevice)
			{
				case Keyboard _:
				case Mouse _:
					controllerType = ControllerType.KeyboardAndMouse;
					break;
				case DualSenseGamepadHID _:
					controllerType = ControllerType.PS5;
					break;
				case DualShockGamepad _:
					controllerType = ControllerType.PS4;
					break;
				case UnityEngine.InputSystem.Switch.SwitchProControllerHID _:
					controllerType = ControllerType.SwitchPro;
					break;
				case XInputController _:
					controllerType = ControllerType.Xbox;
					break;
				default:
					controllerType = ControllerType.GenericGamepad;
					break;
			}

			// On the NonVrSteamDeckWindows platform, an XInput device reports SteamDeck, which
			// selects that glyph config in GetGlyphsForAction.
			if (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrSteamDeckWindows
			    && controllerType == ControllerType.Xbox)
			{
				controllerType = ControllerType.SteamDeck;
			}

			return controllerType;
		}

		/// <summary>
		/// Returns the prompt strings for one game action: binding display strings for keyboard and
		/// mouse, or rich-text sprite tags for gamepads. An unmapped action gives the single entry
		/// "UNKNOWN BINDING". A gamepad binding with no glyph entry is skipped, and a warning is
		/// logged.
		/// </summary>
		public List<string> GetGlyphsForAction(InputActionType action)
		{
			// Gather list of bindings for input action
			var glyphTexts = new List<string>();
			
			// Several game actions share one Unity action, for example the pan directions all map
			// to moveFocusCameraAction. The composite tables below then narrow the result to one
			// direction. Any unlisted value maps to null.
			InputAction inputAction = action switch
			                          {
				                          InputActionType.UISubmit                       => submitAction,
				                          InputActionType.UICancel                       => cancelAction,
				                          InputActionType.UINavigate                     => navigateAction,
				                          InputActionType.UITabNext                      => changeTabAction,
				                          InputActionType.UITabPrevious                  => changeTabAction,
				                          InputActionType.UIContentNext                  => changeSelectionAction,
				                          InputActionType.UIContentPrevious              => changeSelectionAction,
				                          InputActionType.UIPartyViewSelectToggle        => infoAction,
				                          InputActionType.UIPartyViewShowStatus          => viewStatusesAction,
				                          InputActionType.UIChangeSliderLeft             => changeSelectionAction,
				                          InputActionType.UIChangeSliderRight            => changeSelectionAction,
				                          InputActionType.UIHeroPreviewNext              => nextTargetAction,
				                          InputActionType.UIHeroPreviewPrevious          => previousTargetAction,
				                          InputActionType.UIPointerInteract              => pointerInteractAction,
				                          InputActionType.UIScroll                       => scrollAction,
				                          InputActionType.CardsCancel                    => cardsCancelAction,
				                          InputActionType.CardsNavigate                  => cardsNavigateAction,
				                          InputActionType.CardsSubmit                    => cardsSubmitAction,
				                          InputActionType.CardHandSelectCard             => cardsSubmitAction,
				                          InputActionType.CardHandCancelSelected         => cardsCancelAction,
				                          InputActionType.CardHandPlaySelected           => cardsSubmitAction,
				                          InputActionType.CardHandOpen                   => boardInteractionsSwitchToCardsViewAction,
				                          InputActionType.CardHandClose                  => cardsCancelAction,
				                          InputActionType.CardHandCardPrevious           => cardsNavigateAction,
				                          InputActionType.CardHandCardNext               => cardsNavigateAction,
				                          InputActionType.CardHandTrashSelected          => trashCardAction,
				                          InputActionType.GameplayPanCamera              => moveFocusCameraAction,
				                          InputActionType.GameplayPanCameraForward       => moveFocusCameraAction,
				                          InputActionType.GameplayPanCameraBackward      => moveFocusCameraAction,
				                          InputActionType.GameplayPanCameraLeft          => moveFocusCameraAction,
				                          InputActionType.GameplayPanCameraRight         => moveFocusCameraAction,
				                          InputActionType.GameplayRotateCamera           => rotateFocusCameraAction,
				                          InputActionType.GameplayZoomCamera             => distanceAction,
				                          InputActionType.GameplayAvatarViewToggle       => enableToggleLookFromAvatarAction,
				                          InputActionType.GameplayAvatarViewLook         => lookFixedCameraAction,
				                          InputActionType.GameplayAvatarViewHold         => enableHoldLookFromAvatarAction,
				                          InputActionType.GameplayActionCancel           => cancelInteractionAction,
				                          InputActionType.GameplayActionConfirm          => submitInteractionAction,
				                          InputActionType.GameplayFocusHero1             => heroSlot1Action,
				                          InputActionType.GameplayFocusHero2             => heroSlot2Action,
				                          InputActionType.GameplayFocusHero3             => heroSlot3Action,
				                          InputActionType.GameplayFocusHero4             => heroSlot4Action,
				                          InputActionType.GameplayFocusHeroNext          => nextTargetAction,
				                          InputActionType.GameplayFocusHeroPrevious      => previousTargetAction,
				                          InputActionType.GameplayPartyViewSelectOpen    => boardInteractionsSwitchToPartyViewAction,
				                          InputActionType.GameplayNPCInteract            => boardInteractionsSwitchToNPCViewAction,
				                          InputActionType.GameplayRollDie                => rollDieAction,
				                          InputActionType.GameplayCancelDieRoll          => cancelDieRollAction,
				                          InputActionType.GameplaySkipTurn               => skipTurnAction,
				                          InputActionType.GameplaySkipTutorial           => skipTutorialAction,
				                          InputActionType.GameplayPauseMenuToggle        => pauseAction,
				                          InputActionType.GameplayZoomCameraIn           => distanceAction,
				                          InputActionType.GameplayZoomCameraOut          => distanceAction,
				                          InputActionType.GameplayElevateCameraUp        => upDownAction,
				                          InputActionType.GameplayElevateCameraDown      => upDownAction,
				                          InputActionType.GameplayRotateCameraLeft       => rotateFocusCameraAction,
				                          InputActionType.GameplayRotateCameraRight      => rotateFocusCameraAction,
				                          InputActionType.GameplayHeroPreviewCardHandPrevious => cardsPreviousCardHand,
				                          InputActionType.GameplayHeroPreviewCardHandNext     => cardsNextCardHand,
				                          InputActionType.GameplayTriggerCirclePing      => pingAction,
				                          InputActionType.GameplayPointerInteract        => pointerInteractAction,
				                          InputActionType.PushToTalk                     => pushToTalkAction,
				                          InputActionType.ChangeDrawMode                 => switchDrawModeAction,
				                          InputActionType.UIShowNews                     => infoAction,
				                          _                                              => null
			                          };

			if (inputAction == null)
			{
				glyphTexts.Add("UNKNOWN BINDING");
				return glyphTexts;
			}

			// The AddGamepadGlyphForBinding local function below captures this local value to
			// choose the glyph config. The branch just below reads the field that it was copied
			// from.
			var controllerType = GetCurrentControllerType();

			// Bindings are filtered by the path from the asset, so a binding is chosen by its
			// original device even when an override changed its path. Composite headers are
			// skipped, because only their parts name real controls.
			if (currentControllerType == ControllerType.KeyboardAndMouse)
			{
				for (int i = 0; i < inputAction.bindings.Count; i++)
				{
					var binding = inputAction.bindings[i];
					if (!binding.path.Contains("<Keyboard>") && !binding.path.Contains("<Mouse>"))
					{
						continue;
					}

					if (binding.isComposite)
					{
						continue;
					}

					if (binding.isPartOfComposite)
					{
						string name = binding.name.ToLower();

						// Only directional game actions select a single part. For
						// GameplayPanCamera itself, every part gives false, so only non-composite
						// keyboard or mouse bindings produce glyphs. For GameplayPanCameraForward,
						// only the part named "up" is added.
						var compositeMatchesAction = action switch
						                             {
							                             InputActionType.GameplayPanCameraForward    => name == "up",
							                             InputActionType.GameplayPanCameraBackward   => name == "down",
							                             InputActionType.GameplayPanCameraLeft       => name == "left",
							                             InputActionType.GameplayPanCameraRight      => name == "right",
							                             InputActionType.GameplayZoomCameraIn        => name == "positive",
							                             InputActionType.GameplayZoomCameraOut       => name == "negative",
							                             InputActionType.GameplayElevateCameraUp     => name == "positive",
							                             InputActionType.GameplayElevateCameraDown   => name == "negative",
							                             InputActionType.GameplayRotateCameraLeft    => name == "positive",
							                             InputActionType.GameplayRotateCameraRight   => name == "negative",
							                             _                                           => false
						                             };
						if (compositeMatchesAction)
						{
							AddKeyboardOrMouseGlyphForBinding(i);
						}

						continue;
					}

					// A plain keyboard or mouse binding is always shown, whichever of the shared
					// game actions asked for it.
					AddKeyboardOrMouseGlyphForBinding(i);
				}
			}
			else
			{
				// Only bindings whose asset path contains "<Gamepad>" count. A binding written for
				// a specific device layout is skipped here even when that device is connected.
				foreach (var binding in inputAction.bindings)
				{
					if (!binding.path.Contains("<Gamepad>"))
					{
						continue;
					}

					if (binding.isComposite)
					{
						continue;
					}

					if (binding.isPartOfComposite)
					{
						string name = binding.name.ToLower();

						// Part names are lowercased before matching. The hero-preview card hand
						// pair maps Next to the negative part and Previous to the positive part,
						// which is the reverse of the other UI pairs.
						var compositeMatchesAction = action switch
						                             {
							                             InputActionType.UIChangeSliderLeft             => name == "negative",
							                             InputActionType.UIChangeSliderRight            => name == "positive",
							                             InputActionType.UIContentPrevious              => name == "negative",
							                             InputActionType.UIContentNext                  => name == "positive",
							                             InputActionType.UITabPrevious                  => name == "negative",
							                             InputActionType.UITabNext                      => name == "positive",
							                             InputActionType.UIHeroPreviewPrevious          => name == "negative",
							                             InputActionType.UIHeroPreviewNext              => name == "positive",
							                             InputActionType.CardHandCardPrevious           => name == "negative",
							                             InputActionType.CardHandCardNext               => name == "positive",
							                             InputActionType.GameplayHeroPreviewCardHandNext     => name == "negative",
							                             InputActionType.GameplayHeroPreviewCardHandPrevious => name == "positive",
							                             InputActionType.GameplayZoomCameraIn           => name == "positive",
							                             InputActionType.GameplayZoomCameraOut          => name == "negative",
							                             InputActionType.GameplayElevateCameraUp        => name == "positive",
							                             InputActionType.GameplayElevateCameraDown      => name == "negative",
							                             InputActionType.GameplayRotateCameraLeft       => name == "positive",
							                             InputActionType.GameplayRotateCameraRight      => name == "negative",
							                             _                                              => false
						                             };
						if (compositeMatchesAction)
						{
							// Gamepad glyphs are looked up by the effective binding path, so path
							// overrides from the stick swap change which glyph is shown.
							AddGamepadGlyphForBinding(binding.effectivePath);
						}

						continue;
					}
					
					// Uses the effective path, so the override path from CameraPanStick decides
					// which stick glyph is shown.
					string bindingName = binding.effectivePath;
					
					// For Axis actions, the last path segment is dropped so the whole stick's
					// glyph is found. For example, "<Gamepad>/leftStick/y" becomes
					// "<Gamepad>/leftStick".
					if (inputAction.expectedControlType == "Axis")
					{
						bindingName = string.Join("/", binding.effectivePath.Split("/")[..^1]);
					}

					AddGamepadGlyphForBinding(bindingName);
				}
			}

			// Enumerable.First throws when no config matches the controller type or no entry
			// matches the binding name. The catch turns that into a logged warning, so the binding
			// adds no glyph and the loop goes on.
			void AddGamepadGlyphForBinding(string bindingName)
			{
				try
				{
				var glyphEntry = Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>
				                         .Instance
				                         .gamepadGlyphConfigs
				                         .First(config => config.controllerType == controllerType)
				                                                      .entries.First(entry => entry.bindingName
					                                                     == bindingName);

			    // The sprite asset is referenced under a "GamepadGlyphs/" prefix, and the tint
			    // flag lets the text color apply to the glyph.
			    var glyphSprite = $"<sprite=\"GamepadGlyphs/{glyphEntry.spriteAsset.name}\" name=\"{glyphEntry.spriteName}\" tint>";
			    glyphTexts.Add(glyphSprite);
				}
				catch (Exception e)
				{
					Debug.LogWarning($"Something went wrong when fetching bindings for InputActionType: {action}: {e.Message}");
				}
			}
			
			void AddKeyboardOrMouseGlyphForBinding(int bindingIndex)
			{
				// DontIncludeInteractions leaves interaction text such as hold markers out of the
				// display string, so only the key or button name is shown.
				var keyNameString = inputAction.GetBindingDisplayString(bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);
				glyphTexts.Add(keyNameString);
			}

			return glyphTexts;
		}

		#region Convenience methods for repeated input

		/// <summary>
		/// RepeatedNavigationTime is the delay before repeating starts, and
		/// RepeatedNavigationInterval is the gap between repeats. NavigateDeadzone is compared
		/// against a squared magnitude, so it works like a stick magnitude of about 0.224.
		/// StickDeadzone is compared against an absolute axis value.
		/// </summary>
		private const float RepeatedNavigationTime     = 0.3f;
		private const float RepeatedNavigationInterval = 0.15f;
		private const float NavigateDeadzone           = 0.05f;
		private const float StickDeadzone              = 0.1f;

		/// <summary>
		/// Fires actionToTrigger at once. It waits RepeatedNavigationTime while the input stays
		/// active, then repeats every interval until the predicate turns false. A hold fires at
		/// about 0, 0.3, 0.45 and 0.6 seconds. Real time is used, so time scale does not affect it.
		/// onFinished runs once whenever the input ends.
		/// </summary>
		private static IEnumerator CreateRepeatedInputCoroutine(Func<bool> inputIsActivePred,
		                                                        Action     actionToTrigger,
		                                                        Action     onFinished)
		{
			// Holds the time of the last trigger. During the first wait it stays at the start
			// time, so the repeat loop fires right away once the 0.3-second delay has passed.
			float timeSinceLastNavigate = Time.realtimeSinceStartup;
			float currentTime           = Time.realtimeSinceStartup;

			actionToTrigger.Invoke();

			while (currentTime - timeSinceLastNavigate < RepeatedNavigationTime)
			{
				currentTime = Time.realtimeSinceStartup;

				// Releasing during the initial delay ends the coroutine, so a short tap fires
				// exactly once.
				if (!inputIsActivePred.Invoke())
				{
					onFinished?.Invoke();
					yield break;
				}

				yield return null;
			}

			// The repeat phase reads the predicate each frame. The first frame where the input is
			// inactive ends the loop, and onFinished runs below.
			while (inputIsActivePred.Invoke())
			{
				currentTime = Time.realtimeSinceStartup;

				if (currentTime - timeSinceLastNavigate > RepeatedNavigationInterval)
				{
					actionToTrigger.Invoke();
					timeSinceLastNavigate = currentTime;
				}

				yield return null;
			}
			
			onFinished?.Invoke();
		}

		#endregion

		// Internal APIs

		#region Initialization
        
		public void Awake()
		{
			// The Input System facade must already exist on the NonVrInput singleton at this
			// point, because every handler and the Update method forward to it.
			playerInput = gameObject.GetComponent<PlayerInput>();
            inputSystem = Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem;
            KeyboardProvider = new UnityKeyboardProvider();
            
            
			// Fills all map and action fields before the None context is applied, because context
			// switching walks the maps registered during these lookups.
			InitActions();
			// None has no case in the context switch, so every registered map is disabled until a
			// real context arrives. The call also clears avatar view and drawing state on the
			// facade.
			OnGameInputContextChanged(GameInputContextType.None);
		}

		/// <summary>
		/// Runs after Awake, so the action fields are set when the handlers are attached. Static
		/// events are subscribed on each enable, and InputUser.onChange, the context event and the
		/// console event are removed again in OnDisable.
		/// </summary>
		public void OnEnable()
		{
			// Handlers are added with += only on the first enable. OnDisable does not remove them,
			// so they stay in place for later enables.
			if (!areActionHandlersSetUp)
			{
				SetupFocusCameraInputActions(inputSystem.FocusCamera);
				SetupFixedCameraInputActions();
				SetupUiActions(inputSystem.Menu);
				SetupCommonActions(inputSystem.Common);
				SetupInteractionsActions(inputSystem.Interactions);
				SetupPointerActions();
				SetupGameplayCommonInputActions(inputSystem.GameplayCommon);
				SetupCardsInputActions(inputSystem.Cards);
				SetupPartyUIInputActions(inputSystem.PartyUI);
				SetupDevelopmentActions(inputSystem.Debug);
				areActionHandlersSetUp = true;
			}

			InputUser.onChange += OnInputChanged;
			UnityEngine.InputSystem.InputSystem.onDeviceChange += OnDeviceChange;
			NonVrInput.GameInputContextChanged += OnGameInputContextChanged;

			InputConsole.VisibilityChanged += HandleConsoleStateChanged;

			// Must run after InputUser.onChange is subscribed, so that the controller type and
			// navigation style reflect the first user before any later change arrives.
			InitializeUserControlScheme();
			
			// Starts the continuous facade inputs that Update then feeds every frame.
			inputSystem.FocusCamera.move.Start();
			inputSystem.FocusCamera.rotate.Start();
			inputSystem.FocusCamera.distance.Start();
			inputSystem.FocusCamera.upDown.Start();
 			inputSystem.FocusCamera.slowDownInput.Start();

			// The global canvas may not exist on the first enable, so the subscription is retried
			// on every enable until it succeeds once.
			InitializeGlobalCanvas();
		}

		/// <summary>
		/// Set once the UiStateChanged subscription is in place, so later enables do not subscribe
		/// again.
		/// </summary>
		bool wasGlobalCanvasInitialized = false;
		public void InitializeGlobalCanvas()
		{
			if(Fidelity.Singleton.SingleInstanceBehavior<Boardgame.NonVR.Ui.GlobalCanvasSystem>.GetInstance() != null && !wasGlobalCanvasInitialized)
			{
				wasGlobalCanvasInitialized = true;
				Fidelity.Singleton.SingleInstanceBehavior<Boardgame.NonVR.Ui.GlobalCanvasSystem>.Instance.UiStateChanged += OnUiStateChanged;
			}
		}

		/// <summary>
		/// In the lobby, in GDPR, or when a level loads automatically, a connected gamepad wins:
		/// the Gamepad scheme is forced with Gamepad.current if it is not active. The handler
		/// unsubscribes on its first valid non-GDPR call, but stays subscribed through GDPR so it
		/// can act again later.
		/// </summary>
		void OnUiStateChanged(Boardgame.NonVR.Ui.NonVrCanvasState canvasState)
		{
			if(canvasState == Boardgame.NonVR.Ui.NonVrCanvasState.Lobby || 
				canvasState == Boardgame.NonVR.Ui.NonVrCanvasState.GDPR || 
				MotherbrainGlobalVars.HasAutoStartLoadLevel
				)
			{
				if(currentUser.valid)
				{
					if(canvasState != Boardgame.NonVR.Ui.NonVrCanvasState.GDPR)
					{
					Fidelity.Singleton.SingleInstanceBehavior<Boardgame.NonVR.Ui.GlobalCanvasSystem>.Instance.UiStateChanged -= OnUiStateChanged;
					}

					// The scheme name is compared without case, so "gamepad" in the asset would
					// also count as already active.
					if(Gamepad.all.Count > 0 && !playerInput.currentControlScheme.Equals(ControlSchemeNameGamepad, StringComparison.OrdinalIgnoreCase))
					{
						playerInput.SwitchCurrentControlScheme(ControlSchemeNameGamepad, Gamepad.current);
					}
				}
			}
		}

		/// <summary>
		/// Turning off automatic switching first stops PlayerInput from replacing the forced
		/// Gamepad scheme when another device sends input. Gamepads, XR controllers and joysticks
		/// are all paired with the scheme.
		/// </summary>
		private void ForceControlSchemeToGamepadOnPS5()
		{
			playerInput.neverAutoSwitchControlSchemes = true;

			HashSet<InputDevice> gamepadDevices    = new HashSet<InputDevice>();
			HashSet<InputDevice> mouseKeyboardDevices = new HashSet<InputDevice>();

			foreach (var dev in UnityEngine.InputSystem.InputSystem.devices)
			{
				Log($"Input device check: {dev.path} ");
				switch (dev)
				{
					case Gamepad             _:
					case XRController        _:
					case Joystick            _:
						gamepadDevices.Add(dev);
						Log($"Adding controller: {dev.path} to initialize");
						continue;
					case Mouse    _:
					case Keyboard _:
						mouseKeyboardDevices.Add(dev);
						Log($"Adding mouse/keyboard: {dev.path} to initialize");
						continue;
					default: continue;
				}
			}

			playerInput.SwitchCurrentControlScheme(ControlSchemeNameGamepad, gamepadDevices.ToArray());
		}

		public void OnDisable()
		{
			NonVrInput.GameInputContextChanged -= OnGameInputContextChanged;
			InputUser.onChange -= OnInputChanged;

			InputConsole.VisibilityChanged -= HandleConsoleStateChanged;

			ResetDeviceColor();
		}

		#endregion
		
		#region Updating

		/// <summary>
		/// Mouse drag and stick panning are added together, and a disabled action reads zero. For
		/// example, a stick value of (0.5, 0) plus a mouse value of (0.2, 0.1) gives (0.7, 0.1),
		/// with no clamping.
		/// </summary>
		public void Update()
		{
			Vector2 moveInputWithMouse = moveFocusCameraAction.ReadValue<Vector2>()+moveFocusCameraMouseAction.ReadValue<Vector2>();
            inputSystem.FocusCamera.move.Update(moveInputWithMouse);
			
            // Rotation is fed twice per frame: first the absolute stick value, then the smoothed
            // mouse value flagged as a delta.
            inputSystem.FocusCamera.rotate.Update((
				                                    value: rotateFocusCameraAction.ReadValue<float>(),
				                                    usesDelta: false
			                                    )
			                                   );
			
			// The blend factor is deltaTime times 54. At 60 fps it is about 0.9, so the cache
			// moves 90% of the way toward the mouse value. At 30 fps it is about 1.8, and
			// Mathf.Lerp clamps it to 1, so the cache jumps straight to the value.
			rotateCache = Mathf.Lerp(rotateCache, rotateFocusCameraMouseAction.ReadValue<float>(), Time.deltaTime*60f*0.9f);
			inputSystem.FocusCamera.rotate.Update((
				                                      value: rotateCache,
				                                      usesDelta: true
			                                      )
			                                     );

			inputSystem.FocusCamera.distance.Update(distanceAction.ReadValue<float>());
			inputSystem.FocusCamera.upDown.Update(upDownAction.ReadValue<float>());
			// Slow-down is a held button, sent as true only while its value is above zero.
			inputSystem.FocusCamera.slowDownInput.Perform(slowDownInputAction.ReadValue<float>() > 0f);
			
			// lookFixedCameraAction is enabled only during avatar view, so outside it this sends
			// zero.
			inputSystem.FixedCamera.look.Update(lookFixedCameraAction.ReadValue<Vector2>());

			// These Oneshot calls run every frame, with zero vectors when nothing is pressed or
			// the action's map is disabled.
			inputSystem.GameplayCommon.moveTileMarker.Oneshot(moveTileHoverAction.ReadValue<Vector2>());

            inputSystem.Cards.move.Oneshot(cardsMoveAction.ReadValue<Vector2>());
            
            inputSystem.PartyUI.navigate.Oneshot(partyUINavigateAction.ReadValue<Vector2>());
		}

		#endregion

		public ControllerType GetCurrentControllerType()
		{
			return currentControllerType;
		}

		#region Assigning actions

		/// <summary>
		/// The interact action has two handlers that run in subscription order: first a synthetic
		/// left click through InputSettings, then the pointer interact Oneshot. Grab starts on
		/// performed and ends on canceled, which is the button release.
		/// </summary>
		void SetupPointerActions()
		{
			// Enable pointer interacting.
			pointerMoveAction.performed += ctx =>
			{
				PointerController.Position = ctx.ReadValue<Vector2>();
			};
			pointerInteractAction.performed += _ =>
			{
				Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance
				        .InputSettings.InvokeMouseClick(MouseClickButtonType.SingleLeft);
			};

			pointerInteractAction.performed += _ =>
			{
				inputSystem.Pointer.interact.Oneshot();
			};
			pointerGrabAction.performed += _ =>
			{
				Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Pointer.startGrab.Oneshot();
			};
			pointerGrabAction.canceled += _ =>
			{
				Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Pointer.endGrab.Oneshot();
			};
		}

		/// <summary>
		/// Tile hover and camera panning share the move input and are never both enabled here. The
		/// one switched off is recorded through DisableAction, so the next RestoreDisabledActions,
		/// on a context change or when draw mode is released, switches it back on.
		/// </summary>
		private void SetCameraOrTileHighlightContext(CameraOrTileHighlightContext context)
		{
			Log($"SetCameraOrTileHighlightContext: {context.ToString()}");

			switch (context)
			{
				case CameraOrTileHighlightContext.TileHighlight:
					moveTileHoverAction.Enable();
					DisableAction(moveFocusCameraAction);
					break;
				case CameraOrTileHighlightContext.Camera:
					moveFocusCameraAction.Enable();
					DisableAction(moveTileHoverAction);
					break;
				case CameraOrTileHighlightContext.None:
					DisableAction(moveTileHoverAction);
					DisableAction(moveFocusCameraAction);
					break;
			}
		}

		/// <summary>
		/// Press and release pairs map to start and end calls: a die roll starts on performed and
		/// ends on canceled, and drawing and skip turn send true and then false. The camera and
		/// tile switch comes from a facade event, not from a device action.
		/// </summary>
		void SetupInteractionsActions(InputSystem.InteractionsInputs ii)
		{
			submitInteractionAction.performed += _ =>
			{
				ii.submitMove.Oneshot();
			};
			cancelInteractionAction.performed += _ =>
			{
				ii.cancelInteraction.Oneshot();
			};
			rollDieAction.performed += _ =>
			{
				ii.startDieRoll.Oneshot();
			};
			rollDieAction.canceled += _ =>
			{
				ii.endDieRoll.Oneshot();
			};
			cancelDieRollAction.performed += _ =>
			{
				ii.cancelDieRoll.Oneshot();
			};
			drawAction.performed += _ =>
			{
				ii.enableDrawing.Oneshot(true);
			};
			drawAction.canceled += _ =>
			{
				ii.enableDrawing.Oneshot(false);
			};
			pingAction.performed += _ =>
			{
				ii.ping.Oneshot();
			};
			inputSystem.Interactions.setCameraOrTileHighlightContext.performed += SetCameraOrTileHighlightContext;
			boardInteractionsSwitchToCardsViewAction.performed += _ =>
			{
				ii.switchToCardsView.Oneshot();
			};
			boardInteractionsSwitchToPartyViewAction.performed += _ =>
			{
				ii.switchToPartyView.Oneshot();
			};
			boardInteractionsSwitchToNPCViewAction.performed += _ =>
			{
				ii.switchToNPCView.Oneshot();
			};
			skipTurnAction.performed += _ =>
			{
				ii.skipTurn.Oneshot(true);
			};
			skipTurnAction.canceled += _ =>
			{
				ii.skipTurn.Oneshot(false);
			};
		}

		/// <summary>
		/// Menu actions forward once per performed event. Selection and tab changes pass their
		/// float value, and scroll passes only the y component of the scroll vector.
		/// </summary>
		void SetupUiActions(InputSystem.MenuInputs menuInputs)
		{
			submitAction.performed   += _ => menuInputs.submit.Oneshot();
			cancelAction.performed   += _ => menuInputs.cancel.Oneshot();
			infoAction.performed     += _ => menuInputs.info.Oneshot();
			changeSelectionAction.performed += ctx => menuInputs.changeSelection.Oneshot(ctx.ReadValue<float>());
			changeTabAction.performed       += ctx => menuInputs.changeTab.Oneshot(ctx.ReadValue<float>());
			scrollAction.performed          += ctx => menuInputs.scroll.Oneshot(ctx.ReadValue<Vector2>().y);
			viewStatusesAction.performed    += _ => menuInputs.viewStatuses.Oneshot();

			// All three lambdas capture this variable. It is non-null while a repeat coroutine
			// runs, so extra performed callbacks during a hold are ignored, and onFinished resets
			// it so the next press can start a new repeat.
			Coroutine navigateCoroutine = null;
			navigateAction.performed += _ =>
			{
				if (navigateCoroutine != null)
				{
					return;
				}
				
				// Each trigger reads the current vector, so changing direction mid-hold changes
				// the direction that is sent. The repeat stops once the squared magnitude falls to
				// 0.05 or below.
				navigateCoroutine = StartCoroutine(CreateRepeatedInputCoroutine(() => navigateAction.ReadValue<Vector2>().sqrMagnitude > NavigateDeadzone, () => inputSystem.Menu.navigate.Oneshot(navigateAction.ReadValue<Vector2>()), () => navigateCoroutine = null));
			};
		}

		void SetupCommonActions(InputSystem.CommonInputs commonInputs)
		{
			// Talking is enabled for exactly as long as the button is held, with true on press and
			// false on release.
			pushToTalkAction.performed += _ => commonInputs.enableTalking.Oneshot(true);
			pushToTalkAction.canceled  += _ => commonInputs.enableTalking.Oneshot(false);

			pauseAction.performed += _ => commonInputs.pause.Oneshot();
		}

		void SetupFocusCameraInputActions(InputSystem.FocusCameraInputs fci)
		{
			nextTargetAction.performed += _ => fci.nextTarget.Oneshot();
			previousTargetAction.performed += _ => fci.previousTarget.Oneshot();
			heroSlot1Action.performed += _ => fci.focusHero.Oneshot(0);
			heroSlot2Action.performed += _ => fci.focusHero.Oneshot(1);
			heroSlot3Action.performed += _ => fci.focusHero.Oneshot(2);
			heroSlot4Action.performed += _ => fci.focusHero.Oneshot(3);

			// The pointer only comes back when neither mouse drag is active. For example, while
			// holding rotate, pressing and releasing pan keeps the pointer hidden, because
			// isRotatingCamera is still true.
			bool IsCursorRequiredForActiveContext()
			{
				return !isPanningCamera && !isRotatingCamera;
			}

			// The pointer is hidden and locked before the mouse movement action is enabled, so the
			// drag does not also move the on-screen pointer.
			enableMoveFocusCameraMouseAction.performed += _ =>
			{
				SetPointerVisible(false);
				moveFocusCameraMouseAction.Enable();
				isPanningCamera = true;
			};
			enableMoveFocusCameraMouseAction.canceled += _ =>
			{
				isPanningCamera = false;
				SetPointerVisible(IsCursorRequiredForActiveContext());
				moveFocusCameraMouseAction.Disable();
			};

			// Disable camera movement input until we actually need it.
			moveFocusCameraMouseAction.Disable();

			enableRotateFocusCameraMouseAction.performed += _ =>
			{
				SetPointerVisible(false);
				rotateFocusCameraMouseAction.Enable();
				isRotatingCamera = true;
			};
			enableRotateFocusCameraMouseAction.canceled += _ =>
			{
				isRotatingCamera = false;
				SetPointerVisible(IsCursorRequiredForActiveContext());
				rotateFocusCameraMouseAction.Disable();
			};

			// Disable camera rotation input until we actually need it.
			rotateFocusCameraMouseAction.Disable();
		}

		/// <summary>
		/// Hold view lasts while the button is down, and toggle view flips on each press. For
		/// keyboard and mouse, hold view also disables the pointer map and locks the pointer, and
		/// its release brings both back.
		/// </summary>
		void SetupFixedCameraInputActions()
		{
			enableHoldLookFromAvatarAction.performed += _ =>
			{
				// Repeated performed events are ignored while the view is on. If the toggle
				// started the view, this press does nothing, but the hold release below still ends
				// it.
				if (isUsingAvatarView)
				{
					return;
				}

				isUsingAvatarView = true;
				inputSystem.GameplayCommon.lookFromAvatar.Oneshot(true);
				lookFixedCameraAction.Enable();
				inputSystem.FixedCamera.look.Start();

				// Gamepad users keep the pointer map enabled, and only keyboard and mouse users
				// lose the pointer during hold view.
				if (currentControllerType != ControllerType.KeyboardAndMouse)
				{
					return;
				}

				pointerActionMap.Disable();
				PointerController.Visible = false;
				PointerController.Locked  = true;
			};

			enableHoldLookFromAvatarAction.canceled += _ =>
			{
				if (!isUsingAvatarView)
				{
					return;
				}

				isUsingAvatarView = false;
				inputSystem.GameplayCommon.lookFromAvatar.Oneshot(false);
				lookFixedCameraAction.Disable();
				inputSystem.FixedCamera.look.End();

				if (currentControllerType != ControllerType.KeyboardAndMouse)
				{
					return;
				}

				pointerActionMap.Enable();
				PointerController.Visible = true;
				PointerController.Locked  = false;
			};

			enableToggleLookFromAvatarAction.performed += _ =>
			{
				// Turning the view off goes through ResetFixedCameraState, which disables look
				// input and sends false to the facade again.
				isUsingAvatarView = !isUsingAvatarView;
				inputSystem.GameplayCommon.lookFromAvatar.Oneshot(isUsingAvatarView);

				if (isUsingAvatarView)
				{
					inputSystem.FixedCamera.look.Start();
					lookFixedCameraAction.Enable();
				}
				else
				{
					ResetFixedCameraState();
				}
			};
		}

		void SetupGameplayCommonInputActions(InputSystem.GameplayCommonInputs gci)
		{
			commonSubmitAction.performed += _ => gci.commonSubmit.Oneshot();
			commonCancelAction.performed += _ => gci.commonCancel.Oneshot();
			cardsNextCardHand.performed += _ => gci.nextCardHand.Oneshot();
			cardsPreviousCardHand.performed += _ => gci.previousCardHand.Oneshot();
			// Uses started, so the skip begins as soon as the press registers and only during
			// onboarding. Releasing cancels it even when it was never started.
			skipTutorialAction.started += _ =>
			{
				if (GameHub.IsOnboarding)
				{
					gci.skipTutorial.Start();
				}
			};
			skipTutorialAction.canceled += _ => gci.skipTutorial.Cancel();

			// While draw mode is held, pointer grab and interact are recorded as disabled. The
			// release restores every recorded action, including any disabled by
			// SetCameraOrTileHighlightContext.
			switchDrawModeAction.performed += _ =>
			{
				DisableAction(pointerGrabAction);
				DisableAction(pointerInteractAction);
			};
			switchDrawModeAction.canceled += _ =>
			{
				RestoreDisabledActions();
			};
		}

		void SetupCardsInputActions(InputSystem.CardsInputs ci)
		{
			cardsCancelAction.performed += _ =>
			{
				ci.cancel.Oneshot();
			};

			cardsSubmitAction.performed += _ =>
			{
				ci.submit.Oneshot();
			};

			// Shared by the trash handlers below. The hold duration stays at its previous value,
			// which is 0 at first, when the interaction is not a HoldInteraction.
			float trashStartTime    = 0;
			float trashHoldDuration = 0;
			// UpdateTrashProgress is attached to RG.OnTickListener on start and detached on
			// performed or canceled, so progress updates happen only between the start of the hold
			// and its end.
			trashCardAction.started += ctx =>
			{
				trashStartTime = (float)ctx.startTime;
				if (ctx.interaction is HoldInteraction holdInteraction)
				{
					trashHoldDuration = holdInteraction.duration;
				}

				ci.trash.Start();
				RG.OnTickListener += UpdateTrashProgress;
			};
			trashCardAction.performed += ctx =>
			{
				ci.trash.Perform();
				ci.trash.End();

				RG.OnTickListener -= UpdateTrashProgress;
			};
			trashCardAction.canceled += ctx =>
			{
				ci.trash.Cancel();
				ci.trash.End();

				RG.OnTickListener -= UpdateTrashProgress;
			};

			// Progress is the elapsed share of the hold. For example, with a 1.0-second hold, 0.25
			// seconds after the start it reports 0.25.
			void UpdateTrashProgress()
			{
				inputSystem.Cards.trash.UpdateProgress((Time.realtimeSinceStartup - trashStartTime) / trashHoldDuration);
			}

			cardsTrade.performed += _ => { ci.trade.Oneshot(); };

			// The mouse cancel state is reported as held on started and released on canceled, not
			// on performed.
			cardsMouseCancelAction.started += _ =>
			{
				ci.mouseCancelStateChanged.Oneshot(true);
			};

			cardsMouseCancelAction.canceled += _ =>
			{
				ci.mouseCancelStateChanged.Oneshot(false);
			};

			// Works like the menu navigation repeat, but on a single axis: each trigger sends -1,
			// 0 or 1 through ClampAxisToBooleanValues. For example, an axis value of 0.6 sends 1,
			// and the repeat stops once the absolute value falls to 0.1 or below.
			Coroutine navigateCoroutine = null;
			cardsNavigateAction.performed += _ => {
				if (navigateCoroutine != null)
				{
					return;
				}
				
				navigateCoroutine = StartCoroutine(CreateRepeatedInputCoroutine(
					() => Mathf.Abs(cardsNavigateAction.ReadValue<float>()) > StickDeadzone,
					() => inputSystem.Cards.navigate.Oneshot(ClampAxisToBooleanValues(cardsNavigateAction.ReadValue<float>())),
					() => navigateCoroutine = null));
			};			
		}

		void SetupPartyUIInputActions(InputSystem.PartyUIInputs pi)
		{
			partyUICancelAction.performed += _ => pi.cancel.Oneshot();
			partyUISubmitAction.performed += _ => pi.submit.Oneshot();
		}
		
		/// <summary>
		/// No context case adds the debug map, so every context change disables it along with its
		/// console action.
		/// </summary>
		void SetupDevelopmentActions(InputSystem.DebugInputs di)
		{
			toggleGameConsoleAction.performed += _ => di.toggleConsole.Oneshot();
		}

		#endregion
		
		#region Context-based action maps and device status handling

		/// <summary>
		/// Runs without checking the current state, so it always sends lookFromAvatar false to the
		/// facade, even when avatar view was off.
		/// </summary>
		private void ResetFixedCameraState()
		{
			isUsingAvatarView = false;
			lookFixedCameraAction.Disable();
			inputSystem.FixedCamera.look.End();
			inputSystem.GameplayCommon.lookFromAvatar.Oneshot(false);
		}

		/// <summary>
		/// Opening the console switches to the Console context, and closing it goes back to the
		/// stored previous context. The checks keep a repeated open or close event from running the
		/// switch twice.
		/// </summary>
		private void HandleConsoleStateChanged(bool newState)
		{
			if (!newState && currentGameInputContext == GameInputContextType.Console)
			{
				OnGameInputContextChanged(previousGameInputContextType);
			}

			if (newState && currentGameInputContext != GameInputContextType.Console)
			{
				OnGameInputContextChanged(GameInputContextType.Console);
			}
		}

		/// <summary>
		/// Trace: from Menus to Gameplay_Interactions stores Menus as the previous context. Opening
		/// the console then stores Gameplay_Interactions. Closing it leaves that value unchanged,
		/// because the current context is Console, and switches back to it. Each switch also ends
		/// avatar view, drawing and mouse drags.
		/// </summary>
		void OnGameInputContextChanged(GameInputContextType newContext)
		{
			ResetFixedCameraState();

			// Add a catch so that when entering and leaving the console, we don't overwrite the previous input context
			if (currentGameInputContext != GameInputContextType.Console &&
			    currentGameInputContext != previousGameInputContextType)
			{
				previousGameInputContextType = currentGameInputContext;
			}

			currentGameInputContext = newContext;

			inputSystem.Interactions.enableDrawing.Oneshot(false);

			isPanningCamera  = false;
			isRotatingCamera = false;

			// Reset actions.
			RestoreDisabledActions();

			// Console, None and any other unlisted context leave this set empty, which disables
			// every registered map.
			HashSet<InputActionMap> newActiveMaps = new HashSet<InputActionMap>();
			HashSet<InputAction> disabledActions = new HashSet<InputAction>();

			switch (newContext)
			{
				case GameInputContextType.Menus:
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(menuActionMap);
					newActiveMaps.Add(commonActionMap);
					break;
				case GameInputContextType.Gameplay_Interactions:
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(commonGameplayActionMap);
					newActiveMaps.Add(focusCameraActionMap);
					newActiveMaps.Add(interactionsActionMap);
					newActiveMaps.Add(commonActionMap);
					break;
				case GameInputContextType.Gameplay_Cards:
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(commonGameplayActionMap);
					newActiveMaps.Add(cardsHandMap);
					newActiveMaps.Add(focusCameraActionMap);
					newActiveMaps.Add(commonActionMap);
					// Disable hero selection actions for card hand.
					disabledActions.Add(nextTargetAction);
					disabledActions.Add(previousTargetAction);
					break;
				case GameInputContextType.Gameplay_FixedCamera:
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(commonActionMap);
					break;
				case GameInputContextType.Gameplay_PartyUI:
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(commonGameplayActionMap);
					newActiveMaps.Add(gameplayPartyUIMap);
					disabledActions.Add(moveTileHoverAction);
					newActiveMaps.Add(commonActionMap);
					break;
				case GameInputContextType.Gameplay_RollDie:
					newActiveMaps.Add(focusCameraActionMap);
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(rollDieMap);
					newActiveMaps.Add(commonActionMap);
					break;
				case GameInputContextType.Gameplay_OnlyCommon:
					newActiveMaps.Add(commonGameplayActionMap);
					newActiveMaps.Add(commonActionMap);
					break;
				case GameInputContextType.Gameplay_NPC_Basic:
				{
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(menuActionMap);
					newActiveMaps.Add(commonActionMap);
					break;
				}
				case GameInputContextType.Gameplay_NPC_Cards:
				{
					newActiveMaps.Add(pointerActionMap);
					newActiveMaps.Add(menuActionMap);
					newActiveMaps.Add(cardsHandMap);
					newActiveMaps.Add(commonActionMap);
					break;
				}
			}

			string mapLog = "Action maps state: ";
			// This loop runs after RestoreDisabledActions, so an action re-enabled there whose map
			// is not part of the new context is switched off again by its map's Disable.
			foreach (var map in actionMaps)
			{
				if (newActiveMaps.Contains(map))
				{
					map.Enable();
				}
				else
				{
					map.Disable();
				}

				mapLog += "| <color=" + (map.enabled ? "green" : "red") + ">" + map.name + " </color>";
			}

			Log(mapLog);

            string disabledLog = "Disabled actions: ";
            // These actions are disabled directly rather than through DisableAction, so they are
            // not recorded. They come back the next time a context enables their map, because
            // enabling a map enables all of its actions.
            foreach(var action in disabledActions)
            {
                action.Disable();
                disabledLog += " | <color=red>" + action.name + "</color>";
            }
            
            disabledLog += disabledActions.Count == 0 ? "NONE" : "";
            Log(disabledLog);

			// Mouse pan and rotate belong to the focus camera map, which may have just been
			// enabled, so the lines below switch them off until their drag buttons are held again.
			activeActionMaps = newActiveMaps;

			// Just to make sure.
			moveFocusCameraMouseAction.Disable();
			rotateFocusCameraMouseAction.Disable();
			
			// Reapplies pointer visibility for the current navigation style, because the map
			// changes above may have altered the mouse drag state.
			SetNavigationStyle(NonVrInput.CurrentNavigationStyle);
		}

		/// <summary>
		/// Recording the action in the set lets RestoreDisabledActions undo exactly the actions
		/// disabled this way.
		/// </summary>
		private void DisableAction(InputAction inputAction)
		{
			inputAction.Disable();
			disabledInputActions.Add(inputAction);
		}

		private void RestoreDisabledActions()
		{
			// Every recorded action is enabled, whichever map it belongs to. Callers that need map
			// state to win, such as the context switch, must apply map changes afterwards.
			foreach (var disabledAction in disabledInputActions)
			{
				disabledAction.Enable();
			}

			disabledInputActions.Clear();
		}

		// Detect input device changes and mouse/gamepad hot-pluggines
		void OnInputChanged(InputUser user, InputUserChange change, InputDevice device)
		{
			// Changes for users that are not valid are ignored. Every other change first ends
			// avatar view.
			if (!user.valid)
			{
				return;
			}

			ResetFixedCameraState();

			if (change == InputUserChange.ControlSchemeChanged)
			{
				UpdateNavigationStyle(user);
			}

			if (change == InputUserChange.DevicePaired)
			{
				Log("DevicePaired: " + device.path);

				// Prompts are refreshed only when the new device produced a controller type, that
				// is, when the user has at least one paired device.
				if (UpdateCurrentControllerType())
				{
					RefreshGlyphs?.Invoke();
				}
			}

			currentControllerType = GetCurrentControllerType();
		}

		void OnDeviceChange(InputDevice device, InputDeviceChange change)
		{
		}

		#endregion
		
		#region Navigation style update

		private void UpdateNavigationStyle(InputUser user)
		{
			// Reading Value throws if the user has no control scheme, and a scheme name other than
			// the two constants throws in GetNavigationStyleFromName.
			var navigationStyle = GetNavigationStyleFromName(user.controlScheme.Value.name);
			SetNavigationStyle(navigationStyle);
		}

		/// <summary>
		/// Pointer style shows and unlocks the pointer. Buttons style hides it but leaves its lock
		/// state as it was. In both cases the style is forwarded to NonVrInput.
		/// </summary>
		private void SetNavigationStyle(NavigationStyle navigationStyle)
		{
			if (navigationStyle == NavigationStyle.Pointer)
			{
				PointerController.Visible = true;
				PointerController.Locked  = false;
			}

			if (navigationStyle == NavigationStyle.Buttons)
			{
				PointerController.Visible = false;
			}

			Log($"Updating navigation style to: {navigationStyle} (ControlSchemeChanged)");

			Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.UpdateNavigationStyle(navigationStyle);
		}

		private NavigationStyle GetNavigationStyleFromName(string name)
		{
			// Matching is exact and case-sensitive, unlike the comparison in OnUiStateChanged.
			switch (name)
			{
				case ControlSchemeNameKeyboardMouse: return NavigationStyle.Pointer;
				case ControlSchemeNameGamepad:       return NavigationStyle.Buttons;
			}

			throw new Exception("Invalid NavigationStyle name: " + name);
		}
		
		/// <summary>
		/// Only the first InputUser is tracked. With no users, currentUser stays invalid, so
		/// controller detection and SetDeviceColor's user check fail until a later enable.
		/// </summary>
		void InitializeUserControlScheme()
		{
			var users = InputUser.all;
			if (users.Count <= 0)
			{
				return;
			}

			currentUser = users[0];
			UpdateCurrentControllerType();
			UpdateNavigationStyle(currentUser);
		}

		#endregion

		#region Action asset setup

		private void InitActions()
		{
			// Each FindAction call with true throws when the name is missing. The catch logs it
			// and stops, so every field after the missing action stays null and isInitialized
			// stays false.
			try
			{
				commonGameplayActionMap        = FindMap(UnityActionMapName.Gameplay_Common);
				enableHoldLookFromAvatarAction = commonGameplayActionMap.FindAction("LookFromAvatarHold", true);
				enableToggleLookFromAvatarAction =
					commonGameplayActionMap.FindAction("LookFromAvatarToggle", true);

				commonSubmitAction    = commonGameplayActionMap.FindAction("CommonSubmit", true);
				commonCancelAction    = commonGameplayActionMap.FindAction("CommonCancel", true);
				cardsNextCardHand     = commonGameplayActionMap.FindAction("NextCardHand", true);
				cardsPreviousCardHand = commonGameplayActionMap.FindAction("PreviousCardHand", true);
				moveTileHoverAction   = commonGameplayActionMap.FindAction("MoveTileHover", true);
				switchDrawModeAction  = commonGameplayActionMap.FindAction("SwitchDrawMode", true);
				skipTutorialAction    = commonGameplayActionMap.FindAction("SkipTutorial", true);

				// FocusCamera.
				focusCameraActionMap             = FindMap(UnityActionMapName.FocusCamera);
				moveFocusCameraAction            = focusCameraActionMap.FindAction("Move", true);
				moveFocusCameraMouseAction       = focusCameraActionMap.FindAction("MouseMove", true);
				enableMoveFocusCameraMouseAction = focusCameraActionMap.FindAction("EnableMouseMove", true);
				rotateFocusCameraAction          = focusCameraActionMap.FindAction("Rotate", true);
				rotateFocusCameraMouseAction     = focusCameraActionMap.FindAction("RotateMouse", true);
				enableRotateFocusCameraMouseAction =
					focusCameraActionMap.FindAction("EnableRotateMouse", true);
				distanceAction        = focusCameraActionMap.FindAction("Distance", true);
				upDownAction          = focusCameraActionMap.FindAction("UpDown", true);
				nextTargetAction      = focusCameraActionMap.FindAction("NextTarget", true);
				previousTargetAction  = focusCameraActionMap.FindAction("PreviousTarget", true);
				refocusTargetAction   = focusCameraActionMap.FindAction("RefocusTarget", true);
				switchBehaviourAction = focusCameraActionMap.FindAction("SwitchBehaviour", true);
				slowDownInputAction   = focusCameraActionMap.FindAction("SlowDownInput", true);
				heroSlot1Action       = focusCameraActionMap.FindAction("HeroSlot1", true);
				heroSlot2Action       = focusCameraActionMap.FindAction("HeroSlot2", true);
				heroSlot3Action       = focusCameraActionMap.FindAction("HeroSlot3", true);
				heroSlot4Action       = focusCameraActionMap.FindAction("HeroSlot4", true);

				// FixedCamera.
				fixedCameraActionMap     = FindMap(UnityActionMapName.FixedCamera);
				lookFixedCameraAction    = fixedCameraActionMap.FindAction("Look", true);
				
				
				// GameplayInteraction.
				interactionsActionMap = FindMap(UnityActionMapName.Interactions);
				boardInteractionsSwitchToPartyViewAction =
					interactionsActionMap.FindAction("SwitchToPartyView", true);
				boardInteractionsSwitchToCardsViewAction =
					interactionsActionMap.FindAction("SwitchToCardsView", true);
				boardInteractionsSwitchToNPCViewAction =
					interactionsActionMap.FindAction("SwitchToNPCView", true);
				submitInteractionAction        = interactionsActionMap.FindAction("SubmitInteraction", true);
				cancelInteractionAction        = interactionsActionMap.FindAction("CancelInteraction", true);
				cameraOrTileHighlightContextSwitchAction =
					interactionsActionMap.FindAction("CameraOrTileHighlightContextSwitch", true);

				skipTurnAction = interactionsActionMap.FindAction("SkipTurn", true);
				drawAction     = interactionsActionMap.FindAction("Draw", true);
				pingAction     = interactionsActionMap.FindAction("Ping", true);

				// Pointer.
				pointerActionMap  = FindMap(UnityActionMapName.Pointer);
				pointerMoveAction = pointerActionMap.FindAction("Move", true);
				pointerInteractAction = pointerActionMap.FindAction("Interact", true);
				pointerGrabAction     = pointerActionMap.FindAction("Grab", true);

				// Menu.
				menuActionMap       = FindMap(UnityActionMapName.Menu);
				navigateAction      = menuActionMap.FindAction("Navigate", true);
				submitAction        = menuActionMap.FindAction("Submit", true);
				cancelAction        = menuActionMap.FindAction("Cancel", true);
				infoAction          = menuActionMap.FindAction("Info", true);
				viewStatusesAction  = menuActionMap.FindAction("ViewStatuses", true);
				changeTabAction     = menuActionMap.FindAction("ChangeTab", true);
				changeSelectionAction = menuActionMap.FindAction("ChangeSelection", true);
				scrollAction        = menuActionMap.FindAction("Scroll", true);

				// Development actions.
				debugActionMap = FindMap(UnityActionMapName.Development);
				// The development map starts disabled here, and context switches keep it disabled
				// because no context adds it.
				debugActionMap.Disable();
				leftShiftAction                      = debugActionMap.FindAction("Left Shift", true);
				leftAltAction                        = debugActionMap.FindAction("Left Alt", true);
				leftControlAction                    = debugActionMap.FindAction("Left Control", true);
				testCameraAnimationFixedFocusAction  = debugActionMap.FindAction("TestCameraAnimation_FixedFocus", true);
				testCameraAnimationEntranceAction    = debugActionMap.FindAction("TestCameraAnimation_Entrance", true);
				testCameraAnimationCustomSceneAction = debugActionMap.FindAction("TestCameraAnimation_CustomScene", true);
				testCameraExternalAnimationAction    = debugActionMap.FindAction("TestCameraAnimation_External", true);
				hostMigrationIfMasterClientAction    = debugActionMap.FindAction("HostMigrationIfMasterClient", true);
				disconnectLocalPlayerAction          = debugActionMap.FindAction("DisconnectLocalPlayer", true);
				toggleGameConsoleAction              = debugActionMap.FindAction("ToggleGameConsole", true);

				// Cards.
				cardsHandMap  = FindMap(UnityActionMapName.Gameplay_Cards);
				cardsCancelAction = cardsHandMap.FindAction("CardsCancel", true);
				cardsMouseCancelAction = cardsHandMap.FindAction("CardsMouseCancel", true);
				cardsSubmitAction = cardsHandMap.FindAction("CardsSubmit", true);
				cardsNavigateAction = cardsHandMap.FindAction("CardsNavigate", true);
				cardsMoveAction = cardsHandMap.FindAction("CardsMove", true);
				trashCardAction = cardsHandMap.FindAction("CardsTrashing", true);
				cardsTrade = cardsHandMap.FindAction("CardsTrade", true);
				// Roll Die.
				rollDieMap = FindMap(UnityActionMapName.Gameplay_RollDie);
				rollDieAction = rollDieMap.FindAction("RollDie", true);
				cancelDieRollAction = rollDieMap.FindAction("CancelDieRoll", true);
				// Gameplay Party UI
				gameplayPartyUIMap = FindMap(UnityActionMapName.Gameplay_PartyUI);
				// These three lookups pass no throw flag, so a missing name gives a null field
				// instead of stopping initialization.
				partyUINavigateAction = gameplayPartyUIMap.FindAction("Navigate");
				partyUISubmitAction = gameplayPartyUIMap.FindAction("Submit");
				partyUICancelAction = gameplayPartyUIMap.FindAction("Cancel");

				// Common actions.
				commonActionMap  = FindMap(UnityActionMapName.Common);
				pushToTalkAction = commonActionMap.FindAction("PushToTalk", true);
				pauseAction      = commonActionMap.FindAction("Pause", true);

				isInitialized = true;
			}
			catch (Exception e)
			{
				Debug.LogError("Could not initialize input actions: " + e.Message);
			}
		}

		/// <summary>
		/// Looks up an action named exactly like the enum value and gives null when it is missing.
		/// It also registers the map through FindMap, which adds the map to context switching.
		/// </summary>
		InputAction FindAction(
			InputActionType  actionType,
			UnityActionMapName mapName)
		{
			return FindAction(actionType, FindMap(mapName));
		}

		InputAction FindAction(
			InputActionType  actionType,
			InputActionMap map)
		{
			return map.FindAction(actionType.ToString(), throwIfNotFound: false);
		}

		/// <summary>
		/// Every map looked up here joins actionMaps, and the HashSet merges repeated lookups of
		/// the same map.
		/// </summary>
		InputActionMap FindMap(UnityActionMapName mapName)
		{
			InputActionMap actionMap = actionAsset.FindActionMap(mapName.ToString(), throwIfNotFound: false);
			actionMaps.Add(actionMap);
			return actionMap;
		}

		#endregion
		
		#region Gamepad functionality

		/// <summary>
		/// An invalid user only logs an error and does not stop the call. The light bar changes on
		/// any platform except NonVrPlayStation5, and only when the current gamepad is a
		/// DualShockGamepad, which includes DualSense pads because they derive from it.
		/// </summary>
		public void SetDeviceColor(Color color)
		{
			if (!currentUser.valid)
			{
				LogError("[SetDeviceColor] - Current user is invalid!");
			}

			if (MotherbrainGlobalVars.SelectedPlatform != MotherbrainPlatform.NonVrPlayStation5)
			{
				if (Gamepad.current is DualShockGamepad dualShock)
				{
					dualShock.SetLightBarColor(color);
				}
			}
		}

		public void ResetDeviceColor()
		{
			switch (MotherbrainGlobalVars.SelectedPlatform)
			{
				default:
					break;
			}
		}

		#endregion

		#region Debug

		void Log(string text)
		{
		}

		/// <summary>
		/// Uses the runtime type name as the tag, so a subclass would report its own name.
		/// </summary>
		void LogError(string text)
		{
			RG.LogError(GetType().Name, text);
		}

		#endregion
	}
}
