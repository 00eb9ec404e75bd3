/*
 * Holds the four localization keys for a hero's name, subtitle, lore and title text, so they can
 * be passed around together as one value.
 */
namespace Localization
{
    public struct HeroLocalizationKeys
    {
        public string NameKey;
        public string SubTitleKey;
        public string LoreKey;
        public string TitleKey;

        public HeroLocalizationKeys(string nameKey, string subTitleKey, string loreKey, string titleKey)
        {
            this.NameKey = nameKey;
            this.SubTitleKey = subTitleKey;
            this.LoreKey = loreKey;
            this.TitleKey = titleKey;
        }
    }
}
