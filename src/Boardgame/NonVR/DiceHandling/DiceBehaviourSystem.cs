/*
 * Runs a non-VR die roll from the moment a die is assembled until it is thrown. It builds per-roll
 * NonVRDiceData and hooks grab, throw and start/end roll input events. The die then spins either
 * in place (button) or hanging from a simulated rope under the cursor (mouse drag). Update samples
 * cursor movement into a rolling average and moves the die with the rope end, while FixedUpdate
 * runs a Verlet rope with repeated length constraints. When the grabbable reports a throw, a
 * coroutine turns the sampled velocity and angular velocity into randomized force and torque,
 * clears the per-roll data and listens for turn-ending events.
 */
using System.Collections;
using System.Collections.Generic;
using Boardgame.SerializableEvents;
using Fidelity;
using Fidelity.Singleton;
using Fidelity.VectorExtensions;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.DiceHandling
{
	public class DiceBehaviourSystem : 
		StartupSingleInstanceBehaviour<DiceBehaviourSystem>
	{
#region fields & variables
		/// <summary>
		/// Roll states of currentDice: WaitingForGrab from the NonVRDiceData constructor, Grabbed
		/// from Grab(), GrabbedOnRope from SetupRope and Throwed at the start of ProcessOnThrown.
		/// </summary>
		public enum DiceState
		{
			WaitingForGrab,
			Grabbed,
			GrabbedOnRope,
			Throwed
		}

		/// <summary>
		/// What started the spin: None until TryStartRollingCurrentDie sets Button, or Grab() turns
		/// a still-None source into Mouse.
		/// </summary>
		public enum ForceSource
		{
			None,
			Button,
			Mouse,
		}

		public System.Action DiceAssembled;
		public System.Action DiceDisassembled;
		/// <summary>
		/// Raised from OnPresentResult, which is subscribed to the spawned Dice's PresentResult in
		/// InvokeDiceAssembled.
		/// </summary>
		public System.Action<Dice.Outcome> PresentDiceOutcome;
		private readonly bool logSpam;

		private NonVRDiceData currentDice;
		private BoxCollider floorCollider;
		private NonVRDiceSettings settings;
		/// <summary>
		/// Real (unscaled) time at which ProcessRollingTheDice began; a button throw keeps spinning
		/// until minimumRollTime has passed since then.
		/// </summary>
		private float timeWhenRollingStarted;
		private const float minimumRollTime = 0.5f;
		/// <summary>
		/// Set on release; it ends the cursor-movement wait in ProcessRollingTheDice so no rope is
		/// set up after the die was let go.
		/// </summary>
		private bool wasDiceDropped;
		/// <summary>
		/// Mean of the cached per-frame pointer deltas, recomputed each Update and reset at the
		/// start of each roll.
		/// </summary>
		private Vector2 averageCursorVelocity;
		private Vector2 mouseVelocity;
		private Vector2 mousePrevPos;

		// raycasting section
		private readonly int mousePosCacheSize = 100;
		/// <summary>
		/// Holds at most mousePosCacheSize recent pointer deltas; the oldest is dropped once a
		/// 101st is added.
		/// </summary>
		private readonly Queue<Vector2> cursorVelocitiesCache = new();
		/// <summary>
		/// When true, GetCursorWorldPosition projects the pointer onto the horizontal plane through
		/// the die's start position instead of a camera-facing plane.
		/// </summary>
		private readonly bool castCursorOnTable = true;

		/// <summary>
		/// Kinematic object moved to the cursor's world position; rope section 0 is pinned to it
		/// every physics step.
		/// </summary>
		private Transform whatTheRopeIsConnectedTo;
		/// <summary>
		/// Non-null only while a rope is active; FixedUpdate simulates the rope only then, and the
		/// throw sets it back to null.
		/// </summary>
		private Transform currentRopeEnd;
		const NonVrSettingType settingType = NonVrSettingType.DiceOnRopeProfile;

		/// <summary>
		/// Verlet point: velocity is implied by pos - oldPos, so the constructor sets both equal
		/// and a new section starts at rest.
		/// </summary>
		public struct RopeSection
		{
			public Vector3 pos;
			public Vector3 oldPos;
			public static readonly RopeSection zero = new(Vector3.zero);

			public RopeSection(Vector3 pos)
			{
				this.pos = pos;
				oldPos = pos;
			}
		}

		private Dice spawnedDice;
		private NonVrInput input;
		/// <summary>
		/// Follows the last rope section; SetupRope parents the die under ropeEndParentForDice, its
		/// child, and rope spinning uses this object's axes.
		/// </summary>
		private Transform ropeEndParent;
		private	Transform ropeEndParentForDice;

		/// <summary>
		/// Index 0 is pinned to the cursor anchor and the last index drives the rope end and the
		/// die.
		/// </summary>
		private readonly List<RopeSection> allRopeSections = new();
#endregion

		/// <summary>
		/// Builds the helper objects once, then applies the current dice profile now if user
		/// settings are already loaded, else waits for SettingChanged.
		/// </summary>
		public override void Init()
		{
			// A 1-unit cube scaled to 10000 x 1 x 10000 and centred at y = -3, so its top face
			// lies at y = -2.5.
			floorCollider = new GameObject("FloorCollider [DiceBehaviourSystem]").AddComponent< BoxCollider>();
			floorCollider.gameObject.transform.position = new(0, -3, 0);
			floorCollider.transform.localScale = new(10000, 1, 10000);

			settings = gameContext.nonVr.settings.diceSettings;

			whatTheRopeIsConnectedTo = new GameObject("Cursor anchor for dice [DiceBehaviourSystem]").transform;

			ropeEndParent = new GameObject("[DiceBehaviourSystem] Dice anchor").transform;
			ropeEndParentForDice = new GameObject("[DiceBehaviourSystem] Child anchor for Y rotation").transform;
			ropeEndParentForDice.SetParent(ropeEndParent, false);

			// Kinematic, so it is moved only by Update setting its position; gravity has no effect
			// on a kinematic body.
			var anchorBody = whatTheRopeIsConnectedTo.gameObject.AddComponent<Rigidbody>();
			anchorBody.useGravity = true;
			anchorBody.isKinematic = true;
			anchorBody.interpolation = RigidbodyInterpolation.None;
			anchorBody.collisionDetectionMode = CollisionDetectionMode.Discrete;

			input = gameContext.nonVr.Input;

			NonVrUserSettingsController userSettings = gameContext.nonVr.userSettings;

			if (userSettings.AreSettingsLoaded)
			{
				OnSettingChanged(userSettings.Current.GetSetting(NonVrSettingType.DiceOnRopeProfile));
			}

			userSettings.SettingChanged += OnSettingChanged;
		}

		private void OnPresentResult(Dice.Outcome outcome)
		{
			LogSpam($"Present dice result: {outcome}");
			PresentDiceOutcome?.Invoke(outcome);
		}

		/// <summary>
		/// Only DiceOnRopeProfile settings are used; the integer state is cast to NonVRDiceProfile,
		/// and a value outside the enum throws instead of keeping the old profile.
		/// </summary>
		private void OnSettingChanged(NonVrSetting setting)
		{
			if(setting.type == NonVrSettingType.DiceOnRopeProfile)
			{
				if(System.Enum.IsDefined(typeof(NonVRDiceProfile), setting.state))
				{
					NonVRDiceProfile profile =
						(NonVRDiceProfile)setting.state;

					settings.SetProfile(profile);
				}
				else
				{
					throw new System.Exception($"Missing dice profile for state '{setting.state}'");
				}
			}
		}

		/// <summary>
		/// Drops the result hook and the roll input bindings but leaves currentDice as is; removing
		/// a delegate that was never added has no effect.
		/// </summary>
		public void InvokeDiceDisassembled(BaseDiceMonitor dice)
		{
			if(spawnedDice != null)
			{
				spawnedDice.PresentResult -= OnPresentResult;
				spawnedDice = null;
			}

			// unbind the all dice related delegates from system
			SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Interactions.startDieRoll.performed -=
				TryStartRollingCurrentDie;
			SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Interactions.endDieRoll.performed -=
				TryEndRollingCurrentDie;

			DiceDisassembled?.Invoke();
		}

		/// <summary>
		/// Hooks result presentation for every spawned die, so outcomes are relayed on any turn,
		/// but builds roll data and binds input only on this client's turn.
		/// </summary>
		public void InvokeDiceAssembled(BaseDiceMonitor dice)
		{
			// if the dice is not set clear, clear them first
			if (currentDice?.Grabbable != null)
			{
				currentDice.Grabbable.OnGrabStatusChanged -= OnGrabStatusChanged;
				currentDice = null;
			}

			// If an earlier die was never disassembled, its subscription is kept and the new die's
			// results are not hooked.
			if(spawnedDice != null)
			{
				LogWarning("There is a unhandled dice");
			}
			else
			{
				spawnedDice = dice.GetComponent<Dice>();
				spawnedDice.PresentResult += OnPresentResult;
			}

			if (!gameContext.pieceAndTurnController.IsMyTurn())
			{
				return;
			}

			// The constructor also unpauses the idle animation, randomizes the die's rotation and
			// measures its distance to the camera.
			currentDice = new NonVRDiceData(dice.GetComponent<Rigidbody>(), dice.GetComponent<NonVRDiceIdleAnimation>(), dice.GetComponent<NonVRGrabbableDice>(), settings);

			gameContext.nonVr.settings.SetCurrentUserAction(UserActionType.RollDice);

			// only for drag
			switch (settings.mouseRollType)
			{
				case NonVRDiceSettings.RollType.DragOnPlane:
				case NonVRDiceSettings.RollType.DragOnRope:
				{
					// bind events only if dragging
					currentDice.Grabbable.OnGrabStatusChanged += OnGrabStatusChanged;
					currentDice.Grabbable.OnThrown += OnThrown;
					break;
				}
			}

			// bind the input if the dice is spawned
			SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Interactions.startDieRoll.performed +=
				TryStartRollingCurrentDie;
			SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Interactions.endDieRoll.performed +=
				TryEndRollingCurrentDie;

			// Kinematic so the die stays in place until the throw; diceStartPos also sets the
			// height of the plane the cursor is projected onto.
			currentDice.Rigidbody.isKinematic = true;
			currentDice.diceStartPos = dice.transform.position;

			// invoke dice assembled event
			DiceAssembled?.Invoke();
		}

		/// <summary>
		/// Makes the die ungrabbable after the first throw, and the wasThrown check keeps a second
		/// throw callback from starting another coroutine.
		/// </summary>
		private void OnThrown(Grabbable who)
		{
			if (currentDice.Grabbable != null)
			{
				currentDice.Grabbable.OnThrown -= OnThrown;
				currentDice.Grabbable.isGrabbable = false;
			}

			if (!currentDice.wasThrown)
			{
				StartCoroutine(ProcessOnThrown());
			}
		}

		/// <summary>
		/// Reads the pre-throw state before overwriting it, because that state picks the force
		/// model: rope throws use measured motion, button throws push away from the camera.
		/// </summary>
		IEnumerator ProcessOnThrown()
		{
			DiceState onThrowState = currentDice.state;
			currentDice.state = DiceState.Throwed;

			// Captured now, because ResetToGrabPosition below moves the die and Update keeps
			// sampling velocity until currentDice is cleared.
			Vector3 diceVelocity = currentDice.velocity;
			
			currentDice.wasThrown = true;

			// Unparents from the rope anchor while keeping the world pose, so physics moves the
			// die on its own.
			currentDice.Transform.SetParent(null, true);

			currentDice.ResetToGrabPosition();

			// Button throw: the die stays kinematic at its grab position and keeps spinning, with
			// tripled acceleration, until minimumRollTime has passed. For example, a release 0.2 s
			// after the press adds about 0.3 s of spin.
			if (onThrowState != DiceState.GrabbedOnRope)
			{
				#region rigidbody simulation before applying forces and rotation
				currentDice.Rigidbody.isKinematic = true;
				currentDice.Rigidbody.useGravity = true;

				yield return null;

				while (Time.realtimeSinceStartup - timeWhenRollingStarted < minimumRollTime)
				{
					currentDice.UpdateSpinning(false, RG.ActiveCamera.transform, true);
					currentDice.ResetToGrabPosition();
					yield return null;
				}
				currentDice.ResetToGrabPosition();
				#endregion
			}

			// Clears any leftover rigidbody motion before turning physics on, so only the forces
			// below move the die.
			currentDice.ResetRigidbody();
			currentDice.Rigidbody.maxAngularVelocity = settings.maxAngularVelocity;
			currentDice.Rigidbody.isKinematic = false;

			// throw on mouse
			if (onThrowState == DiceState.GrabbedOnRope) // mouse
			{
				// velocity is a displacement per 0.02 s sample, not per second, so throwForce
				// scales that displacement directly, reduced by a random 80 to 100 percent.
				Vector3 forceToApply =
					Rnd(0.8f, 1) * settings.throwForce * diceVelocity;

				Vector3 torqueToApply =
					Rnd(0.8f, 1) * settings.throwTorque * currentDice.angularVelocity;

				// fake velocity when rigidbody is sleeping
				if (diceVelocity.magnitude < 0.1f)
				{
					float throwForceFake_Min =
						settings.throwForce * 0.3f;
					float throwForceFake_Max =
						settings.throwForce * 0.8f;

					forceToApply += new Vector3(
						Rnd(throwForceFake_Min, throwForceFake_Max), Rnd(throwForceFake_Max / 2, throwForceFake_Max), Rnd(throwForceFake_Min, throwForceFake_Max));
				}

				// Each torque axis below the minimum is set to the minimum times a random 0.4 to
				// 2, keeping its sign (Mathf.Sign of 0 is 1). With a minimum of 5, an axis of 1.2
				// becomes 2 to 10.
				if (Mathf.Abs(torqueToApply.x) < settings.minThrowTorque)
				{
					torqueToApply.x = Mathf.Sign(torqueToApply.x) * settings.minThrowTorque * Rnd(0.4f, 2);
				}
				if (Mathf.Abs(torqueToApply.y) < settings.minThrowTorque)
				{
					torqueToApply.y = Mathf.Sign(torqueToApply.y) * settings.minThrowTorque * Rnd(0.4f, 2);
				}
				if (Mathf.Abs(torqueToApply.z) < settings.minThrowTorque)
				{
					torqueToApply.z = Mathf.Sign(torqueToApply.z) * settings.minThrowTorque * Rnd(0.4f, 2);
				}

				LogSpam($"=== Throw (rope), force: {forceToApply}  torque: {torqueToApply}");

				currentDice.Rigidbody.AddTorque(torqueToApply, settings.throwingForceMode);
				currentDice.Rigidbody.AddForce(forceToApply, settings.throwingForceMode);
			}
			// throw on click
			else if (onThrowState == DiceState.Grabbed)
			{
				float spinMultiplayer = currentDice.GetSpinMultiplayer();

				// Points from a spot beside the camera, shifted up to 6 units along its right axis
				// and lowered to the die's height, to the die; the result is horizontal and leads
				// away from the camera.
				Vector3 directionOfThrow =
					(currentDice.Rigidbody.transform.position -
					((RG.ActiveCamera.transform.position + RG.ActiveCamera.transform.right * Rnd(-6, 6)) with { y = (currentDice.Rigidbody.transform.position.y) })).normalized;

				// x and z follow that direction at 80 to 100 percent of buttonClickForce, y is
				// scaled by clickUpForceMuliplier, and each axis is then clamped to plus or minus
				// maxClickForce.
				Vector3 localClickForce = Vector3.zero;
				localClickForce.x = directionOfThrow.x * Rnd(settings.buttonClickForce * 0.8f, settings.buttonClickForce);
				localClickForce.y = settings.clickUpForceMuliplier * Rnd(settings.buttonClickForce * 0.8f, settings.buttonClickForce);
				localClickForce.z = directionOfThrow.z * Rnd(settings.buttonClickForce * 0.8f, settings.buttonClickForce);

				localClickForce.x = Mathf.Clamp(localClickForce.x, -settings.maxClickForce, settings.maxClickForce);
				localClickForce.y = Mathf.Clamp(localClickForce.y, -settings.maxClickForce, settings.maxClickForce);
				localClickForce.z = Mathf.Clamp(localClickForce.z, -settings.maxClickForce, settings.maxClickForce);

				// Torque grows with the spin multiplier (0.2 to 1) and the last measured angular
				// velocity, then each axis is clamped to plus or minus maxClickTorque.
				Vector3 clickTorqueForce =
					Rnd(settings.buttonClickTorque * 0.7f, settings.buttonClickTorque) * spinMultiplayer * currentDice.angularVelocity;

				clickTorqueForce.x = Mathf.Clamp(clickTorqueForce.x, -settings.maxClickTorque, settings.maxClickTorque);
				clickTorqueForce.y = Mathf.Clamp(clickTorqueForce.y, -settings.maxClickTorque, settings.maxClickTorque);
				clickTorqueForce.z = Mathf.Clamp(clickTorqueForce.z, -settings.maxClickTorque, settings.maxClickTorque);

				LogSpam($"=== Throw (click), force: {localClickForce} clickTorqueForce: {clickTorqueForce} spin:  {spinMultiplayer}");

				currentDice.Rigidbody.AddTorque(clickTorqueForce, settings.clickTorqueForceMode);
				currentDice.Rigidbody.AddForce(localClickForce, settings.clickForceMode);
			}
			else
			{
				// Reached for a throw from any other state, for example WaitingForGrab.
				throw new System.Exception("Unwanted dice state: " + onThrowState.ToString());
			}

			// Stops the rope simulation, listens once for the turn to end, then drops the roll
			// data, which also stops Update's work for this die.
			currentRopeEnd = null;
			gameContext.serializableEventQueue.HandleEventRequestEvent += OnHandleEventRequest;
			ClearCurrentDice();
		}

		/// <summary>
		/// One-shot listener: it unsubscribes on EndTurn, EndAction or MasterClientSwitched, and on
		/// a master switch during this client's turn it sets the user action back to Move.
		/// </summary>
		private void OnHandleEventRequest(SerializableEvent serializableEvent)
		{
			switch(serializableEvent.type)
			{
				case SerializableEvent.Type.EndTurn:
				case SerializableEvent.Type.EndAction:
				{
					gameContext.serializableEventQueue.HandleEventRequestEvent -= OnHandleEventRequest;
					break;
				}
				case SerializableEvent.Type.MasterClientSwitched:
				{
					if(gameContext.pieceAndTurnController.IsMyTurn())
					{
						gameContext.nonVr.settings.SetCurrentUserAction(UserActionType.Move);
					}
					gameContext.serializableEventQueue.HandleEventRequestEvent -= OnHandleEventRequest;
					break;
				}
			}
		}

		/// <summary>
		/// Unity's float Random.Range includes both ends.
		/// </summary>
		private float Rnd(float from, float to)
		{
			return Random.Range(from, to);
		}

		/// <summary>
		/// Called when pressed / released the cube with mouse
		/// </summary>
		/// <param name="who"> 	the die being picked up / released </param>
		/// <param name="handId">	the hand that picked it up / released it </param>
		/// <param name="status"> true if picked up, false if released </param>
		private void OnGrabStatusChanged(Grabbable who, HandId handId, bool status)
		{
			// A grab after the die was thrown is ignored; releases are still handled.
			if (status && currentDice.wasThrown)
			{
				return;
			}

			if (status)
			{
				// Grab() records the grab position and sets the source to Mouse unless a button
				// press already set Button.
				wasDiceDropped = false;
				currentDice.Grab();

				StartCoroutine(ProcessRollingTheDice());
			}
			else
			{
				// Release only makes the die ungrabbable and flags the drop; the throw itself
				// arrives through OnThrown.
				if (currentDice?.Grabbable != null)
				{
					currentDice.Grabbable.isGrabbable = false;
				}
				wasDiceDropped = true;
			}
		}

		private void ClearCurrentDice()
		{
			if (currentDice?.Grabbable != null)
			{
				currentDice.Grabbable.OnGrabStatusChanged -= OnGrabStatusChanged;
			}
			currentDice = null;
		}

		/// <summary>
		/// Button spins need nothing more here, because Update and the throw coroutine drive them.
		/// Mouse grabs wait until the cursor moves and then hang the die on the rope.
		/// </summary>
		IEnumerator ProcessRollingTheDice()
		{
			// clear the velocities from the previous throw
			cursorVelocitiesCache.Clear();
			averageCursorVelocity = Vector2.zero;

			currentDice.StartSpining();
			timeWhenRollingStarted = Time.realtimeSinceStartup;

			if (currentDice.spinSource == ForceSource.Mouse)
			{
				// wait untill actually something is happening
				while ((Mathf.Abs(averageCursorVelocity.x) < 0.2f) && (Mathf.Abs(averageCursorVelocity.y) < 0.2f)
				      && !wasDiceDropped)
				{
					yield return null;
				}
				
				if (!wasDiceDropped)
				{
					currentDice.StopSpinning();
					
					// Rechecked because the state may have changed during the wait.
					if (currentDice.state == DiceState.Grabbed)
					{
						SetupRope(currentDice.Transform);
					}
				}
			}
		}

		/// <summary>
		/// Acts only on a die still waiting with no spin source; Button is set before OnGrabbed so
		/// Grab() keeps it rather than choosing Mouse.
		/// </summary>
		private void TryStartRollingCurrentDie()
		{
			// when the button is pressed while the dice is being hovered
			if (currentDice == null || (currentDice.state != DiceState.WaitingForGrab) || (currentDice.spinSource != ForceSource.None))
				return;

			currentDice.spinSource = ForceSource.Button;
			currentDice.Grabbable.OnGrabbed(GetHand(HandType.Mouse), true);
		}
		/// <summary>
		/// Only ends spins started by the button, then reports the mouse hand's release to the
		/// grabbable.
		/// </summary>
		private void TryEndRollingCurrentDie()
		{
			// called when pressed button is released
			if (currentDice == null || !currentDice.IsSpinning || currentDice.spinSource != ForceSource.Button)
				return;

			currentDice.StopSpinning();

			currentDice.Grabbable.OnGrabbed(GetHand(HandType.Mouse), false);
		}

		/// <summary>
		/// Order matters: velocity and cursor sampling run even after the throw (the throw
		/// coroutine reads them), and only then do the spin and rope branches apply.
		/// </summary>
		private void Update()
		{
			if (currentDice?.Transform == null)
			{
				return;
			}

			currentDice.CalculateVelocity();

			mouseVelocity = (PointerController.Position.SwizzleXY() - mousePrevPos);
			mousePrevPos = PointerController.Position;
			
			cursorVelocitiesCache.Enqueue(mouseVelocity);

			if (cursorVelocitiesCache.Count > mousePosCacheSize)
			{
				cursorVelocitiesCache.Dequeue();
			}

			averageCursorVelocity = Vector2.zero;

			foreach (var v in cursorVelocitiesCache)
			{
				averageCursorVelocity += v;
			}

			// The queue holds at least the delta just added, so the count is never zero here.
			averageCursorVelocity /= cursorVelocitiesCache.Count;

			if (currentDice.wasThrown)
			{
				return;
			}

			// update spinning when holding in center of the screen (button)
			if (currentDice.state == DiceState.Grabbed && currentDice.IsSpinning)
			{
				currentDice.UpdateSpinning(false, RG.ActiveCamera.transform);
				return;
			}

			// update the rope simulation
			// update the cursor pos
			// update the dice transform
			if (currentDice.state == DiceState.GrabbedOnRope && currentRopeEnd != null)
			{
				whatTheRopeIsConnectedTo.position =
					GetCursorWorldPosition();

				currentRopeEnd.position =
					allRopeSections[allRopeSections.Count - 1].pos;

				currentDice.Transform.position =
					currentRopeEnd.transform.position;

				currentDice.UpdateSpinning(true, ropeEndParent);
			}
		}

		/// <summary>
		/// The rope is stepped at the fixed rate because UpdateRopeSimulation uses
		/// Time.fixedDeltaTime.
		/// </summary>
		private void FixedUpdate()
		{
			if (currentRopeEnd != null)
			{
				UpdateRopeSimulation();
			}
		}
		/// <summary>
		/// Pauses the idle animation, parents the die under the rope end and lays the sections
		/// straight down from the cursor point, ropeLength apart; 4 sections of length 0.5 start at
		/// y offsets 0, -0.5, -1 and -1.5.
		/// </summary>
		private void SetupRope(Transform anchor)
		{
			currentDice.IdleAnimation.Pause(true);

			whatTheRopeIsConnectedTo.position = GetCursorWorldPosition();

			ropeEndParent.SetPositionAndRotation(anchor.position, anchor.rotation);
			// SetParent keeps the world pose here, so the die does not jump when reparented.
			anchor.SetParent(ropeEndParentForDice);

			currentRopeEnd = ropeEndParent;

			allRopeSections.Clear();

			Vector3 ropeEndPos = whatTheRopeIsConnectedTo.position;

			for (int i = 0; i < settings.CurrentProfile.ropeSectionsCnt; i++)
			{
				allRopeSections.Add(new RopeSection(ropeEndPos));
				ropeEndPos.y -= settings.CurrentProfile.ropeLength;
			}

			// Placed at the anchor for now; the next rope Update moves it to the last section.
			currentDice.Transform.position = whatTheRopeIsConnectedTo.position;

			currentDice.state = DiceState.GrabbedOnRope;
		}

		/// <summary>
		/// Verlet step: each free section keeps its previous motion scaled by the velocity
		/// multiplier and falls by gravity times the fixed step. With strength 1 and 0.02 s, that
		/// is 0.1962 units per step. Twenty constraint passes then restore the section spacing.
		/// </summary>
		private void UpdateRopeSimulation()
		{
			Vector3 forceGravity = new(0f, -9.81f * settings.CurrentProfile.diceOnRopeGravityStrenght, 0f);

			// the first section follows the cursor anchor
			RopeSection anchorSection = allRopeSections[0];
			// Section 0 is pinned to the cursor anchor instead of being integrated.
			anchorSection.pos = whatTheRopeIsConnectedTo.position;
			allRopeSections[0] = anchorSection;

			for (int i = 1; i < allRopeSections.Count; i++)
			{
				var section = allRopeSections[i];

				// position from the previous step, new in this step
				Vector3 velocity = section.pos - section.oldPos;

				// apply the damping
				velocity *= settings.CurrentProfile.diceOnRopeVelocityMultiplayer;

				section.oldPos = section.pos;

				// apply the velocity
				section.pos += velocity;

				// apply the gravity, no need to apply it on the first pos, or just
				var fixedTime = Time.fixedDeltaTime;

				section.pos += forceGravity * fixedTime;

				allRopeSections[i] = section;
			}

			for (int i = 0; i < 20; i++)
			{
				ImplementMaximumStretch();
			}
		}

		/// <summary>
		/// Moves each neighbouring pair back to exactly ropeLength apart, pulling when too far and
		/// pushing when too close. With length 0.5 and distance 0.7, each point moves 0.1 toward
		/// the other. Pair 0 moves only the second point so the pinned section stays put.
		/// </summary>
		private void ImplementMaximumStretch()
		{
			for (int i = 0; i < allRopeSections.Count - 1; i++)
			{
				RopeSection firstSection = allRopeSections[i]; // first
				RopeSection secondSection = allRopeSections[i + 1]; 

				// magnitude between two points
				float difference = (firstSection.pos - secondSection.pos).magnitude;

				// difference we should fix
				float error = Mathf.Abs(difference - settings.CurrentProfile.ropeLength);

				Vector3 direction = Vector3.zero;

				if (difference > settings.CurrentProfile.ropeLength)
				{
					// From the second point toward the first; the second point moves along it and
					// the first moves against it, which closes the gap.
					direction = (firstSection.pos - secondSection.pos).normalized;
				}
				else if (difference < settings.CurrentProfile.ropeLength)
				{
					// If the two points coincide, normalizing yields zero and this pair gets no
					// correction in this pass.
					direction = (secondSection.pos - firstSection.pos).normalized;
				}
				else
				{
					continue; // if they are at correct distances, continue
				}

				Vector3 vectorToCorrect = direction * error; // vector that moves point a and b to correct position

				if(i != 0)
				{
					secondSection.pos += vectorToCorrect * 0.5f;
					allRopeSections[i + 1] = secondSection;

					firstSection.pos -= vectorToCorrect * 0.5f;
					allRopeSections[i] = firstSection;
				}
				else
				{
					secondSection.pos += vectorToCorrect;
					allRopeSections[i + 1] = secondSection;
				}
			}
		}

		/// <summary>
		/// Casts a ray from the active camera through the pointer onto the plane. A ray that is
		/// parallel to the plane or points away from it misses, and the method then returns (10000,
		/// 0, 0).
		/// </summary>
		private Vector3 GetCursorWorldPosition()
		{
			Vector3 tableNormal = Vector3.up;
			Vector3 tablePos = currentDice.diceStartPos;

			if (!castCursorOnTable)
			{
				tableNormal = RG.ActiveCamera.transform.forward * -1;
				tablePos = RG.ActiveCamera.transform.position + RG.ActiveCamera.transform.forward.normalized * currentDice.cameraOffset;
			}

			Plane tablePlane = new(tableNormal, tablePos);
			Ray raycastRay = RG.ActiveCamera.ScreenPointToRay(PointerController.Position);
			if (tablePlane.Raycast(raycastRay, out float enter))
			{
				return raycastRay.GetPoint(enter);
			}

			return Vector3.right * 10000;
		}

		/// <summary>
		/// Identifies the mouse hand of the local player for grab and release calls.
		/// </summary>
		private HandId GetHand(HandType handType)
			=> new(handType, PlayerHub.MyPlayerID);

		private void Log(string text)
		{
		}

		private void LogSpam(string text)
		{
		}

		private void LogWarning(string text)
		{
		}

		private void LogError(string text)
		{
			// Prefixes the message with the runtime class name.
			RG.LogError($"{GetType().Name}: " + text);
		}
	}
}
