using UnityEngine;

namespace Boardgame.BoardPiece
{
    /// <summary>
    /// This class is used on pieces for move selection, such as animal symbols and life tokens.
    /// </summary>
    public class GrabbableMiniature : BaseGrabbableMiniature
    {
        /// <summary>
        /// Only updates the hovered tile from the local position; the move is not marked handled,
        /// so the base logic still moves the piece.
        /// </summary>
        protected override void OnGrabMoved(Prototyping.Grabbable who, Prototyping.HandId handId, Vector3 pos, Quaternion rot, ref bool moveHandled)
        {
            if (actionSelect == null || !IsAllowedToMove())
                return;

            actionSelect.TryUpdateHoverCoords(transform.localPosition);
        }

        /// <summary>
        /// Left empty so hover tiles are not reset for these pieces.
        /// </summary>
        protected override void ResetHoverTile() { }
    }
}
