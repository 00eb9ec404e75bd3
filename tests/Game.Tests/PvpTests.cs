using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The PVP game, booted as its users start it (-pvp sets the boot component's isRunningPVP), in its own player process.</summary>
    public class PvpTests
    {
        [Fact]
        public void PvpBootReachesTheMenuWithThePvpLobbyMenu()
        {
            using var player = ChildPlayer.FirstBoot("-nonvr -pvp");
            player.Type("!click AcceptButton");
            player.WaitFor("game state: MenuState", 180);
            // IsRunningPVP picks the PVP scenes; that lobby scene's GameStartup holds the PVP configuration and its lobby menu.
            player.WaitFor("scene loaded: LobbyDesktopPVP (Assets/RG/PVP/Scenes/LobbyDesktopPVP.unity)", 1);
            player.WaitFor("GlobalCanvas/Lobby/PVPLobbyMenu(Clone)/", 30);
            Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
        }

        [Fact]
        public void HostingFromThePvpLobbyMenuReachesTheTeamSelectFloor()
        {
            using var player = ChildPlayer.FirstBoot("-nonvr -pvp");
            player.Type("!click AcceptButton", "!wait 400", "!click PVPHostPrivateButton");
            // The PVP level sequence starts with the team select floor, a level from data.
            player.WaitFor("scene loaded: TeamSelectFloor (Assets/RG/PVP/Scenes/TeamSelectFloor.unity)", 180);
            player.WaitFor("game state: TeamSelectState", 30);
            Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
        }
    }
}
