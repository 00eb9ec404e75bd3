using System.Linq;
using System.Text.RegularExpressions;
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
        public void TheConsolesPvp2pPutsAHeroOfEachTeamOnTheBoardAndAHerosDeathPlacesATombstoneOnItsTile()
        {
            using var player = ChildPlayer.FirstBoot("-nonvr -pvp");
            player.Type("!click AcceptButton", "!wait 400", "pvpMap Elven");
            player.WaitFor("game state: TeamSelectState", 180);
            player.Type("!click team1Button", "!wait 60", "!click AddAiTeam2Button", "!wait 60", "!click startGameButton");
            player.WaitFor("game state: TeamSelectGetReadyState", 60);
            // The first hero is picked for the player (the character select), the second stands for the other team.
            player.Type("pvp2p", "!wait 200", "pvp2p");
            player.WaitFor("spawnCounter: 2", 60);
            var hero = Regex.Match(player.WaitFor("AddPiece playerId:PlayerId{ 1 } piece:Piece (1) ", 60), @"Piece \(1\) (\w+), pos:  (\[IntPoint2D\[[^\]]*\]\])");
            // BoardgameActionPieceDied: a PVP hero's death uses SpawnTombstone, which places a Tombstone on the hero's tile.
            player.Type("!wait 60", "kill " + hero.Groups[1].Value);
            player.WaitFor(") Tombstone, pos:  " + hero.Groups[2].Value, 60);
            Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
        }

        [Fact]
        public void TwoAiPlayersOnDifferentTeamsEachShopForTheirOwnHeroesAndTheMatchStarts()
        {
            using var player = ChildPlayer.FirstBoot("-nonvr -pvp");
            player.Type("!click AcceptButton", "!wait 400", "!click PVPHostPrivateButton");
            player.WaitFor("game state: TeamSelectState", 180);
            // The first AI is alone on team two (two heroes), the second beside the player on team one (one hero):
            // both shop in the same ticks, each from its own first hero.
            player.Type("!click team1Button", "!wait 60", "!click AddAiTeam2Button", "!wait 60", "!click AddAiTeam1Button", "!wait 60",
                "!click startGameButton", "!click readyButton", "!click optionPrefab(Clone)/selectButton", "!click HeroGuardian",
                "!click selectButton", "!wait 600", "!click doneShoppingButton", "!wait 150", "!click readyToExitButton");
            player.WaitFor("type: StartPVPMatch", 240);
            Assert.Equal(2, player.Log.Count(l => l.Contains("[PlayerAI] State ReadyUp -> WaitingForEndOfGame")));
            Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
        }
    }
}
