using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lounge's archery minigame (`--lounge`, a child player): a shot from a bow scores on its scoreboard.</summary>
    public class LoungeArcheryTests
    {
        const int Step = 120;

        /// <summary>
        /// The left hand grabs the red bow, the right hand grabs its string (an arrow is nocked), draws it to its full pull and
        /// lets go: the arrow flies, sticks in the target and the red bow's arrow count and score go up.
        /// </summary>
        [Fact]
        public void AShotFromABowScores()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Archer");
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            player.Type("!vrpoint left BowRed", "!vrpress left grip", "!wait 10");
            player.Type("!vrpoint right BowRed/stringGrabbable", "!vrpress right grip", "!wait 10");
            player.Type("!vrtouch right BowRed/maxPull", "!wait 20", "!vrrelease right grip");
            player.WaitFor("archeryMinigameData/arrowCounts0: 1", Step);
            player.WaitFor("archeryMinigameData/scorePopup/scoreText:", Step);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (Score(player) == 0 && clock.Elapsed.TotalSeconds < 30) System.Threading.Thread.Sleep(100);
            Assert.True(Score(player) > 0, "the red bow's score stayed 0");
        }

        /// <summary>The red bow's score as the scoreboard last showed it.</summary>
        static int Score(ChildPlayer player) =>
            player.Log.Where(l => l.Contains("archeryMinigameData/scoreCounts0: ")).Select(l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1))).LastOrDefault();
    }
}
