/*
 * Classifies what pointing a piece at a target with a gamepad would do.
 */
namespace Boardgame.NonVR.CharacterControl
{
    public enum GamepadPieceTargetType
    {
        Invalid,
        OutOfRange,
        ValidMove,
        Attack,
        Backstab,
        Interact,
        Revive,
        PickUp,
    }
}
