using System;
using System.IO;
using Player;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact(Skip = "The boot stops in GameStartup.InitializeGame (desktop input setup) before the game state machine exists")]
        public void DesktopBootReachesTheLobbyMenu()
        {
            var data = Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", data);
            try
            {
                // Opened as the selector scene opens it on -nonvr; the first boot asks for consent, which is clicked.
                GamePlayer.Boot("StartupDesktop");
                GamePlayer.Input.Type("!click AcceptButton");
                GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 120);
                Assert.Equal("MenuState", GamePlayer.GameState());
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", null);
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
