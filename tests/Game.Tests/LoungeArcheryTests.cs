using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lounge's archery minigame (`--lounge`, a child player): a shot from each of two bows scores on its scoreboard.</summary>
    public class LoungeArcheryTests
    {
        const int Step = 120;

        /// <summary>
        /// The left hand grabs the red bow, the right hand grabs its string (an arrow is nocked), draws it to its full pull and
        /// lets go: the arrow flies, sticks in the target and the red bow's arrow count and score go up. Then the left hand lets
        /// the red bow go and takes the blue one, which stands beside it, and its shot scores on the blue bow's count.
        /// </summary>
        [Fact]
        public void AShotFromEachBowScores()
        {
            using var player = ChildPlayer.Lounge(null, 1, "Archer");
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            foreach (var (bow, index) in new[] { ("BowRed", 0), ("BowBlue", 1) })
            {
                player.Type("!vrrelease left grip", $"!vrpoint left {bow}", "!vrpress left grip", "!wait 10");
                player.Type($"!vrpoint right {bow}/stringGrabbable", "!vrpress right grip", "!wait 10");
                player.Type($"!vrtouch right {bow}/maxPull", "!wait 20", "!vrrelease right grip");
                player.WaitFor($"[Grab] Left grabs {bow}", Step);
                player.WaitFor($"archeryMinigameData/arrowCounts{index}: 1", Step);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (Score(player, index) == 0 && clock.Elapsed.TotalSeconds < 30) System.Threading.Thread.Sleep(100);
                Assert.True(Score(player, index) > 0, $"the score of {bow} stayed 0");
            }
        }

        /// <summary>A bow's score as the scoreboard last showed it.</summary>
        static int Score(ChildPlayer player, int bow) =>
            player.Log.Where(l => l.Contains($"archeryMinigameData/scoreCounts{bow}: ")).Select(l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1))).LastOrDefault();
    }
}
