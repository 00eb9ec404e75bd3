/*
 * Ends a piece's turn. It may apply tile effects, and for corrupted players or bots it queues a
 * corrupted attack. It then queues the clearing of the local player's turn UI and the actual turn
 * end. If the piece is not in the turn queue, the turn ends right away and nothing is queued.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionEndTurn : BoardgameAction
    {
        readonly int pieceId;

        public BoardgameActionEndTurn(GameContext gameContext, int pieceId, int randomSeed)
        {
            // This is read at construction, before any queued step runs, so the lambda below uses
            // the turn owner from that moment.
            var wasMyTurn = gameContext.pieceAndTurnController.IsMyTurn();
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.TurnQueue))
            {
                gameContext.pieceAndTurnController.TryEndTurn(pieceId);
                return;
            }

            this.pieceId = pieceId;

            // Tile effects apply when action points remain, or in PVP when none have been applied
            // yet this turn.
            if (piece.GetStat(Stats.Type.ActionPoints) > 0 ||
                 (GameHub.GetISPVP && piece.GetStat(Stats.Type.TileEffectsAppliedCounter) <= 0))
            {
                AddSequence(new ApplyTileEffects(piece, piece.gridPos.min, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController));
            }

            if (piece.IsPlayer() || piece.IsBot())
            {
                // The nested action is built here, so its target and path are chosen before the
                // tile effects above play.
                if (piece.HasCorruptionAP() && !piece.IsDowned())
                    AddSequence(new BoardgameActionCorruptedPlayerAction(gameContext, piece.networkID, randomSeed));
            }
            
            AddSequence(new LambdaSequenceNode(() =>
            {
                if (wasMyTurn)
                {
                    gameContext.npcController.DisableNPCInteractionButtons();
                    TileHighlightController.PlayerPieceTurnHighlight.Clear();
                    TileHighlightController.NPCInteractRangeHighLight.Clear();
                    TileHighlightController.ElvenKingShockwaveHighLight.Clear();

                    MotherbrainAudio.OnYourTurnEnd(piece, randomSeed);
                    MotherTracker.TrackEndOfTurn(piece);
                }
                // Queued last, so the turn ends only after every earlier step in this sequence.
                gameContext.pieceAndTurnController.TryEndTurn(this.pieceId);
            }));
        }
    }
}
