using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The adventure over several floors (ElvenFloor01, the shop ElvenShop01, the boss floor ElvenFloor02) played from
    /// the lobby menu. Each test ends back in the lobby menu (the console's endGame, the win screen's main menu button).
    /// </summary>
    [Collection("Player")]
    public class AdventureTests
    {
        public AdventureTests(GameSession session) => session.Ready();

        static GameContext Context() => LevelTests.Context();
        static PieceAndTurnController Turns() => LevelTests.Turns();
        static void Type(params string[] lines) => LevelTests.Type(lines);
        static Piece StartLevel() => LevelTests.StartLevel();

        static Piece MyHero() => Turns().GetPlayerPieces().FirstOrDefault();

        static void BackToMenu()
        {
            Type("endGame", "!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        [Fact]
        public void TheHeroCarriesOverThroughTheShopToTheNextFloor()
        {
            var hero = StartLevel();
            int cards = hero.inventory.Items.Count;

            Type("endLevel");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "ShoppingState", 60 * 60);
            Assert.Equal("ShoppingState", GamePlayer.GameState());
            Assert.Equal("ElvenShop01", Context().levelManager.currentlyLoadedScene);
            Assert.Equal(DataKeys.BoardPieceId.HeroGuardian, MyHero()?.boardPieceId);

            Type("!click readyToExitButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PlayingState" && Context().levelManager.currentlyLoadedScene == "ElvenFloor02" && MyHero() != null, 60 * 60);
            Assert.Equal("ElvenFloor02", Context().levelManager.currentlyLoadedScene);
            var carried = MyHero();
            Assert.Equal(DataKeys.BoardPieceId.HeroGuardian, carried.boardPieceId);
            Assert.Equal(cards, carried.inventory.Items.Count);
            // On the entrance's start tile (the entrance stands on (0, 2)).
            Assert.Equal(1, carried.gridPos.min.x);
            Assert.Equal(2, carried.gridPos.min.y);
            BackToMenu();
        }
    }
}
