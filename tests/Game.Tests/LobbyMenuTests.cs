/*
 * Drives the desktop lobby menu of the shared session with typed clicks and checks the results in
 * the visible TMP texts, the game context's controllers and the saved PlayerPrefs file. Text finds
 * a text by the end of its transform path, and Click closes notices before clicking. Each test
 * changes a setting, rank or cosmetic, then puts it back and ends on the Play page.
 * LobbyMenuQuitTests instead starts separate Player processes over one data folder, to check that
 * quitting ends the program and that choices survive into the next run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Boardgame;
using Boardgame.NonVR;
using Newtonsoft.Json.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The desktop lobby menu's pages driven by mouse (typed clicks): settings, language, progression, the reward
    /// equipped, help. Each test goes back to the Play page, with the settings as they were.
    /// </summary>
    [Collection("Player")]
    public class LobbyMenuTests
    {
        /// <summary>
        /// Reads GameStartup's gameContext field through Build.Get; the as cast gives null if the
        /// field does not hold a GameContext.
        /// </summary>
        static GameContext Context() => Build.Get(UnityEngine.Object.FindObjectOfType<GameStartup>(), "gameContext") as GameContext;

        /// <summary>
        /// Back in the lobby menu if an earlier test of the session left a game running (the level ended, then the win
        /// screen's main menu button).
        /// </summary>
        public LobbyMenuTests(GameSession session)
        {
            // Already in the menu means there is nothing to undo, so the session is only readied.
            if (GamePlayer.GameState() == "MenuState") { session.Ready(); return; }
            // endGame is typed at the console to end the running level; the post game screen then
            // offers the main menu button.
            GamePlayer.Input.Type("endGame");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "PostGameState", 60 * 60);
            GamePlayer.Input.Type("!click mainMenuButton");
            GamePlayer.RunUntil(() => GamePlayer.GameState() == "MenuState", 60 * 60);
            GamePlayer.RunUntil(null, 60);
            session.Ready();
        }

        static void Click(params string[] names)
        {
            GameSession.CloseNotices();
            foreach (var name in names) GamePlayer.Input.Type("!click " + name);
        }

        /// <summary>The text of the active TMP text whose object path ends with the given path.</summary>
        static string Text(string path) => UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>()
            .FirstOrDefault(t => Path(t.transform).EndsWith("/" + path))?.text;

        /// <summary>
        /// Builds the path from the root down, for example "/Canvas/Setting_vSync/valueText". Text
        /// matches it against "/Setting_vSync/valueText", and the leading slash stops a name such
        /// as "XSetting_vSync" from matching.
        /// </summary>
        static string Path(Transform t) => t == null ? "" : Path(t.parent) + "/" + t.name;

        /// <summary>
        /// Every test ends here; the state assert fails if a test left the menu for a game.
        /// </summary>
        static void BackToPlayPage()
        {
            Click("PlayTab");
            GamePlayer.RunUntil(null, 30);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }

        [Fact]
        public void GraphicsSettingIsAppliedAndSaved()
        {
            var settings = Context().nonVr.userSettings;
            // One step right is expected to turn vSync on, so the test needs vSync off at the
            // start; the left step further down restores that.
            Click("SettingsTab", "GraphicsSettingsButton", "Setting_vSync/rightButton");
            GamePlayer.RunUntil(() => QualitySettings.vSyncCount == 1, 60 * 10);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(1, settings.Current.GetState(NonVrSettingType.vSync));
            Assert.Equal("On", Text("Setting_vSync/valueText"));

            // Saved in the PlayerPrefs file: the user's desktop settings hold vSync on.
            var prefs = JObject.Parse(File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
            // The key is found by its _UserNonVRSettings suffix, whatever comes before it. Its
            // value is itself a JSON string, so it is parsed a second time to reach the settings
            // array.
            var saved = prefs.Properties().First(p => p.Name.EndsWith("_UserNonVRSettings"));
            // The saved JSON stores the setting type as an int, so the enum is cast to match it.
            var vSync = JObject.Parse((string)saved.Value["value"])["settings"].First(s => (int)s["type"] == (int)NonVrSettingType.vSync);
            Assert.Equal(1, (int)vSync["state"]);

            Click("Setting_vSync/leftButton");
            GamePlayer.RunUntil(() => QualitySettings.vSyncCount == 0, 60 * 10);
            Assert.Equal(0, settings.Current.GetState(NonVrSettingType.vSync));
            BackToPlayPage();
        }

        [Fact]
        public void FrenchSwitchesTheTextsAtOnce()
        {
            var locale = Fidelity.Localization.Locale.Instance;
            // Dropdown items are named by index and label: Item 1 is French here and Item 0,
            // further down, is English.
            Click("SettingsTab", "GameSettingsButton", "selectLanguageSetting/dropdown", "Item 1: Français");
            GamePlayer.RunUntil(() => locale.GetCurrentLocale() == "fr-FR", 60 * 10);
            // The wait above only watches the locale; the texts are read after 10 more steps.
            GamePlayer.RunUntil(null, 10);
            Assert.Equal("fr-FR", locale.GetCurrentLocale());
            Assert.Equal("Afficher le code de salle", Text("showRoomCodeSetting/labelText"));
            Assert.Equal("Jeu", Text("SettingsView/pageTitleLocalizedText"));

            Click("selectLanguageSetting/dropdown", "Item 0: English");
            GamePlayer.RunUntil(() => locale.GetCurrentLocale() == "en-US", 60 * 10);
            GamePlayer.RunUntil(null, 10);
            Assert.Equal("Show room code", Text("showRoomCodeSetting/labelText"));
            BackToPlayPage();
        }

        [Fact]
        public void ReachingARankShowsItAndUnlocksItsReward()
        {
            var context = Context();
            var player = context.playerDataController;
            // The reward must not be unlocked yet, or the Contains check after the rank-up would
            // prove nothing.
            Assert.DoesNotContain(DataKeys.GuardianCosmetic.Skin001, context.progressionDataController.GetUnlockedItems().Cast<object>());

            // The experience a finished level gives; the progression page counts it up to rank 1.
            player.SaveExperience(player.GetXPNeededForNextRank(1));
            Click("ProgressionTab");
            GamePlayer.RunUntil(() => Text("ProgressBar/rankText") == "1", 60 * 20);
            Assert.Equal("1", Text("ProgressBar/rankText"));
            Assert.Equal("500 XP", Text("ProgressBar/movingXPText"));
            Assert.Equal("Apprentice", Text("ProgressBar/rankDescriptionLocalizedText"));
            Assert.Contains(DataKeys.GuardianCosmetic.Skin001, context.progressionDataController.GetUnlockedItems().Cast<object>());
            Assert.Equal("Guardian: Steel armour", Text("RewardCard1/card/cosmeticItem/Title"));

            // Called before leaving so the experience added here does not carry into later tests.
            player.DebugResetRank();
            BackToPlayPage();
        }

        [Fact]
        public void RankRewardIsEquippedOnItsHero()
        {
            var player = Context().playerDataController;
            player.SaveExperience(player.GetXPNeededForNextRank(1));
            Click("ProgressionTab");
            GamePlayer.RunUntil(() => Text("ProgressBar/rankText") == "1", 60 * 20);
            Click("RewardCard1Button", "EquipRewardButton");
            GamePlayer.RunUntil(() => player.GetPlayerCosmetics().guardianCosmetic == DataKeys.GuardianCosmetic.Skin001, 60 * 10);
            Assert.Equal(DataKeys.GuardianCosmetic.Skin001, player.GetPlayerCosmetics().guardianCosmetic);

            // The cosmetics are read again, set back to the default Guardian skin and saved, then
            // the rank is reset, which returns the player to where the test started.
            var cosmetics = player.GetPlayerCosmetics();
            cosmetics.guardianCosmetic = DataKeys.GuardianCosmetic.Default;
            player.UpdatePlayerCosmetics(cosmetics);
            player.DebugResetRank();
            BackToPlayPage();
        }

        [Fact]
        public void HelpSectionsShowTextAndPageForwardAndBack()
        {
            Click("HelpTab");
            // 1/2 is the first of two pages in the Basics section. Next page gives 2/2, the Cards
            // button switches section, and previous page lands on The shop, where the counter
            // still reads 2/2.
            GamePlayer.RunUntil(() => Text("HelpView/pageCounterText") == "1/2", 60 * 10);
            Assert.Equal("The table", Text("HelpView/titleTextLocalizer"));
            Assert.Equal("Basics", Text("HelpView/sectionHeadingText"));
            Click("HelpNextPageButton");
            GamePlayer.RunUntil(() => Text("HelpView/pageCounterText") == "2/2", 60 * 10);
            Assert.Equal("Turns", Text("HelpView/titleTextLocalizer"));
            Click("HelpCardsButton");
            GamePlayer.RunUntil(() => Text("HelpView/sectionHeadingText") == "Cards", 60 * 10);
            Assert.Equal("Your hand", Text("HelpView/titleTextLocalizer"));
            Click("HelpPreviousPageButton");
            GamePlayer.RunUntil(() => Text("HelpView/titleTextLocalizer") == "The shop", 60 * 10);
            Assert.Equal("2/2", Text("HelpView/pageCounterText"));
            BackToPlayPage();
        }
    }

    /// <summary>
    /// Quitting from the lobby menu ends the program (a child Player process), and what was chosen before (French,
    /// the music volume, after opening the accessibility page) is there on the next run.
    /// </summary>
    public class LobbyMenuQuitTests
    {
        /// <summary>
        /// Starts the Player assembly with dotnet in desktop mode, with GAME_PERSISTENT_DATA_PATH
        /// set to the given folder so that both runs share saved data. It writes the script to the
        /// process input and waits up to 120000 ms; a run that has not exited by then is killed and
        /// returned as exit code -1 with only its standard output.
        /// </summary>
        static (int exitCode, string log) RunPlayer(string data, string script)
        {
            var dll = typeof(GamePlayer).Assembly.Location;
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" -nonvr")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = System.IO.Path.GetDirectoryName(dll),
            };
            info.Environment["GAME_PERSISTENT_DATA_PATH"] = data;
            using var process = Process.Start(info);
            // Both streams are read asynchronously from the start, so a full pipe cannot stall the
            // child while the test waits for it to exit.
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            // The input stays open: only the game's own quit ends the run.
            process.StandardInput.Write(script);
            process.StandardInput.Flush();
            if (!process.WaitForExit(120_000)) { process.Kill(true); return (-1, output.Result); }
            return (process.ExitCode, output.Result + errors.Result);
        }

        [Fact]
        public void QuitGameEndsTheProgramAndChoicesStayForTheNextRun()
        {
            // A new GUID in the name gives each run an empty folder of its own.
            var data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lobby-quit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            try
            {
                // A player who has accepted the consent and seen the tutorial (the PlayerPrefs stand-in's file).
                File.WriteAllText(System.IO.Path.Combine(data, "PlayerPrefs.json"),
                    "{\"GdprAccepted\":{\"type\":\"int\",\"value\":1},\"IntroTutorialPassed\":{\"type\":\"int\",\"value\":1}}");
                // In the first run the music slider is dragged to 0.4 and French is picked, then
                // the Quit tab's button ends the program. The final empty string ends the script
                // with a newline.
                var (code, log) = RunPlayer(data, string.Join("\n", "!wait 100", "!click SettingsTab", "!click AccessibilitySettingsButton", "!click AudioSettingsButton", "!drag musicVolumeSetting/slider 0.4",
                    "!click GameSettingsButton", "!click selectLanguageSetting/dropdown", "!click Item 1: Français", "!wait 10",
                    "!click QuitTab", "!click QuitGameButton", ""));
                Assert.Equal(0, code);
                Assert.Contains("Shutting down application", log);
                Assert.DoesNotContain("[Exception]", log);

                (code, log) = RunPlayer(data, string.Join("\n", "!wait 100", "!click SettingsTab", "!click AudioSettingsButton", "!wait 10", "!quit", ""));
                Assert.Equal(0, code);
                // The second run shows both choices kept: the label is in French, and the 0.4 drag
                // reads as 40.
                Assert.Contains("musicVolumeSetting/labelText: Volume de la musique", log);
                Assert.Contains("musicVolumeSetting/sliderValue: 40", log);
            }
            finally
            {
                // Only IOException is swallowed, so a failed cleanup cannot mask the test result.
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
