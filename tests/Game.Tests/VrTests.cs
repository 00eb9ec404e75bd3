using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The VR game in its own player process (the built Player.dll started without -nonvr, typed input on its standard
    /// input, its own GAME_PERSISTENT_DATA_PATH): the first boot accepts the consent with the simulated right controller's
    /// laser and trigger, skips the intro with A and reaches the VR lobby's menu.
    /// </summary>
    public sealed class VrSession : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "vr-session-" + Guid.NewGuid().ToString("N"));
        public string BootLog { get; }

        const string Press = "!vrpress right trigger\n!wait 3\n!vrrelease right trigger\n";
        public const string Boot = "!wait 400\n!vrpoint right AcceptButton\n" + Press
            + "!wait 100\n!vrpress right a\n!wait 3\n!vrrelease right a\n!wait 1200\n";

        public VrSession()
        {
            Directory.CreateDirectory(Data);
            BootLog = Run(Data, Boot, "Gamestate: enter state MenuState");
        }

        /// <summary>Runs the player with the script until the log shows the line (or the player ends); returns the log.</summary>
        public static string Run(string data, string script, string until, int seconds = 240)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory,
            };
            start.Environment["GAME_PERSISTENT_DATA_PATH"] = data;
            var log = new StringBuilder();
            using var done = new ManualResetEventSlim();
            using var player = Process.Start(start);
            player.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) { done.Set(); return; }
                lock (log) log.AppendLine(e.Data);
                if (e.Data.Contains(until)) done.Set();
            };
            player.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            player.BeginOutputReadLine();
            player.BeginErrorReadLine();
            player.StandardInput.Write(script);
            player.StandardInput.Close();
            done.Wait(TimeSpan.FromSeconds(seconds));
            if (!player.HasExited) player.Kill(true);
            player.WaitForExit();
            lock (log) return log.ToString();
        }

        public void Dispose()
        {
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }

    public class VrTests : IClassFixture<VrSession>
    {
        readonly VrSession m_Session;

        public VrTests(VrSession session) => m_Session = session;

        [Fact]
        public void VrBootReachesTheVrLobbyMenu()
        {
            var log = m_Session.BootLog;
            Assert.Contains("XRDeviceIsPresent() => true", log);
            Assert.Contains("~~~RUNNING PLATFORM SteamVR~~~", log);
            Assert.Contains("[Player] scene loaded: Intro", log);
            Assert.Contains("[Player] scene loaded: LobbySteamVR (Assets/RG/Scenes/LobbySteamVR.unity)", log);
            Assert.Contains("Gamestate: enter state MenuState", log);
        }

        /// <summary>
        /// A skirmish from the VR lobby menu's button, the Guardian picked on the table, then grabbed on its tile with the
        /// laser and trigger, carried to the next tile and let go: the grab code sends the hero's move.
        /// </summary>
        [Fact]
        public void ControllersMoveTheHero()
        {
            const string Press = "!vrpress right trigger\n!wait 3\n!vrrelease right trigger\n";
            var script = "!wait 400\n!vrpress right a\n!wait 3\n!vrrelease right a\n!until Gamestate: enter state MenuState\n!wait 100\n"
                + "!vrpoint right StartSinglePlayer1\n" + Press + "!until Gamestate: enter state PlayingState\n!wait 100\n!vrpoint right InfoGuardian/ButtonSelect\n" + Press + "!wait 300\n"
                + "!vrpoint right 1 1\n!wait 5\n!vrpress right trigger\n!wait 20\n!vrpoint right 2 1\n!wait 20\n!vrrelease right trigger\n!wait 300\n";
            var log = VrSession.Run(m_Session.Data, script, "BoardgameActionPlayerPieceMove");
            // Under the parallel test load the player was seen to end early now and then (about 70 s in, before the
            // level); one more try keeps that apart from a broken move, which fails both.
            if (!log.Contains("[Player] game state: PlayingState"))
                log = VrSession.Run(m_Session.Data, script, "BoardgameActionPlayerPieceMove");
            Assert.Contains("[Player] game state: PlayingState", log);
            Assert.Matches(@"SerializableEventMove\(type: Move, pieceId: \d+, numSteps: \d+, targetTile: 2, 1\)", log);
        }

        /// <summary>
        /// On a first boot, Space pressed twice at the consent popup accepts it once: the intro starts a single time.
        /// </summary>
        [Fact]
        public void ConsentPressedTwiceStartsTheIntroOnce()
        {
            var data = Path.Combine(Path.GetTempPath(), "vr-consent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            try
            {
                var log = VrSession.Run(data, "!wait 400\n!key space\n!key space\n!wait 300\n", "[Player] stopped after");
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, "Initializing news flash"));
            }
            finally
            {
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
