using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One run of the player, as one process of the game: the desktop boot (consent clicked; the player has seen the
    /// tutorial, so the game stays in the lobby menu), shared by the tests of the "Player" collection.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        readonly string m_Data = Path.Combine(Path.GetTempPath(), "game-session-" + Guid.NewGuid().ToString("N"));

        /// <summary>The state the game reached at the end of the boot.</summary>
        public string BootState { get; }

        public GameSession()
        {
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", m_Data);
            // Opened as the selector scene opens it on -nonvr.
            GamePlayer.Boot("StartupDesktop");
            PlayerPrefs.SetInt(Boardgame.NonVR.Ui.NonVrGDPRController.prefIdTutorial, 1);
            GamePlayer.Input.Type("!click AcceptButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 120);
            GamePlayer.RunUntil(null, 60);
            BootState = GamePlayer.GameState();
        }

        /// <summary>
        /// Brings the shared game back to the lobby menu with no notice open, whatever an earlier test left behind, so that
        /// each test starts from the menu: a game still running is ended (the console's endGame, then the win screen's
        /// main menu button), then the offline notices are closed.
        /// </summary>
        public GameSession Ready()
        {
            if (GamePlayer.GameState() != "MenuState")
            {
                GamePlayer.Input.Type("endGame");
                GamePlayer.Input.Type("!click mainMenuButton");
                GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            }
            CloseNotices();
            return this;
        }

        /// <summary>Closes the lobby's notices (no internet connection, ...) that are shown, as a user clicks them away.</summary>
        public static void CloseNotices()
        {
            for (int i = 0; i < 5 && UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Selectable>().Any(s => s.name == "CloseErrorButton" && s.isActiveAndEnabled && s.IsInteractable()); i++)
            {
                GamePlayer.Input.Type("!click CloseErrorButton");
                GamePlayer.RunUntil(null, 10);
            }
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            // The game's controllers never leave this static event (the player process ends with them).
            typeof(Boardgame.PieceAndTurnController).GetField("OnMyPieceAddedToTurnQueue", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", null);
            try { Directory.Delete(m_Data, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Player", DisableParallelization = true)]
    public class PlayerCollection : ICollectionFixture<GameSession> { }
}
