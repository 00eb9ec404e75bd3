/*
 * Runs one onboarding state machine: states holds the State list, currentState indexes the active
 * one, and GoToState enters a state by name for the platform fixed at construction. Tick advances
 * an optional Goal, then an optional text-box updater, then the active state. The OverrideMove and
 * OverrideCard properties install this machine's filters into the active piece's movement
 * controller and the card hand controller, and clearing them removes or resets those filters.
 * Voice lines play through MasterAudio on the GUI controller's audio transform, and
 * currentAudioKey tracks the last one started. The creator must assign gameContext, states and
 * tutorialGUIController before calling GoToState or Tick.
 */
using Fidelity.Singleton;
using System;
using System.Collections.Generic;
using Boardgame.Cards;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame.Onboarding;
using System.Linq;
using Onboarding;
using UnityEngine;

namespace Onboarding {
	public class OnboardingFSM {
		/// <summary>
		/// Chosen once in the constructor from the global non-VR flag; GoToState only finds states
		/// that support it.
		/// </summary>
		private Onboarding.States.Platform currentPlatform;
		public Boardgame.GameContext gameContext;
		public Action ShutdownCallback;
		public IntPoint2D selectedTile;
		public Onboarding.States.Text updateTextBoxPositionTick;
		public Onboarding.States.State[] states;
		public int currentState;
		public ITutorialGUIController tutorialGUIController;
		public OnboardingConfig defaultConfig;
		private String currentAudioKey;
		public Onboarding.States.Goal currentGoal;
		private Onboarding.States.NonVrAllowPickupPiece nonVrAllowPickupPiece;
		private Onboarding.States.OverrideMovePiece overrideMovePiece;
		private Onboarding.States.OverrideUseCard overrideUseCard;
		private OBS_Debug debug;
		/// <summary>
		/// Cached once so that AddMoveFilter and RemoveMoveFilter are always handed this same
		/// delegate instance.
		/// </summary>
		private Func<Boardgame.BoardEntities.Piece, IntPoint2D, bool> moveFilterDelegate;

		private Dictionary<OnboardingImageAsset.ImageId, Sprite> spriteMap;

		/// <summary>
		/// Replaces the whole lookup; the manager hands both of its machines the same dictionary.
		/// </summary>
		public void UpdateSpriteMap(Dictionary<OnboardingImageAsset.ImageId, Sprite> newSpriteMap, bool redraw = false) {
			spriteMap = newSpriteMap;
		}

		/// <summary>
		/// None maps to no sprite, while any other id missing from the map throws, so
		/// UpdateSpriteMap must run first.
		/// </summary>
		public Sprite GetSprite(OnboardingImageAsset.ImageId imageId) {
			if (imageId == OnboardingImageAsset.ImageId.None) {
				return null;
			}

			if (spriteMap.TryGetValue(imageId, out var response)) {
				return response;
			}

			throw new Exception("Unmapped sprite: " + imageId);
		}

		/// <summary>
		/// While true, Tick returns at once; only SuspendExecution sets it.
		/// </summary>
		public bool IsSuspended {
			get; private set;
		}
		/// <summary>
		/// True from OverrideChestCard until the current piece's inventory next changes.
		/// </summary>
		public bool IsWaitingForCard {
			get; private set;
		}

		private bool isDestroyed = false;
		private bool isPaused = false;
		private bool hasPausedAudio = false;


		public OnboardingFSM(OBS_Debug debug) {
			this.debug = debug;
			this.moveFilterDelegate = MoveFilter;

			currentPlatform = MotherbrainGlobalVars.IsRunningOnNonVRPlatform ? Onboarding.States.Platform.NonVR : Onboarding.States.Platform.VR;
		}

		/// <summary>
		/// The goal ticks first, so a goal whose success calls GoToState switches the state before
		/// the state is ticked in the same call.
		/// </summary>
		public void Tick(float deltaTime) {
			if (IsSuspended) return;

			// Tick goal
			currentGoal?.Tick(this, deltaTime);

			// Clear goal if done
			if (currentGoal != null && currentGoal.IsDone()) {
				currentGoal = null;
			}

			// Update textbox positions
			if (updateTextBoxPositionTick != null) {
				updateTextBoxPositionTick.Tick(this, deltaTime);
			}

			// Tick onboarding node
			states[currentState].Tick(this, deltaTime);
		}

		public void SuspendExecution(bool suspend) {
			// Hide all tutorial gui stuff
			IsSuspended = suspend;
			tutorialGUIController.TempSuspendTextbox(suspend);
			// Reassigning the card override reinstalls UseCardFilter, which a null OverrideCard on
			// either machine clears on the shared card hand controller. Reassigning the move
			// override keeps an installed filter as it is, but drops the override if no active
			// player piece is found.
			if (!suspend) {
				OverrideCard = overrideUseCard;
				OverrideMove = overrideMovePiece;
			}
		}

		/// <summary>
		/// Throws when no state of that name supports the current platform. The goal check runs
		/// before Enter, so a goal set by the new state's first node is not discarded.
		/// </summary>
		public void GoToState(String name) {
			int index = GetState(name, currentPlatform);
			if (index == -1) {
				throw new Exception("Could not find state with name " + name + " for platform: " + currentPlatform);
			}

			// Destroy goal if new state does not allow for survival of goal
			if (currentGoal != null && !currentGoal.SurviveStateChange(name)) {
				currentGoal = null;
			}

			currentState = index;
			states[currentState].Enter(this);
		}


		/// <summary>
		/// Returns the first index whose name matches and whose platform check passes, or -1;
		/// states declared ANY match every query. Example: 'intro' as VR at 3 and as NonVR at 4
		/// gives 4 for a NonVR query.
		/// </summary>
		public int GetState(String name, Onboarding.States.Platform platform) {
			for (var i = 0; i < states.Length; i++) {
				Onboarding.States.State state = states[i];
				if (state.Name == name && state.SupportsPlatform(platform)) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// An empty name is accepted without any lookup.
		/// </summary>
		public bool HasStateName(String name, Onboarding.States.Platform forPlatform) {
			return name == "" || GetState(name, forPlatform) > -1;
		}

		/// <summary>
		/// The card step is skipped only when no chest card is pending and the current piece holds
		/// no playable card.
		/// </summary>
		public bool ShouldSkipCardState() {
			return !IsWaitingForCard && !this.gameContext.pieceAndTurnController.CurrentPiece.inventory.HasAnyPlayableCards();
		}

		/// <summary>
		/// Builds a multi-line summary of the state, goal, selected tile and move override, and
		/// also stores it on the debug component; State calls this after every node change.
		/// </summary>
		public string Debug() {
			var output = "";
			var state = states[currentState];
			output += state?.Debug() ?? "No state\n";
			var goal = currentGoal;
			output += "Current Goal: " + (goal?.Debug() ?? "No goal\n");
			output += String.Format("Selected Tile: <x: {0}, y: {1}>\n", selectedTile.x, selectedTile.y);
			output += "Override Move: " + (OverrideMove?.Debug() ?? "No move override\n");

			debug.debug = output;

			return output;
		}

		/// <summary>
		/// The setter forwards isAllowed to the character control system only on non-VR; on VR the
		/// value is just stored.
		/// </summary>
		public Onboarding.States.NonVrAllowPickupPiece NonVrAllowPickupPiece {
			get => nonVrAllowPickupPiece;
			set {
				nonVrAllowPickupPiece = value;

				if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
					gameContext.nonVr.characterControlSystem.SetWhetherPiecePickupAllowed(nonVrAllowPickupPiece.isAllowed);
				}
			}
		}

		/// <summary>
		/// The setter compares against whether an override existed before: going from null to A
		/// adds the filter, from A to B only swaps the stored override, and from B to null removes
		/// it. The field is cleared first, so if the local player has no active piece the override
		/// ends up null and no filter changes.
		/// </summary>
		public Onboarding.States.OverrideMovePiece OverrideMove {
			get => overrideMovePiece;
			set {
				// Always remove move filter
				bool moveFilterWasAdded = this.overrideMovePiece != null;
				this.overrideMovePiece = null;

				// Get current playable piece
				Boardgame.BoardEntities.Piece playerPiece = this.gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
				if (playerPiece == null) {
					return;
				}

				// Add or remove move filter depending on state
				var movementController = playerPiece.GameObject.GetComponent<Boardgame.BoardPiece.BaseGrabbableMiniature>();
				if (value == null && moveFilterWasAdded) {
					movementController.RemoveMoveFilter(this.moveFilterDelegate);
				} else if (value != null && !moveFilterWasAdded) {
					movementController.AddMoveFilter(this.moveFilterDelegate);
				}

				this.overrideMovePiece = value;
			}
		}

		/// <summary>
		/// Any non-null value installs UseCardFilter on the card hand controller and null removes
		/// it; both machines reach the same controller through gameContext.
		/// </summary>
		public Onboarding.States.OverrideUseCard OverrideCard {
			get => overrideUseCard;
			set {
				this.overrideUseCard = value;

				if (overrideUseCard == null) {
					this.gameContext.cardHandController.SetOnboardingDropCardFilter(null);
				} else {
					this.gameContext.cardHandController.SetOnboardingDropCardFilter(UseCardFilter);
				}
			}
		}

		/// <summary>
		/// With no override left, the filter removes itself from the card hand controller and
		/// rejects the drop; otherwise the override decides.
		/// </summary>
		private bool UseCardFilter(GrabbableActionableCardBase.DropCardInfo info) {
			if (overrideUseCard == null) {
				OverrideCard = null;
				return false;
			}

			return OverrideCard.ValidateUseCard(this, info);
		}

		/// <summary>
		/// Without an override the move is refused; otherwise the override validates the piece and
		/// the target tile.
		/// </summary>
		private bool MoveFilter(Boardgame.BoardEntities.Piece piece, IntPoint2D tile) {
			if (overrideMovePiece == null) {
				OverrideMove = null;
				return false;
			}

			return OverrideMove.ValidateMove(this, piece, tile);
		}

		/// <summary>
		/// Installs a one-shot chest callback: the next chest interaction appends a sequence node
		/// that requests adding the given ability card to the piece id the callback receives, and
		/// the callback then clears itself.
		/// </summary>
		public void OverrideChestCard(DataKeys.AbilityKey abilityKey, bool isReplenishable) {
			Boardgame.Interactable.ChestOverrideCallback = (pieceId, seq) => {
				seq.AddSequence(new LambdaSequenceNode(() => {
					this.gameContext.serializableEventQueue.SendEventRequest(Boardgame.SerializableEvents.SerializableEvent.CreateAddCardToPiece(
						abilityKey,
						pieceId,
						isReplenishable,
						MotherTracker.Context.Chest));
				}));
				Boardgame.Interactable.ChestOverrideCallback = null;
			};
			// IsWaitingForCard stays true, and ShouldSkipCardState stays false, until the current
			// piece's inventory changes.
			IsWaitingForCard = true;
			Boardgame.BoardEntities.Piece.OnInventoryChanged += OnPieceRecieveCard;
		}

		/// <summary>
		/// Inventory changes of other pieces are ignored; the handler unsubscribes on the first
		/// change for the current piece.
		/// </summary>
		private void OnPieceRecieveCard(int pieceId) {
			if (pieceId == gameContext.pieceAndTurnController.CurrentPieceId) {
				IsWaitingForCard = false;
				Boardgame.BoardEntities.Piece.OnInventoryChanged -= OnPieceRecieveCard;
			}
		}

		/// <summary>
		/// Each State returns its error text, and the texts are concatenated; success means every
		/// state returned an empty string.
		/// </summary>
		public bool Validate(out string err) {
			err = "";

			// Validate states
			foreach (Onboarding.States.State state in states) {
				err += state.Validate(this);
			}

			return String.IsNullOrEmpty(err);
		}

		/// <summary>
		/// A null or empty target is rejected here, so HasStateName's empty-name rule never
		/// applies.
		/// </summary>
		public bool ValidateState(string stateName, string fromState, Onboarding.States.Platform platform, ref string errorDescr) {
			// Check that the from state isn't empty
			if (String.IsNullOrEmpty(stateName)) {
				errorDescr += "No state to go to";
				return false;
			};

			// Check that target state exists
			if (platform == States.Platform.ANY) {
				bool hasVr = HasStateName(stateName, States.Platform.VR);
				bool hasNonVr = HasStateName(stateName, States.Platform.NonVR);

				if (hasVr != hasNonVr) {
					errorDescr += $"State name {stateName} from platform 'ANY' has VR state: {hasVr}, has non-VR state: {hasNonVr}\n";
					return false;
				}

				if (hasVr && hasNonVr) {
					return true;
				}
			}

			if (!HasStateName(stateName, platform)) {
				errorDescr += $"Invalid state name " + stateName + " on '" + fromState + "'\n";
				return false;
			}

			return true;
		}

		// Called when everything should be destroyed
		public void Destroy() {
			if (isDestroyed) {
				return;
			}
			isDestroyed = true;

			Boardgame.Interactable.ChestOverrideCallback = null;
			Boardgame.SerializableEventQueue.GetInstance().PauseExecution = false;
			this.ShutdownCallback?.Invoke();
			this.ShutdownCallback = null;

			OverrideCard = null;
			OverrideMove = null;
		}

		public void StopSpeakingAndRestoreInput() {
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
				// We need to re-enable inputs if they were disabled for speaking (to prevent talking while using platforms to move camera)
				if (SingleInstanceBehavior<Boardgame.NonVR.NonVrInput>.Instance.CurrentInputContext == Boardgame.NonVR.GameInputContextType.Gameplay_OnlyCommon) {
					SingleInstanceBehavior<Boardgame.NonVR.NonVrInput>.Instance.RestorePreviousGameplayContext();
				}
			}

			StopSpeaking();
		}

		/// <summary>
		/// Stops every sound on the GUI audio transform, not only the tracked voice key, and then
		/// forgets the key.
		/// </summary>
		public void StopSpeaking() {
			DarkTonic.MasterAudio.MasterAudio.StopAllSoundsOfTransform(tutorialGUIController.GetAudioTransform());
			this.currentAudioKey = null;
		}

		/// <summary>
		/// Goal.IsPersistentGoal returns true, so any current goal counts; the two overrides decide
		/// for themselves.
		/// </summary>
		public bool HasPersistentGoal() {
			if (currentGoal != null && currentGoal.IsPersistentGoal()) {
				return true;
			}

			if (OverrideMove != null && OverrideMove.IsPersistentGoal()) {
				return true;
			}

			if (OverrideCard != null && OverrideCard.IsPersistentGoal()) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// A blank key is ignored and leaves the previously tracked key in place.
		/// </summary>
		public void StartSpeaking(String audioKey) {
			if (string.IsNullOrWhiteSpace(audioKey)) {
				return;
			}

			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(audioKey, tutorialGUIController.GetAudioTransform());
			this.currentAudioKey = audioKey;
		}

		public bool IsSpeaking() {
			if (this.currentAudioKey == null){
				return false;
			}

			return DarkTonic.MasterAudio.MasterAudio.IsTransformPlayingSoundGroup(
				this.currentAudioKey, 
				tutorialGUIController.GetAudioTransform());
		}

		/// <summary>
		/// Returns the clip length in seconds of the first playing variation in the current key's
		/// group, or -1 when there is no key, no group or no playing variation.
		/// </summary>
		public float GetCurrentlyPlayingVoiceAudioLength() {
			if(currentAudioKey == null)
				return -1;

			var group = DarkTonic.MasterAudio.MasterAudio.GrabGroup(currentAudioKey, logIfMissing:true);

			if(group == null)
				return -1;

			var variation = group.groupVariations.Find((groupVariation)=> { return groupVariation.IsPlaying; });

			if(variation == null)
				return -1;

			return variation.VarAudio.clip.length;
		}

		/// <summary>
		/// Acts only when the pause state changes. Audio is paused only if a voice line is playing,
		/// and hasPausedAudio makes the later unpause resume only what this method paused; the
		/// manager calls this every tick on non-VR.
		/// </summary>
		public void PauseAudio(bool doPause) {
			if (doPause == this.isPaused) {
				return;
			}
			this.isPaused = doPause;

			if (doPause) {
				if (IsSpeaking()) {
					DarkTonic.MasterAudio.MasterAudio.PauseAllSoundsOfTransform(tutorialGUIController.GetAudioTransform());
					this.hasPausedAudio = true;
				}
			} else {
				if (hasPausedAudio) {
					DarkTonic.MasterAudio.MasterAudio.UnpauseAllSoundsOfTransform(tutorialGUIController.GetAudioTransform());
					this.hasPausedAudio = false;
				}
			}
		}
	}
}
