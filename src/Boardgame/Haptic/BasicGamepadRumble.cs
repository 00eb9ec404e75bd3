/*
 * Describes one gamepad rumble step: low- and high-frequency motor speeds that GamepadHapticModule
 * holds for duration seconds.
 */
using UnityEngine;

namespace Boardgame.Haptic
{
	[CreateAssetMenu(menuName = "ScriptableObjects/Haptics/NonVR/Basic Gamepad Rumble")]
	[System.Serializable]
	public class BasicGamepadRumble : Haptic
	{
		[SerializeField]
		public float lowFrequency;

		[SerializeField]
		public float highFrequency;

		[SerializeField]
		public float duration;
	}
}
