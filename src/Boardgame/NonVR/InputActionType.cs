/*
 * Input actions grouped into numeric blocks: UI from 10, card hand from 30, gameplay from 40,
 * push-to-talk and draw mode from 80, card navigation from 90.
 */
namespace Boardgame.NonVR
{
    public enum InputActionType
    {
        /// <summary>
        /// Undefined is 0 and so the default value of the enum.
        /// </summary>
        Undefined,

        // UI
        UISubmit = 10,
        UICancel,
        UINavigate,
        UITabNext,
        UITabPrevious,
        UIContentNext,
        UIContentPrevious,
        UIPartyViewSelectToggle,
        UIChangeSliderRight,
        UIChangeSliderLeft,
        UIHeroPreviewNext,
        UIHeroPreviewPrevious,
        UICardShopCardHandSelectToggle,
        UIPointerInteract,
        UIScroll,
        UIPartyViewShowStatus,
        /// <summary>
        /// UIShowNews is 26, leaving 27 to 29 free before the card hand block.
        /// </summary>
        UIShowNews,

        // Card Hand
        CardHandOpen = 30,
        CardHandClose,
        CardHandCardNext,
        CardHandCardPrevious,
        CardHandTrashSelected,
        CardHandPlaySelected,
        CardHandCancelSelected,
        /// <summary>
        /// CardHandSelectCard is 37, leaving 38 and 39 before the gameplay block.
        /// </summary>
        CardHandSelectCard,

        // Gameployh
        GameplayPanCamera = 40,
        GameplayRotateCamera,
        GameplayZoomCamera,
        GameplayAvatarViewToggle,
        GameplayAvatarViewLook,
        GameplayHeroPreviewCardHandNext,
        GameplayHeroPreviewCardHandPrevious,
        GameplayFocusHeroNext,
        GameplayFocusHeroPrevious,
        GameplayFocusHeroSelf,
        GameplayFocusHero1,
        GameplayFocusHero2,
        GameplayFocusHero3,
        GameplayFocusHero4,
        GameplayPauseMenuToggle,
        GameplayRollDie,
        GameplayCancelDieRoll,
        GameplayCardHandSelectToggle,
        GameplayPartyViewSelectOpen,
        GameplaySkipTurn,
        GameplayPointerInteract,
        GameplayTriggerCirclePing,
        GameplayInfoPanelToggle,
        GameplayActionConfirm,
        GameplayActionCancel,
        GameplayCameraToggleMode,
        GameplaySkipTutorial,

        GameplayPanCameraForward,
        GameplayPanCameraBackward,
        GameplayPanCameraLeft,
        GameplayPanCameraRight,

        GameplayZoomCameraIn,
        GameplayZoomCameraOut,

        GameplayElevateCameraUp,
        GameplayElevateCameraDown,

        GameplayRotateCameraLeft,
        GameplayRotateCameraRight,

        GameplayAvatarViewHold,

        /// <summary>
        /// GameplayNPCInteract is 78, so only 79 is free here; adding two more gameplay actions
        /// would give the second the value 80, the same as PushToTalk.
        /// </summary>
        GameplayNPCInteract,

        /// <summary>
        /// The explicit value restarts counting, so ChangeDrawMode is 81.
        /// </summary>
        PushToTalk = 80,
        ChangeDrawMode,

        // Cards
        CardsNavigate = 90,
        CardsCancel,
        CardsSubmit,
    }
}
