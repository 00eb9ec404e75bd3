/*
 * Settings page for the controls category whose RefreshView does nothing, so only base-class
 * behaviour applies.
 */
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrControlsSettingsPageController : NonVrSettingsPageControllerBase
    {
        public override NonVrSettingsViewController.SettingsCategory Category =>
            NonVrSettingsViewController.SettingsCategory.controls;

        protected override void RefreshView()
        {
        }

    }
}
