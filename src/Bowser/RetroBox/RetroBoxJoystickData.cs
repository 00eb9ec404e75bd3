/*
 * Inspector data for the arcade joystick. It holds the sync proxy, the play position, the joystick
 * model and grabbable, the hand attach points and poses, the button transforms, and the tuning
 * values that RetroBoxJoystick reads.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser.RetroBox
{
	public class RetroBoxJoystickData : MonoBehaviour
	{
		public PhotonObservableProxy observableProxy;

		public Transform playPosition;
		
		[Header("Left side joystick")]
		public Transform joystickRoot;
		public GrabbableData joystickGrabbable;
		public ReturnOnReleaseData returnOnReleaseData;
		public Transform leftHandAttachPoint;

		[Header("Right side buttons")]
		public HandPoseDefinition rightHandButtonPose;
		public HandPoseDefinition retroButtonAHandPose;
		public HandPoseDefinition retroButtonBHandPose;
		public Transform rightHandAttachPoint;

		public Transform primaryButton;
		public Transform secondaryButton;

		/// <summary>
		/// Being non-serialized, this flag is not saved with the scene and starts false.
		/// </summary>
		[System.NonSerialized]
		public bool forceEditorKeyboardControl;

		/// <summary>
		/// This is the tilt in degrees at full deflection on either axis.
		/// </summary>
		public float maxJoystickLean = 20f;
		/// <summary>
		/// The press depth is a world-space drop, and buttonSpeed is the rate in units per second
		/// at which a button travels to it.
		/// </summary>
		public float buttonPressDepth = 0.01f;
		public float buttonSpeed = 1f;
		public float fingerSpeed = 1f;

		[Header("Feedback")]
		public float audioFeedbackTriggerLimit = 0.5f;
	}
}
