/*
 * Holds a serialized heal amount and the localization key used for heal notifications.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
	public class HolyWater : GameplaySequence
	{
		[SerializeField] private int healAmount;
		private const string healLocalizationKey = "Ui/pieceUi/notification/healed";

		/// <summary>
		/// Puts value into the localized heal template, or logs an error and returns a fixed
		/// fallback text when the key is missing.
		/// </summary>
		private string GetLocalizedHealText(string value)
		{
			if (Singleton<Fidelity.Localization.Locale>.Instance.TryGetString(healLocalizationKey, out var localizedText))
			{
				return string.Format(localizedText, value);
			}

			RG.LogError($"Localization missing for {healLocalizationKey}");
			return "Localization missing";
		}
	}
}
