using System;
using Boardgame;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The lobby's other adventures, started from the skirmish page as a player does: NextAdventureButton steps from the
    /// page's default (the Elven adventure) through the lobby's order, and each starts on its sequence's first floor.
    /// </summary>
    [Collection("Player")]
    public class AdventureTypesTests
    {
        public AdventureTypesTests(GameSession session) => session.Ready();

        /// <summary>The lobby's order of the adventures (NextAdventureButton's steps, LobbyMenuController.ApplyAdventureType).</summary>
        static readonly LevelSequence.GameType[] LobbyOrder =
        {
            LevelSequence.GameType.ElvenQueen, LevelSequence.GameType.RatKing, LevelSequence.GameType.Forest,
            LevelSequence.GameType.Desert, LevelSequence.GameType.Town,
        };

        [Fact]
        public void EachAdventureStartsOnItsFirstFloor()
        {
            foreach (var type in new[] { LevelSequence.GameType.Forest, LevelSequence.GameType.Desert, LevelSequence.GameType.Town })
            {
                LevelTests.Type("!click SkirmishButton");
                for (int i = 0; i < Array.IndexOf(LobbyOrder, type); i++) LevelTests.Type("!click NextAdventureButton");
                LevelTests.Type("!key Return", "!click ConfirmSkirmishButton");
                GamePlayer.RunUntil(() => GamePlayer.GameState() == "PlayingState" && LevelTests.Turns()?.CurrentPiece?.IsPlayer() == true, 60 * 120);

                Assert.Equal("PlayingState", GamePlayer.GameState());
                var levels = LevelTests.Context().levelManager;
                Assert.Equal(type, levels.GetLevelSequence().gameType);
                Assert.Equal("ElvenFloor01", levels.currentlyLoadedScene);

                LevelTests.Type("endGame", "!click mainMenuButton");
                GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
                Assert.Equal("MenuState", GamePlayer.GameState());
            }
        }
    }
}
