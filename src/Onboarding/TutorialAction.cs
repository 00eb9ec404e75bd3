/*
 * Input actions a tutorial can show; Unknown is 0, so default(TutorialAction) is Unknown. It is
 * followed by camera, piece, dice, card and hand actions.
 */
namespace Onboarding { 
    public enum TutorialAction
    {
        Unknown,
        CameraMove,
        CameraZoom,
        CameraRotate,
        PiecePickUp,
        PieceDrop,
        PieceMove,
        DiceThrow,
        DiceThrowShake,
        CardHealingPickUp,
        CardHealingDrop,
        CardZapPickUp,
        CardZapDrop,
        CardSelect,
        CameraToggleMode,
        CardHandOpen,
    }
}
