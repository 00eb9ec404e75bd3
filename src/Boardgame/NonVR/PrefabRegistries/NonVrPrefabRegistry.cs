/*
 * Holds the prefab and scene references the non-VR interface builds from, as a startup singleton
 * with empty Init and InternalSetup, and maps each settings button type to its prefab.
 */
using System;
using Boardgame.NonVR.Ui;
using Boardgame.NonVR.Ui.Settings;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Object = UnityEngine.Object;

namespace Boardgame.NonVR.PrefabRegistries
{
    public class NonVrPrefabRegistry : StartupSingleInstanceBehaviour<NonVrPrefabRegistry>
    {
        public GlobalCanvasSystem  globalCanvas;
        public NonVrPauseMenuView  pauseView;
        public NonVrHudBackView    hudBackView;
        public NonVrHudView        gameHUDView;
        public GameObject          backgroundView;
        public GameObject          fpsView;
        public NonVrWinScreenView  winScreenView;
        public NonVrKickPlayerDialog kickPlayerDialog;
        public GameObject          tutorialView;
        public GameObject          tutorialHighlightTile;
        public NonVrSettingBase    settingButtonLeftRight;
        public NonVrSettingBase    settingButtonDropDown;
        public NonVrSettingBase    settingButtonSlider;
        public NonVrSettingBase    settingButtonPress;
        public NonVrSettingBase    settingButtonControlMapping;
        public NonVrSettingBase    settingSectionLabel;
        public GameObject          settingSpacer;
        public PostProcessVolume   defaultPostProcessVolume;
        
        /// <summary>
        /// Both setup hooks are empty; all references come from serialized fields.
        /// </summary>
        public override void Init() { }

        public override void InternalSetup() { }
        
        /// <summary>
        /// Each UserSettingButtonType maps to one prefab field; a type without a case throws with
        /// the type in the message rather than returning null, while a field left unassigned is
        /// returned as it is.
        /// </summary>
        public NonVrSettingBase GetSettingButton(UserSettingButtonType buttonType)
        {
            switch (buttonType)
            {
                case UserSettingButtonType.LeftRight      : return settingButtonLeftRight;
                case UserSettingButtonType.DropDown       : return settingButtonDropDown;
                case UserSettingButtonType.Slider         : return settingButtonSlider;
                case UserSettingButtonType.Button         : return settingButtonPress;
                case UserSettingButtonType.ControlMapping : return settingButtonControlMapping;
                case UserSettingButtonType.SectionLabel   : return settingSectionLabel;
                default: throw new Exception($"[NonVrPrefabRegistry] Missing prefab for {buttonType}");
            }
        }

        /// <summary>
        /// Spacer prefab for settings lists, kept apart from the button mapping since it is a plain
        /// GameObject.
        /// </summary>
        public GameObject GetSettingSpacer()
        {
            return settingSpacer;
        }
    }
}
