/*
 * Builds one lambda node that, when it runs, heals each non-petrified defender by the heal
 * ability's amount, removes Diseased, lifts the downed state and shows a localized heal
 * notification.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
	public class HealingLight : GameplaySequence
	{
		[SerializeField] private int healAmount;
		[SerializeField] private int damageAmount;	
		private const string healLocalizationKey = "Ui/pieceUi/notification/healed";
		
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			return new LambdaSequenceNode(() =>
			{
				var targetsLocal = abilityContext.defenders;
				// Overwrites the serialized healAmount on every run with the heal ability's
				// current amount.
				healAmount = Ability.abilityHeal.GetHealAmount();

				for (int i = 0, len = targetsLocal.Length; i < len; i++)
				{
					if (!targetsLocal[i].HasEffectState(DataKeys.EffectStateType.Petrified))
					{
						var actualHealedAmount = targetsLocal[i].piece.effectSink.Heal(healAmount);
						targetsLocal[i].piece.effectSink.RemoveStatusEffect(DataKeys.EffectStateType.Diseased);
						targetsLocal[i].piece.SetIsDowned(false, gameContext.pieceAndTurnController, abilityContext.attacker.piece, Ability.abilityKey);

						// Only the notification needs a scene object; the heal itself applies
						// either way.
						if (targetsLocal[i].gameObject != null)
						{
							var healedText = GetLocalizedHealText($"{actualHealedAmount}");

							Notification.ShowHeal(targetsLocal[i].piece, targetsLocal[i].gameObject, healedText);
						}
					}
				}
			});
		}
		
		/// <summary>
		/// Puts value into the localized heal template; when the key is missing it logs an error
		/// and returns a fixed fallback text.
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
