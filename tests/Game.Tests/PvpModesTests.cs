using Xunit;

namespace Game.Tests
{
    /// <summary>The PVP lobby menu's other ways into a game (-nonvr -pvp, in its own player process).</summary>
    public class PvpModesTests
    {
        [Fact]
        public void PvpQuickPlayWithNoOpenRoomHostsAPublicGameOnTheTeamSelectFloor()
        {
            using var player = ChildPlayer.FirstBoot("-nonvr -pvp");
            player.Type("!click AcceptButton", "!wait 400", "!click PVPQuickPlayButton");
            // The room list has no PVP room, the external matchmaking fails, so quick play creates a public room.
            player.WaitFor("game state: PVPQuickPlayState", 180);
            player.WaitFor("game state: TeamSelectState", 60);
            Assert.Contains("start_type=QuickPlay", player.WaitFor("privacy=Public", 30));
            Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
        }

        [Fact]
        public void TheConsolesPvp2pPutsAHeroOfEachTeamOnTheBoard()
        {
            using var player = ChildPlayer.FirstBoot("-nonvr -pvp");
            player.Type("!click AcceptButton", "!wait 400", "pvpMap Elven");
            player.WaitFor("game state: TeamSelectState", 180);
            player.Type("!click team1Button", "!wait 60", "!click AddAiTeam2Button", "!wait 60", "!click startGameButton");
            player.WaitFor("game state: TeamSelectGetReadyState", 60);
            // The first hero is picked for the player (the character select), the second stands for the other team.
            player.Type("pvp2p", "!wait 200", "pvp2p");
            player.WaitFor("spawnCounter: 2", 60);
            Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
        }
    }
}
