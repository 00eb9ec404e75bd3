/*
 * Tests UserSettingsController without the running game. Each test gets a new temporary data
 * folder through GAME_PERSISTENT_DATA_PATH, cleared PlayerPrefs, a defaults template filled from
 * JSON, and freshly started audio, and Dispose undoes all of it. Load and save report through
 * success and failure callbacks, which are checked after one EngineLoop.Step. The tests cover save
 * then load with a new controller, loading with nothing saved, volume limits, a failing account ID
 * and the language list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame;
using Boardgame.Networking;
using Boardgame.Sound;
using Boardgame.UserAdjustableSettings;
using Localization;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    // The settings go through process-wide engine state (PlayerPrefs, the data folder, the audio
    // mixers), so these tests run on their own, after the parallel ones.
    [CollectionDefinition(nameof(UserSettingsTests), DisableParallelization = true)]
    public class UserSettingsCollection { }

    /// <summary>
    /// xUnit creates a new instance for every test and calls Dispose after it, so the setup and
    /// cleanup here run around each test.
    /// </summary>
    [Collection(nameof(UserSettingsTests))]
    public class UserSettingsTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps each test's folder apart from every other's.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "user-settings-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so that Dispose can restore the variable for whatever runs next.
        /// </summary>
        private readonly string previousDataFolder = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
        private readonly UserSettingsTemplate defaults;

        public UserSettingsTests()
        {
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dataFolder);
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();

            // The defaults asset as shipped in the game data (DefaultUserSettings).
            defaults = ScriptableObject.CreateInstance<UserSettingsTemplate>();
            // Fields missing from the JSON keep the new instance's values. Music at 0.7 and the
            // other volumes at 0.8 are what the later asserts expect when nothing has changed
            // them.
            JsonUtility.FromJsonOverwrite("{\"musicVolume\":0.7,\"sfxVolume\":0.8,\"voiceChatVolume\":0.8,\"volumeStep\":0.1," +
                                          "\"showBasement\":true,\"shouldVibrate\":true,\"crossplayEnabled\":true}", defaults);

            // GameStartup starts the audio before it creates the settings controller, whose volume
            // setters drive the mixers.
            var sound = ScriptableObject.CreateInstance<MotherbrainSoundConfig>();
            sound.npcSoundTriggers = new NPCSoundTriggers();
            sound.musicMixerGroup = new AudioMixerGroup();
            sound.soundMixerGroup = new AudioMixerGroup();
            sound.voiceMixerGroups = new[] { new AudioMixerGroup() };
            // Disposed first, so that any audio left from an earlier test is replaced rather than
            // kept.
            MotherbrainAudio.Dispose();
            MotherbrainAudio.Init(sound, new Transform[0], null);
        }

        public void Dispose()
        {
            MotherbrainAudio.Dispose();
            PlayerPrefs.DeleteAll();
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", previousDataFolder);
            // Folder cleanup errors are ignored so that they cannot change the test result.
            try { Directory.Delete(dataFolder, true); } catch (IOException) { }
        }

        // Built as GameStartup builds it: PlayerPrefs provider, account ID provider, localization facade.
        private UserSettingsController NewController() =>
            new UserSettingsController(defaults, new PlayerPrefsUserSettingsProvider(), new EditorAccountIDProvider(),
                new LocalizationFacade(new List<LocalizedLanguageName>()));

        [Fact]
        public void SettingsSavedByTheControllerAreLoadedBackByANewController()
        {
            var controller = NewController();
            controller.SetMusicVolume(0.35f);
            controller.PreferredHand = UserSettings.Hand.RightHand;
            controller.ToggleShowRoomCode();
            bool saved = false, saveFailed = false;
            // The callbacks only set flags; the step below lets the pending work run before the
            // flags are checked.
            controller.SaveUserSettingsToStorage(() => saved = true, () => saveFailed = true);
            EngineLoop.Step();
            Assert.True(saved);
            Assert.False(saveFailed);

            // As on the next start: a new provider and controller, starting from the defaults.
            var restarted = NewController();
            // Checked before loading, so a value of 0.35 afterwards can only have come from
            // storage.
            Assert.Equal(0.7f, restarted.MusicVolume);
            bool loaded = false, loadFailed = false;
            restarted.LoadFromStorage(() => loaded = true, () => loadFailed = true);
            EngineLoop.Step();

            Assert.True(loaded);
            Assert.False(loadFailed);
            Assert.Equal(0.35f, restarted.MusicVolume);
            Assert.Equal(UserSettings.Hand.RightHand, restarted.PreferredHand);
            Assert.True(restarted.PrefersRightHand);
            // ShowRoomCode starts true, as the empty-load test shows, so the single toggle saved
            // it as false.
            Assert.False(restarted.ShowRoomCode);
            // SFX was never changed, so it loads as the template's 0.8.
            Assert.Equal(0.8f, restarted.SFXVolume);
        }

        [Fact]
        public void LoadingWithNothingSavedSucceedsAndKeepsTheTemplateDefaults()
        {
            var controller = NewController();
            bool loaded = false, loadFailed = false;
            controller.LoadFromStorage(() => loaded = true, () => loadFailed = true);
            EngineLoop.Step();

            Assert.True(loaded);
            Assert.False(loadFailed);
            Assert.Equal(0.7f, controller.MusicVolume);
            Assert.Equal(0.8f, controller.VoiceChatVolume);
            // Hand and room code are not in the template JSON, so these are the values a new
            // controller starts with.
            Assert.Equal(UserSettings.Hand.LeftHand, controller.PreferredHand);
            Assert.True(controller.ShowRoomCode);
            Assert.True(controller.CrossplayEnabled);
            Assert.True(controller.ShouldVibrate);
        }

        [Fact]
        public void VolumeStepsStopAtTheEndsOfTheRange()
        {
            var controller = NewController();
            // 0.95 and 0.05 sit within one volumeStep (0.1 in the template) of the range ends, so
            // one step would pass them; the asserts expect 1 and 0.
            controller.SetMusicVolume(0.95f);
            controller.IncreaseMusicVolume();
            Assert.Equal(1f, controller.MusicVolume);

            controller.SetSFXVolume(0.05f);
            controller.DecreaseSFXVolume();
            Assert.Equal(0f, controller.SFXVolume);
        }

        // A platform that can't give an account ID (e.g. Steam not running) answers through onError.
        private class FailingAccountIDProvider : IAccountIDProvider
        {
            /// <summary>
            /// Calls onError at once and never calls onSuccess.
            /// </summary>
            public void GetAccountID(Action<string> onSuccess, Action<string> onError) => onError("not signed in");
        }

        [Fact]
        public void LoadAndSaveReportFailureWhenTheAccountIDCannotBeFetched()
        {
            var controller = new UserSettingsController(defaults, new PlayerPrefsUserSettingsProvider(), new FailingAccountIDProvider(),
                new LocalizationFacade(new List<LocalizedLanguageName>()));
            bool loaded = false, loadFailed = false;
            controller.LoadFromStorage(() => loaded = true, () => loadFailed = true);
            bool saved = false, saveFailed = false;
            // Both calls are made before the single step, and each must report failure.
            controller.SaveUserSettingsToStorage(() => saved = true, () => saveFailed = true);
            EngineLoop.Step();

            Assert.False(loaded);
            Assert.True(loadFailed);
            Assert.False(saved);
            Assert.True(saveFailed);
        }

        [Fact]
        public void TheLanguageListSurvivesTheLobbyMenuResettingItsLanguages()
        {
            // As LobbyMenuController.SetLobbyContext: built from the controller's languages, then
            // reset to them again when the lobby context is set once more.
            var controller = NewController();
            int count = controller.GetSelectableLanguages().Count;
            Assert.True(count > 0);
            // Built and then reset with the list the controller returns, as the lobby menu does;
            // the counts afterwards show that neither list grew or shrank.
            var languages = new Boardgame.Ui.LobbyMenu.SelectableLanguagesController(controller.GetSelectableLanguages(), controller.LanguageLocaleCode);
            languages.Reset(controller.GetSelectableLanguages(), controller.LanguageLocaleCode);

            Assert.Equal(count, languages.GetAllLanguageOptions().Count);
            Assert.Equal(count, controller.GetSelectableLanguages().Count);
            Assert.Equal(controller.LanguageLocaleCode, languages.GetCurrentlySelectedLanguage().locale);
        }
    }
}
