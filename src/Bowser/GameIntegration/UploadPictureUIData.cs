/*
 * Holds the inspector settings for one camera's upload panel, the runtime state that
 * UploadPictureUI writes, and the serializable button and UI-root entries that it loops over.
 */
using Bowser.Interaction;
using System;
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class UploadPictureUIData : MonoBehaviour
    {
        public Vector3 localPosition;
        public Vector3 localRotationEulers;
        public GameObject localPictureRoot = null;
        public GameObject remotePictureRoot = null;
        public GameObject previewUI = null;
        public GameObject uploadText = null;
        public GameObject uploadFailedText = null;
        public GameObject loadingUI = null;
        public SpriteRenderer spinningWheel = null;
        public float spinningWheelSpeed;
        public string channelName;
        public string devChannelName;
        public GameObject uploadedUI;
        /// <summary>
        /// Each entry pairs a 3D button with the action UploadPictureUI performs when that button
        /// is clicked.
        /// </summary>
        public CameraUIButtonData[] buttons = default;
        /// <summary>
        /// One entry per panel state; UploadPictureUI shows the entry whose ui matches the
        /// requested state and hides the others.
        /// </summary>
        public CameraUIRootsData[] cameraUIRoots;

        /// <summary>
        /// Runtime state written by UploadPictureUI, hidden from the inspector because it is not
        /// configuration.
        /// </summary>
        [HideInInspector]
        public CameraUIState cameraUIState;

        [HideInInspector]
        public CameraUIState prevCameraUIState;

        /// <summary>
        /// Result of the last finished upload, read when the panel returns to WaitForInput to
        /// choose between the prompt and the failure text.
        /// </summary>
        [HideInInspector]
        public bool success;

        /// <summary>
        /// Passed to the Discord upload together with the player's name.
        /// </summary>
        [TextArea(1, 5)]
        [Tooltip("This is the message shown in the discord channel. There are some special fields you can use which get replaced dynamically.\n" +
            " - {{USERNAME}} = Name of user")]
        public string uploadMessage = "{{USERNAME}} sent a photo";
    }

    [Serializable]
    public class CameraUIButtonData
    {
        public enum ButtonType
        {
            Yes,
            No,
            Return
        }

        public ButtonType buttonType;
        public Selectable3D button;
    }

    [Serializable]
    public class CameraUIRootsData
    {
        public GameObject ui;
        public bool showPicture;
        [Header("Include Discord Channel name?")]
        public bool includeChannel = false;
        public TextMeshPro textToChange;
        /// <summary>
        /// Localization key whose {0} placeholder receives the channel name when includeChannel is
        /// set.
        /// </summary>
        public string stringID;
    }
}
