using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A child process of the built player (or of the room server) beside the tests: its standard input is typed into the
    /// game line by line, its log is read as it comes. Killed on dispose.
    /// </summary>
    public sealed class ChildPlayer : IDisposable
    {
        static readonly string Dir = Path.GetDirectoryName(typeof(Player.GamePlayer).Assembly.Location);
        readonly Process m_Process;
        readonly List<string> m_Log = new List<string>();
        readonly string m_Data;

        ChildPlayer(string dll, string args, IDictionary<string, string> env, string data)
        {
            m_Data = data;
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Dir, dll)}\" {args}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = Dir,
            };
            foreach (var pair in env) start.Environment[pair.Key] = pair.Value;
            m_Process = Process.Start(start);
            m_Process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (m_Log) m_Log.Add(e.Data); };
            m_Process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (m_Log) m_Log.Add(e.Data); };
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
        }

        /// <summary>The room server on a free loopback port; its address is the setting the players get.</summary>
        public static ChildPlayer RoomServer(out string address)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new ChildPlayer("RoomServer.dll", address, new Dictionary<string, string>(), null);
            server.WaitFor("listening on", 30);
            return server;
        }

        /// <summary>A desktop player in real time with its own data folder (consent and tutorial already seen) and Steam user, in the lobby menu.</summary>
        public static ChildPlayer Desktop(string server, int user, string name, string args = "-nonvr --realtime")
        {
            var data = Path.Combine(Path.GetTempPath(), "game-child-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"),
                "{\"GdprAccepted\":{\"type\":\"int\",\"value\":1},\"IntroTutorialPassed\":{\"type\":\"int\",\"value\":1}}");
            var player = new ChildPlayer("Player.dll", args, new Dictionary<string, string>
            {
                ["GAME_PERSISTENT_DATA_PATH"] = data, ["PHOTON_SERVER"] = server,
                ["STEAM_USER_ID"] = (76561197960265728L + user).ToString(), ["STEAM_USER_NAME"] = name,
            }, data);
            player.WaitFor("game state: MenuState", 120);
            return player;
        }

        /// <summary>
        /// A player started in the lounge's lobby (`--lounge`, real time) with its own data folder (the game's consent and
        /// tutorial already seen) and Steam user; server null: rooms in the player; services: the web services' URL, if any.
        /// </summary>
        public static ChildPlayer Lounge(string server, int user, string name, string services = null)
        {
            var data = Path.Combine(Path.GetTempPath(), "game-child-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"),
                "{\"GdprAccepted\":{\"type\":\"int\",\"value\":1},\"IntroTutorialPassed\":{\"type\":\"int\",\"value\":1}}");
            var env = new Dictionary<string, string>
            {
                ["GAME_PERSISTENT_DATA_PATH"] = data, ["STEAM_USER_ID"] = (76561197960265728L + user).ToString(), ["STEAM_USER_NAME"] = name,
            };
            if (server != null) env["PHOTON_SERVER"] = server;
            if (services != null) env["GAME_SERVICES_URL"] = services;
            var player = new ChildPlayer("Player.dll", "--lounge --realtime", env, data);
            player.WaitFor("scene loaded: BowserLobby", 120);
            return player;
        }

        /// <summary>A desktop player with the arguments and its own fresh data folder (a first boot: the consent comes first).</summary>
        public static ChildPlayer FirstBoot(string args)
        {
            var data = Path.Combine(Path.GetTempPath(), "game-child-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            return new ChildPlayer("Player.dll", args, new Dictionary<string, string> { ["GAME_PERSISTENT_DATA_PATH"] = data }, data);
        }

        public void Type(params string[] lines)
        {
            foreach (var line in lines) m_Process.StandardInput.WriteLine(line);
            m_Process.StandardInput.Flush();
        }

        public string[] Log { get { lock (m_Log) return m_Log.ToArray(); } }

        /// <summary>The player's data folder (GAME_PERSISTENT_DATA_PATH).</summary>
        public string DataPath => m_Data;

        /// <summary>Waits until a log line contains the text; fails after the time.</summary>
        public string WaitFor(string text, int seconds)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                var line = Log.FirstOrDefault(l => l.Contains(text));
                if (line != null) return line;
                if (m_Process.HasExited) break;
                Thread.Sleep(100);
            }
            Assert.Fail($"no log line with \"{text}\" within {seconds} s; the log ends:\n" + string.Join("\n", Log.Skip(Math.Max(0, Log.Length - 40))));
            return null;
        }

        public void Dispose()
        {
            try { if (!m_Process.HasExited) m_Process.Kill(true); } catch (InvalidOperationException) { }
            m_Process.WaitForExit(5000);
            if (m_Data != null) try { Directory.Delete(m_Data, true); } catch (IOException) { }
        }
    }
}
