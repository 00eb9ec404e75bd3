using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's brain test runner in a child player: opening the test scene TestTheTest first (as a developer opens a
    /// test scene) starts the boot with the brain tests on; the lobby's TestLobby runs that scene's cases through
    /// MotherbrainTestRunner, which reports each case in the log.
    /// </summary>
    public class BrainTestRunnerTests
    {
        [Fact]
        public void TheRunnerRunsATestSceneCaseAndReportsIt()
        {
            const string name = "TestTheTest/TestSpawnPlayerOnPlayerTag";
            var lines = Run("TestTheTest", "Test Case completed: " + name + "<");
            Assert.Contains(lines, l => l.Contains("scene loaded: TestLobby"));
            Assert.Contains(lines, l => l.Contains("Start new test case: " + name + "<"));
            // The case's steps ran and none failed (a failed step logs "## ERROR ##" with the case's name).
            Assert.Contains(lines, l => l.Contains(name + "/Player2") && l.Contains("_assertPos"));
            Assert.DoesNotContain(lines, l => l.Contains(name + "/") && l.Contains("## ERROR ##"));
        }

        /// <summary>
        /// A check fails inside the reply RPC of a position request (TestingComponent.AssertPiecePosition): the failure
        /// reaches the step through the RPC call, so the case and the whole run are reported failed.
        /// </summary>
        [Fact]
        public void AFailedCheckInAnRpcReplyIsReportedAsAFailure()
        {
            var lines = Run("TestCaveTrollEarthShatter", "ON ALL TESTS COMPLETED");
            Assert.Contains(lines, l => l.Contains("TestCaveTrollEarthShatter/TrollEarthShatter/") && l.Contains("## ERROR ##") && l.Contains("Assert position EQ failed"));
            Assert.Contains(lines, l => l.Contains("ON ALL TESTS COMPLETED - did all succeed? False"));
        }

        /// <summary>
        /// TestWater's enemies are put on the tiles its damage steps look up, so the fire hits them: 5 to the dry one,
        /// 2 to the wet one, and the case passes.
        /// </summary>
        [Fact]
        public void TestWaterDealsItsFireDamageToTheCasePieces()
        {
            const string name = "TestWater/Fire deals half damage to wet targets";
            var lines = Run("TestWater", "Test Case completed: " + name + "<");
            Assert.Contains(lines, l => l.Contains(name + "/Enemy2_Health->98"));
            Assert.DoesNotContain(lines, l => l.Contains(name + "/") && l.Contains("## ERROR ##"));
        }

        /// <summary>Opens the test scene first in a child player (with the consent seen) and returns its log once a line holds the text.</summary>
        static string[] Run(string scene, string until)
        {
            var dir = Path.GetDirectoryName(typeof(Player.GamePlayer).Assembly.Location);
            var data = Path.Combine(Path.GetTempPath(), "game-braintest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"),
                "{\"GdprAccepted\":{\"type\":\"int\",\"value\":1},\"IntroTutorialPassed\":{\"type\":\"int\",\"value\":1}}");
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(dir, "Player.dll")}\" -nonvr --scene {scene}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = dir,
            };
            start.Environment["GAME_PERSISTENT_DATA_PATH"] = data;
            var log = new List<string>();
            using var process = Process.Start(start);
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            try
            {
                // The input stays open (its end would quit the game) while the runner works.
                process.StandardInput.WriteLine("!wait 100000");
                process.StandardInput.Flush();
                var clock = Stopwatch.StartNew();
                string[] lines = null;
                while (clock.Elapsed.TotalSeconds < 240 && !process.HasExited)
                {
                    lock (log) lines = log.ToArray();
                    if (lines.Any(l => l.Contains(until))) break;
                    Thread.Sleep(200);
                }
                lock (log) lines = log.ToArray();
                Assert.True(lines.Any(l => l.Contains(until)), $"no line \"{until}\"; the log ends:\n" + string.Join("\n", lines.Skip(Math.Max(0, lines.Length - 40))));
                return lines;
            }
            finally
            {
                try { if (!process.HasExited) process.Kill(true); } catch (InvalidOperationException) { }
                process.WaitForExit(5000);
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
