/*
 * Drives a non-VR board miniature through an ActionSelect that tracks the tile under the pointer
 * and the moves in range. MoveHover passes a tile on only when it differs from the last one, and
 * UpdateHoverTile creates the ActionSelect on first use. While the piece is dragged, OnGrabMoved
 * asks the ActionSelect about the hovered tile. For attacks, revives and interactions it snaps the
 * piece onto the tile it would move to, facing the target; otherwise it follows the pointer pose.
 * ResetActionSelect drops the selector so the next hover builds a new one from the piece's current
 * state.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.NonVR.CharacterControl;
using Boardgame.Ui;
using Prototyping;
using UnityEngine;
using UnityEngine.Assertions;

namespace Boardgame.NonVR.BoardPiece
{
    public class NonVrGrabbableMiniature : BaseGrabbableMiniature
    {
        private IntPoint2D mostRecentHoverTile = IntPoint2D.Invalid;
        
        /// <summary>
        /// Sets moveHandled only when it placed the piece itself. Without an ActionSelect, or when
        /// moving is not allowed, the flag is left untouched.
        /// </summary>
        protected override void OnGrabMoved(Grabbable who, HandId handId, Vector3 position, Quaternion rotation, ref bool moveHandled)
        {
            if (actionSelect == null)
            {
                return;
            }

            if (!IsAllowedToMove())
                return;

            actionSelect.TryUpdateHoverCoords(position);

            var targetPiece = actionSelect.CurrentHoverTileIsValid ? actionSelect.CurrentHoverTilePiece : null;
            
            var localPos = position;
            var localRot = rotation;
            
            if (targetPiece != null && ShouldSnap(targetPiece, actionSelect.CurrentHoverTileActionType))
            {
                var moveToPoint = actionSelect.CurrentMoveTo;
                // The facing comes from the move-to tile toward the hovered tile, with the tile y
                // mapped to world z. For example, moving to (2,3) with the target at (3,3) gives
                // (1,0,0), so the piece faces +x.
                var targetDir = actionSelect.CurrentHoverTile - moveToPoint;
                var targetDirVector = Vector3.Normalize(new Vector3(targetDir.x, 0f, targetDir.y));

                localPos = gameContext.boardModel.GetLocalPosForTile(moveToPoint);
                localRot = Quaternion.LookRotation(targetDirVector);
            }

            transform.SetPositionAndRotation(localPos, localRot);
            
            moveHandled = true;
        }

        /// <summary>
        /// Snapping applies only on non-VR platforms with a snapping type other than None. It never
        /// applies to a target that is the piece itself, nor when the piece can't be found.
        /// Interact snaps even for a downed piece. Attack, AttackBack and Revive snap only when the
        /// piece is not downed.
        /// </summary>
        private bool ShouldSnap(Piece targetPiece, ActionType targetAction)
        {
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                return false;
            
            if (gameContext.nonVr.settings.characterControlSettings.characterSnappingType == CharacterSnappingType.None)
                return false;

            if (targetPiece.networkID == networkId ||
                !gameContext.pieceAndTurnController.TryGetPiece(networkId, out var currentPiece, PieceAndTurnController.SearchPiece.All))
                return false;
            
            if (targetAction == ActionType.Interact)
                return true;

            if (currentPiece.IsDowned())
                return false;

            return targetAction == ActionType.Attack || targetAction == ActionType.AttackBack || targetAction == ActionType.Revive;
        }

        /// <summary>
        /// Calling this again with the same tile does nothing. ResetHoverTile clears the memory, so
        /// the next call always updates.
        /// </summary>
        public void MoveHover(IntPoint2D point2D)
        {
            if (!Equals(point2D, mostRecentHoverTile))
            {
                mostRecentHoverTile = point2D;
                UpdateHoverTile(point2D);
            }
        }

        /// <summary>
        /// Bypasses the same-tile check in MoveHover and does not record the tile in
        /// mostRecentHoverTile.
        /// </summary>
        public void UpdateHoverTile(IntPoint2D point2D)
        {
            if (actionSelect == null)
            {
                actionSelect = new ActionSelect(MyPiece, gameContext.pieceAndTurnController, gameContext.boardModel, null, true);
            }

            actionSelect.UpdateHoverTile(point2D);
        }

        protected override void ResetHoverTile()
        {
            mostRecentHoverTile = IntPoint2D.Invalid;
        }

        public void ResetActionSelect()
        {
            actionSelect = null;
        }

        /// <summary>
        /// Returns false when no ActionSelect exists yet or it has no moves in range.
        /// </summary>
        public bool IsValidDestinationTile(in IntPoint2D destinationTile)
        {
            var moves = actionSelect?.MovesInRange;
            return moves != null && moves.IsValidMoveOrAction(destinationTile);
        }

        /// <summary>
        /// Creating the selector also sets its hover tile to createTilePoint; an existing selector
        /// is returned unchanged.
        /// </summary>
        public ActionSelect GetOrCreateActionSelect(IntPoint2D createTilePoint)
        {
            if (actionSelect == null)
            {
                UpdateHoverTile(createTilePoint);
            }

            return actionSelect;
        }
    }
}
