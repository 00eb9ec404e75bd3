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
    /// Each test ends back in the lobby menu. A card is played and the hero moved and dropped onto the chest by mouse; the
    /// later steps send the Move and Interact requests a dropped miniature sends, through the console and the event queue.
    /// </summary>
    [Collection("Player")]
    public class LevelTests
    {
        public LevelTests(GameSession session) => session.Ready();

        internal static GameContext Context() => Build.Get(UnityEngine.Object.FindObjectOfType<GameStartup>(), "gameContext") as GameContext;
        internal static PieceAndTurnController Turns() => Context()?.pieceAndTurnController;

        internal static void Type(params string[] lines)
        {
            foreach (var line in lines) GamePlayer.Input.Type(line);
        }

        /// <summary>From the lobby menu into the first level; returns the hero once its turn has come.</summary>
        internal static Piece StartLevel()
        {
            Type("!click SkirmishButton", "!key Return", "!click ConfirmSkirmishButton");
            // The new game's controllers replace the last game's, whose hero may still be current.
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PlayingState", 60 * 120);
            GamePlayer.RunUntil(() => Turns()?.CurrentPiece?.IsPlayer() == true, 60 * 120);
            Assert.Equal("PlayingState", GamePlayer.GameState());
            return Turns().CurrentPiece;
        }

        internal static Piece PieceAt(int x, int y) => Turns().FindPieceWithPosition(new IntPoint2D(x, y), PieceAndTurnController.SearchPiece.All);

        /// <summary>Waits until it is the hero's turn again (holding the skip-turn key ends the hero's turn first).</summary>
        static void NextHeroTurn(Piece hero)
        {
            Type("!hold Tab 240");
            GamePlayer.RunUntil(() => Turns().CurrentPiece != hero, 60 * 30);
            GamePlayer.RunUntil(() => Turns().CurrentPiece == hero && hero.GetActionPoints() > 0, 60 * 60);
        }

        /// <summary>The mouse over the piece's tile, the left button down, over the target tile, released.</summary>
        static void Drag(IntPoint2D from, IntPoint2D to)
        {
            Type($"!point {from.x} {from.y}", "!wait 5", "!press left", "!wait 10", $"!point {to.x} {to.y}", "!wait 10", "!release left");
        }

        /// <summary>The mouse over the hand's card, the left button down, over the target tile, released there.</summary>
        static void PlayCard(int index, IntPoint2D on)
        {
            Type($"!pointat Card_{index}", "!wait 5", "!press left", "!wait 10", $"!point {on.x} {on.y}", "!wait 30", "!release left");
        }

        internal static void Send(SerializableEvent e, int frames = 240)
        {
            SerializableEventQueue.GetInstance().SendEventRequest(e);
            GamePlayer.RunUntil(null, frames);
        }

        [Fact]
        public void HeroOpensTheChestPicksUpGoldAndLeavesThroughTheExit()
        {
            var hero = StartLevel();
            int cards = hero.inventory.Items.Count;

            // By mouse: the hand's healing potion (its first card) played on the hero, then the hero dragged one tile on.
            GamePlayer.RunUntil(null, 60);
            PlayCard(0, hero.gridPos.min);
            GamePlayer.RunUntil(() => hero.inventory.Items.Count < cards, 60 * 20);
            Assert.Equal(cards - 1, hero.inventory.Items.Count);
            GamePlayer.RunUntil(null, 300);   // the camera turns to where the card was played
            Drag(hero.gridPos.min, new IntPoint2D(2, 2));
            GamePlayer.RunUntil(() => hero.gridPos.min.x == 2 && hero.gridPos.min.y == 2, 60 * 20);
            Assert.Equal(new IntPoint2D(2, 2), hero.gridPos.min);

            // Next turn (the rats move and bite), the hero dropped onto the chest (2,3): it gives a card.
            NextHeroTurn(hero);
            GamePlayer.RunUntil(null, 300);   // the camera turns to the hero
            Drag(hero.gridPos.min, new IntPoint2D(2, 3));
            GamePlayer.RunUntil(() => hero.inventory.Items.Count == cards, 60 * 20);
            Assert.Equal(cards, hero.inventory.Items.Count);
            Assert.Equal(DataKeys.AbilityKey.HealingPotion, hero.inventory.Items.Last().abilityKey);

            // The gold pile (1,3): walked onto, picked up.
            GamePlayer.RunUntil(null, 120);
            Type("move 2 2 1 3");
            GamePlayer.RunUntil(() => hero.GetGoldAmount() > 0, 60 * 20);
            Assert.True(hero.GetGoldAmount() > 0);

            // Through the opened door to the exit (12,2): the exit's Interact ends the level.
            Type("move 1 3 5 1");
            GamePlayer.RunUntil(() => hero.gridPos.min.x == 5, 60 * 20);
            Send(SerializableEvent.CreateInteract(hero.networkID, new IntPoint2D(6, 1), hero.gridPos.min), 300);
            Type("move 5 1 11 2");
            GamePlayer.RunUntil(() => hero.gridPos.min.x == 11, 60 * 20);
            Send(SerializableEvent.CreateInteract(hero.networkID, new IntPoint2D(12, 2), hero.gridPos.min), 60);
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "ShoppingState", 60 * 30);
            Assert.Equal("ShoppingState", GamePlayer.GameState());

            Type("endGame");
            Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 30);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        /// <summary>On the win screen the info key (I) opens the party view, and pressing it again closes it.</summary>
        [Fact]
        public void InfoKeyOnTheWinScreenOpensAndClosesThePartyView()
        {
            StartLevel();
            Type("endGame");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PostGameState", 60 * 30);
            GamePlayer.RunUntil(null, 60);
            var postGame = UnityEngine.Object.FindObjectOfType<Boardgame.NonVR.NonVrPostGameController>();
            bool viewingParty() => (bool)Build.Get(postGame, "isViewingParty");

            Type("!key I");
            GamePlayer.RunUntil(viewingParty, 60 * 5);
            Assert.True(viewingParty());
            Type("!key I");
            GamePlayer.RunUntil(() => !viewingParty(), 60 * 5);
            Assert.False(viewingParty());

            Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 30);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }
    }
}
