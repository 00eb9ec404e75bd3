/*
 * Picks the haptic module for the running platform and hands it to the static UI haptic holders.
 * The checks run in order. Non-VR gets the gamepad module, even in the editor. VR in the editor
 * gets NullHaptic. VR outside Presto gets the XR module. On Presto the result stays null, and null
 * is what gets injected and returned.
 */
using Boardgame.NonVR.Ui;
using UnityEngine;

namespace Boardgame.Haptic
{
	public static class HapticModuleFactory
	{
		public static IHapticModule CreateHapticModuleAndInjectStatics(HapticRegistry hapticRegistry)
		{
			IHapticModule hapticModule = null;

			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				hapticModule = new GamepadHapticModule(hapticRegistry);
			}
			else if (Application.isEditor)
			{
				hapticModule = new NullHaptic();
			}
			else if (!MotherbrainGlobalVars.IsRunningOnPresto)
			{
				hapticModule = new XrHapticModule(hapticRegistry);
			}

			InjectStatics(hapticModule);

			return hapticModule;
		}

		static void InjectStatics(IHapticModule hapticModule)
		{
			MenuButtonHoverEffect.InjectHapticModule(hapticModule);
			MenuButtonHoverEffectSwitchSprite.InjectHapticModule(hapticModule);
			ThreeDButtonEffect.InjectHapticModule(hapticModule);

			HelpPageController.InjectHapticModule(hapticModule);

			EnableSubmitUIHaptics.InjectHapticModule(hapticModule);
			SelectSubmitUIHaptics.InjectHapticModule(hapticModule);
			DropdownUIHaptics.InjectHapticModule(hapticModule);
			ProgressionPageUIHaptics.InjectHapticModule(hapticModule);
			SelectableOptionUIHaptics.InjectHapticModule(hapticModule);
		}
	}
}
