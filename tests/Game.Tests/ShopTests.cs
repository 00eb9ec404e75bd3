using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The card shop between the floors and the boss floor at the adventure's end, played from the lobby menu by keys and
    /// mouse. Each test ends back in the lobby menu.
    /// </summary>
    [Collection("Player")]
    public class ShopTests
    {
        public ShopTests(GameSession session) => session.Ready();

        static GameContext Context() => LevelTests.Context();
        static void Type(params string[] lines) => LevelTests.Type(lines);
        static Piece MyHero() => LevelTests.Turns().GetPlayerPieces().FirstOrDefault();

        static CardConfigData Config(DataKeys.AbilityKey card) => Context().playerDataController.GetCardConfigByAbilityKey(card);

        /// <summary>From the lobby menu through the first floor (the console's endLevel) into the shop.</summary>
        static Piece ToTheShop()
        {
            LevelTests.StartLevel();
            Type("endLevel");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "ShoppingState", 60 * 60);
            Assert.Equal("ShoppingState", GamePlayer.GameState());
            GamePlayer.RunUntil(null, 60);
            return MyHero();
        }

        static void BackToMenu()
        {
            if (GamePlayer.GameState() != "PostGameState") Type("endGame");
            Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        [Fact]
        public void ACardIsBoughtForItsCostAndSoldForItsSellValue()
        {
            LevelTests.StartLevel();
            // The console's gold (500), as the gold piles give a random amount.
            Type("gold");
            GamePlayer.RunUntil(() => MyHero()?.GetGoldAmount() >= 500, 60 * 20);
            Type("endLevel");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "ShoppingState", 60 * 60);
            GamePlayer.RunUntil(null, 60);
            var hero = MyHero();
            var before = hero.inventory.Items.Select(i => i.abilityKey).ToList();
            int gold = hero.GetGoldAmount();

            // Return buys the selected shop card (the first one): the gold falls by its cost, the card is in the hand.
            Type("!key Return");
            GamePlayer.RunUntil(() => hero.inventory.Items.Count > before.Count, 60 * 20);
            Assert.Equal(before.Count + 1, hero.inventory.Items.Count);
            var bought = hero.inventory.Items.Last().abilityKey;
            Assert.True(Config(bought).CostInShop > 0);
            Assert.Equal(gold - Config(bought).CostInShop, hero.GetGoldAmount());
            gold = hero.GetGoldAmount();

            // Up from the shop's cards to the hand's, Return sells the selected hand card for its sell value.
            var held = hero.inventory.Items.Select(i => i.abilityKey).ToList();
            Type("!key UpArrow", "!wait 30", "!key Return");
            GamePlayer.RunUntil(() => hero.inventory.Items.Count < held.Count, 60 * 20);
            Assert.Equal(held.Count - 1, hero.inventory.Items.Count);
            foreach (var item in hero.inventory.Items) held.Remove(item.abilityKey);
            var sold = Assert.Single(held);
            Assert.True(Config(sold).SellValue > 0);
            Assert.Equal(gold + Config(sold).SellValue, hero.GetGoldAmount());
            BackToMenu();
        }

        [Fact]
        public void ABuyThatTheFullHandRefusesCostsNoGold()
        {
            LevelTests.StartLevel();
            // The console's gold, and healing potions until the hand is full.
            Type("gold", "card HealingPotion 5", "card HealingPotion 5");
            GamePlayer.RunUntil(() => MyHero()?.GetGoldAmount() >= 500 && MyHero().inventory.IsFull, 60 * 20);
            Type("endLevel");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "ShoppingState", 60 * 60);
            GamePlayer.RunUntil(null, 60);
            var hero = MyHero();
            Assert.True(hero.inventory.IsFull);
            int gold = hero.GetGoldAmount();

            // A buy that reaches the game once the hand is full (two buys sent for its last free slot): no card, no charge.
            var potion = DataKeys.AbilityKey.HealingPotion;
            LevelTests.Send(Boardgame.SerializableEvents.SerializableEvent.CreateBuyCard(potion, Config(potion).CostInShop, hero.networkID, 0));
            Assert.True(hero.inventory.IsFull);
            Assert.Equal(gold, hero.GetGoldAmount());
            BackToMenu();
        }

        [Fact]
        public void ACardDraggedFromTheHandOntoThePowderBarIsTrashed()
        {
            var hero = LevelTests.StartLevel();
            var held = hero.inventory.Items.Select(i => i.abilityKey).ToList();
            // The first card of the hand, pressed with the mouse and dropped onto the powder bar's discard zone.
            Type("!pointat Card_0", "!wait 10", "!press left", "!wait 10", "!pointat discardTargetRect", "!wait 120", "!release left");
            GamePlayer.RunUntil(() => hero.inventory.Items.Count < held.Count, 60 * 20);
            Assert.Equal(held.Count - 1, hero.inventory.Items.Count);
            BackToMenu();
        }

        [Fact]
        public void TheQueensKeyOpensTheEndChestAndTheGameIsWon()
        {
            ToTheShop();
            Type("!click readyToExitButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PlayingState" && Context().levelManager.currentlyLoadedScene == "ElvenFloor02" && MyHero() != null, 60 * 60);
            var turns = LevelTests.Turns();
            var queen = turns.FindFirstPiece(p => p.boardPieceId == DataKeys.BoardPieceId.ElvenQueen, PieceAndTurnController.SearchPiece.All);
            var chest = turns.FindFirstPiece(p => p.HasPieceType(DataKeys.PieceType.EndLevelChest), PieceAndTurnController.SearchPiece.All);
            Assert.NotNull(queen);
            Assert.NotNull(chest);
            Assert.True(queen.HasEffectState(DataKeys.EffectStateType.KeyEndChest));
            bool opened = false;
            chest.GameObject.GetComponent<UnityEngine.Playables.PlayableDirector>().played += _ => opened = true;

            // The queen falls: her key flies into the end chest, which opens (its timeline plays), then the win screen.
            Type("kill ElvenQueen");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PostGameState", 60 * 60);
            Assert.True(opened);
            Assert.Equal("PostGameState", GamePlayer.GameState());
            Assert.True(Context().gameStateMachine.gameWasWon);
            BackToMenu();
        }
    }
}
