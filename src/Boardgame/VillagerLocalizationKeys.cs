/*
 * Localization keys for villagers: male and female names and greetings, with a variant count of 5
 * and a private prefix that each key repeats literally.
 */
namespace Boardgame
{
    public static class VillagerLocalizationKeys
    {
        public const int variantCount = 5;
        private const string prefix = "Ui/levelVillager/";
        public const string nameFemale = "Ui/levelVillager/villagerFemaleName";
        public const string nameMale = "Ui/levelVillager/villagerMaleName";
        public const string descriptionFemale = "Ui/levelVillager/Female/GreetingInfoTakeThis0";
        public const string descriptionMale = "Ui/levelVillager/Male/GreetingInfoTakeThis0";
    }
}
