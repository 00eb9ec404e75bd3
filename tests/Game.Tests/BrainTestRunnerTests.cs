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
            var dir = Path.GetDirectoryName(typeof(Player.GamePlayer).Assembly.Location);
            var data = Path.Combine(Path.GetTempPath(), "game-braintest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"),
                "{\"GdprAccepted\":{\"type\":\"int\",\"value\":1},\"IntroTutorialPassed\":{\"type\":\"int\",\"value\":1}}");
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(dir, "Player.dll")}\" -nonvr --scene TestTheTest")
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
            const string name = "TestTheTest/TestSpawnPlayerOnPlayerTag";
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
                    if (lines.Any(l => l.Contains("Test Case completed: " + name + "<"))) break;
                    Thread.Sleep(200);
                }
                lock (log) lines = log.ToArray();
                var tail = string.Join("\n", lines.Skip(Math.Max(0, lines.Length - 40)));
                Assert.Contains(lines, l => l.Contains("scene loaded: TestLobby"));
                Assert.Contains(lines, l => l.Contains("Start new test case: " + name + "<"));
                Assert.True(lines.Any(l => l.Contains("Test Case completed: " + name + "<")), "the case did not complete; the log ends:\n" + tail);
                // The case's steps ran and none failed (a failed step logs "## ERROR ##" with the case's name).
                Assert.Contains(lines, l => l.Contains(name + "/Player2") && l.Contains("_assertPos"));
                Assert.DoesNotContain(lines, l => l.Contains(name + "/") && l.Contains("## ERROR ##"));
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
