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
        public SettingsByMouseTests(GameSession session) { }

        static bool Shown(string name) => Object.FindObjectsOfType<Selectable>().Any(s => s.name == name && s.isActiveAndEnabled && s.IsInteractable());

        /// <summary>Closes the lobby's notices (no internet connection, ...) that are shown, as a user clicks them away.</summary>
        internal static void CloseNotices()
        {
            for (int i = 0; i < 5 && Shown("CloseErrorButton"); i++)
            {
                GamePlayer.Input.Type("!click CloseErrorButton");
                GamePlayer.RunUntil(null, 10);
            }
        }

        [Fact]
        public void SettingsTakeADropdownOptionAndASliderValueByMouse()
        {
            CloseNotices();
            GamePlayer.Input.Type("!click SettingsTab");
            // The language dropdown opens its list; clicking an option picks it (the game shows it as the row's caption).
            GamePlayer.Input.Type("!click selectLanguageSetting/dropdown");
            GamePlayer.Input.Type("!click Item 1: fr");
            string Caption() => Object.FindObjectsOfType<TMPro.TMP_Text>().FirstOrDefault(t => t.name == "customCaptionText" && t.transform.parent.name == "selectLanguageSetting")?.text;
            GamePlayer.RunUntil(() => Caption() == "fr", 600);
            Assert.Equal("fr", Caption());
            Assert.False(Shown("Item 0: en"));

            // The music volume slider pressed at a quarter of its length: the game sets the music volume.
            GamePlayer.Input.Type("!click AudioSettingsButton");
            GamePlayer.Input.Type("!drag musicVolumeSetting/slider 0.25");
            var startup = Object.FindObjectOfType<GameStartup>();
            var settings = (Build.Get(startup, "gameContext") as GameContext).userSettingsController;
            GamePlayer.RunUntil(() => Mathf.Approximately(settings.MusicVolume, 0.25f), 600);
            Assert.Equal(0.25f, settings.MusicVolume, 3);

            GamePlayer.Input.Type("!click PlayTab");
            GamePlayer.RunUntil(() => Shown("SkirmishButton"), 600);
            Assert.Equal("MenuState", GamePlayer.GameState());
        }
    }
}
