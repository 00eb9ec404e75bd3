/*
 * Starts a player piece's interaction with an NPC, with every step deferred into a single sequence
 * node. When that node runs, it turns off the NPC interaction buttons. Unless movement is skipped,
 * it then queues the piece's drop sound, a snap to the interaction tile, a board-position update
 * and, where needed, a turn toward the target. Last it queues the controller call that opens the
 * interaction. Lookups and validity checks happen only when the sequence runs. An NPC that cannot
 * interact, or a piece with no owning player, makes the sequence throw at that point.
 */
using System;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionNPCStartInteraction : BoardgameAction
    {
        public BoardgameActionNPCStartInteraction(GameContext gameContext, int interactingPlayerPieceId,
            IntPoint2D targetTile, IntPoint2D coordToInteractFrom, bool skipMovement, int randomSeed)
        {
            // The piece and NPC lookups happen when this node runs, not when the action is built.
            // The nodes added from inside it are appended when it runs, in the order written, so
            // the interaction start comes after any movement nodes.
            AddSequence(new LambdaSequenceNode( () =>
            {
                gameContext.npcController.DisableNPCInteractionButtons();

                // With skipMovement the piece is assumed to be in place already, so only the NPC
                // lookup and the interaction start are queued.
                if (!skipMovement)
                {
                    BoardEntities.Piece tradingPiece =
                        gameContext.pieceAndTurnController.GetPiece(interactingPlayerPieceId,
                            PieceAndTurnController.SearchPiece.All);
                    GameObject pieceGo = tradingPiece.GameObject;

                    // The rectangle from GetMoveTo supplies the world center that the piece snaps
                    // to visually. The board position itself is updated afterwards by
                    // UpdatePiecePositionSequence.
                    TileRect moveToTile = tradingPiece.gridPos.GetMoveTo(coordToInteractFrom);

                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        MotherbrainAudio.OnPieceDropped(tradingPiece, randomSeed);
                    }));

                    AddSequence(SnapToWorldSequenceNode.Create(pieceGo, moveToTile.GetWorldCenter(gameContext.boardModel)));

                    AddSequence(new UpdatePiecePositionSequence(interactingPlayerPieceId, coordToInteractFrom, randomSeed, gameContext));
                    
                    // A piece interacting from the target tile itself needs no turn.
                    if (targetTile != coordToInteractFrom)
                    {
                        Vector3 targetWorldPos = gameContext.boardModel.GetLocalPosForTile(targetTile);
                        Vector3 fromWorldPos = gameContext.boardModel.GetLocalPosForTile(coordToInteractFrom);

                        // The tile offset is added to the piece's current world position to get
                        // the point to face. For example, if the target tile's local position lies
                        // one unit east of the interaction tile's, the point is one unit east of
                        // the piece.
                        Vector3 rot =
                            pieceGo.transform.position + targetWorldPos - fromWorldPos; 
                        AddSequence(
                            new RotatePieceTowardsPointSequence(pieceGo, rot,  Mathf.PI));
                    }    
                }
                
                
   
                // The NPC is looked up at targetTile, not at the tile the piece interacts from.
                NPC npc = gameContext.pieceAndTurnController.GetNPCAtPosition(targetTile);

                if (npc.CanInteract)
                {
                    // The piece id must resolve to its owning player. The resolved id is captured
                    // by the lambda below and handed to StartInteraction.
                    if (gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(interactingPlayerPieceId,
                        out PlayerId interactingPlayerId))
                    {
                        ISequenceNode startInteractionNode = new LambdaSequenceNode(() =>
                        {
                            gameContext.npcController.StartInteraction(interactingPlayerId,
                                interactingPlayerPieceId, npc, randomSeed);
                        });

                        if (startInteractionNode != null)
                        {
                            AddSequence(startInteractionNode);
                        }
                    }
                    else
                    {
                        throw new Exception($"Failed to get owner player id from piece with id {interactingPlayerPieceId} when attempt to start interaction with NPC!");
                    }
                }
                else
                {
                    throw new Exception($"Attempting to start interaction with NPC {npc} that is flagged as cannot interact!");
                }
            }));
        }
    }
}
