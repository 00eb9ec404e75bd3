using System;
using System.IO;
using System.Linq;
using WebServices;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The lounge's arcade and photo camera against the web services stand-in (in this process, on a free loopback port):
    /// a game of the arcade played with the simulated controllers posts its score to the leaderboard, which lists it; a photo
    /// taken with the camera is uploaded to the service, which stores it (child players).
    /// </summary>
    public sealed class LoungeArcadeTests : IDisposable
    {
        const int Step = 120;
        readonly string m_Root = Path.Combine(Path.GetTempPath(), "game-lounge-services-" + Guid.NewGuid().ToString("N"));
        readonly GameServices m_Services;

        public LoungeArcadeTests()
        {
            var store = Directory.CreateDirectory(Path.Combine(m_Root, "store")).FullName;
            // An earlier game's score, better than the one the test plays.
            File.WriteAllText(Path.Combine(store, "leaderboards.json"), "[{\"gameplay_id\": 1, \"game_code\": \"hauntlet\", \"rg_user_id\": \"steam-1\", " +
                "\"display_name\": \"Champion\", \"score\": 2000, \"game_completed\": \"2026-01-02T10:00:00.0000000Z\"}]");
            m_Services = new GameServices(Directory.CreateDirectory(Path.Combine(m_Root, "data")).FullName, store);
            m_Services.Start(0);
        }

        /// <summary>
        /// The joystick is grabbed (the cabinet's input goes to its game through NeoRetroBoxHandler), A starts a game and A
        /// scores: when the game is over the handler posts its score (x100) to the service and the cabinet's table lists it
        /// below the better one.
        /// </summary>
        [Fact]
        public void AnArcadeGamesScoreIsPostedAndListedOnTheLeaderboard()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Arcader", m_Services.Url);
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            player.Type("!vrpoint left joystickGrabbable", "!vrpress left grip", "!wait 10");
            player.Type("!vrpress right a", "!wait 5", "!vrrelease right a", "!wait 20", "!vrpress right a", "!wait 5", "!vrrelease right a");
            player.WaitFor("Hauntlet score submitted: 1000", Step);
            player.WaitFor("[Hauntlet] high scores: 1. Champion 2000, 2. Arcader 1000 (new)", Step);
        }

        /// <summary>The camera is grabbed, the trigger takes a photo, the panel's Yes uploads it: the service stores the PNG.</summary>
        [Fact]
        public void APhotoTakenWithTheCameraIsUploadedToTheService()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Photographer", m_Services.Url);
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            player.Type("!vrpoint right photoCameraData0/grabbable", "!vrpress right grip", "!wait 10", "!vrpress right trigger", "!wait 10", "!vrrelease right trigger");
            player.WaitFor("previewUI/text: Upload this photo to #", Step);
            player.Type("!vrpoint left YesButton", "!vrpress left trigger", "!wait 5", "!vrrelease left trigger");
            player.WaitFor("[BowserDiscord] photo uploaded", Step);
            player.WaitFor("uploadedUI/text: The photo was uploaded to #", Step);
            var photo = File.ReadAllBytes(Path.Combine(m_Services.Store, "photos", "photo1.png"));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, photo.Take(4).ToArray());
        }

        public void Dispose()
        {
            m_Services.Dispose();
            try { Directory.Delete(m_Root, true); } catch (IOException) { }
        }
    }
}
