/*
 * Settings page for the accessibility category; RefreshView is empty, so a refresh leaves this
 * page unchanged.
 */
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrAccessibilitySettingsPageController : NonVrSettingsPageControllerBase
    {
        public override NonVrSettingsViewController.SettingsCategory Category =>
            NonVrSettingsViewController.SettingsCategory.accessibility;

        protected override void RefreshView()
        {
        }
    }
}
