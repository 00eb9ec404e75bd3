using Boardgame;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR;
using Boardgame.NonVR.Cards;
using Boardgame.Sound;
using DataKeys;
using AlmeTo;
using Prototyping;
using UnityEngine;
using Stat = Boardgame.BoardEntities.Stats.Type;
using Fidelity.UnityMisc;
using Boardgame.Cards;

namespace Onboarding.States
{
	/// <summary>
	/// Goal steps. Enter caches what a goal watches or hooks input events, and Tick polls it each
	/// frame and calls OnSuccess or OnFail. The desktop move, zoom and rotate goals turn input into
	/// a running total, add input times deltaTime each Tick, clear the per-frame input, and detach
	/// their handlers in an OnSuccess override before calling the base. Several goals limit
	/// themselves to VR or to non-VR through StepSupportsPlatform.
	/// </summary>
	public class PickUpPieceGoal : Goal
	{
		private Grabbable playerGrabbable;

		///////////////////////////////////////////////
		// Goal methods
		public override void Enter(OnboardingFSM fsm)
		{
			var playerObject = fsm.gameContext.pieceAndTurnController.GetActivePieceForPlayer( PlayerHub.MyPlayerID ).GameObject;
			// Caches the Grabbable of the player's active piece, so Tick only polls IsGrabbing.
			playerGrabbable = Find.ComponentOnGameObject<Grabbable>( this, playerObject );
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			if( playerGrabbable.IsGrabbing )
			{
				// The reference is dropped before success is reported, so it is not kept after the
				// goal ends.
				playerGrabbable = null;
				OnSuccess( fsm );
			}
		}
		///////////////////////////////////////////////
	}

	public class HoldBothGripButtonsGoal : Goal
	{
		///////////////////////////////////////////////
		public override void Enter(OnboardingFSM fsm)
		{
			// Rotation is unlocked only while scaling is unlocked.
			if ( !CameraMoveAndScaleControl.instance.IsScalingLocked() )
			{
				CameraMoveAndScaleControl.instance.LockRotation( false );
			}
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			// Both grips must be held in the same frame. HoldSingleGripButtonsGoal below accepts
			// either one.
			if ( RG.GetButton( Button.LeftGrip, ButtonPhase.Holding ) && RG.GetButton( Button.RightGrip, ButtonPhase.Holding ) )
			{
				OnSuccess( fsm );
			}
		}
		///////////////////////////////////////////////

	}

	
	public class HoldSingleGripButtonsGoal : Goal
	{
		///////////////////////////////////////////////
		public override void Enter(OnboardingFSM fsm)
		{
			
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			if ( RG.GetButton( Button.LeftGrip, ButtonPhase.Holding ) || RG.GetButton( Button.RightGrip, ButtonPhase.Holding ) )
			{
				OnSuccess( fsm );
			}
		}
		///////////////////////////////////////////////
	}

	public class RotatePlayerTowardsCenterGoal : Goal
	{
		///////////////////////////////////////////////
		Transform myAvatar = null;

		public override void Enter(OnboardingFSM fsm)
		{
			myAvatar = fsm.gameContext.avatarController.GetAvatarRoot( PlayerHub.MyPlayerSlot );
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			float dir = myAvatar.rotation.eulerAngles.y;
			// eulerAngles.y is in the 0–360 range, so this accepts yaw within about 35° either
			// side of 0. For example, 340 passes and 90 does not.
			if ( dir < 35f || dir > 330f )
			{
				myAvatar = null;
				OnSuccess( fsm );
			}

			//NonVR
			if ( RG.VrMode == false )
			{
				//Assumes you can only spin about the y-axis
				if (RG.Input.GetButton( Button.A, ButtonPhase.Released))
				{
					// Sets only the yaw to 0 and keeps pitch and roll. The yaw check above then
					// passes on the next Tick.
					var euler = myAvatar.rotation.eulerAngles;
					euler.y = 0;
					myAvatar.rotation = Quaternion.Euler( euler );
				}
			}

		}

		public override bool StepSupportsPlatform( Platform p )
		{
			return p == Platform.VR;
		}
		///////////////////////////////////////////////
	}

	public class ShowCardHandGoal : Goal
	{
		///////////////////////////////////////////////
		public override void Enter(OnboardingFSM fsm)
		{
			
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			if ( fsm.gameContext.cardHandController.CardhandIsOpen() )
			{
				OnSuccess( fsm );
			}
		}
		///////////////////////////////////////////////

	}

	public class GrabCardGoal : Goal
	{
		GrabbableActionableCardBase actionCard;
		bool nonVrCardSelected;

		///////////////////////////////////////////////
		// Goal methods
		public override void Enter(OnboardingFSM fsm)
		{
			// With an action card in hand, success waits for it to be grabbed. Without one, on
			// non-VR, it waits for a card selection reported through the controller callback.
			var cardController = fsm.gameContext.cardHandController;
			if ( cardController.GetActionCard() != null )
			{
				actionCard = cardController.GetActionCard().GrabbableActionCard;
			}
			else if ( MotherbrainGlobalVars.IsRunningOnNonVRPlatform )
			{
				nonVrCardSelected = false;
				NonVRCardHandController nonVrCardController = (NonVRCardHandController)cardController;
				// Assigning with = replaces any callback already set. The lambda then clears
				// itself, so it fires only once.
				nonVrCardController.OnCardSelectedCallback = () =>
				{
					nonVrCardSelected = true;
					nonVrCardController.OnCardSelectedCallback = null;
				};
			}

		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			// Order matters: a skipped card state succeeds before the closed-hand check can fail
			// it, and a closed hand fails before any grab is checked.
			if( fsm.ShouldSkipCardState() )
			{
				OnSuccess( fsm );
			}
			else if ( IsCardHandClosed() )
			{
				OnFail( fsm );
			}
			else if ( actionCard == null )
			{
				if ( nonVrCardSelected )
				{
					OnSuccess( fsm );
				}
			}
			else if ( actionCard.IsGrabbing() )
			{
				OnSuccess( fsm );
			}
		}

		/// <summary>
		/// Always false in VR, so there GrabCardGoal never fails. On non-VR the hand counts as
		/// closed only with button navigation, outside the Gameplay_Cards input context, and before
		/// any card has been selected.
		/// </summary>
		private bool IsCardHandClosed()
		{
			bool closed = false;
			if ( MotherbrainGlobalVars.IsRunningOnNonVRPlatform )
			{
				bool usesButtonNavigation = NonVrInput.CurrentNavigationStyle == NavigationStyle.Buttons;
				GameInputContextType inputContext = Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.CurrentInputContext;
				closed = usesButtonNavigation && inputContext != GameInputContextType.Gameplay_Cards &&
				         !nonVrCardSelected;
			}

			return closed;
		}
		///////////////////////////////////////////////
	}

	public class GetKeyGoal : Goal
	{
		private List<Piece> pieces;
		///////////////////////////////////////////////
		// Goal methods
		public override void Enter(OnboardingFSM fsm)
		{
			// The list is fetched once on entry and rechecked every Tick. Success needs any piece
			// in it to carry the Key effect state.
			pieces = fsm.gameContext.pieceAndTurnController.GetPlayerPieces( PlayerHub.MyPlayerID );
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			if ( pieces.Any(p => p.HasEffectState( EffectStateType.Key )) )
			{
				OnSuccess( fsm );
			}
		}

		///////////////////////////////////////////////
	}
	
	public class AllEnemiesDeadGoal : Goal
	{
		private List<Piece> pieces;
		///////////////////////////////////////////////
		// Goal methods
		public override void Enter(OnboardingFSM fsm)
		{
			pieces = fsm.gameContext.pieceAndTurnController.GetPlayerPieces( PlayerHub.MyPlayerID );
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			// Succeeds once Team.Two has no pieces. Enemy-near-exit effects are refreshed before
			// success is reported.
			if ( fsm.gameContext.pieceAndTurnController.GetTeamPieces( Team.Two ).Count == 0 )
			{
				fsm.gameContext.pieceAndTurnController.UpdateEnemiesNearExitEffects();
				OnSuccess( fsm );
			}
		}

		///////////////////////////////////////////////

	}

	public class MoveDesktopGoal : Goal
    {
	    /// <summary>
	    /// Total of input magnitude times seconds needed. Holding the camera stick at magnitude 1
	    /// adds 1 per second, so it takes just over 8 seconds.
	    /// </summary>
	    private const float TARGET_MOVE_DIST = 8.0f;
	    /// <summary>
	    /// Tile-marker steps are scaled up by this factor. One step of magnitude 1 counts as 5 for
	    /// that frame, about 0.083 at 60 frames per second.
	    /// </summary>
	    private const float DISCRETE_MOVE_FACTOR = 5.0f;
	    
	    private float inputDistance;
	    private float moveDistance;

		///////////////////////////////////////////////
	    public override void Enter(OnboardingFSM fsm)
	    {
			moveDistance = 0.0f;
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				NonVrInput.Instance.InputSystem.FocusCamera.move.updated += HandleCameraMovement;
				NonVrInput.Instance.InputSystem.GameplayCommon.moveTileMarker.performed += HandleDiscreteCameraMovement;
			}
	    }
	
	    protected override void OnSuccess(OnboardingFSM fsm)
	    {
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				NonVrInput.Instance.InputSystem.FocusCamera.move.updated -= HandleCameraMovement;
				NonVrInput.Instance.InputSystem.GameplayCommon.moveTileMarker.performed -= HandleDiscreteCameraMovement;
			}

			base.OnSuccess(fsm);
	    }

	    private void HandleDiscreteCameraMovement(Vector2 input)
	    {
		    HandleCameraMovement(input * DISCRETE_MOVE_FACTOR);
	    }
	    
	    private void HandleCameraMovement(Vector2 input)
	    {
		    // Keeps the largest magnitude seen since the last Tick instead of a sum, so several
		    // updates in one frame count once.
		    inputDistance = Mathf.Max(inputDistance, input.magnitude);
	    }
	
	    public override void Tick(OnboardingFSM fsm, float deltaTime)
	    {
		    moveDistance += inputDistance * deltaTime;
		    if (moveDistance > TARGET_MOVE_DIST)
		    {
				OnSuccess( fsm );
		    }

		    // Cleared after each Tick, so input only counts in frames that report it.
		    inputDistance = 0.0f;
	    }

	    public override bool StepSupportsPlatform( Platform p )
	    {
		    return p == Platform.NonVR;
	    }

	    ///////////////////////////////////////////////
    }
    
	public class ZoomDesktopGoal : Goal
	{
		private const float TARGET_ZOOM_DIST = 1.0f;
	    
		private float inputDistance;
		private float scrollDistance;

		///////////////////////////////////////////////
		public override void Enter(OnboardingFSM fsm)
		{
			scrollDistance = 0.0f;
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				NonVrInput.Instance.InputSystem.FocusCamera.distance.updated += HandleZoomInput;
			}
		}
	
		protected override void OnSuccess(OnboardingFSM fsm)
		{
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				NonVrInput.Instance.InputSystem.FocusCamera.distance.updated -= HandleZoomInput;
			}

			base.OnSuccess(fsm);
		}
		
		private void HandleZoomInput(float delta)
		{
			// Overwrites with the latest absolute delta, unlike the move and rotate goals, which
			// keep the largest. For example, a delta of 10 each frame at 60 frames per second
			// passes 1.0 after 6 frames.
			inputDistance = Mathf.Abs(delta);
		}
	
		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			scrollDistance += inputDistance * deltaTime;
			if (scrollDistance > TARGET_ZOOM_DIST)
			{
				OnSuccess( fsm );
			}

			inputDistance = 0.0f;
		}
	
		public override bool StepSupportsPlatform( Platform p )
		{
			return p == Platform.NonVR;
		}
		///////////////////////////////////////////////
	}
	
	public class RotateDesktopGoal : Goal
	{
		/// <summary>
		/// A rotate delta of 60 held every frame adds 60 per second, so it passes 120 after just
		/// over 2 seconds.
		/// </summary>
		private const float TARGET_ROTATION_DIST = 120.0f;
	    
		private float inputRotation;
		private float rotationDistance;

		///////////////////////////////////////////////
		public override void Enter(OnboardingFSM fsm)
		{
			rotationDistance = 0.0f;
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				NonVrInput.Instance.InputSystem.FocusCamera.rotate.updated += HandleRotateInput;
			}
		}
		
		protected override void OnSuccess(OnboardingFSM fsm)
		{
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				NonVrInput.Instance.InputSystem.FocusCamera.rotate.updated -= HandleRotateInput;
			}

			base.OnSuccess(fsm);
		}
		
		private void HandleRotateInput((float delta, bool drag) input)
		{
			inputRotation = Mathf.Max(inputRotation, Mathf.Abs(input.delta));
		}
	
		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			rotationDistance += inputRotation * deltaTime;
			if (rotationDistance > TARGET_ROTATION_DIST)
			{
				OnSuccess( fsm );
			}

			inputRotation = 0.0f;
		}

		public override bool StepSupportsPlatform( Platform p )
		{
			return p == Platform.NonVR;
		}
		///////////////////////////////////////////////
	}

	public class MovedSelfGoal : Goal
	{
		/// <summary>
		/// Not read by this goal.
		/// </summary>
		private Vector3 avatarStartPos;
		private Vector3 cameraStartPos;

		float currentAvatarScale = 0;
		
		private const float MIN_DIST = 2f;
		
		float distMoved;
		Vector3 avatarLastFrame;

		/// <summary>
		/// Also refreshes currentAvatarScale as a side effect, so the success threshold in Tick
		/// follows the avatar's current x scale.
		/// </summary>
		Vector3 GetAvatarPosition(OnboardingFSM fsm)
		{
			int mySlot = PlayerHub.MyPlayerSlot;
			currentAvatarScale = fsm.gameContext.avatarController.GetAvatarRoot(mySlot).localScale.x;
			return fsm.gameContext.avatarController.GetAvatarRoot( mySlot ).position;
		}

		///////////////////////////////////////////////
		public override void Enter(OnboardingFSM fsm)
		{
			avatarLastFrame = GetAvatarPosition( fsm );
			
			distMoved = 0;

			cameraStartPos = RG.ActiveCamera.transform.localPosition;

			CameraMoveAndScaleControl.instance.LockMovement(false);
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			var currentPos = GetAvatarPosition(fsm);
			float frameChange = Vector3.Distance( currentPos, avatarLastFrame );

			// This adds up the path length frame by frame, not the straight-line distance from the
			// start, so moving back and forth still counts.
			distMoved += frameChange;

			avatarLastFrame = currentPos;

			// The threshold grows with scale. At scale 3, the avatar must cover more than 6 units.
			if ( distMoved > MIN_DIST * currentAvatarScale )
			{
				OnSuccess(fsm);
			}
			else if ( Vector3.Distance( RG.ActiveCamera.transform.localPosition, cameraStartPos ) > MIN_DIST )
			{
				OnFail( fsm );
			}
		}

		public override bool StepSupportsPlatform( Platform p )
		{
			return p == Platform.VR;
		}
		///////////////////////////////////////////////
	}

	public class ScaledSelfGoal : Goal
	{
		private float GetAvatarScale(OnboardingFSM fsm)
		{
			int mySlot = PlayerHub.MyPlayerSlot;
			return fsm.gameContext.avatarController.GetAvatarRoot( mySlot ).localScale.x;
		}
		float startScale;

		bool wasZoomOut;
		bool wasZoomIn;

		/// <summary>
		/// Scale must drop more than 7 below the start and also rise more than 7 above it. From a
		/// start of 10, it must go below 3 and above 17, in either order.
		/// </summary>
		const float minScaleOut = 7f;

		///////////////////////////////////////////////
		public override void Enter( OnboardingFSM fsm )
		{
			startScale = GetAvatarScale( fsm );

			CameraMoveAndScaleControl.instance.LockScaling( false );
		}

		public override void Tick( OnboardingFSM fsm, float deltaTime )
		{
			float currentScale = GetAvatarScale( fsm );
			if ( GetAvatarScale(fsm) < startScale - minScaleOut )
			{
				// The flags persist across Ticks, so the two directions can happen at different
				// times.
				wasZoomOut = true;
			}

			if ( GetAvatarScale(fsm) > startScale + minScaleOut )
			{
				wasZoomIn = true;
			}

			if ( wasZoomIn & wasZoomOut )
			{
				OnSuccess( fsm );
			}
		}

		public override bool StepSupportsPlatform( Platform p )
		{
			return p == Platform.VR;
		}
		///////////////////////////////////////////////
	}

	public class ThrowDiceGoal : Goal
	{
		public float slightDelay;
		///////////////////////////////////////////////
		public override void Enter(OnboardingFSM fsm)
		{
			// Reset on each Enter, so success comes at least 4 seconds after entry.
			slightDelay = 4;
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			slightDelay -= deltaTime;
			bool awaitingRoll = fsm.gameContext.serializableEventQueue.IsAwaitingDiceRoll;
			// After the delay, success needs the event queue to have stopped awaiting a dice roll.
			// If no roll is awaited at all, it succeeds after about 4 seconds.
			if ( slightDelay < 0f && awaitingRoll == false )
			{
				OnSuccess( fsm );
			}
		}

		public override string Describe()
		{
			return "Goal that will succeed when dice has been thrown";
		}
		///////////////////////////////////////////////
	}
	
	public class GamepadOpenCardHandGoal : Goal
	{
		public override void Enter(OnboardingFSM fsm)
		{
			// Checked on entry as well, so a hand that is already open succeeds at once.
			if ( IsCardHandOpen(fsm) )
			{
				OnSuccess( fsm );
			}
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			if ( IsCardHandOpen(fsm) )
			{
				OnSuccess( fsm );
			}
		}

		private bool IsCardHandOpen( OnboardingFSM fsm )
		{
			// Stays true in VR, so there the goal succeeds on entry. On non-VR the hand counts as
			// open in the Gameplay_Cards input context or when the FSM says to skip card states.
			bool open = true;
			if ( MotherbrainGlobalVars.IsRunningOnNonVRPlatform )
			{
				GameInputContextType inputContext = Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.CurrentInputContext;
				bool passthrough = fsm.ShouldSkipCardState();
				open = inputContext == GameInputContextType.Gameplay_Cards || passthrough;
			}

			return open;
		}

		public override string Describe()
		{
			return "Goal that will succeed when the card hand is opened with the gamepad";
		}
		///////////////////////////////////////////////
	}
}
