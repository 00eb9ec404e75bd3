/*
 * Plays a panic reaction for a list of pieces facing one source piece, then runs them to the tiles
 * in moves. The constructor only queues sequences. First come per-piece turn and wobble steps that
 * also set the Panic effect state. A 0.7s wait follows if any piece survived. Then one
 * ParallelSequence holds every move so the pieces run at the same time, followed by per-piece
 * position updates and a final 0.2s wait. An exception while building one piece's steps is logged
 * and only that piece is affected.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using UnityEngine;
using Utils;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionStartPanicOnPieces : BoardgameAction
    {
        public BoardgameActionStartPanicOnPieces(
            GameContext gameContext,
            int attackerPieceId,
            List<int> panicedPieceIds,
            List<IntPoint2D> moves,
            int randomSeed)
        {
            // Built from randomSeed and handed to every move sequence created below.
            IRnd random = Rnd.Factory(randomSeed);

            List<Piece> panicedPieces = new List<Piece>();
            List<GameObject> panicedPieceObjects = new List<GameObject>();
            List<LTDescr> tweens = new List<LTDescr>();
            List<int> panicedMoveIndices = new List<int>();


            // aquire pieces first
            var attackerPiece = gameContext.pieceAndTurnController.GetPiece(attackerPieceId, PieceAndTurnController.SearchPiece.All);
            var attackerPiecePosTile = attackerPiece.gridPos;
            var attackerPieceGO = attackerPiece.GameObject;

            for (int i = 0; i < panicedPieceIds.Count; i++)
            {
                var toPanicPiece = gameContext.pieceAndTurnController.GetPiece(panicedPieceIds[i], PieceAndTurnController.SearchPiece.All);

                // Dead pieces are dropped here, so later loops see only living ones.
                // panicedMoveIndices keeps each kept piece's position in panicedPieceIds so moves
                // stays aligned: ids [5,7,9] with 7 dead give indices [0,2], so piece 9 uses
                // moves[2].
                if (toPanicPiece.IsDead()) continue;

                var toPanicPieceGameObject = toPanicPiece.GameObject;

                panicedPieces.Add(toPanicPiece);
                panicedMoveIndices.Add(i);
                panicedPieceObjects.Add(toPanicPieceGameObject);

                try
                {
                    // A piece that cannot act this turn still wobbles and gets Panic but is not
                    // turned toward the source tile.
                    if (!toPanicPiece.CannotDoActionsThisTurn())
                    {
                        AddSequence(new RotatePieceTowardsPointSequence(gameContext, toPanicPieceGameObject, attackerPiecePosTile.min, 6f));
                    }
                    // The lambda runs when the sequence reaches it, not while the constructor
                    // runs.
                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        toPanicPiece.AnimateWobble();
                        toPanicPiece.EnableEffectState(DataKeys.EffectStateType.Panic);
                    }));
                }
                catch (System.Exception e)
                {
                    Prototyping.RG.LogError("Exception happened when trying to panic-wobble piece " + toPanicPiece + "\n" + e);
                }

            }

            // now we should know how many pieces are panicked (ones that are dead have been filtered out)
            int numPieces = panicedPieces.Count;

            // wait for the wobble to play
            if (numPieces > 0)
            {
                AddSequence(new WaitSequenceNode(0.7f));
            }

            var parallelMovesSequence = new ParallelSequence();
            AddSequence(parallelMovesSequence);



            for (int i = 0; i < numPieces; i++)
            {
                Piece panicedPiece = panicedPieces[i];
                // Pieces that cannot act this turn wobble above but are never moved.
                if (panicedPiece.CannotDoActionsThisTurn())
                    continue;

                // moves is indexed like panicedPieceIds, so use the piece's original index there.
                IntPoint2D movePos = moves[panicedMoveIndices[i]];
                // An invalid entry in moves leaves that piece where it stands.
                if (!movePos.IsValid)
                    continue;

                try
                {
                    var moveSequence = LegacyMovePieceSequenceNode.Create(gameContext, random, panicedPiece, new TileRect(movePos), false, 4f);
                    // rotate towards the tile they're moving to
                    parallelMovesSequence.AddSequence(new RotatePieceTowardsPointSequence(gameContext, panicedPiece, movePos, Mathf.PI));
                    parallelMovesSequence.AddSequence(moveSequence);

                    // this just syncs the position of the pieces, it doesn't run on other clients
                    AddSequence(new UpdatePiecePositionSequence(panicedPiece.networkID, movePos, randomSeed, gameContext));
                }
                catch (System.Exception e)
                {
                    Prototyping.RG.LogError("Exception happened when trying to panic-run with piece " + panicedPiece + " towards tile " + movePos + "\n" + e);
                }
            }

            AddSequence(new WaitSequenceNode(0.2f));
        }

    }
}
