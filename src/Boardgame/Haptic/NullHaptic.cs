/*
 * A no-op haptic module that the factory uses for VR in the editor. Every call returns at once, so
 * callers can hold a module without null checks.
 */
using UnityEngine;

namespace Boardgame.Haptic
{
	public class NullHaptic : IHapticModule
	{
		#region Public methods

		public void Play(HapticHand hapticHand, string audioGroupName, bool playOnSpeaker = true, bool loop = false) {}
		public void Tick() { }

		public void Play(HapticHand hapticHand, HapticId hapticId, bool loop = false) {}

		public void TurnOff(HapticHand hapticHand) {}

		public void Reset(HapticHand hapticHand, HapticId hapticId) {}

		#endregion
	}
}
