/*
 * Turns stat types into localized UI titles by looking up a fixed key per type and resolving it
 * through the Locale singleton at call time.
 */
using System;
using System.Collections.Generic;
using Fidelity.Localization;

using Fidelity.Singleton;
namespace Boardgame.BoardEntities
{
    public static class StatTypeLocalization
    {
        private const string localizationPath = "Ui/pieceUi/info/";
        private const string statsTitleLocKey = "Ui/pieceUi/info/statsTitle";

        /// <summary>
        /// Only these six stat types have titles; every other Stats.Type has no key here.
        /// </summary>
        private static readonly Dictionary<Stats.Type, string> locKeysPerStatType = new Dictionary<Stats.Type, string>
        {
            { Stats.Type.ActionPoints, "Ui/pieceUi/info/apTitle" },
            { Stats.Type.AttackDamage, "Ui/pieceUi/info/attackTitle" },
            { Stats.Type.CritDamage, "Ui/pieceUi/info/critAttackTitle" },
            { Stats.Type.CardPowder, "Ui/pieceUi/info/manaTitle" },
            { Stats.Type.MoveRange, "Ui/pieceUi/info/movementTitle" },
            { Stats.Type.Health, "Ui/pieceUi/info/healthTitle" },

        };

        public static string GetStatsTitle()
        {
            return Localize(statsTitleLocKey);
        }

        public static string GetLocalizationFor(Stats.Type type)
        {
            if (locKeysPerStatType.TryGetValue(type, out string key))
            {
                return Localize(key);
            }

            // Unmapped types yield an empty string rather than a lookup failure.
            return "";
        }

        private static string Localize(string key)
        {
            return Singleton<Locale>.Instance.GetString(key);
        }
    }
}
