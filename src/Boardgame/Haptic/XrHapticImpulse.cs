/*
 * Describes one XR impulse: the amplitude and duration passed to InputDevice.SendHapticImpulse on
 * channel 0.
 */
using UnityEngine;

namespace Boardgame.Haptic
{
	[CreateAssetMenu(menuName = "ScriptableObjects/Haptics/Xr/Xr Haptic Impulse")]
	[System.Serializable]
	public class XrHapticImpulse : Haptic
	{
		[SerializeField]
		public float amplitude;

		[SerializeField]
		public float duration;
	}
}
