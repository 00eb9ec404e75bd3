/*
 * Sets up and drives the onboarding once the local player's piece spawns. Setup builds a
 * platform-specific tutorial GUI, records the onboarding script into a flat node list and groups
 * it into States. It then creates two OnboardingFSMs over the same State objects: the main one,
 * and one that takes over while the player's piece is downed or dead. Setup also locks the camera,
 * clears the player's inventory, locks the level exit, disables card trashing and subscribes
 * OnTick, which ticks at most one machine per frame. Destroy undoes these locks and subscriptions.
 */
using Boardgame.Onboarding;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;
using Fidelity.Singleton;
using System;
using System.Collections.Generic;
using System.Linq;
using Onboarding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Boardgame;
using Boardgame.NonVR;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Prototyping;

namespace Onboarding {
	public class OnboardingManager {
		private Boardgame.GameContext gameContext;
		private OnboardingFSM fsm;
		/// <summary>
		/// Uses the main machine's State objects and config but has its own GUI controller; it runs
		/// only while pieceIsDead is true.
		/// </summary>
		private OnboardingFSM pieceDiedFsm;
		private ITutorialGUIController tutorialGUIController;
		private SkipOnboardingController skipOnboardingController;
		private OBS_EntryPoint onboardingEntryPoint;
		private OnboardingCompositeImageAsset imageAssets;

		private bool setupDone;
		private Boardgame.BoardEntities.Piece playerPiece;
		/// <summary>
		/// Selects which machine OnTick drives; only SwapActiveStateMachines changes it.
		/// </summary>
		private bool pieceIsDead;

		public OnboardingManager(Boardgame.GameContext gameContext) {
			this.gameContext = gameContext;
			setupDone = false;

			// Setup waits for this event because it reads the player's active piece; Destroy
			// unsubscribes it.
			PieceAndTurnController.OnMyPieceSpawned += Setup;
		}

		private void Setup() {
			if (MotherbrainGlobalVars.isRunningBrainTests) {
				return;
			}

			// setupDone turns repeat spawn events into no-ops once setup has finished.
			if (setupDone) return;

			// Find objects
			onboardingEntryPoint = GameObject.FindObjectOfType<OBS_EntryPoint>();
			imageAssets = gameContext.prefabRegistry.onboardingImages;

			// Create tutorial gui object
			ITutorialGUIController pieceDiedTutorialGUI = null;
			SkipOnboardingView skipOnboardingView = null;
			var isNonVRSetup = false;
			// Non-VR gets two desktop controllers over the same view, goal display and highlight
			// tile; VR instead instantiates two separate text boxes, the second named
			// pieceDiedTextbox.
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
				var desktopTutorialView = gameContext.nonVr.globalCanvas.gameObject.GetComponentInChildren<DesktopTutorialView>(true);
				var desktopCurrentGoal = desktopTutorialView.GetComponentInChildren<DesktopTutorialCurrentGoalDisplay>(true);
				var highlightTile = GameObject.Instantiate(gameContext.nonVr.prefabRegistry.tutorialHighlightTile, Boardgame.PrefabRegistries.PrefabRegistry.Instance.DefaultSpawnHolder).AddComponent<DesktopTutorialHighlightTile>();
				skipOnboardingView = desktopTutorialView.gameObject.GetComponentInChildren<SkipOnboardingView>(true);
				desktopTutorialView.Init();
				tutorialGUIController = new DesktopTutorialGUIController(desktopTutorialView, desktopCurrentGoal, highlightTile, gameContext);
				pieceDiedTutorialGUI = new DesktopTutorialGUIController(desktopTutorialView, desktopCurrentGoal, highlightTile, gameContext);
				isNonVRSetup = true;
				SingleInstanceBehavior<NonVrInput>.Instance.SetWhetherNavigationStyleCanChange(false);
			}

			if (!isNonVRSetup) {
				var vrTutorialGUIController = GameObject.Instantiate(CommonRegistry.Instance.TutorialTextBox, Boardgame.PrefabRegistries.PrefabRegistry.Instance.DefaultSpawnHolder).AddComponent<TutorialTextBox>();
				vrTutorialGUIController.SetGameContext(this.gameContext);
				vrTutorialGUIController.SetGroundedTextboxScale(onboardingEntryPoint.config.groundedTextboxScale);

				vrTutorialGUIController.CloseTextBox();
				tutorialGUIController = vrTutorialGUIController;

				var pieceDiedGUIController = GameObject.Instantiate(CommonRegistry.Instance.TutorialTextBox, Boardgame.PrefabRegistries.PrefabRegistry.Instance.DefaultSpawnHolder);
				pieceDiedGUIController.name = "pieceDiedTextbox";
				var pieceDiedTextBox = pieceDiedGUIController.AddComponent<TutorialTextBox>();
				pieceDiedTextBox.SetGameContext(this.gameContext);
				pieceDiedTextBox.SetGroundedTextboxScale(onboardingEntryPoint.config.groundedTextboxScale);

				pieceDiedTextBox.CloseTextBox();
				pieceDiedTutorialGUI = pieceDiedTextBox;
				skipOnboardingView = onboardingEntryPoint.skipOnboardingViewForVR;
			}

			tutorialGUIController.ResetSkipAnimation();
			skipOnboardingController = new SkipOnboardingController(skipOnboardingView, gameContext);

			// OnboardingData.ConstructData runs between the start and stop calls, and
			// StopRecording returns the recorded nodes as one flat array.
			ObBackend.StartRecording();

			// Manually Construct State Machine
			OnboardingData.ConstructData();

			// Stop recording
			var outputNodes = ObBackend.StopRecording();

			Onboarding.States.State currentState = null;
			List<Onboarding.States.State> states = new List<Onboarding.States.State>();
			var currentNodes = new List<Onboarding.States.OnboardingStateNode>();
			// Each State starts a group, and every following non-State node joins it until the
			// next State. Example: [State A, n1, n2, State B, n3] gives A.nodes = [n1, n2] and
			// B.nodes = [n3]. Nodes before the first State stay in the list and end up ahead of
			// that State's own nodes.
			for (var i = 0; i < outputNodes.Length; i++) {
				if (outputNodes[i] is Onboarding.States.State) {
					// Add old node
					if (currentState != null) {
						currentState.nodes = currentNodes.ToArray();
						currentNodes.Clear();
					}

					currentState = outputNodes[i] as Onboarding.States.State;
					states.Add(currentState);
				} else {
					currentNodes.Add(outputNodes[i]);
				}
			}

			// Closes the last group; at least one State must have been recorded, or currentState
			// is still null here.
			currentState.nodes = currentNodes.ToArray();

			fsm = new OnboardingFSM(onboardingEntryPoint.debug);
			fsm.gameContext = gameContext;
			// Shutting down the main machine tears down the whole manager, while shutting down the
			// piece-died machine hands control back.
			fsm.ShutdownCallback = Destroy;
			fsm.tutorialGUIController = tutorialGUIController;
			fsm.selectedTile = IntPoint2D.Invalid;
			fsm.defaultConfig = onboardingEntryPoint.config;
			fsm.states = states.ToArray();

			pieceDiedFsm = new OnboardingFSM(onboardingEntryPoint.debug);
			pieceDiedFsm.gameContext = gameContext;
			pieceDiedFsm.ShutdownCallback = () => {
				// Restore old fsm to be active
				this.SwapActiveStateMachines(StateMachineType.Onboarding);
			};
			pieceDiedFsm.tutorialGUIController = pieceDiedTutorialGUI;
			pieceDiedFsm.selectedTile = IntPoint2D.Invalid;
			pieceDiedFsm.defaultConfig = onboardingEntryPoint.config;
			// ToArray copies only the array, so both machines hold the same State instances and
			// share each State's node progress.
			pieceDiedFsm.states = states.ToArray();

			// Update inputs
			var currentInput = MotherbrainGlobalVars.connectedInputController;
			// Non-VR always uses the NonVR image set, whatever controller is connected.
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
				currentInput = InputControllerType.NonVR;
			}

			var imageLookup = imageAssets.CreateLookupTable(currentInput);
			fsm.UpdateSpriteMap(imageLookup, false);
			pieceDiedFsm.UpdateSpriteMap(imageLookup, false);

			// Only the main machine is validated because both machines hold the same states. With
			// the SkipOnboardingValidation config flag set, errors are logged and setup continues;
			// otherwise setup throws before the inventory, camera and exit are touched.
			if (!fsm.Validate(out var err)) {
				if (AlmeTo.Config.Bool("SkipOnboardingValidation")) {
					Debug.LogError("<color=red>** WARNING - Onboarding validation failed!! **</color>\n" + err);
				} else {
					throw new System.Exception(err); 
				}
			}
			
			// Clear inventory of current player
			playerPiece = this.gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
			playerPiece.ClearInventory();
			CameraMoveAndScaleControl.instance.LockRotation(true);
			CameraMoveAndScaleControl.instance.LockScaling(true);
			CameraMoveAndScaleControl.instance.LockMovement(true);

			// Set exit as locked
			var firstPieceEnumerable = this.gameContext.pieceAndTurnController.FindFirstPiece(
				(arg) => arg.HasPieceType(DataKeys.PieceType.LevelExit),
				PieceAndTurnController.SearchPiece.All);
			if (!firstPieceEnumerable.HasEffectState(DataKeys.EffectStateType.Locked)) {
				firstPieceEnumerable.EnableEffectState(DataKeys.EffectStateType.Locked);
			}

			// Remove turn indicator list
			var turnIndicatorView = this.gameContext.pieceAndTurnController
				.GetActivePieceForPlayer(PlayerHub.MyPlayerID).GameObject.GetComponentInChildren<TurnIndicatorBeamView>(true);
			if (turnIndicatorView != null) {
				turnIndicatorView.HideAndDeactivate();
			}

			gameContext.cardHandController.SetEnableTrashingCards(false);

			// Start FSM
			MotherbrainGlobalVars.TutorialPlayDebAnimation = MotherbrainGlobalVars.HasAutoStartTutorial;
			MotherbrainGlobalVars.HasAutoStartTutorial = false;

			// setupDone and the tick subscription come before GoToState, so the first state's
			// Enter runs with setup already marked complete.
			setupDone = true;
			RG.OnTickListener += OnTick;
			fsm.GoToState(onboardingEntryPoint.firstStateName);
		}

		/// <summary>
		/// Called directly or through the main machine's ShutdownCallback; the guard in fsm.Destroy
		/// ends the mutual calls after one round trip.
		/// </summary>
		public void Destroy() {
			CameraMoveAndScaleControl.instance.LockRotation(false);
			CameraMoveAndScaleControl.instance.LockScaling(false);
			CameraMoveAndScaleControl.instance.LockMovement(false);

			this.tutorialGUIController.DestroyOnboarding();
			fsm?.Destroy();

			RG.OnTickListener -= OnTick;
			PieceAndTurnController.OnMyPieceSpawned -= Setup;
			gameContext.cardHandController.SetEnableTrashingCards(true);

			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
				// Re-enable nav change button (desktop tutorial disabled it)
				SingleInstanceBehavior<NonVrInput>.Instance.SetWhetherNavigationStyleCanChange(true);
				gameContext.nonVr.characterControlSystem.SetWhetherPiecePickupAllowed(true);
			}
		}

		private void OnTick() {
			// Check single pause state
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
				var isPaused = Boardgame.NonVR.Ui.GlobalCanvasSystem.CurrentState == Boardgame.NonVR.Ui.NonVrCanvasState.Pause;
				fsm.PauseAudio(isPaused);

				if (isPaused) {
					return;
				}
			}

			// Check piece isn't dead
			CheckPieceDiedAndProcess();

			// Only one machine ticks per frame, and skip-onboarding input is handled only while
			// the main machine runs.
			if (pieceIsDead) {
				pieceDiedFsm.Tick(Time.deltaTime);
				
				// Update textbox animations
				pieceDiedFsm.tutorialGUIController.Tick();
			} else {
				// Update fsm
				fsm.Tick(Time.deltaTime);

				// Update textbox animations
				fsm.tutorialGUIController.Tick();

				// Handle skip onboarding
				skipOnboardingController.Tick();
			}
		}

		/// <summary>
		/// Swaps only on the change from alive to downed or dead; swapping back happens through the
		/// piece-died machine's ShutdownCallback, not here.
		/// </summary>
		private void CheckPieceDiedAndProcess() {
			if (playerPiece == null) {
				return;
			}

			var isDead = playerPiece.IsDowned() || playerPiece.IsDead();
			if (isDead != pieceIsDead && isDead) {
				SwapActiveStateMachines(StateMachineType.PieceIsDead);
			}
		}

		/// <summary>
		/// Suspending the main machine hides its text box. The piece-died machine's overrides are
		/// cleared before it enters 'pieceDied', which also clears the shared card-drop filter.
		/// When swapping back, resuming the main machine restores its card filter.
		/// </summary>
		private void SwapActiveStateMachines(StateMachineType stateMachineToUse) {
			this.pieceIsDead = stateMachineToUse == StateMachineType.PieceIsDead;
			fsm.SuspendExecution(this.pieceIsDead);

			if (this.pieceIsDead) {
				this.pieceDiedFsm.OverrideCard = null;
				this.pieceDiedFsm.OverrideMove = null;
				this.pieceDiedFsm.GoToState("pieceDied");
			} else {
				// Debug state of each fsm
				fsm.Debug();
			}
		}

		/// <summary>
		/// Returns the main machine's current state name, even while the piece-died machine is
		/// active.
		/// </summary>
		public string GetFsmState() {
			return this.fsm.states[this.fsm.currentState].Name;
		}

		private enum StateMachineType {
			Onboarding = 0,
			PieceIsDead = 1
		}
	}
}
