using System.Linq;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;
using Player;
using Xunit;
using static Game.Tests.LevelTests;

namespace Game.Tests
{
    /// <summary>
    /// The rules a level's chest and door rest on, in the first level (ElvenFloor01) started from the lobby menu, through the
    /// game's own Interact request. Each test ends back in the lobby menu.
    /// </summary>
    [Collection("Player")]
    public class LevelRulesTests
    {
        public LevelRulesTests(GameSession session) => session.Ready();

        static void BackToMenu()
        {
            Type("endGame");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PostGameState", 60 * 30);
            Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 30);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        /// <summary>
        /// The chest picks its card among the neutral cards by their ChestRarity weights (Interactable, Type.Chest): with no
        /// card of a chest rarity the pick takes a modulo by zero and gives nothing. The level's chest, opened by the hero
        /// beside it, gives one of the cards that have a chest rarity.
        /// </summary>
        [Fact]
        public void ChestGivesOneOfTheCardsWithAChestRarity()
        {
            var hero = StartLevel();
            var context = Context();
            var chestCards = context.playerDataController.GetAllNeutralCards(PlayerDataController.NeutralCardFilter.IncludePotions,
                PlayerDataController.RarityFilter.Chest, context.levelManager.CurrentFloorIndex(), context.levelManager.GetCurrentLevelType());
            Assert.NotEmpty(chestCards);
            Assert.All(chestCards, c => Assert.True(c.ChestRarity > 0));
            int cards = hero.inventory.Items.Count;

            Type("move 1 1 2 2");
            GamePlayer.RunUntil(() => hero.gridPos.min.x == 2 && hero.gridPos.min.y == 2, 60 * 20);
            Assert.Equal(DataKeys.BoardPieceId.TreasureChest, PieceAt(2, 3).boardPieceId);
            Send(SerializableEvent.CreateInteract(hero.networkID, new Boardgame.Data.IntPoint2D(2, 3), hero.gridPos.min), 60);
            GamePlayer.RunUntil(() => hero.inventory.Items.Count > cards, 60 * 20);

            Assert.Equal(cards + 1, hero.inventory.Items.Count);
            Assert.Contains(hero.inventory.Items.Last().abilityKey, chestCards.Select(c => c.Card));
            BackToMenu();
        }

        /// <summary>The door (Interactable, Type.Door) blocks sight until the hero opens it; then the room beyond is revealed.</summary>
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
            BackToMenu();
        }
    }
}
