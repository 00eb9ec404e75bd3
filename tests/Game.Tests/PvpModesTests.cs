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
    }
}
