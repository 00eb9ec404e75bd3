using System.Linq;
using System.Text.RegularExpressions;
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

        const int Step = 120;

        /// <summary>
        /// Two PVP players against the room server: the host hosts a private game and takes team one, the guest joins by
        /// the room code and takes team two; both get ready, vote the map, pick their two heroes at the same moment (neither
        /// waits for the other's picks, each for its own first hero's placing before its second pick; the host the Guardian
        /// and the Sorcerer, the guest the Hunter and the Rogue, as pvp-death-join.txt) and are in the PVP shop.
        /// </summary>
        static (ChildPlayer host, ChildPlayer guest) TwoTeamsInTheShop(ChildPlayer server, string address)
        {
            var guest = ChildPlayer.Desktop(address, 2, "Guest", "-nonvr -pvp --realtime");
            var host = ChildPlayer.Desktop(address, 1, "Host", "-nonvr -pvp --realtime");
            host.Type("!click PVPHostPrivateButton");
            var code = Regex.Match(server.WaitFor("created", Step), @"room '(\d+)'").Groups[1].Value;
            guest.Type("!click JoinGameButton");
            guest.Type(code.Select(d => "!click Numpad" + d).ToArray());
            guest.Type("!click JoinButton");
            // The teams are picked once the guest's team select has sent the teams it knows (TeamSelectController.Show).
            guest.WaitFor("game state: TeamSelectState", Step);
            guest.Type("!wait 120", "!click team2Button");
            host.Type("!wait 120", "!click team1Button", "!click startGameButton");
            // Each clicks its second hero once its own first is placed: that placing resets the select's highlight
            // (NonVrCharacterSelectController.OnMyPieceAddedToTurnQueue), as the README's scripts wait for it.
            host.Type("!click readyButton", "!click optionPrefab(Clone)/selectButton", "!click HeroGuardian", "!click selectButton",
                "!until AddPiece playerId:PlayerId{ 1 }", "!click HeroSorcerer", "!click selectButton");
            guest.Type("!click readyButton", "!click optionPrefab(Clone)/selectButton", "!click HeroHunter", "!click selectButton",
                "!until AddPiece playerId:PlayerId{ 2 }", "!click HeroRogue", "!click selectButton");
            foreach (var player in new[] { host, guest })
                player.WaitFor("[screen] GlobalCanvas/PVPShop/PVPShopGUI(Clone)/moneySign: 1500", Step);
            return (host, guest);
        }

        [Fact]
        public void BuyingAUnitOnTheBuyersSideAndACardByMouseInThePvpShopForTheirPrices()
        {
            using var server = ChildPlayer.RoomServer(out var address);
            var (host, guest) = TwoTeamsInTheShop(server, address);
            using (host) using (guest)
            {
                host.Type("!click MonsterButton0/buyButton");
                var unit = host.WaitFor("Bought enemy ", Step).Substring("Bought enemy ".Length);
                // BoardGameActionBuyPVPUnit: the unit spawns in team one's spawn area (the map's two left columns), and the
                // buyer's gold drops by the unit's price from the data.
                var cost = new System.Collections.Generic.Dictionary<string, int> { ["Rat"] = 100, ["Spider"] = 150, ["Slimeling"] = 200, ["GoblinRanger"] = 250 }[unit];
                var spawned = host.WaitFor($") {unit}, pos:  [IntPoint2D[x=", Step);
                Assert.Matches(@"x=[01], y=\d+\]", spawned);
                host.WaitFor($"[screen] GlobalCanvas/PVPShop/PVPShopGUI(Clone)/moneySign: {1500 - cost}", Step);
                // A regular card slot by mouse: the slot under the mouse shows its buy button (NonVrPVPShopView.Update), the
                // card costs its CostInPVPShop.
                host.Type("!pointat cardSlots_2", "!click cardSlots_2/buyButton/BuyButton");
                host.WaitFor("[CardShopController] cardButton clicked. Sending buy card event", Step);
                host.WaitFor($"[screen] GlobalCanvas/PVPShop/PVPShopGUI(Clone)/moneySign: {1500 - cost - 100}", Step);
                Assert.DoesNotContain(host.Log, l => l.StartsWith("[Exception]"));
            }
        }

        [Fact]
        public void TheCoinFlipDecidesTheTeamThatTakesTheFirstTurn()
        {
            using var server = ChildPlayer.RoomServer(out var address);
            var (host, guest) = TwoTeamsInTheShop(server, address);
            using (host) using (guest)
            {
                // Both done with both heroes' shopping and ready: the master client flips the coin (PVPShopController).
                foreach (var player in new[] { host, guest })
                    player.Type("!click doneShoppingButton", "!wait 150", "!click doneShoppingButton", "!click readyToExitButton");
                host.WaitFor("type: PVPCoinFlipStartMatch", Step);
                foreach (var player in new[] { host, guest })
                    player.WaitFor("game state: PlayingState", Step);
                // The team that does not start gets the initial lead; the first turn is the starting team's (host: team
                // one, guest: team two): at each turn's start the host's turn indicator logs its own turn or the other player's name.
                var lead = Regex.Match(host.WaitFor("SyncGameStats 0-0 InLead:", Step), @"InLead:(\w+)").Groups[1].Value;
                string turn = null;
                for (var clock = System.Diagnostics.Stopwatch.StartNew(); turn == null && clock.Elapsed.TotalSeconds < Step; System.Threading.Thread.Sleep(100))
                    turn = host.Log.SkipWhile(l => !l.Contains("enter state PlayingState")).FirstOrDefault(l => l.StartsWith("[HandTurnIndicator] Current "));
                Assert.NotNull(turn);
                Assert.Equal(lead == "One", turn.StartsWith("[HandTurnIndicator] Current turn player name "));
                // Deaths end the match as pvp-death-host/join.txt type it: each ends its first turns, then at the host's Guardian's
                // turn its console kills the host's Sorcerer, the Guardian takes a card from the tombstone, and the console kills the
                // host's Guardian; the guest has neither, so team two keeps its Hunter (and its Rogue) and wins.
                var endTurn = new[] { "!until Current Turn localized text Your turn", "!wait 120", "!hold Tab 240" };
                guest.Type(endTurn.Concat(endTurn).Concat(endTurn).ToArray());
                host.Type(endTurn.Concat(endTurn).Concat(endTurn.Take(2)).ToArray());
                // Both pick at the same moment, so the Guardian's network id is the order in which the four heroes arrived.
                var guardian = Regex.Match(host.WaitFor("AddPiece playerId:PlayerId{ 1 } piece:Piece (", Step), @"Piece \((\d+)\)").Groups[1].Value;
                host.Type("kill HeroSorcerer", "!until piece:Piece (50000001) Tombstone", "!wait 300", $"!pointat HeroGuardian(nw {guardian})", "!wait 5", "!press left",
                    "!wait 10", "!pointat Tombstone(nw 50000001)", "!wait 60", "!release left", "!until type: AddCardToPiece", "!wait 60", "kill HeroGuardian");
                foreach (var player in new[] { host, guest })
                    player.WaitFor("game state: PvpPostGameState", 4 * Step);
                foreach (var player in new[] { host, guest })
                    player.Type("!wait 300", "!click leaveGame");
                foreach (var player in new[] { host, guest })
                {
                    for (var clock = System.Diagnostics.Stopwatch.StartNew(); !PvpMatchTests.AfterTheMatch(player).Any(l => l.Contains("game state: MenuState")); System.Threading.Thread.Sleep(100))
                        Assert.True(clock.Elapsed.TotalSeconds < Step, "no MenuState after the post game state");
                    // One game over applied per match: one win screen loaded, one end of game tracked.
                    Assert.Single(player.Log, l => l.Contains("scene loaded: PVPWinscreen"));
                    Assert.Single(player.Log, l => l.Contains(" end_of_game "));
                    Assert.DoesNotContain(player.Log, l => l.StartsWith("[Exception]"));
                }
            }
        }
    }
}
