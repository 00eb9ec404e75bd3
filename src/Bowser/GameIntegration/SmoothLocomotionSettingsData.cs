/*
 * Scene references for the smooth locomotion panel: the animator that shows and hides it, and one
 * entry per option, each made of a label with left and right arrow buttons.
 */
using Bowser.Interaction;
using Fidelity.Localization;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class SmoothLocomotionSettingsData : MonoBehaviour
    {
        public Animator animator;
        public SmoothLocomotionSettingsEntryData speed;
        public SmoothLocomotionSettingsEntryData turnSnap;
        /// <summary>
        /// Switches between turn angle and turn speed wording with turn snap mode.
        /// </summary>
        public LocalizedText turnSpeedTitle;
        public SmoothLocomotionSettingsEntryData turnSpeed;
        public SmoothLocomotionSettingsEntryData controls;
        public SmoothLocomotionSettingsEntryData direction;
    }

    public class SmoothLocomotionSettingsEntryData : MonoBehaviour
    {
        public LocalizedText label;
        public Selectable3D leftSelectable;
        public Selectable3D rightSelectable;
    }
}
