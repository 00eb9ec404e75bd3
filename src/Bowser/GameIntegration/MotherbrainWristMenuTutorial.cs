/*
 * Makes a wrist menu reminder from a prefab under the given parent and switches it on or off.
 * Showing activates its text and visuals, enables the look-at component and plays the particles;
 * hiding reverses each step. The reminder starts hidden, because the constructor calls
 * HideReminder right away.
 */
using System;
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class MotherbrainWristMenuTutorial
	{
		private readonly MotherbrainWristMenuTutorialData wristMenuReminder;

		public MotherbrainWristMenuTutorial(MotherbrainWristMenuTutorialData wristMenuReminderPrefab, Transform reminderParent)
		{
			wristMenuReminder = UnityEngine.Object.Instantiate<MotherbrainWristMenuTutorialData>(wristMenuReminderPrefab, reminderParent);
			HideReminder();
		}

		public void ShowReminder()
		{
			ToggleReminder(true);
		}

		public void HideReminder()
		{
			ToggleReminder(false);
		}

		private void ToggleReminder(bool enabled)
		{
			wristMenuReminder.wristReminderText.gameObject.SetActive(enabled);
			wristMenuReminder.wristReminderVisuals.gameObject.SetActive(enabled);
			
			// The look-at component and particles are optional in the prefab, so each is
			// null-checked; the text and visuals are not.
			if (wristMenuReminder.rotateTowardsPlayer != null)
			{
				wristMenuReminder.rotateTowardsPlayer.enabled = enabled;
			}

			if (wristMenuReminder.wristReminderParticles != null)
			{
				if (enabled)
				{
					wristMenuReminder.wristReminderParticles.Play();
				}
				else
				{
					wristMenuReminder.wristReminderParticles.Stop();
				}
			}
		}
	}
}
