/*
 * Plays haptics on a gamepad by turning a registry entry into an iterator of rumble steps, which
 * Tick advances once per frame. Play only builds the iterator; nothing reaches the motors until
 * Tick runs. A new Play replaces any sequence already in progress. The audio-group overload and
 * TurnOff work on audio sources instead of the motors.
 */
using Boardgame.NonVR;
using DarkTonic.MasterAudio;
using Prototyping;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Boardgame.Haptic
{
	public class GamepadHapticModule : IHapticModule
	{
		public GamepadHapticModule(HapticRegistry hapticRegistry)
		{
			this.hapticRegistry = hapticRegistry;
		}

		public void Play(HapticHand hapticHand, HapticId hapticId, bool loop = false)
		{
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && !NonVrInput.IsGamepad)
				return;

			// The advanced registry is used only when the regular lookup returns null or an empty
			// array.
			var haptics = hapticRegistry.GetHaptics(hapticId);
			if (haptics == null || haptics.Length == 0)
			{
				haptics = hapticRegistry.GetAdvancedHaptics(hapticId);
				if (haptics == null || haptics.Length == 0)
				{
					return;
				}
			}

			// On PlayStation 5 no iterator is started. currentHapticDurationLeft is not reset
			// here, so a replacement sequence starts only after any wait left from the previous
			// step runs out.
			if (MotherbrainGlobalVars.SelectedPlatform != MotherbrainPlatform.NonVrPlayStation5)
			{
				hapticIterator?.Dispose();

				hapticIterator = PlayHapticIterator(haptics);
			}
		}

		public void Play(HapticHand hapticHand, string audioGroupName, bool playOnSpeaker = true, bool loop = false)
		{
			if (!MasterAudio.Instance)
				return;

			// Each link from the group to its first source to that source's clip is checked, and a
			// missing link ends the call silently. Only the first source's clip is used.
			MasterAudio.AudioGroupInfo audioGroupInfo = MasterAudio.GetGroupInfo(audioGroupName);

			if (audioGroupInfo == null)
				return;

			if (audioGroupInfo.Sources.Count <= 0)
				return;

			if (audioGroupInfo.Sources[0] == null)
				return;

			if (!audioGroupInfo.Sources[0].Source)
				return;

			AudioClip audioClip = audioGroupInfo.Sources[0].Source.clip;
			if (audioClip == null)
				return;

			Play(hapticHand, audioClip, playOnSpeaker, loop);
		}

		public void Reset(HapticHand hapticHand, HapticId hapticId)
		{

		}

		/// <summary>
		/// Example with steps of 0.2 s and 0.1 s. One Tick applies the first speeds and stores 0.2.
		/// Later Ticks subtract deltaTime until the stored time is no longer above zero. The next
		/// Tick applies the second step, and the one after finds the iterator finished, which
		/// zeroes the motors, and then drops the iterator. Any overshoot below zero is discarded.
		/// </summary>
		public void Tick()
		{
			if (hapticIterator is null)
				return;
			// Are we waiting for a haptic duration to actually finish?
			if (currentHapticDurationLeft > 0f)
			{
				currentHapticDurationLeft -= Time.deltaTime;
				return;
			}

			// Have we finished the haptic?
			if (!hapticIterator.MoveNext())
			{
				currentHapticDurationLeft = 0f;
				hapticIterator.Dispose();
				hapticIterator = null;
				return;
			}

			// We should start waiting for this hapticifications duration.
			currentHapticDurationLeft = hapticIterator.Current;
		}

		public void TurnOff(HapticHand hapticHand)
		{
			// Uses the static HapticRegistry.Instance rather than the constructor's registry, and
			// falls back to an AudioSource on the registry's GameObject. Only these audio sources
			// are stopped; the motors and any running step sequence are left as they are.
			var audioSource = HapticRegistry.Instance.controllerHapticAudioSource;
			if (audioSource == null && !HapticRegistry.Instance.TryGetComponent(out audioSource))
			{
				RG.LogError("Error playing GamepadHaptic - No AudioSource found");
				return;
			}

			audioSource.Stop();

			var audioSourceSpeaker = HapticRegistry.Instance.controllerSpeakerAudioSource;
			if (audioSourceSpeaker == null)
			{
				RG.LogError("Error playing GamepadSpeaker - No AudioSource found");
				return;
			}

			audioSourceSpeaker.Stop();
		}

		private IEnumerator<float> PlayHapticIterator(Haptic[] haptics)
		{
			foreach (var haptic in haptics)
			{
				// Entries that are not BasicGamepadRumble are skipped within the same MoveNext and
				// add no wait.
				if (haptic is not BasicGamepadRumble basicGamepadRumble)
					continue;

				SetMotorSpeeds(basicGamepadRumble.lowFrequency, basicGamepadRumble.highFrequency);

				yield return basicGamepadRumble.duration;
			}

			// This runs only on the final MoveNext, so disposing the iterator early from Play does
			// not zero the motors.
			SetMotorSpeeds(0, 0);
			yield break;
		}

		private void SetMotorSpeeds(float lowFrequency, float highFrequency)
		{
			Gamepad.current?.SetMotorSpeeds(lowFrequency, highFrequency);
		}

		private readonly HapticRegistry hapticRegistry;

		private float currentHapticDurationLeft = 0.0f;
		private IEnumerator<float> hapticIterator;

		private void Play(HapticHand hapticHand, AudioClip audioClip, bool playOnSpeaker, bool loop)
		{
		}

		private float GetPanStereo(HapticHand hapticHand)
		{
			switch (hapticHand)
			{
				case HapticHand.Unspecified:
					return 0;

				case HapticHand.LeftHand:
					return -1;

				case HapticHand.RightHand:
					return 1;

				default:
					return 0;
			}
		}
	}
}
