/*
 * Turns localization keys into display text for piece notifications and hero lore, reading every
 * string through the Locale singleton. The notification helpers fetch a format string and insert
 * the given number or text into it. Hero lookups go through a fixed table from board piece id to a
 * set of keys, and those keys are then resolved to localized text. Each method handles a failed
 * lookup in its own way: a fixed fallback string, a NOLOC_ name, or a default key set. Some of
 * these paths also log an error through RG.
 */
using System.Collections.Generic;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;

namespace Localization
{
    public static class MotherbrainLocalization
    {
        private const string leechedTextLocalizationKey = "Ui/pieceUi/notification/leeched";
        private const string MinionleechedTextLocalizationKey = "Ui/pieceUi/notification/minionLeech";
        
        private const string healLocalizationKey = "Ui/pieceUi/notification/healed";

        /// <summary>
        /// Only the seven ids listed here have entries, so any other id, including non-hero pieces,
        /// takes the fallback paths below.
        /// </summary>
        private static readonly Dictionary<BoardPieceId, HeroLocalizationKeys>
            heroLocalizationKeysPerPieceId = new()
            {
                { BoardPieceId.HeroGuardian, new HeroLocalizationKeys("Lore/Guardian/Name", "Lore/Guardian/Subtitle", "Lore/Guardian/Lore", "Cosmetics/category/guardiancosmetic/title") },
                { BoardPieceId.HeroSorcerer, new HeroLocalizationKeys("Lore/Sorcerer/Name", "Lore/Sorcerer/Subtitle", "Lore/Sorcerer/Lore", "Cosmetics/category/sorcerercosmetic/title") },
                { BoardPieceId.HeroRogue, new HeroLocalizationKeys("Lore/Assassin/Name", "Lore/Assassin/Subtitle", "Lore/Assassin/Lore", "Cosmetics/category/assassincosmetic/title") },
                { BoardPieceId.HeroHunter, new HeroLocalizationKeys("Lore/Hunter/Name", "Lore/Hunter/Subtitle", "Lore/Hunter/Lore", "Cosmetics/category/huntercosmetic/title") },
                { BoardPieceId.HeroBard, new HeroLocalizationKeys("Lore/Bard/Name", "Lore/Bard/Subtitle", "Lore/Bard/Lore", "Cosmetics/category/bardcosmetic/title") },
                { BoardPieceId.HeroWarlock, new HeroLocalizationKeys("Lore/Warlock/Name", "Lore/Warlock/Subtitle", "Lore/Warlock/Lore", "Cosmetics/category/warlockcosmetic/title") },
                { BoardPieceId.HeroBarbarian, new HeroLocalizationKeys("Lore/Barbarian/Name", "Lore/Barbarian/Subtitle", "Lore/Barbarian/Lore", "Cosmetics/category/barbariancosmetic/title") },
            };

        /// <summary>
        /// The localized text is used as a composite format string, so its {0} placeholder receives
        /// value. For example, 5 with a template "Leeched {0}" gives "Leeched 5". GetString is
        /// called directly, so a missing key is handled however Locale handles it.
        /// </summary>
        public static string GetLeechedText(int value)
        {
            return string.Format(Locale.Instance.GetString(leechedTextLocalizationKey), value);
        }
        
        /// <summary>
        /// The string overload lets callers insert already formatted text, such as a range, instead
        /// of a single number.
        /// </summary>
        public static string GetLeechedText(string value)
        {
            return string.Format(Locale.Instance.GetString(leechedTextLocalizationKey), value);
        }
		
        /// <summary>
        /// Same formatting as GetLeechedText, but it reads the minion leech key.
        /// </summary>
        public static string GetMinionLeechedText(int value)
        {
            return string.Format(Locale.Instance.GetString(MinionleechedTextLocalizationKey), value);
        }
        
        public static string GetMinionLeechedText(string value)
        {
            return string.Format(Locale.Instance.GetString(MinionleechedTextLocalizationKey), value);
        }
        
        /// <summary>
        /// Unlike the leech helpers, this uses TryGetString. A missing key therefore logs an error
        /// and returns a fixed English placeholder instead of formatting.
        /// </summary>
        public static string GetHealText(int amountToHeal)
        {
            if (Locale.Instance.TryGetString(healLocalizationKey, out string healedText))
            {
                return string.Format(healedText, amountToHeal);
            }

            RG.LogError("Localization missing for " + healLocalizationKey);
            return "Localization missing";
        }

        /// <summary>
        /// Both the table lookup and the translation must succeed. Otherwise it returns NOLOC_ plus
        /// the enum name, for example NOLOC_HeroGuardian, and logs nothing.
        /// </summary>
        public static string GetHeroTitle(BoardPieceId heroBoardPieceId)
        {
            if (heroLocalizationKeysPerPieceId.TryGetValue(heroBoardPieceId, out HeroLocalizationKeys result)
                && Locale.Instance.TryGetString(result.TitleKey, out string value))
            {
                return value;
            }

            return $"NOLOC_{heroBoardPieceId}";
        }

        /// <summary>
        /// An unknown id logs an error and returns an object with only Name set, leaving SubTitle,
        /// Lore and Title at their defaults.
        /// </summary>
        public static HeroLocalizedStrings GetHeroLocalizedStrings(BoardPieceId boardPieceId)
        {
            if (!heroLocalizationKeysPerPieceId.TryGetValue(boardPieceId, out HeroLocalizationKeys result))
            {
                RG.LogError($"Localization missing for {boardPieceId}");
                return new HeroLocalizedStrings { Name = $"NOLOC_{boardPieceId}" };
            }

            // Known ids resolve all four keys through GetString, with no per-key fallback.
            return new HeroLocalizedStrings { Name = Localize(result.NameKey), SubTitle = Localize(result.SubTitleKey), Lore = Localize(result.LoreKey), Title = Localize(result.TitleKey) };
        }

        /// <summary>
        /// An unknown id logs an error and returns the type's default value, so callers get no
        /// usable keys and must handle that case.
        /// </summary>
        public static HeroLocalizationKeys GetHeroLocalizationKeys(BoardPieceId boardPieceId)
        {
            if (!heroLocalizationKeysPerPieceId.TryGetValue(boardPieceId, out HeroLocalizationKeys result))
            {
                RG.LogError($"Localization missing for {boardPieceId}");
                return default;
            }
            
            return result;
        }

        private static string Localize(string locKey)
        {
            return Locale.Instance.GetString(locKey);
        }
    }
}
