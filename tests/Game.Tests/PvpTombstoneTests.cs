using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>A PVP hero's death (-nonvr -pvp, in its own player process).</summary>
    public class PvpTombstoneTests
    {
        [Fact]
        public void APvpHerosDeathPlacesATombstoneOnItsTile()
        {
            using var player = ChildPlayer.FirstBoot("-nonvr -pvp");
            player.Type("!click AcceptButton", "!wait 400", "pvpMap Elven");
            player.WaitFor("game state: TeamSelectState", 180);
            player.Type("!click team1Button", "!wait 60", "!click AddAiTeam2Button", "!wait 60", "!click startGameButton");
            player.WaitFor("game state: TeamSelectGetReadyState", 60);
            player.Type("pvp2p");
            var hero = Regex.Match(player.WaitFor("AddPiece playerId:PlayerId{ 1 } piece:Piece (1) ", 60), @"Piece \(1\) (\w+), pos:  (\[IntPoint2D\[[^\]]*\]\])");
            // BoardgameActionPieceDied: a PVP hero's death uses SpawnTombstone, which places a Tombstone on the hero's tile.
            player.Type("!wait 60", "kill " + hero.Groups[1].Value);
            Assert.Contains(") Tombstone, pos:  " + hero.Groups[2].Value, player.WaitFor(") Tombstone, pos:  ", 60));
            Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
        }
    }
}
