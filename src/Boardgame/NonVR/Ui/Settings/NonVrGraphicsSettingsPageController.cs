/*
 * Settings page for the graphics category whose RefreshView does nothing, so only base-class
 * behaviour applies.
 */
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrGraphicsSettingsPageController : NonVrSettingsPageControllerBase
    {
        public override NonVrSettingsViewController.SettingsCategory Category =>
            NonVrSettingsViewController.SettingsCategory.graphics;

        protected override void RefreshView()
        {
        }

    }
}
