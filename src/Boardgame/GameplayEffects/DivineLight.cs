/*
 * A gameplay sequence holding serialized heal and damage amounts. Its helper builds the heal
 * notification text: the localized template found under the heal key is formatted with the given
 * value, and a missing key logs an error and returns a fixed fallback string.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity.Localization;
using Prototyping;
using UnityEngine;
using static Boardgame.GameplayEffects.GameplaySequence;
using static Fidelity.Singleton.Singleton<Fidelity.Localization.Locale>;

namespace Boardgame.GameplayEffects
{
    public class DivineLight : GameplaySequence
    {
        [SerializeField] int healAmount;
        [SerializeField] int damageAmount;
        private const string healLocalizationKey = "Ui/pieceUi/notification/healed";

        private string GetLocalizedHealText(string value)
        {
            if (Instance.TryGetString(healLocalizationKey, out var text))
            {
                return string.Format(text, value);
            }
            RG.LogError($"Localization missing for {healLocalizationKey}");
            return "Localization missing";
        }
    }
}
