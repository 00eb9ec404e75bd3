using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.NonVR.Save;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Save and continue: the adventure saved in the shop between floors (the shop's save view), then continued from the
    /// lobby's skirmish page (resume, load the selected slot). Ends back in the lobby menu.
    /// </summary>
    [Collection("Player")]
    public class SaveTests
    {
        public SaveTests(GameSession session) => session.Ready();

        static GameContext Context() => LevelTests.Context();
        static void Type(params string[] lines) => LevelTests.Type(lines);
        static Piece MyHero() => LevelTests.Turns().GetPlayerPieces().FirstOrDefault();

        [Fact]
        public void SavedInTheShopTheAdventureContinuesInSinglePlayer()
        {
            LevelTests.StartLevel();
            // The hero dragged onto the gold pile, then out of the first floor into the shop.
            Type("!point 1 1", "!wait 5", "!press left", "!wait 10", "!point 1 2", "!wait 10", "!point 1 3", "!wait 10", "!release left", "!wait 300", "endLevel");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "ShoppingState" && MyHero() != null, 60 * 60);
            var hero = MyHero();
            int gold = hero.inventory.GoldAmount;
            var cards = hero.inventory.Items.Select(i => i.abilityKey).ToArray();
            Assert.True(gold > 0);

            // The save view: the first slot chosen with the arrow keys, saved with Return; its OK leaves for the lobby.
            var saves = SaveGameManager.instance;
            int slot = SaveGameManager.GetDefaultSaveSlot(true);
            Type("!wait 200", "!key UpArrow", "!wait 30", "!click showSaveViewButton", "!wait 200", "!key RightArrow", "!wait 10", "!key LeftArrow", "!wait 10", "!key Return");
            GamePlayer.RunUntil(() => saves.saveSlots.saveSlots[slot] != -1, 60 * 30);
            Assert.NotEqual(-1, saves.saveSlots.saveSlots[slot]);
            Type("!wait 120", "!click saveSuccessOkButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());

            // The skirmish page offers the save; its slot view shows the adventure.
            Type("!click SkirmishButton", "!wait 30", "!click resumeGameButton", "!wait 30");
            GamePlayer.RunUntil(null, 60);
            var slotView = Build.Get(UnityEngine.Object.FindObjectOfType<NonVrSaveSlotSelectionViewController>(), "saveSlotView") as NonVrSaveSlotView;
            Assert.True(slotView.IsSaveSlotOccupied);
            var adventure = Build.Get(slotView, "slotAdventureLocalizedText") as UnityEngine.Component;
            Assert.Equal("The Black Sarcophagus", adventure.GetComponent<TMPro.TextMeshProUGUI>().text);
            // Saved in the shop after the first floor: the slot names floor 1.
            var floor = Build.Get(slotView, "slotFloorLocalizedText");
            Assert.Equal(1, ((System.Collections.Generic.List<object>)Build.Get(floor, "templateArguments"))[0]);

            Type("!click loadSelectedSaveSlotButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "ShoppingState" && MyHero() != null, 60 * 60);
            Assert.Equal("ShoppingState", GamePlayer.GameState());
            Assert.True(Context().networkController.IsOfflineMode);
            Assert.Equal("ElvenShop01", Context().levelManager.currentlyLoadedScene);
            Assert.Equal(1, Context().levelManager.GetLevelSequence().CurrentLevelIndex);
            var continued = MyHero();
            Assert.Equal(DataKeys.BoardPieceId.HeroGuardian, continued.boardPieceId);
            Assert.Equal(gold, continued.inventory.GoldAmount);
            Assert.Equal(cards, continued.inventory.Items.Select(i => i.abilityKey).ToArray());

            Type("endGame", "!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        [Fact]
        public void AGameEndedWithoutASaveLeavesTheFirstSlotsSaveInPlace()
        {
            // A save in the first multiplayer slot from an earlier run; this run neither loaded nor saved a slot.
            string account = "keep" + System.Guid.NewGuid().ToString("N");
            var saves = new SaveGameManager(null, () => account, null, null, false);
            string path = SaveGameManager.GetSaveSlotPathForAccount(0, account);
            var earlier = new SaveGameV2 { currentLevelIndex = 2 };
            saves.saveSlots.saveSlotHexKeys[0] = earlier.Save(path);
            saves.saveSlots.saveSlots[0] = earlier.Version;

            saves.DeleteActiveSave();

            Assert.Equal(earlier.Version, saves.saveSlots.saveSlots[0]);
            Assert.True(System.IO.File.Exists(UnityEngine.Application.persistentDataPath + "/" + path));
        }

        [Fact]
        public void EachSlotReadsBackItsOwnSave()
        {
            string account = "slots" + System.Guid.NewGuid().ToString("N");
            var saves = new SaveGameManager(null, () => account, null, null, false);
            for (int slot = 0; slot < 2; slot++)
            {
                var save = new SaveGameV2 { currentLevelIndex = slot + 1 };
                saves.saveSlots.saveSlotHexKeys[slot] = save.Save(SaveGameManager.GetSaveSlotPathForAccount(slot, account));
                saves.saveSlots.saveSlots[slot] = save.Version;
            }

            var first = (SaveGameV2)saves.GetSaveAtSlot(0);
            var second = (SaveGameV2)saves.GetSaveAtSlot(1);

            Assert.Equal(1, first.currentLevelIndex);
            Assert.Equal(2, second.currentLevelIndex);
        }
    }
}
