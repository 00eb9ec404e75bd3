using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>A PVP match of two players against the room server, played on to its end.</summary>
    public class PvpMatchTests
    {
        const int Step = 120;

        static IEnumerable<string> AfterTheMatch(ChildPlayer player) => player.Log.SkipWhile(l => !l.Contains("game state: PvpPostGameState"));
        const string MyTurn = "!until Current Turn localized text Ui/turnMeter/myTurn";

        [Fact]
        public void TheMatchEndsAfterItsLastRoundAndBothPlayersGoBackToThePvpLobby()
        {
            using var server = ChildPlayer.RoomServer(out var address);
            var (host, guest) = PvpTests.TwoTeamsInTheShop(server, address);
            using (host) using (guest)
            {
                foreach (var player in new[] { host, guest })
                    player.Type("!click doneShoppingButton", "!wait 150", "!click doneShoppingButton", "!click readyToExitButton");
                // Each player ends each of its heroes' turns (the skip-turn key) for the match's 8 rounds: the end of the
                // last round ends the match (EndRoundEventHander: the round limit, the team in the lead wins).
                foreach (var player in new[] { host, guest })
                    for (int turn = 0; turn < 16; turn++) player.Type(MyTurn, "!wait 30", "!hold Tab 120");
                foreach (var player in new[] { host, guest })
                {
                    player.WaitFor("type: PVPGameOver", 4 * Step);
                    player.WaitFor("game state: PvpPostGameState", Step);
                    player.WaitFor("/headerText: Ran out of rounds", Step);
                }
                // The post game view's leave button takes each player back to the PVP lobby menu.
                foreach (var player in new[] { host, guest })
                    player.Type("!click leaveGame");
                foreach (var player in new[] { host, guest })
                {
                    for (var clock = Stopwatch.StartNew(); !AfterTheMatch(player).Any(l => l.Contains("game state: MenuState")); Thread.Sleep(100))
                        Assert.True(clock.Elapsed.TotalSeconds < Step, "no MenuState after the post game state");
                    Assert.Contains(AfterTheMatch(player), l => l.Contains("scene loaded: LobbyDesktopPVP"));
                    Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
                }
            }
        }
    }
}
