using System;
using System.IO;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("RulesEngine")]
    public class BootTests
    {
        [Fact]
        public void DesktopBootReachesTheLobbyMenu()
        {
            var data = Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", data);
            try
            {
                // Opened as the selector scene opens it on -nonvr; the first boot asks for consent, which is clicked.
                // The player has seen the tutorial, so the game stays in the lobby menu after the consent.
                GamePlayer.Boot("StartupDesktop");
                PlayerPrefs.SetInt(Boardgame.NonVR.Ui.NonVrGDPRController.prefIdTutorial, 1);
                GamePlayer.Input.Type("!click AcceptButton");
                GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 120);
                GamePlayer.RunUntil(null, 60);
                Assert.Equal("MenuState", GamePlayer.GameState());
            }
            finally
            {
                EngineLoop.Reset();
                // The game's controllers never leave this static event (the player process ends with them).
                typeof(Boardgame.PieceAndTurnController).GetField("OnMyPieceAddedToTurnQueue", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
                Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", null);
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
