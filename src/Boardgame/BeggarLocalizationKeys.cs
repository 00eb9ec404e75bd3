/*
 * Localization keys for the beggar NPC: trade info, three kinds of refusal, the cards named in
 * trades, one special trade, the reward cards, and a desktop interaction prompt, plus a public
 * variant count of 3.
 */
namespace Boardgame
{
    public static class BeggarLocalizationKeys
    {
        public const int variantCount = 3;
        
        /// <summary>
        /// Every key below spells this text out in full instead of concatenating prefix, so
        /// changing the prefix means editing each literal as well.
        /// </summary>
        private const string prefix = "Ui/levelBeggar/";

        public const string tradeInfo = "Ui/levelBeggar/TradeInfo0";
        public const string tradeRejectedStandard = "Ui/levelBeggar/RefuseCardOverall0";
        public const string tradeRejectedNoMoreSpecialTrades = "Ui/levelBeggar/RefuseSpecialTrade0";
        public const string tradeRejectedNoMoreNormalTrades = "Ui/levelBeggar/RefuseNormalTrade0";
        public const string tradeTeleportation = "Ui/levelBeggar/GetCardTeleport0";
        public const string tradeRepeatingBallista = "Ui/levelBeggar/GetCardBallista0";
        public const string tradeStrengthPotion = "Ui/levelBeggar/GetCardPoS0";
        public const string tradeOilLamp = "Ui/levelBeggar/GetCardOilLamp0";
        public const string tradeWaterBottle = "Ui/levelBeggar/GetCardWater0";
        public const string tradeBone = "Ui/levelBeggar/GetCardBone0";
        
        /// <summary>
        /// This is the only special-trade key; it is kept apart from the normal trade keys above.
        /// </summary>
        public const string specialTradeRejuvenation = "Ui/levelBeggar/GetCardRejuvenation0";
        
        /// <summary>
        /// The reward keys use the GiveCard path segment, while the trade keys above use GetCard.
        /// </summary>
        public const string rewardScarab = "Ui/levelBeggar/GiveCardScarab0";
        public const string rewardRevealPath = "Ui/levelBeggar/GiveCardRevealPath0";
        public const string rewardDamageResistPotion = "Ui/levelBeggar/GiveCardFightSpirit0";
        public const string rewardPotionLuck = "Ui/levelBeggar/GiveCardPoL0";
        public const string rewardPotionSpeed = "Ui/levelBeggar/GiveCardPoSpeed0";
        public const string rewardDetectEnemies = "Ui/levelBeggar/GiveCardDetect0";
        public const string rewardRalmasRevenge = "Ui/levelBeggar/GiveCardBossFight0";
        
        public const string desktopInteractionPrompt = "Ui/levelBeggar/desktopInteractionPrompt0";
    }
}
