/*
 * Localization keys for damage notification texts on piece UI, all built from one shared path
 * prefix.
 */
namespace Boardgame.BoardEntities.Abilities
{
    public static class DamageLocalizationKeys
    {
        /// <summary>
        /// Prepended at compile time to every key, so frozen becomes
        /// "Ui/pieceUi/notification/damage/frozen"; changing it moves every key together.
        /// </summary>
        private const string prefix = "Ui/pieceUi/notification/damage/";

        public const string frozen = prefix + "frozen";
        public const string stealth = prefix + "stealth";
        public const string backstab = prefix + "backstab";
        public const string weak = prefix + "weak";
        public const string absorbed = prefix + "absorbed";
        public const string extra = prefix + "extra";
        public const string poison = prefix + "poison";
        public const string slime = prefix + "slime";
        public const string noDamage = prefix + "noDamage";
        public const string berserk = prefix + "berserk";
        public const string frenzy = prefix + "frenzy";
        public const string battleSong = prefix + "battleSong";
        public const string thorns = prefix + "thorns";
        public const string barkArmor = prefix + "barkArmor";
        public const string blocked = prefix + "blocked";
        public const string corruption = prefix + "corruption";
        public const string counter = prefix + "counter";
        /// <summary>
        /// The suffix is all lower case, giving "Ui/pieceUi/notification/damage/markofverga" even
        /// though the field name capitalizes the V.
        /// </summary>
        public const string markofVerga = prefix + "markofverga";
    }
}
