/*
 * Animates one hand. The owner, or an unnetworked hand, reads trigger and grip from its
 * controller, while remote copies move toward values received over Photon; either way the values
 * feed the animator's Pinch and Grab floats on each Tick. One discrete pose is toggled through
 * animator bools, and any number of blended poses through animator floats. Setup must run first,
 * because it builds the lookups from each pose to its list index (its network ID) and to the
 * animator hash of its name.
 */
using Photon.Pun;
using Bowser.Core;
using UnityEngine;
using System.Collections.Generic;

namespace Bowser.GameIntegration
{
	public class BowserMotherbrainHandGesture : MonoBehaviour
	{
		public float PinchValue => pinchValue;
		public float GrabValue => grabValue;

		[SerializeField] private HandPoseList handPoseList;
		[SerializeField] private PhotonView photonView = null;
		[SerializeField] private Animator handAnimator = null;
		/// <summary>
		/// Maximum change per Tick for remote pinch and grab, independent of frame time. At 0.12,
		/// going from 0 to 1 takes nine ticks.
		/// </summary>
		[SerializeField] private float remoteSmoothingSpeed = 0.12f;

		private float pinchValue;
		private float grabValue;
		private float remoteTargetPinchValue;
		private float remoteTargetGrabValue;

		private HandPoseDefinition activeHandPose;
		private HandPoseDefinition receivedHandPose;
		private Dictionary<HandPoseDefinition, int> handPoseToIndex;
		private Dictionary<HandPoseDefinition, int> handPoseToHash;
		private Dictionary<HandPoseDefinition, float> blendHandPoses;
		// 0 Left
		// 1 Right
		private bool networked;
		private RGXR_Device controller;

		const int NO_HAND_POSE = -1;
		private readonly int pinchHash = Animator.StringToHash("Pinch");
		private readonly int grabHash = Animator.StringToHash("Grab");

		public void Setup(bool isLeft, bool networked)
		{
			this.networked = networked;
			pinchValue = 0;
			grabValue = 0f;
			controller = isLeft ? RGXR_Device.LeftController : RGXR_Device.RightController;

			// Gotta hash them to animators
			var numHandPoses = handPoseList.handPoses.Count;
			var handPoseHashes = new string[numHandPoses];
			handPoseToHash = new Dictionary<HandPoseDefinition, int>(numHandPoses);
			handPoseToIndex = new Dictionary<HandPoseDefinition, int>(numHandPoses);

			// A pose's position in the list is its network ID, so sender and receiver need the
			// same list order. Animator parameters must be named after the poses, and a duplicate
			// pose in the list makes Add throw.
			for (var i = 0; i < handPoseList.handPoses.Count; i++)
			{
				var handPose = handPoseList.handPoses[i];
				handPoseHashes[i] = handPose.name;
				handPoseToIndex.Add(handPose, i);
				handPoseToHash.Add(handPose, Animator.StringToHash(handPoseHashes[i]));
			}

			blendHandPoses = new Dictionary<HandPoseDefinition, float>();
		}

		public void Tick()
		{
			if (photonView.IsMine || !networked)
			{
				pinchValue = BowserXR.GetDeviceFloat(controller, RGXR_Float.PrimaryTrigger);
				grabValue = BowserXR.GetDeviceFloat(controller, RGXR_Float.PrimaryGrip);
			}
			else if (networked && !photonView.IsMine)
			{
				// MoveTowards steps toward the received target without overshooting it.
				pinchValue = Mathf.MoveTowards(pinchValue, remoteTargetPinchValue, remoteSmoothingSpeed);
				grabValue = Mathf.MoveTowards(grabValue, remoteTargetGrabValue, remoteSmoothingSpeed);
			}
			// Animator floats are skipped while the animator's object is inactive, but the values
			// are still tracked.
			if (handAnimator != null && handAnimator.gameObject.activeInHierarchy)
			{
				handAnimator.SetFloat(pinchHash, pinchValue);
				handAnimator.SetFloat(grabHash, grabValue);
			}

			RefreshHandPose();
		}

		public void SetHandPose(HandPoseDefinition handPose)
		{
			// The pose is only recorded here. The animator and activeHandPose change on the next
			// Tick, through RefreshHandPose.
			receivedHandPose = handPose;
		}

		public void SetBlendHandPose(HandPoseDefinition handPose, float value)
		{
			// A non-positive value removes a tracked pose after zeroing its animator float. For a
			// pose not yet tracked, any value is stored as is, even zero.
			if (value <= 0 && blendHandPoses.ContainsKey(handPose))
			{
				if (handAnimator != null)
					handAnimator.SetFloat(handPoseToHash[handPose], 0f);
				blendHandPoses.Remove(handPose);
			}
			else if (handPose != null)
				blendHandPoses[handPose] = value;
		}

		private void RefreshHandPose()
		{
			if (handAnimator == null)
				return;
			
			// If the received pose is different, disable the old one (if any) and enable the new one. 
			if (receivedHandPose != activeHandPose)
			{
				// Turns off the old pose's bool before turning on the new one. A null
				// receivedHandPose just clears the active pose.
				if (activeHandPose != null)
					handAnimator.SetBool(handPoseToHash[activeHandPose], false);
				if (receivedHandPose != null)
					handAnimator.SetBool(handPoseToHash[receivedHandPose], true);
				activeHandPose = receivedHandPose;
			}

			// Blended poses? Set blended values here. 
			if (blendHandPoses.Count > 0)
			{
				foreach (var blend in blendHandPoses)
				{
					handAnimator.SetFloat(handPoseToHash[blend.Key], blend.Value);
				}
			}
		}

		public void OnPhotonSerializeView(PhotonStream stream)
		{
			if (!networked)
				return;
			
			if (stream.IsWriting)
			{
				// Sends activeHandPose, which only follows receivedHandPose after RefreshHandPose
				// has run with an animator present.
				if (activeHandPose == null)
					stream.SendNext(NO_HAND_POSE);
				else
					stream.SendNext(handPoseToIndex[activeHandPose]);

				stream.SendNext(pinchValue);
				stream.SendNext(grabValue);
				// Wire layout: pose index or -1, pinch, grab, blend count, then an index and a
				// value for each blend.
				stream.SendNext(blendHandPoses.Count);
				foreach (var blend in blendHandPoses)
				{
					stream.SendNext(handPoseToIndex[blend.Key]);
					stream.SendNext(blend.Value);
				}
			}
			else
			{
				int poseIndex = (int)stream.ReceiveNext();
				// Any index outside the list clears the pose instead of throwing.
				if (poseIndex == NO_HAND_POSE)
					receivedHandPose = null;
				else if (poseIndex >= 0 && poseIndex < handPoseList.handPoses.Count)
					receivedHandPose = handPoseList.handPoses[poseIndex];
				else
					receivedHandPose = null;

				remoteTargetPinchValue = (float)stream.ReceiveNext();
				remoteTargetGrabValue = (float)stream.ReceiveNext();
				int blendedCount = Mathf.Clamp((int)stream.ReceiveNext(), 0, handPoseList.handPoses.Count);
				// Blends are replaced in full on every update, so a pose the sender removed is given
				// zero and stops being refreshed here.
				if (handAnimator != null)
					foreach (var blend in blendHandPoses)
						handAnimator.SetFloat(handPoseToHash[blend.Key], 0f);
				blendHandPoses.Clear();
				for (int i = 0; i < blendedCount; i++)
				{
					int blendIndex = (int)stream.ReceiveNext();
					float blendValue = (float)stream.ReceiveNext();
					// Out-of-range blend indices are still read and then dropped, so the following
					// values keep their place in the stream.
					if (blendIndex >= 0 && blendIndex < handPoseList.handPoses.Count)
						blendHandPoses[handPoseList.handPoses[blendIndex]] = blendValue;
				}
			}
		}
	}
}
