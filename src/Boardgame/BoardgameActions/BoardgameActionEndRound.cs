/*
 * Closes a round. It ticks status effects for pieces outside the normal turn order, clears
 * per-round damage, and runs Ralma's behaviour. It also queues the board's end-of-round update
 * together with the countdown of limited-duration pieces. The effect ticks, damage clearing and
 * Ralma step run immediately; the board update and countdown run when the sequence plays.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.NonVR;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionEndRound : BoardgameAction
    {
        private readonly GameContext gameContext;

        public BoardgameActionEndRound(GameContext gameContext, int randomSeed)
        {
            this.gameContext = gameContext;

            // Pieces not in the turn queue get both the start tick and the end tick here in one
            // go.
            foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.NonTurnQueue))
            {
                piece.effectSink.Tick(StatusEffectsConfig.TickWhen.StartTurn);
                piece.effectSink.Tick(StatusEffectsConfig.TickWhen.EndTurn);
            }

            // Pieces removed from the turn get the same pair of ticks.
            foreach (var piece in gameContext.pieceAndTurnController.PiecesRemovedFromTurn)
            {
                piece.effectSink.Tick(StatusEffectsConfig.TickWhen.StartTurn);
                piece.effectSink.Tick(StatusEffectsConfig.TickWhen.EndTurn);
            }

            foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                piece.ClearDamageDuringRound();
            }

            RalmaBehaviour.RunRalmaBehaviour(gameContext, gameContext.pieceAndTurnController, gameContext.boardModel, 
                gameContext.pieceSpawner, this, Rnd.Factory(randomSeed));

            AddSequence(new LambdaSequenceNode(() =>
            {
                // An exception here is logged rather than propagated out of the lambda; if the
                // board update throws, the duration countdown is skipped for this round.
                try
                {
                    gameContext.boardModel.OnEndRound();
                    DecrementPieceDurations();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }));
        }

        /// <summary>
        /// Counts the Duration stat down by one. For example, 3 becomes 2, which is under 3, so a
        /// piece with UseWhenKilled entries gets SelfDestruct with duration 2. The following rounds
        /// give 1 and then 0, and 0 sets Health to 0.
        /// </summary>
        private void DecrementPieceDurations()
        {
            foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                // Pieces without the stat read -1 and are skipped.
                var pieceDur = piece.GetStat(Stats.Type.Duration, -1);
                if (pieceDur > -1)
                {
                    pieceDur--;
                    if (pieceDur < 3)
                    {
                        // SelfDestruct is enabled only once; later rounds only update its
                        // duration.
                        if (piece.GetPieceConfig().UseWhenKilled.Length > 0 && !piece.HasEffectState(EffectStateType.SelfDestruct))
                        {
                            piece.EnableEffectState(EffectStateType.SelfDestruct, -1);
                        }
                        piece.effectSink.SetStatusEffectDuration(EffectStateType.SelfDestruct, pieceDur);
                    }
                    piece.SetStatAbsoluteValue(Stats.Type.Duration, pieceDur);
                    if (pieceDur <= 0)
                    {
                        piece.SetStatAbsoluteValue(Stats.Type.Health, 0);
                    }
                }
            }
        }
    }
}
