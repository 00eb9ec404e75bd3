using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The first level (ElvenFloor01: two rooms and a door, a chest, gold piles, the exit) played from the lobby menu.
    /// Each test ends back in the lobby menu.
    /// </summary>
    [Collection("Player")]
    public class LevelTests
    {
        public LevelTests(GameSession session) { }

        static GameContext Context() => Build.Get(UnityEngine.Object.FindObjectOfType<GameStartup>(), "gameContext") as GameContext;
        static PieceAndTurnController Turns() => Context()?.pieceAndTurnController;

        static void Type(params string[] lines)
        {
            foreach (var line in lines) GamePlayer.Input.Type(line);
        }

        /// <summary>From the lobby menu into the first level; returns the hero once its turn has come.</summary>
        static Piece StartLevel()
        {
            Type("!click CloseErrorButton", "!click CloseErrorButton", "!click SkirmishButton", "!key Return", "!click ConfirmSkirmishButton");
            GamePlayer.RunUntil(() => Turns()?.CurrentPiece?.IsPlayer() == true, 60 * 120);
            Assert.Equal("PlayingState", GamePlayer.GameState());
            return Turns().CurrentPiece;
        }

        static Piece PieceAt(int x, int y) => Turns().FindPieceWithPosition(new IntPoint2D(x, y), PieceAndTurnController.SearchPiece.All);

        /// <summary>Waits until it is the hero's turn again (holding the skip-turn key ends the hero's turn first).</summary>
        static void NextHeroTurn(Piece hero)
        {
            Type("!hold Tab 240");
            GamePlayer.RunUntil(() => Turns().CurrentPiece != hero, 60 * 30);
            GamePlayer.RunUntil(() => Turns().CurrentPiece == hero && hero.GetActionPoints() > 0, 60 * 60);
        }

        static void Send(SerializableEvent e, int frames = 240)
        {
            SerializableEventQueue.GetInstance().SendEventRequest(e);
            GamePlayer.RunUntil(null, frames);
        }

        [Fact]
        public void DoorOpenedByTheHeroRevealsTheRoomBeyond()
        {
            var hero = StartLevel();
            var door = PieceAt(6, 1);
            Assert.Equal(DataKeys.BoardPieceId.Door1x1Tile, door.boardPieceId);
            var gold = PieceAt(9, 2).GetPieceFogOfWar();
            Assert.True(Context().boardModel.tileSet.GetTile(6, 1).BlocksView());
            Assert.False(gold.IsVisible);

            Type("move 1 1 5 1");
            GamePlayer.RunUntil(() => hero.gridPos.min.x == 5, 60 * 20);
            Send(SerializableEvent.CreateInteract(hero.networkID, door.gridPos.min, hero.gridPos.min), 300);

            Assert.True(door.PieceVisualState.HasFlag(Boardgame.BoardPiece.PieceVisualStateFlag.InteractableInteracted));
            Assert.False(Context().boardModel.tileSet.GetTile(6, 1).BlocksView());
            Assert.True(gold.IsVisible);

            Type("endLevel");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PostGameState", 60 * 30);
            Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 30);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }
    }
}
