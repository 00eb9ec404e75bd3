/*
 * Drives a grabbable arcade joystick and its two buttons, syncing them over Photon. On grab, the
 * player's movement is locked and the camera is moved to the play position. The right hand is
 * taken over in a button pose. Each Tick, the local grabber's left thumbstick (remapped to 0..1)
 * and right-controller buttons are sent to the RetroBoxInputHandler and animated onto the joystick
 * and buttons. A remote viewer eases the joystick toward the values received in
 * OnPhotonSerializeView. Releasing restores movement, hand control and the resting pose.
 */
using Bowser.Core;
using Bowser.GameIntegration;
using Photon.Pun;
using UnityEngine;

namespace Bowser.RetroBox
{
	public class RetroBoxJoystick : LocalPlayer.IHandOverrideController, IPunObservable
	{
		/// <summary>
		/// Both axes are kept in 0..1, with 0.5 as the centre, for local and remote input alike.
		/// </summary>
		private Vector2 joystickInput = Vector2.zero;
		private Vector2 receivedJoystickInput = Vector2.zero;

		private RetroBoxJoystickData data;
		private MovementManager movement;
		private LocalPlayer localPlayer;
		private Transform leftHand;
		private Transform rightHand;

		private Vector3 primaryButtonDefaultPos;
		private Vector3 secondaryButtonDefaultPos;

		/// <summary>
		/// This is the gap between the shown and received joystick values, recorded at each network
		/// receive. Tick uses it to pace the remote easing.
		/// </summary>
		private float receivedJoystickInputDistance;
		private bool primaryButtonPressed;
		private bool primaryButtonWasPressed;
		private bool secondaryButtonPressed;
		private bool secondaryButtonWasPressed;

		private float maxLean;

		private float currentPrimaryFingerAnimValue;
		private float currentSecondaryFingerAnimValue;

		private Vector2 previousJoystickInput;
		/// <summary>
		/// Summed signed joystick movement since the last audio cue. Back-and-forth motion cancels
		/// out.
		/// </summary>
		private Vector2 joystickAudioFeedbackCounter;

		private RetroBoxInputHandler inputHandler;

		public bool IsGrabbed;

		public RetroBoxJoystick(RetroBoxJoystickData data, RetroBoxInputHandler inputHandler, GrabbableHandler grabbableHandler, MovementManager movement, LocalPlayer localPlayer)
		{
			this.data = data;
			this.movement = movement;
			this.localPlayer = localPlayer;
			this.inputHandler = inputHandler;

			grabbableHandler.RegisterGrabbableInstance(data.joystickGrabbable);

			// The grab events drive the whole lifecycle: OnGrabBegin starts active input and
			// OnGrabEnd ends it.
			data.joystickGrabbable.OnGrabBegin += OnGrabBegin;
			data.joystickGrabbable.OnGrabEnd += OnGrabEnd;

			leftHand = localPlayer.LeftHand;
			rightHand = localPlayer.RightHand;

			// World positions are captured once here and serve as the rest heights that the
			// buttons return to and press down from.
			primaryButtonDefaultPos = data.primaryButton.transform.position;
			secondaryButtonDefaultPos = data.secondaryButton.transform.position;

			// Registering with the proxy routes Photon's OnPhotonSerializeView calls for this
			// object here.
			data.observableProxy.AddTarget(this);

			maxLean = data.maxJoystickLean;

			new ReturnOnReleaseLogic(data.returnOnReleaseData, data.joystickGrabbable);
		}

		public void Stop()
		{
			data.joystickGrabbable.Stop();
			data.observableProxy.Stop();
			localPlayer = null;
		}

		private void OnGrabBegin(LocalPlayer localPlayer, RGXR_Device playerInputDevice)
		{
			movement.ForceMoveAndTurnDisabled(true, true);
			movement.TeleportCameraTo(data.playPosition.position, data.playPosition.rotation, false, false, false);
			IsGrabbed = true;
			// The right hand drops whatever it holds before its control is overridden with the
			// button pose and snapped to the attach point.
			this.localPlayer.DropGrabbableInHand(RGXR_Device.RightController);
			this.localPlayer.OverrideHandControl(this, RGXR_Device.RightController, data.rightHandButtonPose);
			rightHand.transform.SetPositionAndRotation(data.rightHandAttachPoint.position, data.rightHandAttachPoint.rotation);

			// Resetting the counter stops movement left over from an earlier grab from triggering
			// an immediate audio cue.
			joystickAudioFeedbackCounter = Vector2.zero;
			inputHandler.OnActiveInputStart();
		}

		private void OnGrabEnd(Vector3 throwForce)
		{
			localPlayer.RelinquishHandControl(this, RGXR_Device.RightController);
			// Both finger-blend weights are zeroed so the press poses applied by
			// UpdateButtonFeedback do not stay on the released hand.
			localPlayer.SetBlendHandGesture(false, data.retroButtonAHandPose, 0.0f);
			localPlayer.SetBlendHandGesture(false, data.retroButtonBHandPose, 0.0f);
			movement.ForceMoveAndTurnDisabled(false, false);

			// UpdateButtonFeedback eases the buttons only while grabbed, so they are snapped back
			// to rest here.
			data.primaryButton.position = primaryButtonDefaultPos;
			data.secondaryButton.position = secondaryButtonDefaultPos;

			IsGrabbed = false;
			// ResetState centres the joystick at (0.5, 0.5). The following call then applies zero
			// lean to the model without moving the left hand.
			ResetState();
			UpdateJoystickFeedback(false);
			inputHandler.OnActiveInputEnd();
		}

		private void ResetState()
		{
			// 0.5 is the centre of the remapped 0..1 range, matching a thumbstick at rest.
			joystickInput.x = 0.5f;
			joystickInput.y = 0.5f;

			primaryButtonPressed = false;
			primaryButtonWasPressed = false;
			secondaryButtonPressed = false;
			secondaryButtonWasPressed = false;

		}

		public void Tick()
		{
			if (data.joystickGrabbable.IsLocallyGrabbed)
			{
				// The joystick is read from the left controller, while the buttons come from the
				// right controller.
				joystickInput = BowserXR.GetDeviceVector2(RGXR_Device.LeftController, RGXR_Vector2.PrimaryThumbstick);

				// Remap thumbstick range from -1..1 to 0..1
				joystickInput.x = (joystickInput.x + 1.0f) / 2.0f;
				// For example, a thumbstick value of -1 maps to 0, 0 maps to 0.5, and 1 maps to 1.
				joystickInput.y = (joystickInput.y + 1.0f) / 2.0f;

				primaryButtonPressed = BowserXR.GetDeviceBool(RGXR_Device.RightController, RGXR_Bool.PrimaryButton);
				secondaryButtonPressed = BowserXR.GetDeviceBool(RGXR_Device.RightController, RGXR_Bool.SecondaryButton);

				UpdateOwnerInput(joystickInput, primaryButtonPressed, secondaryButtonPressed);
				UpdateButtonFeedback();
				UpdateJoystickFeedback(true);
			}
			else if (data.joystickGrabbable.IsRemoteGrabbed)
			{
				// Only the joystick is smoothed. Button states are used exactly as received. Each
				// Tick moves by distance / SerializationRate: a gap of 0.2 at rate 10 closes by
				// 0.02 per Tick.
				joystickInput = Vector2.MoveTowards(joystickInput, receivedJoystickInput, receivedJoystickInputDistance * (1.0f / PhotonNetwork.SerializationRate));
				UpdateJoystickFeedback(false);
				UpdateButtonFeedback();
			}
		}

		private void UpdateOwnerInput(Vector2 joystick, bool primaryButton, bool secondaryButton)
		{
			// The joystick and both buttons are forwarded every Tick while grabbed, not only on
			// change, so listeners always see the current state.
			inputHandler.OnJoystickInput(joystickInput);
			inputHandler.OnPrimaryButton(primaryButton);
			inputHandler.OnSecondaryButton(secondaryButton);
		}

		private void UpdateJoystickFeedback(bool updateLocalHand)
		{
			if (updateLocalHand)
			{
				leftHand.transform.SetPositionAndRotation(data.leftHandAttachPoint.position, data.leftHandAttachPoint.rotation);
			}

			// The 0..1 axes map to a lean of up to ±maxLean. With maxLean 20, y = 1 gives -20°
			// pitch and y = 0 gives +20°, while x = 0.75 gives Lerp(-20, 20, 0.75) = 10° roll.
			data.joystickRoot.transform.localRotation = Quaternion.Euler(Mathf.Lerp(maxLean, -maxLean, joystickInput.y),
				0,
				Mathf.Lerp(-maxLean, maxLean, joystickInput.x));

			joystickAudioFeedbackCounter += (joystickInput - previousJoystickInput);
			// Comparing against the squared limit avoids a square root. With a limit of 0.5, a
			// move from centre to one edge (0.5) does not fire, because the check is strictly
			// greater. A full sweep from 0 to 1 does fire.
			if (joystickAudioFeedbackCounter.sqrMagnitude > data.audioFeedbackTriggerLimit * data.audioFeedbackTriggerLimit)
			{
				BowserMotherbrainTriggerHandler.OnRetroBoxJoystickMoved(data.leftHandAttachPoint.position);
				joystickAudioFeedbackCounter = Vector2.zero;
			}

			previousJoystickInput = joystickInput;
		}

		private void UpdateButtonFeedback()
		{
			Vector3 primaryPos = data.primaryButton.position;
			// Each button's world y eases toward its rest height, or the rest height minus
			// buttonPressDepth while held. With a depth of 0.01 and speed 1, a full press takes
			// 0.01 seconds.
			primaryPos.y = Mathf.MoveTowards(primaryPos.y, primaryButtonPressed ? primaryButtonDefaultPos.y - data.buttonPressDepth : primaryButtonDefaultPos.y, data.buttonSpeed * Time.deltaTime);
			data.primaryButton.position = primaryPos;

			Vector3 secondaryPos = data.secondaryButton.position;
			secondaryPos.y = Mathf.MoveTowards(secondaryPos.y, secondaryButtonPressed ? secondaryButtonDefaultPos.y - data.buttonPressDepth : secondaryButtonDefaultPos.y, data.buttonSpeed * Time.deltaTime);
			data.secondaryButton.position = secondaryPos;

			// The finger blend weight moves between 0 and 1 at fingerSpeed per second, so a speed
			// of 1 takes one second to reach the full press pose.
			currentPrimaryFingerAnimValue = Mathf.MoveTowards(currentPrimaryFingerAnimValue, primaryButtonPressed ? 1.0f : 0.0f, data.fingerSpeed * Time.deltaTime);
			localPlayer.SetBlendHandGesture(false, data.retroButtonAHandPose, currentPrimaryFingerAnimValue);

			currentSecondaryFingerAnimValue = Mathf.MoveTowards(currentSecondaryFingerAnimValue, secondaryButtonPressed ? 1.0f : 0.0f, data.fingerSpeed * Time.deltaTime);
			localPlayer.SetBlendHandGesture(false, data.retroButtonBHandPose, currentSecondaryFingerAnimValue);

			// The cue fires only on the false-to-true transition, so holding a button plays it
			// once.
			if (!primaryButtonWasPressed && primaryButtonPressed)
			{
				BowserMotherbrainTriggerHandler.OnRetroBoxButtonPressed(data.primaryButton.position);
			}

			if (!secondaryButtonWasPressed && secondaryButtonPressed)
			{
				BowserMotherbrainTriggerHandler.OnRetroBoxButtonPressed(data.secondaryButton.position);
			}

			// The previous states must be stored after the edge checks, or a press would never be
			// detected.
			primaryButtonWasPressed = primaryButtonPressed;
			secondaryButtonWasPressed = secondaryButtonPressed;
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			// The four values must be read back in the same order and with the same types as they
			// are written.
			if (stream.IsWriting)
			{
				stream.SendNext(joystickInput.x);
				stream.SendNext(joystickInput.y);
				stream.SendNext(primaryButtonPressed);
				stream.SendNext(secondaryButtonPressed);
			}
			else
			{
				receivedJoystickInput.x = (float)stream.ReceiveNext();
				receivedJoystickInput.y = (float)stream.ReceiveNext();
				primaryButtonPressed = (bool)stream.ReceiveNext();
				secondaryButtonPressed = (bool)stream.ReceiveNext();
				// The distance is measured from the currently shown value, so a larger jump
				// produces faster easing in Tick.
				receivedJoystickInputDistance = Vector2.Distance(joystickInput, receivedJoystickInput);
			}
		}
	}
}
