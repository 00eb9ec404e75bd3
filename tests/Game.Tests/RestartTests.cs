/*
 * Starts the first level through LevelTests, moves the hero off the entrance, runs restartLevel at
 * the console, and checks that the same floor came back fresh: as many rats as before, none with
 * an old network ID, and the Guardian on the entrance tile. It ends with endGame and the main menu
 * button, so the shared session is back in the menu.
 */
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The console's restartLevel on the first floor (ElvenFloor01) started from the lobby menu: the same floor loads
    /// again, its spawns computed anew, the hero back on the entrance. Ends back in the lobby menu.
    /// </summary>
    [Collection("Player")]
    public class RestartTests
    {
        public RestartTests(GameSession session) => session.Ready();

        static GameContext Context() => LevelTests.Context();
        static PieceAndTurnController Turns() => LevelTests.Turns();

        /// <summary>
        /// Collects the network IDs of every rat piece; IDs that are all new after the restart show
        /// the rats were spawned again rather than kept.
        /// </summary>
        static int[] Rats() => Turns().Pieces(PieceAndTurnController.SearchPiece.All, false)
            .Where(p => p.boardPieceId == DataKeys.BoardPieceId.Rat).Select(p => p.networkID).ToArray();

        [Fact]
        public void RestartOnTheFirstFloorReloadsItWithTheHeroOnTheEntrance()
        {
            var hero = LevelTests.StartLevel();
            var rats = Rats();
            Assert.NotEmpty(rats);
            LevelTests.Type($"move {hero.gridPos.min.x} {hero.gridPos.min.y} 2 2");
            GamePlayer.RunUntil(() => hero.gridPos.min.x == 2 && hero.gridPos.min.y == 2, 60 * 20);

            LevelTests.Type("restartLevel");
            // Waits until rats exist again, none shares an old ID, and the turn belongs to a
            // player, which means the level has finished loading.
            GamePlayer.RunUntil(() => Rats().Length > 0 && !Rats().Intersect(rats).Any()
                && Turns().CurrentPiece?.IsPlayer() == true, 60 * 60);
            Assert.Equal("ElvenFloor01", Context().levelManager.currentlyLoadedScene);
            Assert.Equal(rats.Length, Rats().Length);
            Assert.Empty(Rats().Intersect(rats));
            var again = Turns().GetPlayerPieces().FirstOrDefault();
            Assert.Equal(DataKeys.BoardPieceId.HeroGuardian, again?.boardPieceId);
            Assert.Equal(1, again.gridPos.min.x);
            Assert.Equal(1, again.gridPos.min.y);

            LevelTests.Type("endGame", "!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }
    }
}
