/*
 * Drives the player's avatar root from VR controller input and from automatic teleports. Init
 * binds a provisional avatar root and, on Quest or Rift, hooks tracking-origin changes to
 * RecenterDefault. OnConnectedWithSlot rebinds to the real slot and rebuilds the two-hand modules,
 * the one-hand mover, keyboard controls and the tilt helper. Tick, called from elsewhere each
 * frame, debounces the recenter chord, turns grip changes into Start/Update/End calls on the
 * movers, and tries thumbstick tilts. AutoTeleportAvatar computes a viewpoint near the player's
 * piece or spawn tile and moves there by a fade or a tween, chosen by the static teleportMode.
 */
using System;
using System.Collections.Generic;
using Boardgame.CameraControls;
using Boardgame.Data;
using Prototyping;
using UnityEngine.XR;
using Boardgame.BoardEntities;
using UnityEngine;
using Boardgame.Rendering;
using Prototyping.Internals;
using Debug = UnityEngine.Debug;

namespace Boardgame
{
	public class CameraMoveAndScaleControl : StartupBehaviour
	{
		/// <summary>
		/// Result of TryFindOptimalViewingAngle; AutoTeleportAvatar moves the avatar only when
		/// invalid is false and needsTeleport is true.
		/// </summary>
		private struct OptCameraViewPoint
		{
			public Vector3 avatarPosition;
			public Vector3 avatarForward;

			public bool invalid;
			public bool needsTeleport;

			public override string ToString()
			{
				return $"OptCameraViewPoint invalid={invalid}, needsTeleport={needsTeleport}, " +
					$"avatarPos={avatarPosition}, avatarFwd={avatarForward}";
			}
		}

		public static CameraMoveAndScaleControl instance;

		#region Serialised data

		public enum TeleportMode
		{
			None,
			Fade,
			Tween
		}

		/// <summary>
		/// Static, so every instance shares it; Init overwrites it from config each time it runs.
		/// </summary>
		public static TeleportMode teleportMode;

		public static bool autoTeleportationEnabled => teleportMode != TeleportMode.None;

		#endregion

		#region State tracking

		/// <summary>
		/// True while both grips are held; when it flips, Tick calls StartGrabWorld or
		/// EndGrabWorld.
		/// </summary>
		private bool isMovingInWorld = false;
		/// <summary>
		/// Grip states from the previous Tick, compared with the current ones to detect press and
		/// release edges for the one-hand mover.
		/// </summary>
		private bool isGrippingLeft = false;
		private bool isGrippingRight = false;
		#endregion

		#region Vertical offset for tilt adjustment
		/// <summary>
		/// Height of the teleport viewpoint above the target, multiplied by the avatar scale in
		/// TryFindOptimalViewingAngle.
		/// </summary>
		private float offY = 0.6f;
		#endregion
		#region Component references

		private Transform avatarRoot;
		private AvatarController avatarController;
		private BaseARController arController;
		private int playerSlot;

		private KeyboardControls keyboardControls;
		private CameraTransitions cameraTransitions;
		#endregion

		private MoveWithOneHand moveWithOneHand;
		private TiltMovement tiltMovement;

		/// <summary>
		/// Debounce flag: cleared after the recenter chord fires and set again only once either
		/// thumbstick press is released, so holding the chord recenters once.
		/// </summary>
		private bool canRecenter = true;
		private float minScale;
		private float maxScale;
		private float baseline;

		/// <summary>
		/// Two-hand modules that start, update and end together; SetAvatarRoot rebuilds the list
		/// from scratch.
		/// </summary>
		private List<CameraController> controllerModules = new List<CameraController>();

		/// <summary>
		/// Time of the previous recenter, and how many recenters in a row came within 3 seconds of
		/// each other; RecenterDefault uses these to detect rapid repeats.
		/// </summary>
		private float lastTime;
		private int numberOfRecenters;
		/// <summary>
		/// Set once the flickering issue has been reported, so it is reported at most once per
		/// instance.
		/// </summary>
		private bool trackedIssue;
		private XRInputSubsystem recenterSubsystem;

		public override void InternalSetup()
		{
			instance = this;
		}

		public override void Init()
		{
			cameraTransitions = gameContext.cameraTransitions;
			avatarController = gameContext.avatarController;
			arController = gameContext.arController;

			// Config values 0 and 1 map directly to None and Fade; any other value, including 2
			// and negatives, falls back to Tween.
			int tm = AlmeTo.Config.Instance.GetInt("teleportMode", (int)TeleportMode.None);
			if (tm >= 0 && tm < 2)
				teleportMode = (TeleportMode) tm;
			else
				teleportMode = TeleportMode.Tween;

			// Binds a provisional root before any slot is known; OnConnectedWithSlot later rebinds
			// it.
			SetAvatarRoot(-1);

			if(MotherbrainGlobalVars.IsRunningOnQuestOrRift)
			{
				recenterSubsystem = RG.Input.GetDeviceAtNode(XRNode.CenterEye).subsystem;
				recenterSubsystem.trackingOriginUpdated += RecenterDefault;
			}

		}

		public void OnConnectedWithSlot(PlayerId playerid, int slot)
		{
			SetAvatarRoot(slot);
		}

		void OnDestroy()
		{
			instance = null;
			if (recenterSubsystem != null)
				recenterSubsystem.trackingOriginUpdated -= RecenterDefault;
		}

		/// <summary>
		/// Rebinds all movement to the avatar root for playerSlot, or to this object's transform
		/// when there is no avatar controller; in that case the scale of -1 makes the baseline fall
		/// back to the root's local scale. With a baseline of 2, minScale is 0.6 and maxScale is 3.
		/// Clearing controllerModules first stops repeated calls from stacking modules. The
		/// vignette module is added only when user settings exist, and it needs a CameraFadeView on
		/// the active camera.
		/// </summary>
		public void SetAvatarRoot(int playerSlot)
		{
			float avatarScale;

			if (avatarController == null)
			{
				avatarRoot = transform;
				avatarScale = -1;
			}
			else
			{
				avatarRoot = avatarController.GetAvatarRoot(playerSlot);
				avatarScale = avatarController.GetAvatarRootScale(playerSlot).x;
			}
			this.playerSlot = playerSlot;

			controllerModules.Clear();

			// scale
			baseline = avatarScale > 0 ? avatarScale : avatarRoot.localScale.x;
			minScale = baseline * 0.3f; // TUNE: Minimum world scale.
			maxScale = baseline * 1.5f; // TUNE: Maximum world scale.
			controllerModules.Add(new RotateWithTwoHands(avatarRoot, avatarController, playerSlot, null, arController));

			controllerModules.Add(new ScaleWithTwoHands(avatarRoot, arController, avatarController));
			if (gameContext.userSettingsController == null)
			{
				RG.LogError("No userSettingsController in gamecontext. Not adding VignetteController");
			}
			else
			{
				controllerModules.Add(new VignetteController(gameContext.userSettingsController, RG.ActiveCamera.GetComponent<CameraFadeView>().vignetteMeshRenderer));
			}
			keyboardControls = new KeyboardControls(avatarRoot);
			moveWithOneHand = new MoveWithOneHand(avatarRoot, avatarController, arController, playerSlot);
			tiltMovement = new TiltMovement();
		}

		/// <summary>
		/// Moves the avatar to a viewpoint facing the player's piece. It does nothing when
		/// teleporting is off, on non-VR platforms, or when the search reports an invalid viewpoint
		/// or no move needed. Fade mode recenters tracking and applies the pose at full black,
		/// reporting any exception together with the current recenter count. Tween mode
		/// interpolates position and forward over 1.5 seconds.
		/// </summary>
		public void AutoTeleportAvatar()
		{
			if (!autoTeleportationEnabled) 
				return;

			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
				return;

			OptCameraViewPoint newViewPoint = TryFindOptimalViewingAngle();

			if (!newViewPoint.needsTeleport || newViewPoint.invalid) 
			{
				RG.Log("Invalid new viewpoint, abort");
				return;
			}

			if (teleportMode == TeleportMode.Fade)
			{
				// Without CameraTransitions, Fade mode makes no move.
				if (cameraTransitions != null)
				{
					cameraTransitions.Fade(delegate
					{
						try
						{
							InputTracking.Recenter();
							RG.Log("InputTracking.Recenter()");				
							ApplyAvatarTeleport(newViewPoint);
						}
						catch (Exception ex)
						{
							MotherTracker.TrackErrorOccurred(ex.Message, ex.StackTrace, "CameraFade", numberOfRecenters.ToString());
							Debug.LogError(ex.Message);
						}
					});
				}
			}
			else if (teleportMode == TeleportMode.Tween)
			{
				// The start pose is captured once, so every tween step blends from the same origin
				// rather than from the root as already moved.
				Vector3 start = avatarRoot.position;
				Vector3 fwd = avatarRoot.forward;
				LeanTween.value(gameObject, 0f, 1f, 1.5f).setEase(LeanTweenType.easeInOutCubic).setOnUpdate((float blend) =>
				{
					avatarRoot.position = Vector3.Lerp(start, newViewPoint.avatarPosition, blend);
					avatarRoot.forward = Vector3.Lerp(fwd, newViewPoint.avatarForward, blend);
				});
			}

		}

		/// <summary>
		/// Picks a target: the current piece if it belongs to the player, otherwise the player's
		/// active piece, or the assigned spawn tile when the player has no pieces. A missing piece
		/// or board gives the failure value. The viewpoint stands r = 0.35 x scale back from the
		/// target, looking flat from the target toward the world origin. For example, at scale 1
		/// with target (2, 0.5, 0), the gaze is (-1, 0, 0) and the position is (2.35, 1.1, 0).
		/// </summary>
		OptCameraViewPoint TryFindOptimalViewingAngle()
		{
			// Failure value: invalid is set, so AutoTeleportAvatar aborts whatever needsTeleport
			// holds.
			var notNecessary = new OptCameraViewPoint
			{
				invalid = true,
				needsTeleport = true
			};

			Vector3 targetPos = Vector3.zero;

			if (gameContext.pieceAndTurnController.PlayerHasPieces(PlayerHub.MyPlayerID))
			{
				Piece p;
				if (gameContext.pieceAndTurnController.PieceBelongsToMe(gameContext.pieceAndTurnController.CurrentPieceId))
				{
					p = gameContext.pieceAndTurnController.GetPiece(gameContext.pieceAndTurnController.CurrentPieceId, PieceAndTurnController.SearchPiece.All);
				}
				else
				{
					p = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
				}
				if (p == null)
				{
					return notNecessary;
				}

				// Any exception while reading the piece's transform counts as having no target.
				try
				{
					targetPos = p.GameObject.transform.position;
				}
				catch
				{
					return notNecessary;
				}
			}
			else // no currently active piece?
			{
				BoardModel model = gameContext.boardModel;
				if (model == null)
				{
					return notNecessary;
				}

				if (model.tileSet != null)
				{ 
					targetPos = model.GetLocalPosForTile(model.assignedSpawnTile);
				}
			}

			// The zero vector doubles as "no target found", so a target lying exactly at the
			// origin is also skipped.
			if (targetPos == Vector3.zero)
			{
				return notNecessary;
			}

			float currScale = avatarRoot.localScale.x;

			// ideal gaze direction
			Vector3 idealGaze = -(targetPos);
			idealGaze.y = 0;
			idealGaze.Normalize();

			Vector3 currGaze = avatarRoot.forward;
			currGaze.y = 0;
			currGaze.Normalize();

			// current position.
			Vector3 currPos = avatarRoot.position;
			currPos.y = 0;

			Vector3 tgtPos = targetPos;
			tgtPos.y = 0;

			float r = currScale * 0.35f; // TUNE

			// The point r ahead of the avatar along its current flat gaze. If the target lies
			// within 0.12 x scale of it (0.12 at scale 1), the player already faces it and no move
			// is made.
			Vector3 targetLookPos = currPos + (currGaze * r);

			if (Vector3.Distance(tgtPos, targetLookPos) < (currScale * 0.12f)) // TUNE, do not move since our two homogenos points are aligned.
			{
				notNecessary.needsTeleport = false;
				return notNecessary;
			}

			OptCameraViewPoint vp = new OptCameraViewPoint();
			vp.avatarForward = idealGaze;
			vp.avatarPosition = tgtPos - (idealGaze * r);

			vp.avatarPosition.y = targetPos.y + offY * currScale;
			vp.invalid = false;
			vp.needsTeleport = true;

			return vp;
		}

		/// <summary>
		/// An invalid viewpoint resets the avatar pose instead of applying a position.
		/// </summary>
		void ApplyAvatarTeleport(OptCameraViewPoint vp)
		{
			if (vp.invalid)
			{
				avatarController.ResetAvatarPositionRotationScaleTilt(playerSlot, false);
				return;
			}

			avatarRoot.position = vp.avatarPosition;
			avatarRoot.forward = vp.avatarForward;
		}

		/// <summary>
		/// Does nothing until an avatar root is bound, and nothing on non-VR platforms. Order
		/// matters: grip edges reach the one-hand mover before the world-grab state changes, and
		/// both movers update after this frame's Start/End calls.
		/// </summary>
		public void Tick()
		{
			if (avatarRoot == null)
			{
				return;
			}

			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
				return;

			// Start recenter detection
			bool recenterButtonSimultaneouslyPressed =
				canRecenter && // Debouncing
				RG.GetButton(Button.LeftThumbPress, ButtonPhase.Holding) &&
				RG.GetButton(Button.RightThumbPress, ButtonPhase.Holding);

			// The keyboard chord fires on the frame Space is released while Left Shift is held.
			bool recenterKeyboard = Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.Space);

			if (recenterButtonSimultaneouslyPressed || recenterKeyboard)
			{
				// On Android the chord still arms the debounce but does not recenter here.
				if(!MotherbrainGlobalVars.IsRunningOnAndroidPlatform)
					RecenterDefault();
				canRecenter = false;
			}
			else
			{
				if (RG.GetButton(Button.LeftThumbPress, ButtonPhase.Released) ||
					RG.GetButton(Button.RightThumbPress, ButtonPhase.Released))
				{
					canRecenter = true;
				}
			}

			// Get grip states
			bool leftActive = RG.GetButton(Button.LeftGrip, ButtonPhase.Holding);
			bool rightActive = RG.GetButton(Button.RightGrip, ButtonPhase.Holding);
			// True only when both grips are held, which is what starts a two-hand world grab.
			bool anyGripping = leftActive && rightActive;

			if (isGrippingLeft != leftActive || isGrippingRight != rightActive)
			{
				// A new press on either hand wins over a release on the other hand in the same
				// frame, so only Start is called then.
				if ((leftActive && !isGrippingLeft) || (rightActive && !isGrippingRight))
				{
					moveWithOneHand.Start(leftActive, rightActive);
				}
				else if ((!leftActive && isGrippingLeft) || (!rightActive && isGrippingRight))
				{
					moveWithOneHand.End(leftActive, rightActive);
				}
				isGrippingLeft = leftActive;
				isGrippingRight = rightActive;
			}

			if (isMovingInWorld != anyGripping)
			{
				if (anyGripping && !isMovingInWorld)
				{
					StartGrabWorld();
				}
				else
				{
					EndGrabWorld();
				}
				isMovingInWorld = anyGripping;
			}

			moveWithOneHand.Update(leftActive, rightActive, isMovingInWorld);
			// Modules are updated every frame, not only while grabbing.
			UpdateGrabWorld();

			// Thumbstick tilting is skipped during modal text input, during onboarding, or when
			// there is no active level.
			if (RG.VrMode && !RG.HasModalTextInput && !GameHub.IsOnboarding && !GameHub.NoActiveLevel)
			{
				TryTiltWithThumbStick();
			}

			if (!RG.VrMode)
			{
				keyboardControls.Update();
			}
		}

		private void StartGrabWorld()
		{
			for(int i = 0; i < controllerModules.Count; i++)
			{
				controllerModules[i].Start();
			}
		}

		private void UpdateGrabWorld()
		{
			for (int i = 0; i < controllerModules.Count; i++)
			{
				controllerModules[i].Update();
			}
		}

		private void EndGrabWorld()
		{
			for (int i = 0; i < controllerModules.Count; i++)
			{
				controllerModules[i].End();
			}
		}

		/// <summary>
		/// Turns a finished tilt gesture into a tilt, but only if a gesture has started and no
		/// two-hand grab is under way.
		/// </summary>
		private void TryTiltOnGestureEnd()
		{
			if (isMovingInWorld)
				return;
			if (!tiltMovement.tiltStarted)
				return;

			int tiltDirection = tiltMovement.EndTiltGestureRotation();
			TryTilt(tiltDirection);
		}

		private void TryTiltWithThumbStick()
		{
			int tiltDirection = tiltMovement.CheckThumbTilt();
			TryTilt(tiltDirection);
		}

		/// <summary>
		/// Direction 0 means no tilt. Otherwise the tilt runs at the black point of a fade, and
		/// only if the avatar controller allows that direction for this slot.
		/// </summary>
		private void TryTilt(int tiltDirection)
		{
			if (tiltDirection == 0)
			{
				return;
			}

			if (avatarController.CanTiltInDirection(playerSlot, tiltDirection))
			{
				cameraTransitions.Fade(delegate { avatarController.Tilt(playerSlot, tiltDirection); });
			}
		}

		/// <summary>
		/// A call within 3 seconds of the previous one raises the count, and a longer gap resets it
		/// to 0. After more than 10 rapid calls, recentering stops and the flickering issue is
		/// reported once, until a gap of 3 seconds or more. Otherwise it recenters tracking and
		/// resets the avatar pose behind a fade. The optional parameter lets it serve as the
		/// trackingOriginUpdated handler.
		/// </summary>
		private void RecenterDefault(XRInputSubsystem subsystem = null)
		{
			// recenter detection
			if (Time.time - lastTime < 3f) 
				numberOfRecenters++;
			else
				numberOfRecenters = 0;

			lastTime = Time.time;

			if (numberOfRecenters > 10)
			{
				if (!trackedIssue)
					MotherTracker.TrackFlickeringIssue();

				trackedIssue = true;
				return;
			}

			if (cameraTransitions != null)
			{
				cameraTransitions.Fade(delegate
				{
					InputTracking.Recenter();
					avatarController.ResetAvatarPositionRotationScaleTilt(playerSlot, false);
				});
			}
		}

		/// <summary>
		/// Locks the one-hand mover and the first MoveWithTwoHands in the module list, if the list
		/// has one.
		/// </summary>
		public void LockMovement(bool state)
		{
			moveWithOneHand.lockController = state;
			for (int i = 0; i < controllerModules.Count; i++)
			{
				if (controllerModules[i] is MoveWithTwoHands)
				{
					(controllerModules[i] as MoveWithTwoHands).lockController = state;
					break;
				}
			}
		}

		public void LockRotation(bool state)
		{
			for (int i = 0; i < controllerModules.Count; i++)
			{
				if (controllerModules[i] is RotateWithTwoHands)
				{
					(controllerModules[i] as RotateWithTwoHands).lockController = state;
					break;
				}
			}
		}

		public void LockScaling(bool state)
		{
			for (int i = 0; i < controllerModules.Count; i++)
			{
				if (controllerModules[i] is ScaleWithTwoHands)
				{
					(controllerModules[i] as ScaleWithTwoHands).lockController = state;
					break;
				}
			}
		}

		/// <summary>
		/// Returns false when no scaling module exists.
		/// </summary>
		public bool IsScalingLocked()
		{
			for (int i = 0; i < controllerModules.Count; i++)
			{
				if (controllerModules[i] is ScaleWithTwoHands)
				{
					return (controllerModules[i] as ScaleWithTwoHands).lockController;
				}
			}
			return false;
		}

		public float GetMaxScale()
		{
			return maxScale;
		}

		public float GetMinScale()
		{
			return minScale;
		}
	}

}
