/*
 * Inspector references for the settings page, read by SettingsMenuPage: page root, tabs, smooth
 * locomotion panel, height and movement type labels and buttons, and the audio volume buttons and
 * labels.
 */
using Bowser.Interaction;
using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{

    public class SettingsMenuPageData : MonoBehaviour, IPlayerMenuPageData
    {
        /// <summary>
        /// One tab: its button, active and inactive button looks that are always toggled opposite
        /// each other, and a content root shown only while the tab is selected.
        /// </summary>
        [System.Serializable]
        public class SettingsSubPage
        {
            public Selectable3D subPageSelectable;
            public GameObject activeButtonParent;
            public GameObject inactiveButtonParent;
            public GameObject subPageRoot;
        }

        public GameObject pageRoot;
        /// <summary>
        /// Index 0 is opened at start and on menu close, and it is the only tab on which the smooth
        /// locomotion panel appears.
        /// </summary>
        public SettingsSubPage[] subPages;

        public SmoothLocomotionSettingsData smoothLocomotionData;

        [Header("Height Offset")]
        public TextMeshPro currentHeightText;
        public Selectable3D heightPreviousSelectable;
        public Selectable3D heightNextSelectable;

        [Header("Movement Type")]
        public TextMeshPro movementTypeText;
        public Selectable3D movementTypeNextSelectable;
        public Selectable3D movementTypePreviousSelectable;

        [Header("Audio")]
        public Selectable3D increaseMusicVolSelectable;
        public Selectable3D decreaseMusicVolSelectable;
        public Selectable3D increaseSFXVolSelectable;
        public Selectable3D decreaseSFXVolSelectable;
        public Selectable3D increaseVoiceVolSelectable;
        public Selectable3D decreaseVoiceVolSelectable;
        public TextMeshPro musicVolumeText;
        public TextMeshPro sfxVolumeText;
        public TextMeshPro voiceVolumeText;
    }
}
