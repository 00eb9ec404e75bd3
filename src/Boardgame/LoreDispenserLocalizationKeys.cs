/*
 * Localization keys for the black-sarcophagus lore entry: its name, a VR name, a subtitle and a
 * dialogue key, with a variant count of 5 and a private prefix that each key repeats literally.
 */
namespace Boardgame
{
    public static class LoreDispenserLocalizationKeys
    {
        private const string prefix = "Ui/levelLoreDispenser/";
    
        public const string nameBlackSarcophagusCleepto = "Ui/levelLoreDispenser/CryptCleeptoName";
        public const string nameBlackSarcophagusCleeptoVR = "Ui/levelLoreDispenser/CryptCleeptoNameVR";
        public const string subtitleBlackSarcophagusCleepto = "Ui/levelLoreDispenser/CryptCleeptoSubTitle";
        public const string dialogueBlackSarcophagusCleepto = "Ui/levelLoreDispenser/CryptCleepto/LoreDump0";
        public const int variantCountBlackSarcophagusCleepto = 5;
    }
}
