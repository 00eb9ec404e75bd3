/*
 * Keeps a confused or bot piece close to the players, or to its associated piece when memory gives
 * one, and makes it defend them in melee. PlanNextAction builds a distance heat map from the
 * players or from that associated piece. It then uses ChooseAttackTarget to pick a target. If the
 * target is already in melee range, control is handed back to the other behaviours; otherwise the
 * piece walks toward it. When no target is picked or that approach fails, the piece moves toward a
 * portal shortcut or the closest player tile. If that move is invalid and there is an associated
 * piece, a teleport to that piece is queued. OwnerHeatMap caches its map in fields and rebuilds it
 * only when the owner moves or the board size changes.
 */
using System.Collections.Generic;
using Boardgame.BoardPiece;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using System;
using Boardgame.BoardEntities.Abilities;
using Object = UnityEngine.Object;

namespace Boardgame.BoardEntities.AI
{
    public class FollowPlayerMeleeBehaviour : Behaviour
    {
        /// <summary>
        /// Both limits are compared with heat values from the player heat map. A candidate target
        /// whose tile reads above maxProtectionDistance is ignored, and a chased piece above
        /// maxChaseDistance is dropped.
        /// </summary>
        private int maxProtectionDistance = 12;
        private int maxChaseDistance = 12;
        /// <summary>
        /// Returns this so setup code can chain the setters.
        /// </summary>
        public FollowPlayerMeleeBehaviour SetMaxProtectionDistance(int distance)
        {
            maxProtectionDistance = distance;
            return this;
        }

        public FollowPlayerMeleeBehaviour SetMaxChaseDistance(int distance)
        {
            maxChaseDistance = distance;
            return this;
        }

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            bool isConfused = boardQuery.piece.IsConfused();
            // A piece that is neither confused nor a bot leaves without a score.
            if (!isConfused && !boardQuery.piece.IsBot())
            {
                return;
            }

            Piece confusedOwner = null;
            // If pieceAI is null, confusedOwner stays null and the shared player heat map is used.
            boardQuery.piece.pieceAI?.memory.TryGetAssociatedPiece(pieceAndTurnController, out confusedOwner);
            HeatMap playerPositionsHeatMap = confusedOwner == null
                ? PlayerHeatMapCache.GetPlayerHeatmap(pieceAndTurnController, boardModel, boardQuery.piece.Team)
                : OwnerHeatMap(boardModel, confusedOwner);

            Piece attackTarget = ChooseAttackTarget(boardQuery, pieceAndTurnController, playerPositionsHeatMap, boardModel, confusedOwner);
            if (attackTarget != null)
            {
                boardQuery.OverrideAttackTarget(attackTarget);
                // When the target is already in melee range, the method returns without a score,
                // so the override is left for the other behaviours to act on.
                if (!boardQuery.FindAttackTarget().inMeleeAttackRange)
                {
                    Logger.LogPiece("Overriding attackpiece, but out of melee range, so moving towards it instead: ", attackTarget);
                    MoveResult g = MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, attackTarget.gridPos, boardQuery.piece.GetMoveRange(), boardModel, out _);
                    // A partial or successful approach ends planning with score 8. Any other
                    // result falls through to following the players.
                    if (g == MoveResult.Partial || g == MoveResult.Success)
                    {
                        Logger.Log($"FollowPlayerMeleeBehaviour was out of melee range so tried to get closer, but move result was {g}.");
                        CurrentScore = 8;
                        return;
                    }

                    Logger.Log($"FollowPlayerMeleeBehaviour was out of melee range so tried to get closer, but move result was {g}. Trying to move to players instead.");
                }
                else
                {
                    Logger.LogPiece("Overriding attackpiece and returning control to rest of behaviours: ", attackTarget);
                    return;
                }
            }

            // Minions clear their stay and chase targets when trying to follow the player, so that they are able to go back to their chase target/guard tile.
            if (boardQuery.piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion)
            {
                MinionHelper.ClearChaseAndStayTargets(boardQuery.piece);
            }

            // A portal shortcut is preferred. Heading to a portal passes false as the
            // onlyAdjacantToTarget argument, so the move aims onto the portal tile. Heading to a
            // player passes true, so the move stops next to that player.
            IntPoint2D target = boardQuery.FindPortalToShortcutThrough(playerPositionsHeatMap);
            bool cutRuleOnEndTile;

            if (target != IntPoint2D.Invalid)
            {
                cutRuleOnEndTile = false;
            }
            else if (confusedOwner != null && GetClosestPlayerTile(boardQuery, new List<Piece> { confusedOwner }, out target))
            {
                cutRuleOnEndTile = true;
            }
            else if (GetClosestPlayerTile(boardQuery, pieceAndTurnController.GetPlayerPieces(), out target))
            {
                cutRuleOnEndTile = true;
            }
            else
            {
                Logger.Log("Could not find closest player for some reason...");
                return;
            }

            TileRect targetRect = new TileRect(target);
            MoveResult moveResult = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, targetRect, boardQuery.piece.GetMoveRange(), out TileRect _, boardModel, cutRuleOnEndTile);

            if (moveResult == MoveResult.Invalid)
            {
                Logger.Log("Could not move towards player for some reason");
                if (confusedOwner != null)
                {
                    // The Teleportation event targets the owner's tile and is cast from the
                    // piece's own tile.
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, DataKeys.AbilityKey.Teleportation, confusedOwner.gridPos.min, boardQuery.piece.gridPos.min));
                }
            }

            // The score is 8 even when the move was invalid and no teleport was queued.
            CurrentScore = 8;
        }

        /// <summary>
        /// An existing chase is kept while the chased piece is in the turn queue and within
        /// maxChaseDistance. Otherwise the best-scoring auto-attackable priority target within
        /// maxProtectionDistance is returned, or null when none qualify.
        /// </summary>
        private Piece ChooseAttackTarget(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, HeatMap playerPositionsHeatMap, BoardModel bm, Piece owner = null)
        {
            // Each heat point near a player costs 100 and each health point costs 10. For example,
            // a piece at heat 2 with 5 health scores -250, and a piece at heat 1 with 10 health
            // scores -200, so the second one wins.
            int AttackScore(Piece piece)
            {
                int score = 0;
                TileRect tileRange = piece.gridPos;
                // Growing the rect by one tile in each direction makes the minimum heat cover the
                // target's neighbouring tiles too.
                tileRange.Grow(new IntPoint2D(1, 1));
                int closestPlayerToSurroundings = playerPositionsHeatMap.GetMinHeatValue(tileRange);
                score -= 100 * closestPlayerToSurroundings;
                score -= 10 * piece.GetHealth();

                // Prioritize attacking pieces with an energy charge if the minion is from the warlock boss
                if (boardQuery.piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion && piece.HasEffectState(DataKeys.EffectStateType.ExposeEnergy))
                {
                    // The +1000 bonus outweighs any realistic penalty gap, so for warlock minions
                    // an ExposeEnergy target wins.
                    score += 1000;
                }

                return score;
            }

            if (boardQuery.piece.pieceAI.memory.IsChasing && pieceAndTurnController.TryGetPiece(boardQuery.piece.pieceAI.memory.ChasingPiece, out Piece chasedTarget, PieceAndTurnController.SearchPiece.TurnQueue))
            {
                if (playerPositionsHeatMap.GetHeatValue(chasedTarget.gridPos.min) <= maxChaseDistance)
                {
                    Logger.LogPiece("Chasing piece: ", chasedTarget);
                    return chasedTarget;
                }
                Logger.LogPiece("Chased piece out of range, not attacking it: ", chasedTarget);
            }

            List<Piece> validTargets = boardQuery.GetPriorityAttackableTargets();
            Logger.LogInt("Number of visible valid targets found: ", validTargets.Count);

            Piece target = null;
            foreach (var piece in validTargets)
            {
                if (MinionHelper.MinionShouldAutoAttackPiece(piece) && playerPositionsHeatMap.GetHeatValue(piece.gridPos.min) <= maxProtectionDistance)
                {
                    // The first qualifying piece is kept. Later pieces replace it only with a
                    // strictly higher score, so ties keep list order.
                    if (target == null)
                    {
                        target = piece;
                    }
                    else if (AttackScore(piece) > AttackScore(target))
                    {
                        target = piece;
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// Starting at Invalid makes the first call always build the map.
        /// </summary>
        private IntPoint2D cachedOwnerPosition = IntPoint2D.Invalid;
        /// <summary>
        /// The 1x1 placeholder differs in size from any larger board, so the first real call
        /// replaces it with a full-size map.
        /// </summary>
        private HeatMap ownerHeatMap = new HeatMap(1, 1);

        /// <summary>
        /// Returns the same cached instance each time, and that instance is overwritten in place on
        /// the next rebuild.
        /// </summary>
        private HeatMap OwnerHeatMap(BoardModel boardModel, Piece owner)
        {
            bool updateNeeded = false;
            if (cachedOwnerPosition != owner.gridPos.min)
            {
                cachedOwnerPosition = owner.gridPos.min;
                updateNeeded = true;
            }
            if (boardModel.tileSet.Size != ownerHeatMap.Size)
            {
                updateNeeded = true;
                ownerHeatMap = boardModel.CreateHeatMap();
            }

            if (!updateNeeded)
            {
                return ownerHeatMap;
            }

            var heatMapFactory = boardModel.levelHeatMaps.HeatMapFactory;
            // The map holds a single hot spot at the owner and spreads over the whole tile set for
            // the owner's team.
            heatMapFactory.AttachTo(ownerHeatMap, HeatMapFactory.PieceLookupType.None);
            heatMapFactory.AddHotSpot(owner.gridPos);
            heatMapFactory.UpdateMoveMap(boardModel.tileSet, int.MaxValue, owner.Team);
            return ownerHeatMap;
        }
    }
}
