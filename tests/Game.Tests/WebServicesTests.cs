/*
 * Builds one shared run: it writes service data and player preferences into a temp folder, starts
 * the in-process services on a port the OS picks, then drives the Player process with a stdin
 * script and captures its combined output. As an xUnit class fixture it runs once, so each test
 * only inspects the captured log or the service's store folder. Dispose stops the services and
 * deletes the temp root after the class's tests finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WebServices;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One desktop Player process (in real time) started against the web services stand-in (in this process, on a free loopback port):
    /// its data has a newer released version and one news page, the example mod is installed, and the player has played
    /// before (so unread news pops up in the lobby). Once the lobby shows the news, the script saves the log and unlocks an achievement by name.
    /// </summary>
    public sealed class ServicesRun : IDisposable
    {
        /// <summary>
        /// A fresh GUID per run keeps concurrent or leftover runs from sharing data, store or
        /// preference folders.
        /// </summary>
        readonly string m_Root = Path.Combine(Path.GetTempPath(), "game-services-" + Guid.NewGuid().ToString("N"));
        readonly GameServices m_Services;

        public string Log { get; }
        public string Store => m_Services.Store;

        public ServicesRun()
        {
            var data = Directory.CreateDirectory(Path.Combine(m_Root, "data")).FullName;
            // A latestVersion of 1.1 above the 1.0 minimum is what the version test expects to
            // report as needing an update.
            File.WriteAllText(Path.Combine(data, "versions.json"), "{\"titleId\": \"YOUR_RELEASE_TITLE_ID\", \"latestVersion\": \"1.1\", \"minimumVersion\": \"1.0\"}");
            File.WriteAllText(Path.Combine(data, "news.json"), "{\"newsItems\": [{\"newsId\": \"test-news\", \"timestamp\": \"2026-01-02T10:00:00Z\", " +
                "\"localizedNewsItems\": [{\"locale\": \"en-US\", \"title\": \"Served news\", \"body\": \"A page from the service's data.\"}]}]}");
            m_Services = new GameServices(data, Path.Combine(m_Root, "store"));
            // Port 0 lets the OS choose a free port, so Url is read only after Start, when it
            // carries the chosen port.
            m_Services.Start(0);

            var persistent = Directory.CreateDirectory(Path.Combine(m_Root, "persistent")).FullName;
            // Setting these three flags to 1 skips the first-run flows, so the player reaches the
            // lobby and the unread news pops up.
            File.WriteAllText(Path.Combine(persistent, "PlayerPrefs.json"),
                "{\"GdprAccepted\": {\"type\": \"int\", \"value\": 1}, \"IntroTutorialPassed\": {\"type\": \"int\", \"value\": 1}, \"FirstGamePlayed\": {\"type\": \"int\", \"value\": 1}}");
            var mods = Directory.CreateDirectory(Path.Combine(persistent, "DemeoMods")).FullName;
            // The mod is copied from the test output directory, so ExampleMod.dll must be built
            // alongside the tests.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ExampleMod.dll"), Path.Combine(mods, "ExampleMod.dll"));

            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Player.dll")}\" -nonvr --realtime")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            start.Environment["GAME_PERSISTENT_DATA_PATH"] = persistent;
            start.Environment["GAME_SERVICES_URL"] = m_Services.Url;
            using var player = Process.Start(start);
            // Both streams are drained asynchronously before any input is written, so a full
            // stdout or stderr pipe can't stall the player while the fixture waits.
            var output = player.StandardOutput.ReadToEndAsync();
            var errors = player.StandardError.ReadToEndAsync();
            // The commands run in order: wait for the menu state, wait until the news body exists,
            // upload the log, wait, unlock Miser by name, then wait. Closing stdin ends the
            // script.
            player.StandardInput.Write("!until game state: MenuState\n!until newsFlashView/bodyText\nsaveLog\n!wait 120\nachievementUnlock Miser\n!wait 30\n");
            player.StandardInput.Close();
            // After three minutes the whole process tree is killed, and the Result calls still
            // return whatever output was captured up to then.
            if (!player.WaitForExit(180_000)) player.Kill(true);
            Log = output.Result + errors.Result;
        }

        public void Dispose()
        {
            m_Services.Dispose();
            // An IOException is swallowed so a file still held open doesn't fail teardown.
            try { Directory.Delete(m_Root, true); } catch (IOException) { }
        }
    }

    public class WebServicesTests : IClassFixture<ServicesRun>
    {
        readonly ServicesRun m_Run;

        public WebServicesTests(ServicesRun run) => m_Run = run;

        [Fact]
        public void TheLobbyShowsTheServedNews()
        {
            Assert.Contains("newsFlashView/titleText: Served news", m_Run.Log);
            Assert.Contains("newsFlashView/bodyText: A page from the service's data.", m_Run.Log);
        }

        [Fact]
        public void ANewerServedVersionMeansAnUpdateIsNeeded()
        {
            Assert.Contains("[VersionValidator] Finished validation. Update needed: True", m_Run.Log);
        }

        [Fact]
        public void SaveLogUploadIsStoredByTheService()
        {
            var folder = Path.Combine(m_Run.Store, "logs", "Motherbrain", "app-log");
            // A missing folder becomes an empty array, so Assert.Single reports zero uploads
            // instead of throwing.
            var stored = Directory.Exists(folder) ? Directory.GetFiles(folder, "MotherbrainLog_*.txt") : new string[0];
            Assert.Single(stored);
            Assert.StartsWith("LOG FILE GENERATED", File.ReadAllText(stored[0]));
            Assert.DoesNotContain("Upload failed!", m_Run.Log);
        }

        [Fact]
        public void TheInstalledModLoadsAndTheLobbyShowsIt()
        {
            Assert.Contains("[ExampleMod] early init", m_Run.Log);
            Assert.Matches(new Regex(@"\[ExampleMod\] loaded: the game knows \d+ achievements"), m_Run.Log);
            Assert.Contains("ModdingMenu(Clone)/Mod0/name: Example mod", m_Run.Log);
            Assert.Contains("[Player] game state: MenuState", m_Run.Log);
        }

        [Fact]
        public void AchievementUnlockFindsTheAchievementByName()
        {
            // Splitting into lines makes both markers appear on the same event line, not just
            // somewhere in the log.
            Assert.Contains(m_Run.Log.Split('\n'), l => l.Contains("achievement_unlocked") && l.Contains("achievement_generic_id=Miser"));
            Assert.DoesNotContain("Type provided must be an Enum", m_Run.Log);
        }
    }
}
