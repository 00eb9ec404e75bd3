using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Bowser;
using Bowser.GameIntegration;
using UnityEngine;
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

        /// <summary>
        /// Two visitors in one private room (the room server and the web services): the first sets the boombox playing,
        /// selects the computer and holds the book open on its second page; the second joins by the room's code.
        /// </summary>
        public sealed class Visitors : System.IDisposable
        {
            readonly string m_Store = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-rooms-" + System.Guid.NewGuid().ToString("N"));
            public readonly WebServices.GameServices Services;
            public readonly ChildPlayer Server, Host, Guest;
            public readonly string Code;

            public Visitors()
            {
                Services = new WebServices.GameServices(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data"), m_Store);
                Services.Start(0);
                Server = ChildPlayer.RoomServer(out var address);
                Host = ChildPlayer.Lounge(address, 1, "Host", Services.Url);
                Guest = ChildPlayer.Lounge(address, 2, "Guest", Services.Url);
                Host.Type("!click CreatePrivateRoomButton");
                Code = Regex.Match(Server.WaitFor("created (hidden", Step), @"room '(\d+)'").Groups[1].Value;
                Host.WaitFor("[GameStateHobbyShop] started", Step);
                Host.Type("!vrpoint right Cassette0", "!vrpress right grip", "!wait 10", "!vrpoint right boomboxHatch", "!wait 10", "!vrrelease right grip", "!wait 60",
                    "!vrtouch right playButton", "!wait 30", "!vrtouch left KeyboardButton", "!wait 30",
                    "!vrpoint right BookTipsAndTricks", "!vrpress right grip", "!wait 30", "!vrpoint left rightCornerGrabbable", "!vrpress left grip", "!wait 10",
                    "!vrmove left -0.5 0 0", "!wait 10", "!vrrelease left grip");
                Host.WaitFor("[book] BookTipsAndTricks open, page 2/3", Step);
                Host.WaitFor("computerData/Input: PASSWORD: 12345", Step);
                foreach (var digit in Code) Guest.Type("!click AddNumberButton" + digit);
                Guest.Type("!click JoinPrivateRoomButton");
                Guest.WaitFor("[GameStateHobbyShop] started", Step);
            }

            public void Dispose()
            {
                Guest.Dispose();
                Host.Dispose();
                Server.Dispose();
                Services.Dispose();
                try { System.IO.Directory.Delete(m_Store, true); } catch (System.IO.IOException) { }
            }
        }

        /// <summary>The lobby menu's room buttons alone, in-process; in the RulesEngine collection, so it runs apart from the in-process game.</summary>
        [Collection("RulesEngine")]
        public class RoomButtons
        {
            /// <summary>A room button that a later room list gives another room joins that room only, not the one it showed before.</summary>
            [Fact]
            public void ARoomButtonJoinsTheRoomItShowsNow()
            {
                var menu = new GameObject("BowserAPIIntegration").AddComponent<MotherbrainBowserAPIIntegration>();
                var button = new GameObject("JoinPublicRoomButton0").AddComponent<UnityEngine.UI.Button>();
                new GameObject("label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform);
                menu.joinPublicRoomButtons = new[] { button };
                menu.joinPublicRoomLabel = new GameObject("joinPublicRoomLabel");
                menu.errorMessageParent = new GameObject("errorMessageParent");
                var api = new Api();
                Player.Build.Set(menu, "bowserAPI", api);

                IBowserAPIListener listener = menu;
                listener.OnRoomListUpdate(new List<RoomDisplayInfo> { new RoomDisplayInfo { roomNumber = "1000" } });
                listener.OnRoomListUpdate(new List<RoomDisplayInfo> { new RoomDisplayInfo { roomNumber = "2000" } });
                button.onClick.Invoke();

                Assert.Equal(new[] { "2000" }, api.Joined);
            }

            /// <summary>Takes note of the public rooms asked for.</summary>
            class Api : IBowserAPI
            {
                public readonly List<string> Joined = new List<string>();
                public void CreateOrJoinPublicRoom(string roomNumber) => Joined.Add(roomNumber);
                public void Setup(BowserIntegration integration, Bowser.Core.BowserGameProperties gameProperties, IBowserAPIListener listener) { }
                public void Tick() { }
                public void Stop() { }
                public void CreateAndJoinPublicRoom() { }
                public void CreateAndJoinPrivateRoom(int floor) { }
                public void JoinPrivateRoom(string roomCode) { }
                public void DeepLinkIntoBowser(DeepLinkData deepLink) { }
            }
        }

        /// <summary>The two visitors' tests share their players (the visitors' order in the room is the one the README runs).</summary>
        public class TwoVisitors : IClassFixture<Visitors>
        {
            readonly Visitors v;
            public TwoVisitors(Visitors visitors) => v = visitors;

            [Fact]
            public void ANewcomerByTheRoomsCodeSeesTheEarlierVisitorAndTheShopAsTheyAre()
            {
                v.Host.WaitFor("roomText: Private room " + v.Code, Step);
                v.Guest.WaitFor("[HobbyShopGame] inside room " + v.Code, Step);
                v.Guest.WaitFor("[AvatarHandler] avatar of actor 1 ready", Step);
                v.Guest.WaitFor("[book] BookTipsAndTricks open, page 2/3", Step);
                v.Guest.WaitFor("computerData/Input: PASSWORD: 12345", Step);
                v.Guest.WaitFor("Boombox Play 'Cassette0Song'", Step);
            }

            /// <summary>
            /// The first visitor carries a module onto the table and joins in slot 0, switches it to two heroes (the second's table
            /// follows), the second joins in slot 1, the first presses
            /// start: both hand the launch to the host game, which boots and takes it as a join to the module's adventure; the room
            /// code service gives the group's code, the first to come hosts that room (no room has the code yet), the second joins it.
            /// </summary>
            [Fact]
            public void TwoVisitorsLaunchOneGroupIntoOneRoom()
            {
                v.Host.Type("!vrrelease right grip", "!wait 10", "!vrpoint right ModuleRatKing", "!vrpress right grip", "!wait 10", "!vrpoint right attachRangeCenterPoint",
                    "!wait 10", "!vrrelease right grip", "!wait 30", "!vrtouch left tableSlotColliders0");
                v.Host.WaitFor("[GroupLaunch] actor 1 joins the party in slot 0", Step);
                v.Guest.WaitFor("groupLaunchTableData/uiData/timerText", Step);
                // The leader switches the table to two heroes; the table's view serialization brings the mode to the guest.
                v.Host.Type("!vrpoint right gameModeSideButtons1/selectable", "!vrpress right trigger", "!wait 5", "!vrrelease right trigger");
                v.Guest.WaitFor("[GroupLaunch] the party holds up to 2", Step);
                v.Guest.Type("!vrtouch left tableSlotColliders1");
                v.Host.WaitFor("[GroupLaunch] actor 2 joins the party in slot 1", Step);
                v.Host.Type("!vrpoint right startButton", "!vrpress right trigger", "!wait 5", "!vrrelease right trigger");
                foreach (var player in new[] { v.Host, v.Guest }) player.WaitFor("Exit Bowser GroupLaunch", Step);
                v.Host.WaitFor("scene loaded: Intro", Step);
                v.Host.Type("!wait 200", "!vrpress right a", "!wait 3", "!vrrelease right a");
                var group = Regex.Match(v.Host.WaitFor("[SocialHub] Join received: destination RealmOfTheRatKing", Step), "group \"(\\w+)\"").Groups[1].Value;
                Assert.Contains("group \"" + group + "\"", v.Guest.WaitFor("[SocialHub] Join received", Step));
                foreach (var player in new[] { v.Host, v.Guest }) player.WaitFor("game state: PlayingState", Step);
                var start = v.Host.WaitFor("start_game", Step);
                var game = Regex.Match(start, @"game_id=\d+ game_type=RatKing").Value;
                Assert.NotEmpty(game);
                Assert.Contains(game, v.Guest.WaitFor("start_game", Step));
                // The table's two-hero mode: both play two heroes, in a room made for 2.
                foreach (var line in new[] { start, v.Guest.WaitFor("start_game", Step) }) Assert.Contains("control_type=TwoHeroes", line);
                v.Server.WaitFor("created (hidden, 2 max)", Step);
                // No room had the group's code: the first of the two to come created it, the one room of the group (when both
                // come at once, the second's create fails and it joins that room).
                Assert.Contains(new[] { v.Host, v.Guest }, player => player.Log.Any(line => line.Contains("OnPhotonJoinRoomFailed err: '32758'")));
                Assert.Single(v.Server.Log, line => line.Contains("created (hidden, 2 max)"));
                Assert.Contains(group, System.IO.File.ReadAllText(System.IO.Path.Combine(v.Services.Store, "privateRooms.json")));
            }
        }
    }
}
