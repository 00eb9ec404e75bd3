using Boardgame;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player")]
    public class TutorialTests
    {
        public TutorialTests(GameSession session) => session.Ready();

        static GameContext Context() => Build.Get(Object.FindObjectOfType<GameStartup>(), "gameContext") as GameContext;

        static string TutorialState()
        {
            var manager = Context()?.levelManager?.onboardingManager;
            return manager == null || Build.Get(manager, "fsm") == null ? null : manager.GetFsmState();
        }

        static string ShownText() => Build.Get(Object.FindObjectOfType<Onboarding.DesktopTutorialView>(), "mainTextLocalizer") is Component text
            ? text.GetComponent<TMPro.TMP_Text>()?.text : null;

        [Fact]
        public void TutorialFromThePlayPageTeachesItsFirstStepsAndLeavesToTheLobby()
        {
            GamePlayer.Input.Type("!click TutorialButton");
            GamePlayer.RunUntil(() => TutorialState() != null, 60 * 120);
            Assert.True(GameHub.IsOnboarding);
            Assert.Equal("intro", TutorialState());
            GamePlayer.RunUntil(() => ShownText() == "Welcome, adventurer, to my dungeon!", 60 * 10);
            Assert.Equal("Welcome, adventurer, to my dungeon!", ShownText());

            // The four welcome texts, each closed with Enter, lead to the first goal: moving the view.
            for (int i = 0; i < 5 && TutorialState() == "intro"; i++)
            {
                GamePlayer.Input.Type("!key Return");
                GamePlayer.RunUntil(null, 60);
            }
            Assert.Equal("moveWASD", TutorialState());

            // Its prompt, then the goal: dragging with the middle mouse button moves the view far enough for the next step.
            GamePlayer.Input.Type("!key Return");
            GamePlayer.RunUntil(null, 60);
            foreach (var line in new[] { "!point 6 7", "!press middle", "!point 2 2", "!point 20 8", "!point 2 2", "!point 20 8", "!release middle" })
                GamePlayer.Input.Type(line);
            GamePlayer.RunUntil(() => TutorialState() == "zoomScrollWheel", 60 * 10);
            Assert.Equal("zoomScrollWheel", TutorialState());

            // The tutorial's exit button leaves the game for the lobby menu.
            GamePlayer.Input.Type("!click exitTutorialButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }
    }
}
