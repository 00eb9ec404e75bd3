/*
 * Defines the states of a gamepad card controller, covering hovering, moving a card onto the board
 * and back, trashing and trading. It also defines the hover result it reports: whether the card is
 * usable and in range, with its screen and board positions.
 */
using UnityEngine;

namespace Boardgame.NonVR.Cards
{
    public enum GamepadCardControllerStateType
    {
        None,
        Idle,
        Hovering,
        TransitionFromHUDToBoard,
        CardOnBoard,
        TransitionFromBoardToHovering,
        TrashingCard,
        TradingCard,
    }

    public struct GamepadCardHoverInfo
    {
        public bool canUseHere;
        public bool isInRange;
        public Vector3 cardOnScreenPosition;
        public Vector3 cardOnBoardPosition;
    }
}
