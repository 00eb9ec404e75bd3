/*
 * Holds the state of one die roll and the motion math applied to it. Grab records positions,
 * spinning rotates the transform directly around randomly drifting axes, and CalculateVelocity
 * samples position and facing about every 0.02 s. The throw code turns those samples into force
 * and torque. DiceBehaviourSystem creates one for each assembled die on the local turn and drops
 * it after the throw. On the NonVrPlayStation5 platform, a haptic effect plays while the die
 * spins.
 */
using UnityEngine;
using Prototyping;
using Boardgame.Networking;
using Boardgame.Haptic;

namespace Boardgame.NonVR.DiceHandling
{
	public class NonVRDiceData
    {
		public DiceBehaviourSystem.ForceSource spinSource;
		public Rigidbody Rigidbody { get; private set; }
		public Transform Transform { get; private set; }

		public NonVRGrabbableDice Grabbable { get; private set; }
		public NonVRDiceIdleAnimation IdleAnimation { get; private set; }
		public DiceBehaviourSystem.DiceState state;
		public bool wasThrown = false;
	
		/// <summary>
		/// Seeded from the idle animation's time, so the bobbing in UpdateSpinning continues from
		/// the idle phase.
		/// </summary>
		public float spinAnimTime;
		public bool IsSpinning { get; private set; } = false;
		public float cameraOffset = 0;

		// start pos of the dice thats being rolled
		public Vector3 diceStartPos = Vector3.zero;

		private float spinSpeed;
		/// <summary>
		/// Floor applied to the rope spin magnitude before it is clamped.
		/// </summary>
		private const float minMagnitudeZ = 0.1f;

		// stores the position and forward of dice when its being throw, to compute angular and positional velocity
		public Vector3 previousDicePos = Vector3.zero;
		public Vector3 previousDiceForw;

		/// <summary>
		/// Displacement per sample rather than per second; angularVelocity is the Euler change in
		/// facing between samples times 0.05.
		/// </summary>
		public Vector3 velocity;
		public Vector3 angularVelocity;

		private float velocityTimeCheck = 0f;

		// remember prev velocity when changings dice state so we can update
		private float prevSpinSpeed = 0;

		private float rotRight = 0;
		private float targetRndRight = 0;

		private float rotUp = 0;
		private float targetRndUp = 0;
		private float timeUpCheck = 0;
		private float timeUpRnd = 0;

		private float timeRightCheck = 0;
		private readonly NonVRDiceSettings settings;

		/// <summary>
		/// Fixed at construction; the non-rope spin bobs around this position.
		/// </summary>
		private Vector3 startPosition = Vector3.zero;
		/// <summary>
		/// Where ResetToGrabPosition puts the die; it is set on grab and follows the die while on
		/// the rope.
		/// </summary>
		private Vector3 onGrabPosition = Vector3.zero;

		private IHapticModule hapticModule = null;

		/// <summary>
		/// Takes Transform from the rigidbody, remembers the spawn position and camera distance,
		/// and randomizes the rotation, so every roll starts from a new orientation.
		/// </summary>
		public NonVRDiceData(Rigidbody rigidbody, NonVRDiceIdleAnimation idleAnimation, NonVRGrabbableDice grabbable
			, NonVRDiceSettings settings)
		{
			Rigidbody = rigidbody;
			IdleAnimation = idleAnimation;
			Grabbable = grabbable;
			this.settings = settings;
			Transform = rigidbody.transform;

			startPosition = Transform.position;

			spinSource = DiceBehaviourSystem.ForceSource.None;
			state = DiceBehaviourSystem.DiceState.WaitingForGrab;

			idleAnimation.Pause(false);
			Transform.rotation = Random.rotationUniform;
			wasThrown = false;
			cameraOffset = Vector3.Distance(Transform.position, RG.ActiveCamera.transform.position);

			// The haptic module is fetched only on this platform; the spin calls also check for
			// null.
			if(MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5)
			{
				hapticModule = Ps5ManagerFactory.GetOrCreatePs5Manager().GetHapticModule();
			}
		}
		public void Grab()
		{
			onGrabPosition = Transform.position;
			state = DiceBehaviourSystem.DiceState.Grabbed;
			// Distance is re-measured at grab time because the die may have moved since
			// construction.
			cameraOffset = Vector3.Distance(Transform.position, RG.ActiveCamera.transform.position);
			if (spinSource == DiceBehaviourSystem.ForceSource.None)
			{
				spinSource = DiceBehaviourSystem.ForceSource.Mouse;	
			}
		}

		/// <summary>
		/// Example: spinSpeed 5 with spinMaxSpeed 20 gives 0.25; spinSpeed 2 gives 0.1, which is
		/// raised to 0.2.
		/// </summary>
		public float GetSpinMultiplayer()
		{
			return Mathf.Clamp(spinSpeed / settings.spinMaxSpeed, 0.2f, 1.0f);
		}

		public void StartSpining()
		{
			spinAnimTime = IdleAnimation.time;
			spinSpeed = settings.spinStartSpeed;
			IsSpinning = true;

			if(MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5)
			{
				hapticModule?.Play(HapticHand.Unspecified, HapticId.AdvancedHoverButton, true);
			}
		}

		/// <summary>
		/// The right target is re-rolled every 1 + 2·timeUpRnd s and the up target every 1 +
		/// timeUpRnd s, with timeUpRnd re-rolled at each up refresh. Both targets fall in [-2, 2]
		/// and are scaled by the spin speed.
		/// </summary>
		public void UpdateSpinning(bool isOnRope, Transform parent, bool quickPress = false)
		{
			if(Time.realtimeSinceStartup - timeRightCheck > 1f + timeUpRnd * 2)
			{
				timeRightCheck = Time.realtimeSinceStartup;
				targetRndRight = Random.Range(-2f, 2f);
			}

			if (Time.realtimeSinceStartup - timeUpCheck > 1f + timeUpRnd)
			{
				targetRndUp = Random.Range(-2f, 2f);
				timeUpCheck = Time.realtimeSinceStartup;
				timeUpRnd = Random.Range(0f, 1f);
			}

			// speed is equal to cursor velocity
			if(isOnRope)
			{
				// Tracking the die here means ResetToGrabPosition after a rope throw leaves it at
				// the release point.
				onGrabPosition = Transform.position;

				// The magnitude is never negative, so only the upper clamp matters. The 0.1 floor
				// is then raised again by the clamp to at least 2; for example, zero velocity
				// yields a speed of 2.
				float magnitudeSpeed =
					Mathf.Clamp(velocity.magnitude * settings.magnitudeMultiplayer, -settings.maxMagnitude, settings.maxMagnitude);

				if (Mathf.Abs(magnitudeSpeed) < minMagnitudeZ)
				{
					magnitudeSpeed = Mathf.Sign(magnitudeSpeed) * minMagnitudeZ;
				}

				float diceSpinSpeedUpdated = Mathf.Clamp(magnitudeSpeed, 2, settings.spinMaxSpeed);

				// Speeding up lerps three times faster than slowing down; prevSpinSpeed holds last
				// frame's speed.
				float signSpeedMultiplayer = (prevSpinSpeed < diceSpinSpeedUpdated) ? 3 : 1;

				float step = Time.deltaTime * settings.spinAccelerationOnRope * signSpeedMultiplayer;
				spinSpeed = Mathf.Lerp(spinSpeed, diceSpinSpeedUpdated, step);
				prevSpinSpeed = spinSpeed;

				rotRight = Mathf.Lerp(rotRight, targetRndRight * spinSpeed, Time.deltaTime * 0.5f);
				rotUp = Mathf.Lerp(rotUp, targetRndUp * spinSpeed, Time.deltaTime * 0.5f);

				Transform.Rotate(parent.right, rotRight, 
					Space.Self);
				Transform.Rotate(parent.up, rotUp,
					Space.Self);
				// Rotate takes degrees, so spinSpeed is applied as degrees each call.
				Transform.Rotate(parent.forward, spinSpeed, 
					Space.Self);
			}
			else // hold dice with mouse button
			{
				// quickPress triples the approach rate; the throw coroutine uses it to finish a
				// short button spin.
				if(quickPress)
				{
					spinSpeed = Mathf.SmoothStep(spinSpeed, settings.spinMaxSpeed, Time.deltaTime * settings.spinAccelerationStatic * 3f);
				}
				else
				{
					spinSpeed = Mathf.SmoothStep(spinSpeed, settings.spinMaxSpeed, Time.deltaTime * settings.spinAccelerationStatic);
				}

				rotRight = Mathf.SmoothStep(rotRight, targetRndRight * spinSpeed, Time.deltaTime * 1.2f);
				rotUp = Mathf.SmoothStep(rotUp, targetRndUp * spinSpeed, Time.deltaTime * 1.2f);

				// Rotate the cube quickly
				Transform.Rotate(parent.forward, rotRight, Space.Self);
				Transform.Rotate(parent.up, rotUp, Space.Self);
				Transform.Rotate(parent.right, spinSpeed, Space.Self);
				spinAnimTime += Time.deltaTime;

				// The position is set anew each frame, lifting the die by the noise value above
				// its spawn position.
				Transform.position = startPosition 
					+ Vector3.up * Mathf.PerlinNoise(spinAnimTime, Mathf.Sin(spinAnimTime));
			}
		}

		public void CalculateVelocity()
		{
			// Throttled by real time, so at most one sample is taken every 0.02 s.
			if (Time.realtimeSinceStartup - velocityTimeCheck > 0.02f)
			{
				velocityTimeCheck = Time.realtimeSinceStartup;

				velocity = (Transform.position - previousDicePos);
				// eulerAngles reports each axis in 0 to 360, so a 10° turn gives 0.5 and a -10°
				// turn gives 17.5.
				angularVelocity = Quaternion.FromToRotation(previousDiceForw, Transform.forward).eulerAngles * 0.05f;
		
				previousDiceForw = Transform.forward;
				previousDicePos = Transform.position;
			}
		}

		public void StopSpinning()
		{
			IsSpinning = false;

			if(MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5)
			{
				hapticModule?.TurnOff(HapticHand.Unspecified);
			}
        }

		public void ResetRigidbody()
		{
			Rigidbody.velocity = Vector3.zero;
			Rigidbody.angularVelocity = Vector3.zero;
		}

		public void ResetToGrabPosition()
		{
			// The die's object may already be destroyed when the throw coroutine calls this.
			if(Transform != null)
			{
				Transform.position = onGrabPosition;
			}
		}
	}
}
