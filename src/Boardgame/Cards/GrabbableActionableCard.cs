/*
 * Turns a VR grab of a hand card into an ability use for one piece. PrepareGrabbing must first
 * store the piece id and ability and mark the card active. Grabbing then creates an ActionSelect;
 * each grab move updates the trash, cancel and put-back feedback and aims the target pointer at
 * the hovered tile; releasing reports a DropCardInfo through OnCardReleasedCallback. The piece is
 * looked up in the turn queue on every event, and the Grabbable subscriptions made in Awake are
 * removed in OnDestroy.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.NonVR;
using Boardgame.Ui;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;

namespace Boardgame.Cards
{
    public class GrabbableActionableCard : GrabbableActionableCardBase
    {
        private Grabbable grabbable;
        private CardUIBase cardUI;
        private CardTargetPointer targetPointer;
        private Ability ability;
        private int pieceId;
        private ActionSelect actionSelect;
        private bool isTouching;

        /// <summary>
        /// Expects a Grabbable on this object and a CardTargetPointer among its children. The
        /// pointer starts hidden until a valid tile is hovered.
        /// </summary>
        private void Awake()
        {
            grabbable = this.GetComponentOnGameObject<Grabbable>();
            grabbable.OnGrabStatusChanged += OnGrabStatusChanged;
            grabbable.OnTouchStatusChanged += OnTouchStatusChanged;
            grabbable.OnGrabMove += OnGrabMove;

            targetPointer = GetComponentInChildren<CardTargetPointer>();
            cardUI = GetComponent<CardUIBase>();
            targetPointer.Deactivate();
        }

        public override void PrepareGrabbing(int pieceId, Ability ability)
        {
            this.ability = ability;
            this.pieceId = pieceId;
            // Once active, the card treats a missing piece in the grab handlers as an error
            // instead of ignoring it.
            IsActive = true;
        }

        private void OnDestroy()
        {
            IsDestroyed = true;
            OnCardReleasedCallback = null;
            grabbable.OnGrabStatusChanged -= OnGrabStatusChanged;
            grabbable.OnTouchStatusChanged -= OnTouchStatusChanged;
            grabbable.OnGrabMove -= OnGrabMove;
        }

        void OnTouchStatusChanged(Grabbable who, HandId handinfo, bool status)
        {
            isTouching = status;
        }

        /// <summary>
        /// A card is usable only while it is alive and active, its piece exists, it is that piece's
        /// turn, the piece has at least one action point, the piece is on the board and the turn
        /// queue isn't busy with NPCs.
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
            if (gameContext.pieceAndTurnController.TurnQueueInteractingWithNPCs) return false;
            return true;
        }
    
        private void OnGrabStatusChanged(Grabbable who, HandId handinfo, bool grabbing)
        {
            // Only the turn queue is searched. A card that was never prepared ignores the event
            // when its piece isn't found, while a prepared card throws.
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.TurnQueue)) {
                if (IsActive) {
                    throw new Exception("Cannot get piece for pieceId: " + pieceId);
                }

                return;
            }

            if (grabbing) {
                // card was grabbed
                MotherbrainAudio.OnCardGrabbed(MotherbrainGlobalVars.IsRunningOnNonVRPlatform ? NonVRCameraAudio.Transform : transform);
                // A new ActionSelect is made for each grab. It tracks the hovered tile and the
                // outlines for this ability, and the release branch reads from it.
                actionSelect = new ActionSelect(piece, gameContext.pieceAndTurnController, gameContext.boardModel, ability, true);
            }
            else {
                // card was released
                bool validDrop = actionSelect.CurrentHoverTileIsValid && CanUseCard();
                IntPoint2D targetTile = actionSelect.CurrentHoverTile;
                // Releasing over the put-back or trash zone never counts as a valid drop, even
                // above a valid tile.
                bool isInKillZone = isInPutBackRange() || isInTrashRange();
                validDrop = validDrop && !isInKillZone;
                ClearInteractionIndicators();

                // After an invalid drop, or with a free card that costs no action point, the local
                // player's turn goes on, so the cleared movement, NPC interaction and shockwave
                // outlines are drawn again for the current piece.
                if (!validDrop || !ability.costActionPoint) {
                    if (gameContext.pieceAndTurnController.IsMyTurn()) {
                        var myPieceId = gameContext.pieceAndTurnController.CurrentPieceId;
                        var myPiece = gameContext.pieceAndTurnController.GetPiece(myPieceId);

                        // draw my piece outline after clearing all
                        TileHighlightController.Instance.UpdatePlayerMoveOutline(myPiece);
                        
                        // In the case that it was a free concurrent card usage, reset the NPC interact outline as
                        // well
                        TileHighlightController.Instance.UpdateNPCInteractOutline();
                        
                        // In the case that it was a free concurrent card usage, reset the Priest Dwarf Shockwave outline as
                        // well
                        TileHighlightController.Instance.UpdateElvenKingShockwaveHighLight();
                    }
                }

                if (OnCardReleasedCallback != null) {
                    GrabbableActionableCardBase.DropCardInfo info = new GrabbableActionableCardBase.DropCardInfo();
                    info.validDrop = validDrop;
                    info.targetTile = targetTile;
                    // For abilities that move the piece, the interaction origin is the piece's
                    // rectangle moved to the chosen move-to position; otherwise it is where the
                    // piece stands now.
                    if (actionSelect.MovesPiece) {
                        info.toInteractFrom = piece.gridPos.GetMoveTo(actionSelect.CurrentMoveTo);
                    }
                    else {
                        info.toInteractFrom = piece.gridPos;
                    }

                    // This call runs before isGrabbing is cleared, so IsGrabbing() still returns
                    // true inside the callback on release.
                    OnCardReleasedCallback(info);
                }
            }

            isGrabbing = grabbing;
            
        }

        private void ClearInteractionIndicators()
        {
            // actionSelect is null until the first grab assigns it.
            actionSelect?.ClearOutline(ActionSelect.OutlineType.All);
            targetPointer.Deactivate();
        }

        /// <summary>
        /// The checks run in priority order, and each early return skips the rest: indicators
        /// disabled, then the trash zone, then the put-back zone, then usability, and only after
        /// that the hover tile and target pointer.
        /// </summary>
        private void OnGrabMove(Grabbable who, HandId handInfo, Vector3 pos, Quaternion rot, ref bool moveHandled)
        {
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.TurnQueue)) {
                if (IsActive) {
                    throw new Exception("Cannot get piece for pieceId: " + pieceId);
                }

                return;
            }

            if (!interactionIndicatorsEnabled) {
                ClearInteractionIndicators();
                return;
            }

            if (isInTrashRange()) {
                // Over the trash zone, a trashable card shows the trash marker and drops its tile
                // indicators, while a card that can't be trashed shows the cancel marker instead.
                if (isTrashable(cardInHand)) {
                    ClearInteractionIndicators();
                    cardUI.RenderAsTrash(true);
                    actionSelect.UpdateAbilityOutlines();
                } else {
                    cardUI.RenderAsCancel(true);
                }
                return;
            }
            else {
                // Leaving the trash zone clears both markers.
                cardUI.RenderAsTrash(false);
                cardUI.RenderAsCancel(false);
            }                

            if (isInPutBackRange()) {
                ClearInteractionIndicators();

                cardInHand.ShowAsPutbackInHand(true);
                actionSelect.UpdateAbilityOutlines();
                return;
            }

            cardInHand.ShowAsPutbackInHand(false);

            if (!CanUseCard()) {
                targetPointer.Deactivate();
                return;
            }

            // The hover tile is taken from the pointer's world position, and the pointer is aimed
            // only when that update succeeds and the tile is valid.
            if (actionSelect.TryUpdateHoverCoords(targetPointer.transform.position)) {
                if (actionSelect.CurrentHoverTileIsValid) {
                    targetPointer.Activate();
                    Vector3 effectOffset = new Vector3(0, 0.05f, 0);
                    Piece pieceAtTile = gameContext.pieceAndTurnController.FindPieceWithPosition(actionSelect.CurrentHoverTile);
                    // When a piece with a mid transform stands on the tile, the pointer targets
                    // that point; otherwise it aims 0.05 units above the tile's position.
                    if (pieceAtTile != null &&
                        pieceAtTile.GetPieceInternalAssets().midTransform != null) {
                        targetPointer.SetTarget(pieceAtTile.GetPieceInternalAssets().midTransform.position);
                    }
                    else {
                        targetPointer.SetTarget(gameContext.boardModel.GetLocalPosForTile(actionSelect.CurrentHoverTile) + effectOffset);
                    }
                }
            }
        }
    }
}
