using Xunit;

namespace Game.Tests
{
    /// <summary>The class cards the PVP shop and the card powder offer each hero class, from the shipped card data.</summary>
    [Collection("Player")]
    public class ClassCardTests
    {
        public ClassCardTests(GameSession session) => session.Ready();

        /// <summary>
        /// For every PVP hero class the shop's class-card pick fills its slots (PVPShopController.numClassCards, 2) with
        /// cards of that class: with none to pick it throws, and with cards of no ShopRarity it comes up short, which
        /// the shop's Shuffle then indexes past. Outside PVP the card powder has a class card to give each class.
        /// </summary>
        [Fact]
        public void TheShopAndThePowderHaveClassCardsForEveryHeroClass()
        {
            var playerData = LevelTests.Context().playerDataController;
            var heroes = PVPGameConfiguration.Instance.GetAllowedHeroes();
            var config = MotherbrainGlobalVars.CurrentConfig;
            // As a PVP game and the adventure set them (GameHub's mode, the level sequence's config).
            GameHub.SetGameMode(GameHub.GameMode.PVP);
            MotherbrainGlobalVars.CurrentConfig = Boardgame.GameConfigType.PVP;
            try
            {
                foreach (var hero in heroes)
                {
                    var cards = PvpShopCardHelpers.GetClassCards(2, hero, Utils.Rnd.NetworkUnsafeRandom(), playerData);
                    Assert.Equal(2, cards.Length);
                    Assert.All(cards, c => Assert.Equal(hero, playerData.GetCardConfigByAbilityKey(c.card).ClassRestriction));
                }
                GameHub.SetGameMode(GameHub.GameMode.Skirmish);
                MotherbrainGlobalVars.CurrentConfig = Boardgame.GameConfigType.Elven;
                foreach (var hero in heroes)
                    Assert.NotEmpty(playerData.GetPowderClassCards(hero));
            }
            finally
            {
                GameHub.SetGameMode(GameHub.GameMode.None);
                MotherbrainGlobalVars.CurrentConfig = config;
            }
        }
    }
}
