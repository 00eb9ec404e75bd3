using Xunit;

namespace Game.Tests
{
    /// <summary>The hobby shop's book and boombox, used with the simulated controllers (child players, `--lounge`).</summary>
    public class LoungeBooksTests
    {
        const int Step = 120;

        /// <summary>A book grabbed opens at its first page; its right page corner, grabbed and swept to the left, turns the page.</summary>
        [Fact]
        public void AGrabbedBookOpensAndItsPageTurns()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Reader");
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            player.Type("!vrpoint right BookTipsAndTricks", "!vrpress right grip", "!wait 30");
            player.WaitFor("[book] BookTipsAndTricks open, page 1/3: Tips and tricks", Step);
            player.Type("!vrpoint left rightCornerGrabbable", "!vrpress left grip", "!wait 10", "!vrmove left -0.5 0 0", "!wait 10", "!vrrelease left grip");
            player.WaitFor("[book] BookTipsAndTricks open, page 2/3: Drop a hero on an enemy to attack it.", Step);
        }

        /// <summary>A cassette carried to the boombox goes in; the play button plays its song, the eject button stops it.</summary>
        [Fact]
        public void ACassettePutInTheBoomboxPlays()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Listener");
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            player.Type("!vrpoint right Cassette0", "!vrpress right grip", "!wait 10", "!vrpoint right boomboxHatch", "!wait 10", "!vrrelease right grip", "!wait 30");
            player.Type("!vrtouch right playButton", "!wait 5");
            player.WaitFor("Boombox Play 'Cassette0Song'", Step);
            player.Type("!vrtouch right ejectButton");
            player.WaitFor("Boombox StopPlaying", Step);
        }
    }
}
