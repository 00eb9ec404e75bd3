/*
 * Handles dragging a hand card for one piece on the non-VR platform. Unlike the VR card, the
 * ActionSelect comes from outside through SetActionSelect instead of being made on grab, and the
 * hover tile and its piece are read from it, not computed here. PrepareGrabbing stores the piece
 * and ability and marks the card active. Moves aim the target pointer, and release sends a
 * DropCardInfo through OnCardReleasedCallback.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Ui;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;

namespace Boardgame.Cards
{
    public class NonVRGrabbableActionableCard : GrabbableActionableCardBase
    {
        private Grabbable grabbable;
        private CardTargetPointer targetPointer;
        private Ability ability;
        private int pieceId;
        private ActionSelect actionSelect;

        private void Awake()
        {
            grabbable = this.GetComponentOnGameObject<Grabbable>();
            grabbable.OnGrabStatusChanged += OnGrabStatusChanged;
            grabbable.OnGrabMove += OnGrabMove;

            targetPointer = GetComponentInChildren<CardTargetPointer>();
            targetPointer.Deactivate();
        }

        /// <summary>
        /// Must be called before the card is moved or released, since both handlers read the hover
        /// tile from this object.
        /// </summary>
        public void SetActionSelect(ActionSelect actionSelect)
        {
            this.actionSelect = actionSelect;
        }

        public override void PrepareGrabbing(int pieceId, Ability ability)
        {
            this.ability = ability;
            this.pieceId = pieceId;
            IsActive = true;
        }

        private void OnDestroy()
        {
            IsDestroyed = true;
            OnCardReleasedCallback = null;
            grabbable.OnGrabStatusChanged -= OnGrabStatusChanged;
            grabbable.OnGrabMove -= OnGrabMove;
        }

        /// <summary>
        /// Uses the same rules as the VR card, except that NPC interaction in the turn queue does
        /// not block use.
        /// </summary>
        private bool CanUseCard()
        {
            if (IsDestroyed) return false;
            if (!gameObject.activeSelf) return false;
            gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece);
            if (piece == null) return false;
            if (!gameContext.pieceAndTurnController.IsCurrentPiece(pieceId)) return false;
            if (piece.GetActionPoints() <= 0) return false;
            if (piece.gridPos.min == IntPoint2D.Invalid) return false;
            return true;
        }

        void OnGrabStatusChanged(Grabbable who, HandId handId, bool grabbing)
        {
            // Only the turn queue is searched. An unprepared card ignores a missing piece, while a
            // prepared one throws.
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.TurnQueue)) {
                if (IsActive) {
                    throw new System.Exception("Cannot get piece for pieceId: " + pieceId);
                }

                return;
            }

            if (!grabbing) {
                // A drop counts only on a valid hovered tile, with a usable card, outside the
                // put-back and trash zones.
                bool validDrop = actionSelect.CurrentHoverTileIsValid && CanUseCard();
                IntPoint2D targetTile = actionSelect.CurrentHoverTile;
                bool isInKillZone = isInPutBackRange() || isInTrashRange();
                validDrop = validDrop && !isInKillZone;
                ClearInteractionIndicators();

                if (OnCardReleasedCallback != null) {
                    // If the callback normally moves the piece, put the movement in
                    TileRect toInteractFrom = actionSelect.MovesPiece ? piece.gridPos.GetMoveTo(actionSelect.CurrentMoveTo) : piece.gridPos;

                    var info = new DropCardInfo() {validDrop = validDrop, targetTile = targetTile, toInteractFrom = toInteractFrom};

                    // Called before isGrabbing is cleared, so IsGrabbing() is still true inside
                    // the callback.
                    OnCardReleasedCallback(info);
                }
            }

            isGrabbing = grabbing;
            
        }

        void ClearInteractionIndicators()
        {
            actionSelect?.ClearOutline(ActionSelect.OutlineType.All);
            targetPointer.Deactivate();
        }

        /// <summary>
        /// There is no trash or put-back feedback here. After the piece and indicator checks, an
        /// unusable card hides the pointer. A valid hover tile aims the pointer at the hovered
        /// piece's mid transform, or 0.05 units above the tile when there is none.
        /// </summary>
        void OnGrabMove(Grabbable who, HandId handId, Vector3 pos, Quaternion rot, ref bool moveHandled)
        {
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.TurnQueue)) {
                if (IsActive) {
                    throw new System.Exception("Cannot get piece for pieceId: " + pieceId);
                }

                return;
            }

            if (!interactionIndicatorsEnabled) {
                ClearInteractionIndicators();
                return;
            }

            if (!CanUseCard()) {
                targetPointer.Deactivate();
                return;
            }

            if (actionSelect.CurrentHoverTileIsValid) {
                targetPointer.Activate();
                Piece pieceAtTile = actionSelect.CurrentHoverTilePiece;
                if (pieceAtTile != null &&
                    pieceAtTile.GetPieceInternalAssets().midTransform != null)
                {
                    targetPointer.SetTarget(pieceAtTile.GetPieceInternalAssets().midTransform.position);
                }
                else
                {
                    Vector3 effectOffset = new Vector3(0, 0.05f, 0);
                    targetPointer.SetTarget(
                        gameContext.boardModel.GetLocalPosForTile(actionSelect.CurrentHoverTile) + effectOffset);
                }
            }
        }
    }
}
