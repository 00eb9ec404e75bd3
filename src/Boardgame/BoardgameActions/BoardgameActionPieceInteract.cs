/*
 * Moves a piece to the tile it interacts from, turns it toward the target and, when allowed,
 * queues the interactable's own sequence. Audio, snapping, the position update and rotation are
 * queued in that order. Kick or attack animations are triggered immediately. The interaction's
 * sequence is built lazily, only when its node plays after the move.
 */
using Boardgame.Data;
using Boardgame.BoardEntities;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionPieceInteract : BoardgameAction
    {
        private GameObject gameObject;
        private Piece piece;


        public BoardgameActionPieceInteract(GameContext gameContext, int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, bool isvalidInteraction, int randomSeed)
        {
            {
                Prototyping.RG.Log("BoardgameActionPieceInteract - Do Interact");
                gameContext.npcController.DisableNPCInteractionButtons();
                piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
                gameObject = piece.GameObject;
                Interactable interactable = gameContext.pieceAndTurnController.GetInteractableAtPosition(targetTile);
                // The piece's footprint is moved to coordToInteractFrom, and its center is the
                // snap target.
                TileRect centeredMoveTo = piece.gridPos.GetMoveTo(coordToInteractFrom);
                AddSequence(new LambdaSequenceNode(delegate ()
                {
                    MotherbrainAudio.OnPieceDropped(piece, randomSeed);
                }));
                AddSequence(SnapToWorldSequenceNode.Create(gameObject, centeredMoveTo.GetWorldCenter(gameContext.boardModel)));
                AddSequence(new UpdatePiecePositionSequence(pieceId, coordToInteractFrom, randomSeed, gameContext));
                if (targetTile != coordToInteractFrom)
                {
                    Vector3 pointToRotateTo = gameContext.boardModel.GetLocalPosForTile(targetTile);
                    Vector3 localPosForTile = gameContext.boardModel.GetLocalPosForTile(coordToInteractFrom);
                    // The current position is shifted by the offset from the interacting tile to
                    // the target tile, so the piece faces the target's direction.
                    Vector3 rotateTowardsPoint = gameObject.transform.position + pointToRotateTo - localPosForTile;
                    AddSequence(new RotatePieceTowardsPointSequence(gameObject, rotateTowardsPoint, Mathf.PI));
                }
                // Without a usable interactable, only the move and turn remain queued.
                if (interactable == null || !interactable.CanInteract(piece))
                {
                    return;
                }
                if (interactable.triggerKickAnimation)
                {
                    piece.TriggerPieceAnimation("Interact");
                }
                if (interactable.triggerAttackAnimation)
                {
                    piece.TriggerPieceAnimation("AttackCrit");
                }
                // The tile the piece stands on is never interacted with, even when
                // isvalidInteraction is set.
                if (isvalidInteraction && targetTile != coordToInteractFrom)
                {
                    AddSequence(new LazySequenceNode(delegate (SequentialSequence interactSeq)
                    {
                        ISequenceNode sequenceNode = interactable.OnInteraction(pieceId, targetTile, gameContext, randomSeed);
                        interactSeq.AddSequence(sequenceNode);
                    }));
                }
            }
        }
    }
}
