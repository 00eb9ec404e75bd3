using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lounge (`--lounge`): its lobby's rooms bring the visitors into the hobby shop (child players).</summary>
    public class LoungeTests
    {
        const int Step = 120;

        [Fact]
        public void CreatingAPublicRoomEntersTheHobbyShop()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Visitor");
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("scene loaded: BowserHobbyShop", Step);
            player.WaitFor("[HobbyShopGame] inside room", Step);
            player.WaitFor("[GameStateHobbyShop] started", Step);
        }

        [Fact]
        public void LeavingByTheWristMenuReturnsToTheLobby()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Visitor");
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            // The menu button opens the wrist menu; its exit button asks, yes leaves.
            player.Type("!vrpress left y", "!wait 5", "!vrrelease left y", "!wait 10");
            player.Type("!vrpoint right exitSelectable", "!vrpress right trigger", "!wait 5", "!vrrelease right trigger", "!wait 10");
            player.Type("!vrpoint right exitPopupYesSelectable", "!vrpress right trigger", "!wait 5", "!vrrelease right trigger");
            player.WaitFor("Exit Bowser ReturnToHobbyShop", Step);
            player.WaitFor("Stopping Lobby Game state", Step);
            // Back in the lobby scene, the lounge's returnScene, a second time.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (player.Log.Count(l => l.Contains("scene loaded: BowserLobby")) < 2 && clock.Elapsed.TotalSeconds < Step) System.Threading.Thread.Sleep(100);
            Assert.Equal(2, player.Log.Count(l => l.Contains("scene loaded: BowserLobby")));
        }

        /// <summary>
        /// A module carried onto the group launch table, a hand in a join place, the start button: the lounge hands the
        /// launch to the host game, which boots (BootFromParea) and takes it as a join to the module's adventure; the room
        /// code service (the web services stand-in) gives the group's room code, and the group's adventure starts in it.
        /// </summary>
        [Fact]
        public void AGroupLaunchFromTheTableStartsTheAdventureInTheGroupsRoom()
        {
            var store = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-rooms-" + System.Guid.NewGuid().ToString("N"));
            using var services = new WebServices.GameServices(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data"), store);
            services.Start(0);
            using var player = ChildPlayer.Lounge(null, 1, "Visitor", services.Url);
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            player.Type("!vrpoint right ModuleRatKing", "!vrpress right grip", "!wait 10", "!vrpoint right attachRangeCenterPoint", "!wait 10", "!vrrelease right grip", "!wait 30");
            player.Type("!vrtouch left tableSlotColliders0", "!wait 120");
            player.Type("!vrpoint right startButton", "!vrpress right trigger", "!wait 5", "!vrrelease right trigger");
            player.WaitFor("Exit Bowser GroupLaunch", Step);
            player.WaitFor("scene loaded: Intro", Step);
            player.Type("!wait 200", "!vrpress right a", "!wait 3", "!vrrelease right a");
            player.WaitFor("scene loaded: LobbySteamVR (Assets/RG/Scenes/LobbySteamVR.unity)", Step);
            var group = Regex.Match(player.WaitFor("[SocialHub] Join received: destination RealmOfTheRatKing", Step), "group \"(\\w+)\"").Groups[1].Value;
            player.WaitFor("game state: MenuState", Step);
            // No room has the group's code yet: this member hosts it, on the Rat King adventure's first level.
            player.WaitFor("OnPhotonJoinRoomFailed err: '32758'", Step);
            player.WaitFor("game state: PlayingState", Step);
            Assert.Contains("game_type=RatKing", player.WaitFor("start_game", Step));
            Assert.Contains(group, System.IO.File.ReadAllText(System.IO.Path.Combine(store, "privateRooms.json")));
            try { System.IO.Directory.Delete(store, true); } catch (System.IO.IOException) { }
        }

        [Fact]
        public void AShirtColourPickedInTheChangingRoomIsKept()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Visitor");
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            foreach (var colour in new[] { 1, 3 })
            {
                player.Type($"!vrpoint right Color{colour}", "!vrpress right trigger", "!wait 5", "!vrrelease right trigger");
                player.WaitFor($"clicks Color{colour}", Step);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (ColourKept(player) != colour && clock.Elapsed.TotalSeconds < 30) System.Threading.Thread.Sleep(100);
                Assert.Equal(colour, ColourKept(player));
            }
        }

        /// <summary>The shirt colour the avatar keeps in the player's saved preferences.</summary>
        static int? ColourKept(ChildPlayer player)
        {
            try
            {
                var prefs = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(player.DataPath, "PlayerPrefs.json")));
                return (int?)prefs["BowserCustomColorOption"]?["value"];
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is Newtonsoft.Json.JsonException) { return null; }
        }

        [Fact]
        public void APrivateRoomIsJoinedByItsCodeFromASecondPlayer()
        {
            using var server = ChildPlayer.RoomServer(out var address);
            using var host = ChildPlayer.Lounge(address, 1, "Host");
            using var guest = ChildPlayer.Lounge(address, 2, "Guest");
            host.Type("!click CreatePrivateRoomButton");
            var code = Regex.Match(server.WaitFor("created (hidden", Step), @"room '(\d+)'").Groups[1].Value;
            host.WaitFor("[GameStateHobbyShop] started", Step);
            // The code is shown on the host's player menu.
            host.WaitFor("roomText: Private room " + code, Step);

            foreach (var digit in code) guest.Type("!click AddNumberButton" + digit);
            guest.Type("!click JoinPrivateRoomButton");
            guest.WaitFor("[HobbyShopGame] inside room " + code, Step);
            guest.WaitFor("[GameStateHobbyShop] started", Step);
        }
    }
}
