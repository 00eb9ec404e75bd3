/*
 * Ranged counterpart of the melee follow logic. A confused or bot piece without a valid patrol
 * target stays near the players, or near its associated piece, and picks targets to defend them. A
 * target is picked only when the piece's own tile is within maxProtectionDistance on the heat map.
 * Once a target is picked, control always goes back to the other behaviours without any movement.
 * Otherwise the piece moves toward a portal shortcut or the closest player tile, with a teleport
 * to the associated piece if that move is invalid. OwnerHeatMap caches the owner's distance map in
 * fields between calls.
 */
using Boardgame.BoardPiece;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class FollowPlayerRangedBehaviour : Behaviour
    {
        /// <summary>
        /// Measured as the heat value at this piece's own tile, not at the target's tile. With the
        /// default 3, a piece standing on heat 4 picks no target and just follows.
        /// </summary>
        private int maxProtectionDistance = 3;

        public FollowPlayerRangedBehaviour SetMaxProtectionDistance(int distance)
        {
            maxProtectionDistance = distance;
            return this;
        }

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            Piece piece = boardQuery.piece;
            if (!piece.IsConfused() && !piece.IsBot())
            {
                return;
            }

            // A null pieceAI makes this check false, so following continues.
            if (piece.pieceAI?.memory.HasValidPatrolTargetTile ?? false)
            {
                return; // Don't follow if we have a patrol target
            }

            Piece confusedOwner = null;
            piece.pieceAI?.memory.TryGetAssociatedPiece(pieceAndTurnController, out confusedOwner);
            HeatMap playerPositionsHeatMap = confusedOwner == null
                ? PlayerHeatMapCache.GetPlayerHeatmap(pieceAndTurnController, boardModel, piece.Team)
                : OwnerHeatMap(boardModel, confusedOwner);

            Piece attackTarget = null;
            if (playerPositionsHeatMap.GetHeatValue(piece.gridPos.min) <= maxProtectionDistance)
            {
                attackTarget = ChooseAttackTarget(boardQuery, playerPositionsHeatMap);
            }

            if (attackTarget != null)
            {
                // No range check is made here. The override is handed on whether or not the target
                // can be hit from the current tile.
                boardQuery.OverrideAttackTarget(attackTarget);
                Logger.LogPiece("Overriding attackpiece and returning control to rest of behaviours: ", attackTarget);
                return;
            }

            IntPoint2D target = boardQuery.FindPortalToShortcutThrough(playerPositionsHeatMap);
            bool cutRuleOnEndTile;

            // onlyAdjacantToTarget is false for a portal, so the move aims onto it, and true for a
            // player tile, so the move stops beside it.
            if (target != IntPoint2D.Invalid)
            {
                cutRuleOnEndTile = false;
            }
            else if (confusedOwner != null && GetClosestPlayerTile(boardQuery, new System.Collections.Generic.List<Piece> { confusedOwner }, out target))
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
            MoveResult moveResult = MoveTowardsTile(boardQuery, piece.gridPos, targetRect, piece.GetMoveRange(), out TileRect _, boardModel, cutRuleOnEndTile);

            if (moveResult == MoveResult.Invalid)
            {
                Logger.Log("Could not move towards player for some reason");
                if (confusedOwner != null)
                {
                    events.Add(SerializableEvent.CreateUseAbility(piece.networkID, DataKeys.AbilityKey.Teleportation, confusedOwner.gridPos.min, piece.gridPos.min));
                }
            }

            // The score is 8 even when the move was invalid.
            CurrentScore = 8;
        }

        private IntPoint2D cachedOwnerPosition = IntPoint2D.Invalid;
        private HeatMap ownerHeatMap = new HeatMap(1, 1);
        /// <summary>
        /// Rebuilt only when the owner's tile or the board size differs from the cached values. The
        /// Invalid start and the 1x1 placeholder force a build on first use.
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
            heatMapFactory.AttachTo(ownerHeatMap, HeatMapFactory.PieceLookupType.None);
            heatMapFactory.AddHotSpot(owner.gridPos);
            heatMapFactory.UpdateMoveMap(boardModel.tileSet, int.MaxValue, owner.Team);
            return ownerHeatMap;
        }

        /// <summary>
        /// No distance limit or chase memory applies here. Every priority target that minions
        /// should auto-attack competes on AttackScore.
        /// </summary>
        private Piece ChooseAttackTarget(Board.BoardQuery boardQuery, HeatMap playerPositionsHeatMap)
        {
            int AttackScore(Piece piece)
            {
                int score = 0;
                TileRect tileRange = piece.gridPos;
                tileRange.Grow(new IntPoint2D(1, 1));
                int closestPlayerToSurroundings = playerPositionsHeatMap.GetMinHeatValue(tileRange);
                // Each heat point near a player costs 100 and each health point costs 10, so
                // closeness to a player outweighs health. Ties keep the earlier piece.
                score -= 100 * closestPlayerToSurroundings;
                score -= 10 * piece.GetHealth();
                return score;
            }

            System.Collections.Generic.List<Piece> validTargets = boardQuery.GetPriorityAttackableTargets();
            Logger.LogInt("Number of visible valid targets found: ", validTargets.Count);

            Piece target = null;
            foreach (Piece piece in validTargets)
            {
                if (MinionHelper.MinionShouldAutoAttackPiece(piece))
                {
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
    }
}
