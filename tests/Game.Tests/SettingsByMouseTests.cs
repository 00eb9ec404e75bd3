using System.Linq;
using Boardgame;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Player")]
    public class SettingsByMouseTests
    {
        public SettingsByMouseTests(GameSession session) => session.Ready();

        static bool Shown(string name) => Object.FindObjectsOfType<Selectable>().Any(s => s.name == name && s.isActiveAndEnabled && s.IsInteractable());

        [Fact]
        public void SettingsTakeADropdownOptionAndASliderValueByMouse()
        {
            GameSession.CloseNotices();
            var gameContext = Build.Get(Object.FindObjectOfType<GameStartup>(), "gameContext") as GameContext;
            var settings = gameContext.userSettingsController;
            GamePlayer.Input.Type("!click SettingsTab");
            // The language row shows the current language as its page opens.
            string Caption() => Object.FindObjectsOfType<TMPro.TMP_Text>().FirstOrDefault(t => t.name == "Caption" && t.transform.parent.parent.name == "selectLanguageSetting")?.text;
            GamePlayer.RunUntil(() => Caption() == "English", 600);
            Assert.Equal("English", Caption());
            // The language dropdown opens its list (an item per option); clicking an option makes it the game's language.
            GamePlayer.Input.Type("!click selectLanguageSetting/dropdown");
            GamePlayer.Input.Type("!click Item 1: Français");
            GamePlayer.RunUntil(() => Caption() == "Français", 600);
            Assert.Equal("Français", Caption());
            Assert.False(Shown("Item 0: English"));

            // The music volume slider pressed at a quarter of its length: the game sets the music volume.
            GamePlayer.Input.Type("!click AudioSettingsButton");
            GamePlayer.Input.Type("!drag musicVolumeSetting/slider 0.25");
            GamePlayer.RunUntil(() => Mathf.Approximately(settings.MusicVolume, 0.25f), 600);
            Assert.Equal(0.25f, settings.MusicVolume, 3);

            // The graphics page's own rows (made by the page under its settings parent) by keys: Right from the category
            // buttons to the rows, Down twice to v-sync, E its next value (On); its left button, clicked, puts it back.
            var nonVrSettings = gameContext.nonVr.userSettings;
            GamePlayer.Input.Type("!click GraphicsSettingsButton");
            foreach (var key in new[] { "RightArrow", "DownArrow", "DownArrow", "E" }) GamePlayer.Input.Type("!key " + key);
            GamePlayer.RunUntil(() => nonVrSettings.GetState(Boardgame.NonVR.NonVrSettingType.vSync) == 1, 600);
            Assert.Equal(1, QualitySettings.vSyncCount);
            GamePlayer.Input.Type("!click Setting_vSync/leftButton");
            GamePlayer.RunUntil(() => nonVrSettings.GetState(Boardgame.NonVR.NonVrSettingType.vSync) == 0, 600);
            Assert.Equal(0, QualitySettings.vSyncCount);

            // Back to English, as the session's other tests read the English texts.
            GamePlayer.Input.Type("!click GameSettingsButton");
            GamePlayer.Input.Type("!click selectLanguageSetting/dropdown");
            GamePlayer.Input.Type("!click Item 0: English");
            GamePlayer.RunUntil(() => Caption() == "English", 600);
            GamePlayer.Input.Type("!click PlayTab");
            GamePlayer.RunUntil(() => Shown("SkirmishButton"), 600);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }
    }
}
