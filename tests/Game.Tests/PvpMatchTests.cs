/*
 * Plays a whole PVP match across three child processes, a room server, a host and a guest, each
 * driven by typed commands and checked through its log. The host creates a private room, and the
 * guest types the code read from the server log. Both pick teams and heroes and finish shopping,
 * then the guest concedes, and both must see the result and return to the menu. Step bounds each
 * wait.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>A PVP match of two players against the room server, to its end and back to the PVP lobby menu.</summary>
    public class PvpMatchTests
    {
        const int Step = 120;

        /// <summary>
        /// Skips the log up to the first PvpPostGameState line, so a MenuState line from before the
        /// match cannot satisfy the final check.
        /// </summary>
        internal static IEnumerable<string> AfterTheMatch(ChildPlayer player) => player.Log.SkipWhile(l => !l.Contains("game state: PvpPostGameState"));

        [Fact]
        public void AConcededMatchEndsWithTheOtherTeamsWinAndBothPlayersGoBackToThePvpLobby()
        {
            using var server = ChildPlayer.RoomServer(out var address);
            var guest = ChildPlayer.Desktop(address, 2, "Guest", "-nonvr -pvp --realtime");
            var host = ChildPlayer.Desktop(address, 1, "Host", "-nonvr -pvp --realtime");
            host.Type("!click PVPHostPrivateButton");
            // The server's created line holds the code in quotes; room '4821' would give 4821,
            // which the guest then types one numpad digit at a time.
            var code = Regex.Match(server.WaitFor("created", Step), @"room '(\d+)'").Groups[1].Value;
            guest.Type("!click JoinGameButton");
            guest.Type(code.Select(d => "!click Numpad" + d).ToArray());
            guest.Type("!click JoinButton");
            guest.WaitFor("game state: TeamSelectState", Step);
            guest.Type("!wait 120", "!click team2Button");
            host.Type("!wait 120", "!click team1Button", "!click startGameButton");
            foreach (var player in new[] { host, guest })
                player.Type("!click readyButton", "!click optionPrefab(Clone)/selectButton", "!click HeroGuardian", "!click selectButton",
                    "!wait 90", "!click HeroSorcerer", "!click selectButton");
            foreach (var player in new[] { host, guest })
                player.WaitFor("[screen] GlobalCanvas/PVPShop/PVPShopGUI(Clone)/moneySign: 1500", Step);
            // Disposes host and guest when the block ends, whether the asserts inside pass or
            // fail.
            using (host) using (guest)
            {
                // The host ends its shopping first, then the guest.
                foreach (var player in new[] { host, guest })
                {
                    // Each player clicks done twice with a wait between, and its readyToExitButton
                    // log line is awaited before the next player starts.
                    player.Type("!click doneShoppingButton", "!wait 150", "!click doneShoppingButton", "!click readyToExitButton");
                    player.WaitFor("readyToExitButton clicked", Step);
                }
                foreach (var player in new[] { host, guest })
                    player.WaitFor("game state: PlayingState", Step);
                // The HUD's concede button (PVP only): the guest's team has no other player, so team one wins (ConcedeEventHandler).
                guest.Type("!click concedeButton");
                foreach (var player in new[] { host, guest })
                {
                    player.WaitFor("type: PVPGameOver", Step);
                    player.WaitFor("game state: PvpPostGameState", Step);
                }
                host.WaitFor("/headerText: Victory!", Step);
                guest.WaitFor("/headerText: Defeat..", Step);
                // The post game view's leave button takes each player back to the PVP lobby menu.
                foreach (var player in new[] { host, guest })
                    player.Type("!click leaveGame");
                foreach (var player in new[] { host, guest })
                {
                    // Polls the post-match log every 100 ms and fails once Step seconds pass
                    // without a MenuState line.
                    for (var clock = Stopwatch.StartNew(); !AfterTheMatch(player).Any(l => l.Contains("game state: MenuState")); Thread.Sleep(100))
                        Assert.True(clock.Elapsed.TotalSeconds < Step, "no MenuState after the post game state");
                    Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
                }
            }
        }
    }
}
