/*
 * Makes a piece step out of tiles that the Elven King boss or its hand pieces are about to hit. It
 * finds the boss piece with id BossTown. It gathers danger tiles from a shockwave due next turn
 * and from each hand that is in a smash or charge state. Only if the piece's own min tile is among
 * them does it ask BoardQuery for a flee tile outside those tiles. A found tile becomes move
 * events plus a patrol target for the next round, and the score is set. Otherwise no events are
 * added and the score stays at -1.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    public class AvoidElvenKingAttacksBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // The first boss whose board piece id is BossTown is taken. With no such boss the
            // behaviour plans nothing, even if hand pieces are on the board.
            Piece[] bosses = pieceAndTurnController.GetPieceByType(DataKeys.PieceType.Boss);
            Piece elvenKing = null;
            foreach (var boss in bosses)
            {
                if(boss.boardPieceId == DataKeys.BoardPieceId.BossTown)
                {
                    elvenKing = boss;
                    break;
                }
            }

            if(elvenKing == null)
                return;
            
            // May hold duplicates where areas overlap. It is only used for membership checks and
            // as the set of tiles to avoid when fleeing.
            List<IntPoint2D> dangerousTiles = new List<IntPoint2D>();
            // Only when the charge has exactly one turn left, so the piece reacts on the turn just
            // before the shockwave and not earlier.
            if (elvenKing.HasEffectState(DataKeys.EffectStateType.KingShockwaveCharge) && elvenKing.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.KingShockwaveCharge) == 1)
            {
                Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.BossShockwave);
                IntPoint2D king = elvenKing.gridPos.min;
                List<Ability.TeamMode> validTargets = new List<Ability.TeamMode>
                {
                    Ability.TeamMode.MyTeam,
                    Ability.TeamMode.OpponentTeam,
                    Ability.TeamMode.Teamless,
                };
                // The circle uses the BossShockwave range and target filters with all three team
                // modes, centred on the king's min tile. Every tile the area reports counts as
                // danger, whoever stands there.
                AreaOfEffect areaOfEffect = new AreaOfEffect(AreaOfEffect.Shape.Circle,
                    ability.validEffectTargets, ability.invalidEffectTargets,
                    ability.areaOfEffectRange, validTargets, 0);
                areaOfEffect.CreateAreaOfEffect(king, new TileRect(king), pieceAndTurnController, boardModel, elvenKing.Team, null).ForEach(
                    delegate(IntPoint2D tile, ActionType action, int dist)
                {
                    dangerousTiles.Add(tile);
                });
            }

            Piece[] mikrael = pieceAndTurnController.GetPieceByType(DataKeys.PieceType.MadElvenKingHand);
            foreach (Piece piece in mikrael)
            {
                IntPoint2D handPos = piece.gridPos.min;
                if (piece.HasEffectState(DataKeys.EffectStateType.BossHandSmashState))
                {
                    // Smash covers the 3x3 block around the hand's min tile, skipping tiles that
                    // do not exist, so a hand in a board corner yields 4 tiles.
                    for (int x = handPos.x - 1; x <= handPos.x + 1; x++)
                    {
                        for (int y = handPos.y - 1; y <= handPos.y + 1; y++)
                        {
                            if (boardModel.TileExist(x, y))
                            {
                                dangerousTiles.Add(new IntPoint2D(x, y));
                            }
                        }
                    }
                }
                else if(piece.HasEffectState(DataKeys.EffectStateType.BossHandChargeState))
                {
                    IntPoint2D dimension = boardModel.GetGridDimension();
                    // A patrol target on the hand's own row means a horizontal charge. Otherwise,
                    // including when the hand has no pieceAI, a vertical charge is assumed.
                    // Example: a hand at (4,2) heading to y 2 on a 10 by 8 board marks rows 1 to
                    // 3, which is 30 tiles.
                    if (piece.pieceAI?.memory.PatrolTargetTile.y == piece.gridPos.min.y)
                    {
                        for (int y = piece.gridPos.min.y - 1; y <= piece.gridPos.min.y + 1; y++)
                        {
                            if (y >= 0 && y < dimension.y)
                            {
                                for (int x = 0; x < dimension.x; x++)
                                {
                                    dangerousTiles.Add(new IntPoint2D(x, y));
                                }
                            }
                        }
                    }
                    else 
                    {
                        // A vertical charge marks the three full columns around the hand, clipped
                        // to the grid width.
                        for (int x = piece.gridPos.min.x - 1; x <= piece.gridPos.min.x + 1; x++)
                        {
                            if (x >= 0 && x < dimension.x)
                            {
                                for (int y = 0; y < dimension.y; y++)
                                {
                                    dangerousTiles.Add(new IntPoint2D(x, y));
                                }
                            }
                        }
                    }
                    
                }
            }
            
            Piece boardPiece = boardQuery.piece;
            if (dangerousTiles.Contains(boardPiece.gridPos.min))
            {
                // The king and every hand are passed as pieces to ignore, while dangerousTiles is
                // passed as the tiles to avoid.
                List<Piece> ignorePieces = new List<Piece>(mikrael);
                ignorePieces.Add(elvenKing);
                int walkDistance = boardPiece.GetMoveRange();
                bool fleeSuccess = boardQuery.FindFleeFromPiecesTile(walkDistance, boardQuery.piece.Team, out IntPoint2D fleeTilePosition, ignorePieces, dangerousTiles);
                Logger.LogIntPoint("Feeling to ", fleeTilePosition);
                // On failure no events or score are set, so the piece falls back to other
                // behaviours.
                if (!fleeSuccess)
                {
                    Logger.Log("Could not find valid tile to flee to from Elven King attacks, resorting to other behaviours.");
                    return;
                }
                    
                MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, boardPiece.gridPos.GetMoveTo(fleeTilePosition),
                    boardPiece.GetMoveRange(),  out TileRect _, boardModel);
                // Stores the flee tile as the patrol target, tagged with the next round number.
                boardPiece.pieceAI?.memory.SetPatrolTargetTile(fleeTilePosition, pieceAndTurnController.CurrentRound+1);
                CurrentScore = BehaviourScores.AvoidElvenKingAttacks;
            }
        }
    }
}
