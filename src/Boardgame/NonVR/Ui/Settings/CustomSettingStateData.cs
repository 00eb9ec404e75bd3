/*
 * Plain data holders for a custom setting's state, keyed by name. The screen resolution variant
 * adds a width and a height.
 */
namespace Boardgame.NonVR.Ui.Settings
{
    public class CustomSettingStateData
    {
        public string name;

        public CustomSettingStateData(string name)
        {
            this.name = name;
        }

        public CustomSettingStateData() { }
    }

    public class ScreenResolutionStateData : CustomSettingStateData
    {
        public int width;
        public int height;

        public ScreenResolutionStateData(string name) : base(name)
        {
            this.name = name;
        }

        public ScreenResolutionStateData() { }
    }
}
