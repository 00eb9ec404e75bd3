/*
 * Defines the identifiers and data records behind the non-VR settings menu: which settings exist,
 * which control draws each one, where each is hidden, and what default it takes on a given
 * platform. NonVrSettingDefinition ties one NonVrSettingType to its label and help keys, state
 * names, button type and availability filters, and NonVrSettingDefaultOverride gives a platform
 * its own starting state. The file also names the input action maps, grab sources, navigation
 * styles, mouse clicks, highlight priorities and user action kinds that gameplay code shares.
 */
using static GameHub;
using System;
using System.Collections.Generic;
using Boardgame.NonVR.Ui.Settings;
using UnityEngine;

namespace Boardgame.NonVR
{
    /// <summary>
    /// The control used to draw one settings row. SectionLabel and Spacer add layout rows, and
    /// ControlMapping is used for input bindings.
    /// </summary>
    public enum UserSettingButtonType
    {
        DropDown,
        LeftRight,
        Slider,
        Button,
        ControlMapping,
        SectionLabel,
        Spacer,
    }

    /// <summary>
    /// Values are explicit and grouped by number range: 1 to 15 graphics, 101 to 115 gameplay, 201
    /// and 202 sound, 700 to 760 input bindings and inversion toggles, 875 to 899 layout rows, and
    /// 901 to 907 VR settings. The VR comment below shows the numbers are persisted, so reusing or
    /// renumbering a value changes what stored data means. Gaps such as 9 and 733 to 737 are unused
    /// numbers.
    /// </summary>
    public enum NonVrSettingType
    {
        None,
        //Camera
        ColorGrading = 1,
        MotionBlur = 2,
        Bloom = 3,
        HDR = 4,
        FullScreenMode = 5,
        AmbientOcclusion = 6,
        vSync = 7,
        AntiAliasing = 8,
        TextureQuality = 10,
        ShowFPS = 11,
        Vignette = 12,
        LimitFPS = 13,
        ScreenResolution = 14,
        TiltShift = 15,
        /// <summary>
        /// Sits at 100, just below the first gameplay value of 101.
        /// </summary>
        AreasSettingsStart = 100,
        //Gameplay
        CharacterControl = 101,
        CardsControl = 102,
        CameraProfile = 103,
        HideWallsEnabled = 104,
        HideWallssEffect = 105,
        DiceOnRopeProfile = 106,
        CursorTheme = 107,
        InfoPanelBehaviour = 108,
        InfoPanelSize = 109,
        CameraHighlightsPriorityLevel = 110,
        HideUserInterface = 111,
        CursorType = 112,
        CharacterSnapping = 113,
        InfoPanelBehaviourForGamepad = 114,
        GamepadPieceAutoPickup = 115,
        //Sound
        AudioInputSource = 201,
        PushToTalk = 202,
        // Input Customisations
        Input_MoveCameraForwards = 700,
        Input_MoveCameraBackwards = 701,
        Input_MoveCameraLeft = 702,
        Input_MoveCameraRight = 703,
        Input_MoveCameraUp = 704,
        Input_MoveCameraDown = 705,
        Input_RotateCameraLeft = 706,
        Input_RotateCameraRight = 707,
        Input_TiltCameraUp = 708,
        Input_TiltCameraDown = 709,
        Input_ZoomCameraIn = 710,
        Input_ZoomCameraOut = 711,
        Input_AvatarView = 712,
        Input_CycleViewedPlayer = 713,
        Input_ViewPlayer1 = 714,
        Input_ViewPlayer2 = 715,
        Input_ViewPlayer3 = 716,
        Input_ViewPlayer4 = 717,
        Input_PickUpPiece = 718,
        Input_SkipTurn = 719,
        Input_PushToTalk = 720,
        Input_CancelAction = 721,
        Input_DrawingMode = 722,
        Input_PauseMenu = 723,
        Input_Gamepad_MoveCamera = 724,
        Input_Gamepad_RotateCamera = 725,
        Input_Gamepad_ZoomCamera = 726,
        Input_Gamepad_FocusHeroNext = 727,
        Input_Gamepad_FocusHeroPrevious = 728,
        Input_Gamepad_ConfirmAction = 729,
        Input_Gamepad_PingTile = 730,
        Input_Gamepad_AvatarViewToggle = 731,
        Input_Gamepad_AvatarViewLook = 732,
        
        Input_Gamepad_OpenPartyView = 738,
        Input_Gamepad_TogglePartyMenu = 739,
        Input_Gamepad_OpenCardHand = 740,
        Input_Gamepad_CardPrevious = 741,
        Input_Gamepad_CardNext = 742,
        Input_Gamepad_CardDiscard = 743,
        Input_Gamepad_CardHandPreviewNext = 744,
        Input_Gamepad_CardHandPreviewPrevious = 745,
        Input_Gamepad_PickUpPieceInPlace = 746,
        Input_Gamepad_PickUpPieceAtCursor = 747,
        Input_Gamepad_InteractWithNPC = 748,
        Input_Gamepad_ViewPartyStatuses = 749,

        /// <summary>
        /// The Input_Mouse and Input_Gamepad inversion, swap and deadzone entries share the 700
        /// range with the key bindings but are toggles and values rather than bindings.
        /// </summary>
        Input_Mouse_InvertAvatarCameraRotationHorizontal = 750,
        Input_Mouse_InvertAvatarCameraRotationVertical = 751,
        Input_Mouse_InvertCameraZoom = 752,

        Input_Gamepad_SwapSticks = 753,
        Input_Gamepad_StickLeftDeadzone = 754,
        Input_Gamepad_StickRightDeadzone = 755,
        Input_Mouse_InvertGameplayCameraRotation = 756,
        Input_Gamepad_InvertGameplayCameraRotation = 757,
        Input_Gamepad_InvertAvatarCameraRotationHorizontal = 758,
        Input_Gamepad_InvertAvatarCameraRotationVertical = 759,
        Input_Gamepad_InvertCameraZoom = 760,

        // Label options to create sections in a list of settings for ui/gameplay
        Section_Camera = 875,
        Section_Actions = 876,
        Section_Cards = 877,
        /// <summary>
        /// Set at 897, just below Spacer, so it keeps the same bottom placement the Spacer comment
        /// describes.
        /// </summary>
        Spacer_GamepadOnly = 897,
        
        // Spacers should always be last on this enum to make them stay at the bottom of the user setting pages 
        Spacer = 898,
        ResetToDefaultButton = 899,
        
        // For VR settings views, keeping the original value to avoid setting migrations
        VRUserSetting_ShowBasement = 901,
        VRUserSetting_Language = 902,
        VRUserSetting_VolumeMusic = 903,
        VRUserSetting_VolumeSfx = 904,
        VRUserSetting_VolumeVoiceChat = 905,
        VRUserSetting_ShowRoomCode = 906,
        VRUserSetting_RoomPrivacy = 907,
    }

    /// <summary>
    /// ToString on a member returns its identifier, for example "Gameplay_Cards", so renaming a
    /// member changes that text.
    /// </summary>
    public enum UnityActionMapName
    {
        FocusCamera,
        FixedCamera,
        Menu,
        Interactions,
        Pointer,
        Development,
        Gameplay_PartyUI,
        Gameplay_Cards,
        Gameplay_Common,
        Gameplay_RollDie,
        Common,
    }

    public enum PieceGrabType
    {
        Pointer,
        Gamepad,
    }

    /// <summary>
    /// One record per setting, serializable so it can be edited as data.
    /// </summary>
    [Serializable]
    public struct NonVrSettingDefinition
    {
        public NonVrSettingType type;
        public string[] statesNames;
        /// <summary>
        /// Platforms on which this setting is left out.
        /// </summary>
        public MotherbrainPlatform[] excludeOnPlatforms;
        public UserSettingButtonType buttonType;
        [Header("Values with '/' are considered as localized, 0 - disabled | 1 - enabled | 2 - another")]
        public string labelStringId;
        public string helpStringId; // Locale Key
        public string[] subitemHelpStringIds; // Locale key to help text helper, index 0 = locale key for state 0 help, 1 = state 1 etc. Index 0 can only be accessed if you override the visible states in the NonVRSettingsController.GetPrefForType
        [Header("Show this option only in the develop builds")]
        public bool developmentBuildOnly;
        [Header("Availability settings")]
        public bool onlyAvailableForHost;
        /// <summary>
        /// With onlyAvailableForHost and excludedNavigationStyles, this list narrows where the
        /// setting is offered.
        /// </summary>
        public List<GameMode> excludeInGameModes;
        [Header("Don't show this option in those navigation styles")]
        public List<NavigationStyle> excludedNavigationStyles;
        /// <summary>
        /// Excluded from serialization, so it is false in any loaded definition until code sets it
        /// at runtime.
        /// </summary>
        [NonSerialized] public bool useCustomStatesData;
        public CustomSettingStateData[] customStatesData; // If useCustomStatesData, any values that are null will default to the old way of getting such data
    }

    /// <summary>
    /// Pairs a platform with the integer state a setting starts in on that platform.
    /// </summary>
    [Serializable]
    public struct NonVrSettingDefaultOverride
    {
        public MotherbrainPlatform platform;
        public int state;
    }

    /// <summary>
    /// Starts at 1, so default(NavigationStyle), which is 0, matches no named member.
    /// </summary>
    public enum NavigationStyle
    {
        Pointer = 1,
        Buttons = 2,
    }

    /// <summary>
    /// A single click of each button, plus a double left click.
    /// </summary>
    public enum MouseClickButtonType
    {
        SingleLeft,
        SingleRight,
        SingleMiddle,
        DoubleLeft,
    }

    /// <summary>
    /// Four graded levels from Low to Always, followed by two kinds for local and remote moves.
    /// </summary>
    public enum ShowHighlightPriority
    {
        Low,
        Moderate,
        High,
        Always,
        LocalMove,
        RemoteMove,
    }

    /// <summary>
    /// None is 0, so an unset value means no action.
    /// </summary>
    public enum UserActionType
    {
        None,
        Move,
        UseCard,
        RollDice,
        TakeAction,
    }
}
