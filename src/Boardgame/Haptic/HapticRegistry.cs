using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Haptic
{
	/// <summary>
	/// Scene-wide haptic lookup. Only the first instance to wake becomes Instance, and destroying
	/// that instance clears it.
	/// </summary>
	public class HapticRegistry : MonoBehaviour
	{
		public static HapticRegistry Instance;

		/// <summary>
		/// Shared empty result for unknown ids, so callers can test Length without allocating.
		/// </summary>
		private readonly Haptic[] noHaptics = new Haptic[0];

		public Haptic[] GetHaptics(HapticId id)
		{
			// HapticId.None returns null rather than the empty array, so callers check for null
			// before reading Length.
			if (id == HapticId.None)
				return null;

			for (var i = 0; i < hapticRegistry.Count; i++)
			{
				// First match wins; duplicate ids after it are never used.
				if (hapticRegistry[i].hapticId == id)
					return hapticRegistry[i].haptics;
			}

			return noHaptics;
		}

		public Haptic[] GetAdvancedHaptics(HapticId id)
		{
			if (id == HapticId.None)
				return null;

			for (var i = 0; i < advancedHapticRegistry.Count; i++)
			{
				if (advancedHapticRegistry[i].hapticId == id)
					return advancedHapticRegistry[i].haptics;
			}

			return noHaptics;
		}

		[Header("1. Add a new FeedbackId in HapticId.cs")]
		public List<HapticRegistryMapping> hapticRegistry = new List<HapticRegistryMapping>();
		public List<HapticRegistryMapping> advancedHapticRegistry = new List<HapticRegistryMapping>();

		public AudioSource controllerHapticAudioSource;
		public AudioSource controllerSpeakerAudioSource;

		private void Awake()
		{
			if (Instance != null)
				return;
			Instance = this;
		}

		public void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		[System.Serializable]
		public struct HapticRegistryMapping
		{
			public HapticId hapticId;
			public Haptic[] haptics;
		}
	}
}
