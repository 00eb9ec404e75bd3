using Boardgame;
using Boardgame.BoardEntities;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player")]
    public class SinglePlayerTests
    {
        public SinglePlayerTests(GameSession session) => session.Ready();

        static PieceAndTurnController Turns()
        {
            var startup = UnityEngine.Object.FindObjectOfType<GameStartup>();
            return (Build.Get(startup, "gameContext") as GameContext)?.pieceAndTurnController;
        }

        [Fact]
        public void SinglePlayerGameFromTheLobbyReachesTheEnemiesTurn()
        {
            // From the lobby menu: the offline notices (when still shown), the skirmish page, the first hero into its slot, start.
            GameSession.CloseNotices();
            foreach (var line in new[] { "!click SkirmishButton", "!key Return", "!click ConfirmSkirmishButton" })
                GamePlayer.Input.Type(line);
            GamePlayer.RunUntil(() => Turns()?.CurrentPiece?.IsPlayer() == true, 60 * 120);
            var hero = Turns().CurrentPiece;
            Assert.Equal("PlayingState", GamePlayer.GameState());
            int health = hero.GetHealth();

            // The hero walks from the level entrance to the rats, then holds the skip-turn key.
            GamePlayer.Input.Type($"move {hero.gridPos.min.x} {hero.gridPos.min.y} 3 1");
            GamePlayer.RunUntil(() => hero.gridPos.min.x == 3, 60 * 20);
            Assert.Equal(3, hero.gridPos.min.x);
            GamePlayer.Input.Type("!hold Tab 240");
            GamePlayer.RunUntil(() => Turns().CurrentPiece != null && !Turns().CurrentPiece.IsPlayer(), 60 * 30);
            Assert.Equal(Team.Two, Turns().CurrentPiece.Team);

            // The rats take their turn through their AI: the one next to the hero bites it.
            GamePlayer.RunUntil(() => hero.GetHealth() < health, 60 * 30);
            Assert.True(hero.GetHealth() < health);

            // Back to the lobby menu for the tests that follow.
            foreach (var line in new[] { "endGame", "!click mainMenuButton" }) GamePlayer.Input.Type(line);
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
        }
    }
}
