/*
 * Chooses which help page group to show by combining the current platform's control scheme with a
 * help category. The config asset holds one entry per platform scheme, and each entry holds groups
 * per category. GetHelpPageGroup works out the scheme from global input state on every call, finds
 * the first matching platform entry, and then asks that entry for the category.
 */
namespace Boardgame {
	using System;
	using Boardgame.NonVR;
	using UnityEngine;

    [CreateAssetMenuAttribute(fileName = "HelpPageGroupConfig_NAME", menuName = "ScriptableObjects/HelpPageGroupConfig", order = 1)]
	public class HelpPageGroupConfig : ScriptableObject {
        [Serializable]
        public class PlatformHelpGroup {
            public PlatformScheme platformControlScheme;
            [SerializeField] private HelpPageGroup[] pageGroups;

            /// <summary>
            /// Linear scan that returns the first group with a matching category, or null if none
            /// matches. The array must hold no null entries, because a null entry would throw when
            /// its category is read.
            /// </summary>
            public HelpPageGroup GetPageGroup(BaseHelpPageView.HelpCategory category) {
                int count = pageGroups.Length;
                for (int i = 0; i < count; i++) {
                    var pageGroup = pageGroups[i];
                    if (pageGroup.category == category) {
                        return pageGroup;
                    }
                }
                return null;
            }
        }

        public enum PlatformScheme {
            OculusQuest,
            OculusRift,
            ValveIndex,
            HTCViveWand,
            HTCViveCosmos,
            WindowsMixedReality,
            KeyboardAndMouse,
            GamepadGeneric,
            PicoNeo3,
            Pico4,
            PSVR2,
            HTCViveFocus3
        }

        [SerializeField] private PlatformHelpGroup[] pageGroupsByPlatform;

        /// <summary>
        /// On non-VR platforms only gamepad versus keyboard-and-mouse matters, and the VR
        /// controller is ignored. Controller types without a case, such as an unknown controller,
        /// fall through to OculusQuest.
        /// </summary>
        private PlatformScheme CheckPlatformScheme() {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                if (NonVrInput.IsGamepad) {
                    return PlatformScheme.GamepadGeneric;
                } else {
                    return PlatformScheme.KeyboardAndMouse;
                }
            }
            switch (MotherbrainGlobalVars.connectedInputController) {
                case InputControllerType.OculusQuestTouch:
                    return PlatformScheme.OculusQuest;
                case InputControllerType.OculusRiftTouch:
                    return PlatformScheme.OculusRift;
                case InputControllerType.ValveIndexKnuckle:
                    return PlatformScheme.ValveIndex;
                case InputControllerType.HTCViveWand:
                    return PlatformScheme.HTCViveWand;
                case InputControllerType.WindowsMixedReality:
                    return PlatformScheme.WindowsMixedReality;
                case InputControllerType.HTCViveCosmos:
                    return PlatformScheme.HTCViveCosmos;
                case InputControllerType.PicoNeo3:
                    return PlatformScheme.PicoNeo3;
                case InputControllerType.Pico4:
                    return PlatformScheme.Pico4;
                case InputControllerType.PSVR2:
                    return PlatformScheme.PSVR2;
                case InputControllerType.HTCViveFocus3:
                    return PlatformScheme.HTCViveFocus3;
            }

            return PlatformScheme.OculusQuest;
        }

        /// <summary>
        /// The scheme is recomputed on each call, so switching controllers changes which pages the
        /// next lookup returns. It returns null when no platform entry matches the scheme or when
        /// the matching entry lacks the category.
        /// </summary>
        public HelpPageGroup GetHelpPageGroup(BaseHelpPageView.HelpCategory category) {
            int count = pageGroupsByPlatform.Length;
            var scheme = CheckPlatformScheme();
            for (int i = 0; i < count; i++) {
                var platformGroup = pageGroupsByPlatform[i];
                if (platformGroup.platformControlScheme == scheme) {
                    return platformGroup.GetPageGroup(category);
                }
            }
            return null;
        }
	}
}
