/*
 * Plans how a ranged attacker repositions so that it stands between its ranged ability's min and
 * max range from a chosen target. It first checks wakefulness, fog-of-war visibility, two effect
 * states, a usable RangedAttack ability and a random roll. It then picks the closest,
 * lowest-health visible priority target within vision range. A shared static heat map, built from
 * that target's move map plus hot spots on the target and all players, decides whether the piece
 * is already in range. If not, the piece scores its reachable tiles on a separate level heat map
 * and moves toward the best one, scoring KeepDistance only when the reached tile is in range;
 * every other path that sets a score sets -1.
 */
using UnityEngine;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class KeepDistanceBehaviour : Behaviour
    {
        const float chanceToShootBarrel = 0.67f;
        float score = 3f;

        private static HeatMapFactory factory;
        private static HeatMap targetHeatMap = new HeatMap(1, 1);

        /// <summary>
        /// Returns this so the override can be chained onto construction.
        /// </summary>
        public KeepDistanceBehaviour OverrideScore(float newScore)
        {
            score = newScore;
            return this;
        }

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
                return;
            
            // Only the piece's min tile is checked against fog of war, and darkness is ignored.
            if (!boardModel.IsVisibleInFogOfWarIgnoreDarkness(boardQuery.piece.gridPos.min))
            {
                Logger.Log("Abort, no players can see me");
                return;
            }

            // Pieces under DefeatNearbyEnemy or Berserk skip this plan entirely, as the two checks
            // below show.
            if (boardQuery.piece.HasEffectState(DataKeys.EffectStateType.DefeatNearbyEnemy))
                return;

            if (boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Berserk))
                return;

            DataKeys.AbilityKey abilityKey = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.RangedAttack);
            if (abilityKey == DataKeys.AbilityKey.Invalid)
            {
                Logger.Log("Found no abilities that matches AbilityAttribute: AbilityAttribute.RangedAttack");
                return;
            }

            // A failed roll for the chosen ability aborts before any targeting.
            if (!GetPassesRandomChance(abilityKey))
                return;

            Ability ability = AbilityFactory.GetAbility(abilityKey);
            int minRange = ability.minRange;
            int maxRange = ability.maxRange;

            Logger.LogAbility("Try use ability: ", abilityKey);

            Piece attackPiece = null;

            List<Piece> visiblePriorityAttackTargets = boardQuery.GetVisiblePriorityAttackTargets(-1);
            int visionRange = boardQuery.piece.GetVisionRange();
            // Iterating backwards keeps RemoveAt from shifting entries not yet visited; targets
            // beyond the piece's own vision range are dropped.
            for (int i = visiblePriorityAttackTargets.Count - 1; i >= 0; i--)
            {
                if (!boardQuery.IsWithinViewDistance(visiblePriorityAttackTargets[i].gridPos.min, visionRange))
                {
                    visiblePriorityAttackTargets.RemoveAt(i);
                }
            }

            if (attackPiece == null)
            {
                // Find the visible attackable target with lowest health
                attackPiece = boardQuery.GetClosestWithLowestHealth(visiblePriorityAttackTargets);
                Logger.LogPiece("Found best visible attack target: ", attackPiece);
            }

            // A null lookup result aborts without setting a score.
            if (attackPiece == null)
            {
                Logger.Log("Abort, cannot see any targets.");
                return;
            }

            TileSet tileSet = boardModel.tileSet;
            if (tileSet.SizeX != targetHeatMap.SizeX
                || tileSet.SizeY != targetHeatMap.SizeY)
            {
                targetHeatMap = boardModel.CreateHeatMap();
            }

            // The target's move map over its move range is written using the cached map, and the
            // result is kept as targetHeatMap before the factory attaches to it.
            targetHeatMap = boardModel.levelHeatMaps.GetPieceMoveMap(attackPiece, attackPiece.GetMoveRange(), targetHeatMap);

            factory = new HeatMapFactory(pieceAndTurnController, boardModel);
            factory.AttachTo(targetHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

            factory.AddHotSpot(attackPiece.gridPos);

            List<Piece> players = pieceAndTurnController.GetPlayerPieces();
            for (int i = 0; i < players.Count; i++)
            {
                factory.AddHotSpot(players[i].gridPos);
            }

            //Considering we can cast range from current position.
            factory.UpdateMoveMap(tileSet, maxRange, attackPiece.Team, false, false);

            // The range test uses the lowest value under the piece's whole footprint, not just its
            // min tile.
            bool standingInCorrectRange = IsInRange(targetHeatMap, boardQuery.piece.gridPos, minRange, maxRange);

            Logger.LogBool("Standing in correct range ", standingInCorrectRange);

            TileRect oldPos = boardQuery.piece.gridPos;

            // A piece already in range skips the move search and falls through to the end of the
            // method.
            if (!standingInCorrectRange)
            {
                List<Piece> playerPieces = pieceAndTurnController.GetPlayerPieces();
                BoardModel bm = boardModel;

                // This is a fresh heat map that uses the shared level factory.
                HeatMap heatMap = bm.CreateHeatMap();
                HeatMapFactory levelFactory = bm.levelHeatMaps.HeatMapFactory;

                levelFactory.AttachTo(heatMap, HeatMapFactory.PieceLookupType.AllPieces);
                for (int i = 0, n = playerPieces.Count; i < n; i++)
                {
                    levelFactory.AddHotSpot(playerPieces[i].gridPos);
                }
                // This map only scores candidate tiles; the range decision still uses
                // targetHeatMap.
                levelFactory.UpdateMoveMap(bm.tileSet, maxRange, attackPiece.Team, false, true);

                // Stays Invalid if no reachable tile scores above 0.
                IntPoint2D furthestPos = IntPoint2D.Invalid;

                bool endsUpOnTileEffect = false;
                int currentRound = pieceAndTurnController.CurrentRound;

                MoveSet moveSet = bm.tileSet.GetMoves(boardQuery.piece, boardQuery.piece.gridPos, boardQuery.piece.GetMoveRange(), pieceAndTurnController, boardModel);
                // Starting at 0 means only tiles with a positive total can be chosen, and ties
                // keep the earlier tile in ForEachMove order.
                int currentHighest = 0;
                moveSet.ForEachMove((IntPoint2D tile, ActionType action, int dist) =>
                {
                    int tileScore = heatMap.GetHeatValue(tile);
                    int distX = Mathf.Abs(tile.x - attackPiece.gridPos.min.x);
                    int distY = Mathf.Abs(tile.y - attackPiece.gridPos.min.y);
                    // Chebyshev distance from the target's min tile, so a diagonal step counts as
                    // one.
                    int distToTarget = Mathf.Max(distX, distY);

                    // Prefer tiles within attack range, the further away the better
                    if (distToTarget >= minRange && distToTarget <= maxRange)
                    {
                        // Example: with min 2, max 5 and distance 4, the tile gains 1 + (4-2) = 3;
                        // at distance 1 or 6 it gains nothing.
                        tileScore++;
                        tileScore += distToTarget - minRange;
                    }

                    // Tiles no player can see, and tiles with effect layers active this round,
                    // each lose 2.
                    if (!pieceAndTurnController.CanAnyPlayerSeeTile(tile))
                        tileScore -= 2;

                    if (bm.GetTileEffectState(tile).HasActiveLayers(currentRound))
                        tileScore -= 2;

                    if (tileScore > currentHighest)
                    {
                        endsUpOnTileEffect = bm.GetTileEffectState(tile).HasActiveLayers(currentRound);
                        furthestPos = tile;
                        currentHighest = tileScore;
                    }
                });

                // With no positive-scoring tile, the target's own min tile becomes the
                // destination.
                if (furthestPos == IntPoint2D.Invalid)
                {
                    furthestPos = attackPiece.gridPos.min;
                }

                TileRect furthestReachable = new TileRect(furthestPos);
                TileRect furthestMoveAble = furthestReachable;
                // The tile reached within the move range comes back in furthestMoveAble, and that
                // tile, not the destination, decides the score below.
                Behaviour.MoveResult moveResult = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, furthestReachable,
                    boardQuery.piece.GetMoveRange(), out furthestMoveAble, boardModel, false, false);

                Logger.Log("Needs to move towards target");
                if (moveResult == Behaviour.MoveResult.Invalid)
                {
                    Logger.Log("This is an invalid move");
                    // An invalid move and an in-range tile that cannot be reached both end with
                    // -1.
                    CurrentScore = -1f;
                    return;
                }

                if (IsInRange(targetHeatMap, furthestMoveAble, minRange, maxRange))
                {
                    Logger.Log("Standing in correct range ");
                    // Success scores BehaviourScores.KeepDistance and queues no events.
                    CurrentScore = BehaviourScores.KeepDistance;
                    return;
                }
                Logger.Log("Cannot move to a good spot, abort!");
                CurrentScore = -1f;
                return;
            }

            Logger.LogIntPoint("Attacking target on tile ", attackPiece.gridPos.min);
            int networkId = boardQuery.piece.networkID;
            // A piece that is already in range ends with -1 and queues no event.
            CurrentScore = -1f;
        }

        private bool IsInRange(HeatMap map, TileRect pos, int min, int max)
        {
            int minDist = map.GetMinHeatValue(pos);
            if (minDist < min)
                return false;
            if (minDist > max)
                return false;
            return true;
        }
    }
}
