/*
 * Plays registry haptics as immediate impulses on the XR controller devices chosen by hand.
 */
using System;
using UnityEngine;
using UnityEngine.XR;

namespace Boardgame.Haptic
{
	public class XrHapticModule : IHapticModule
	{
		private readonly HapticRegistry hapticRegistry;
		/// <summary>
		/// The node arrays are built once in the constructor and reused by every Play call.
		/// </summary>
		private readonly XRNode[] bothHands;
		private readonly XRNode[] leftHand;
		private readonly XRNode[] rightHand;


		public XrHapticModule(HapticRegistry hapticRegistry)
		{
			this.hapticRegistry = hapticRegistry;
			bothHands = new[] { XRNode.LeftHand, XRNode.RightHand };
			leftHand = new[] { XRNode.LeftHand };
			rightHand = new[] { XRNode.RightHand };
		}

		public void Play(HapticHand hapticHand, HapticId hapticId, bool loop = false)
		{
			// Only the regular registry is read; there is no fallback to the advanced list.
			var haptics = hapticRegistry.GetHaptics(hapticId);

			if (haptics == null || haptics.Length < 1)
				return;

			XRNode[] xrNodes;
			switch (hapticHand)
			{
				case HapticHand.Unspecified:
					xrNodes = bothHands;
					break;

				case HapticHand.LeftHand:
					xrNodes = leftHand;
					break;

				case HapticHand.RightHand:
					xrNodes = rightHand;
					break;

				default:
					// Unspecified plays on both hands; any value outside the three handled cases
					// throws.
					throw new ArgumentOutOfRangeException(nameof(hapticHand), hapticHand, null);
			}

			// Every XrHapticImpulse entry is sent in the same call rather than in sequence, unlike
			// the gamepad module. Other Haptic subclasses are ignored.
			for (var i = 0; i < haptics.Length; i++)
			{
				var haptic = haptics[i];
				if (haptic is XrHapticImpulse xrHapticImpulse)
				{
					PlayXrHapticImpulse(xrHapticImpulse, xrNodes);
				}
			}
		}

		public void Play(HapticHand hapticHand, string audioGroupName, bool playOnSpeaker = true, bool loop = false)
		{

		}

		private void PlayXrHapticImpulse(XrHapticImpulse xrHapticImpulse, XRNode[] xrNodes)
		{
			for (int i = 0; i < xrNodes.Length; i++)
			{
				InputDevice inputDevice = InputDevices.GetDeviceAtXRNode(xrNodes[i]);
				// Devices that are not currently valid are skipped.
				if (inputDevice.isValid)
				{
					var amplitude = xrHapticImpulse.amplitude;
					var duration = xrHapticImpulse.duration;
					inputDevice.SendHapticImpulse(0, amplitude, duration);
				}
			}
		}

		public void Tick()
		{
		}

		public void TurnOff(HapticHand hapticHand)
		{
		}

		public void Reset(HapticHand hapticHand, HapticId hapticId)
		{
		}
	}
}
