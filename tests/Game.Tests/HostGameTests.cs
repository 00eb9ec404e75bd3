/*
 * Hosts a private game from the lobby menu with typed clicks, waits for the playing state in an
 * online Photon room, then leaves through the pause menu. Host and Leave always come in pairs, so
 * the shared session ends every test back in the menu state.
 */
using Photon.Pun;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>Hosting from the lobby menu in the shared session (the room server runs in this process when none is set).</summary>
    [Collection("Player")]
    public class HostGameTests
    {
        public HostGameTests(GameSession session) => session.Ready();

        static readonly string[] HostPrivate = { "!click HostGameButton", "!click HostNextButton", "!click overlayButton", "!click StartPrivateHostButton", "!click HeroGuardian", "!click selectButton" };

        static void Host()
        {
            foreach (var line in HostPrivate) GamePlayer.Input.Type(line);
            // All three conditions are needed: the playing state alone could also be reached
            // offline, so the room and offline-mode checks make sure an online room is in use.
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PlayingState" && PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode, 60 * 120);
            Assert.Equal("PlayingState", GamePlayer.GameState());
        }

        /// <summary>The pause menu's exit page, back to the lobby menu.</summary>
        static void Leave()
        {
            foreach (var line in new[] { "!key Escape", "!click showExitPageButton", "!click acceptExitButton" }) GamePlayer.Input.Type(line);
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            // A further 60 steps with no condition let the menu settle before the next Host or the
            // next test.
            GamePlayer.RunUntil(null, 60);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        [Fact]
        public void HostingAPrivateGameStartsTheLevelInAHiddenOnlineRoom()
        {
            Host();
            Assert.False(PhotonNetwork.OfflineMode);
            Assert.False(PhotonNetwork.CurrentRoom.IsVisible);
            Assert.True(PhotonNetwork.IsMasterClient);
            Assert.Equal(MotherTracker.StartType.HostGame, MotherTracker.startType);
            Leave();
            Assert.False(PhotonNetwork.InRoom);
        }

        [Fact]
        public void ASecondGameStartsAfterLeavingTheFirst()
        {
            Host();
            Leave();
            Host();
            Leave();
        }
    }
}
