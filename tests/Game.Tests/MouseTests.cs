using Boardgame;
using Player;
using Xunit;

namespace Game.Tests
{
    [Collection("Player")]
    public class MouseTests
    {
        public MouseTests(GameSession session) => session.Ready();

        static PieceAndTurnController Turns()
        {
            var startup = UnityEngine.Object.FindObjectOfType<GameStartup>();
            return (Build.Get(startup, "gameContext") as GameContext)?.pieceAndTurnController;
        }

        static bool Shown(string button) => System.Linq.Enumerable.Any(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Selectable>(), s => s.name == button && s.isActiveAndEnabled);

        [Fact]
        public void HeroDraggedByMouseOntoATileWalksThere()
        {
            foreach (var line in new[] { "!click SkirmishButton", "!key Return", "!click ConfirmSkirmishButton" })
                GamePlayer.Input.Type(line);
            GamePlayer.RunUntil(() => Turns()?.CurrentPiece?.IsPlayer() == true, 60 * 120);
            var hero = Turns().CurrentPiece;
            var start = hero.gridPos.min;
            GamePlayer.RunUntil(null, 60);

            // The mouse over the hero, the left button down (the cursor code picks it up), over two tiles on, released.
            foreach (var line in new[] { $"!point {start.x} {start.y}", "!wait 5", "!press left", "!wait 10", $"!point {start.x + 1} {start.y}", "!wait 5",
                         $"!point {start.x + 2} {start.y}", "!wait 10", "!release left" })
                GamePlayer.Input.Type(line);
            GamePlayer.RunUntil(() => hero.gridPos.min.x == start.x + 2, 60 * 20);
            Assert.Equal(start.x + 2, hero.gridPos.min.x);
            Assert.Equal(start.y, hero.gridPos.min.y);

            // Back to the lobby menu for the tests that follow.
            GamePlayer.Input.Type("endGame");
            GamePlayer.Input.Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        /// <summary>
        /// The HUD party group's control prompts show only in gamepad mode: hidden (deactivated) while the mouse is used, they
        /// show again when the navigation style turns to the gamepad's and hide when it turns back.
        /// </summary>
        [Fact]
        public void GamepadPromptsHiddenInMouseModeShowWhenTheGamepadIsUsed()
        {
            foreach (var line in new[] { "!click SkirmishButton", "!key Return", "!click ConfirmSkirmishButton" })
                GamePlayer.Input.Type(line);
            GamePlayer.RunUntil(() => Turns()?.CurrentPiece?.IsPlayer() == true, 60 * 120);
            GamePlayer.RunUntil(null, 120);
            var group = UnityEngine.Object.FindObjectOfType<Boardgame.NonVR.Ui.NonVrGroupView>();
            var prompts = (Boardgame.NonVR.Ui.ShowOnlyInGamepadMode)Build.Get(group, "controlPrompts");
            Assert.True(prompts.CanShow);
            Assert.False(prompts.gameObject.activeSelf);

            // The style changes as the input provider reports a change of control scheme.
            var input = Boardgame.NonVR.NonVrInput.Instance;
            input.UpdateNavigationStyle(Boardgame.NonVR.NavigationStyle.Buttons);
            GamePlayer.RunUntil(null, 10);
            Assert.True(prompts.gameObject.activeSelf);
            input.UpdateNavigationStyle(Boardgame.NonVR.NavigationStyle.Pointer);
            GamePlayer.RunUntil(null, 10);
            Assert.False(prompts.gameObject.activeSelf);

            GamePlayer.Input.Type("endGame");
            GamePlayer.Input.Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        /// <summary>
        /// The gamepad card controller enters idle while the hero trades cards with an NPC (a beggar): idle goes straight
        /// on to hovering the hand, which keeps the hand's look (the cards counter hidden) and leaves idle's context
        /// handler unsubscribed. The levels here have no NPC, so the interaction is set on the NPC controller's state.
        /// </summary>
        [Fact]
        public void GamepadCardsEnteredDuringAnNpcCardTradeStayHovering()
        {
            LevelTests.StartLevel();
            GamePlayer.RunUntil(null, 120);
            var context = LevelTests.Context();
            var piece = (Boardgame.BoardEntities.Piece)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Boardgame.BoardEntities.Piece));
            Build.Set(piece, "didCheckForCachedNPCType", true);
            Build.Set(piece, "cachedNPCType", "Beggar");
            var beggar = new Beggar();
            Build.Set(beggar, "<MyPiece>k__BackingField", piece);
            context.npcController.NPCControllerState.currentInteractingPlayerId = PlayerHub.MyPlayerID;
            context.npcController.NPCControllerState.currentInteractingNPC = beggar;

            var input = Boardgame.NonVR.NonVrInput.Instance;
            input.UpdateNavigationStyle(Boardgame.NonVR.NavigationStyle.Buttons);
            GamePlayer.RunUntil(null, 10);
            var controller = context.nonVr.settings.CurrentCardsController;
            var state = Build.Get(controller, "currentGamepadCardControllerState").ToString();
            var counterShown = (bool)Build.Get(Build.Get(controller, "cardHandView"), "cardsCounterAnimationState");
            var handlers = ((System.Delegate)Build.Get(input.GameplayContext, "GameplayContextChanged")).GetInvocationList();

            // The interaction ends and the mouse is back before the checks, so that the tests that follow start clean.
            context.npcController.NPCControllerState.ClearState();
            input.UpdateNavigationStyle(Boardgame.NonVR.NavigationStyle.Pointer);
            GamePlayer.RunUntil(null, 10);
            Assert.Equal("Hovering", state);
            Assert.False(counterShown);
            Assert.DoesNotContain(handlers, h => h.Target?.GetType().Name == "IdleState");
            GamePlayer.Input.Type("endGame");
            GamePlayer.Input.Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }
    }
}
