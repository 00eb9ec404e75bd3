using Boardgame.BoardPiece;
using Boardgame.Data;
using System.Collections.Generic;
using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class GuardTileBehaviour : Behaviour
    {
        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // A piece without a pieceAI has no stay tile to guard.
            if (boardQuery.piece.pieceAI == null)
            {
                return;
            }

            if (boardQuery.piece.pieceAI?.memory.HasValidPatrolTargetTile == false)
            {
                MinionHelper.ClearStayTile(boardQuery.piece); // We can't actually get to the stay tile, give up.
                return;
            }

            // Move to stay tile
            if (boardQuery.piece.gridPos.min != boardQuery.piece.pieceAI.memory.PatrolTargetTile)
            {
                MoveResult result = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, new TileRect(boardQuery.piece.pieceAI.memory.PatrolTargetTile), boardQuery.piece.GetMoveRange(), out TileRect _, boardModel, onlyAdjacantToTarget: false);
                if (result == MoveResult.Invalid)
                {
                    MinionHelper.ClearChaseAndStayTargets(boardQuery.piece);
                    return; // No more moving
                }

                // A piece still travelling does not attack this turn.
                if (result == MoveResult.Partial)
                {
                    CurrentScore = 1;
                    return; // Keep moving
                }
            }

            // Check if priority target is adjacent to us
            List<Piece> priorityAttackTargets = boardQuery.GetVisiblePriorityAttackTargets(-1);
            Piece adjacentTarget = null;

            foreach (var priorityTarget in priorityAttackTargets)
            {
                if (boardQuery.piece.gridPos.IsAdjacent(priorityTarget.gridPos) && MinionHelper.MinionShouldAutoAttackPiece(priorityTarget)) // Find the adjacent target with lowest health
                {
                    if (adjacentTarget == null)
                    {
                        adjacentTarget = priorityTarget;
                    }
                    else if (priorityTarget.GetHealth() < adjacentTarget.GetHealth())
                    {
                        adjacentTarget = priorityTarget;
                    }
                }
            }

            // No adjacent target. No need to attack. Just guard the tile.
            if (adjacentTarget == null)
            {
                // The score is still set so that guarding in place wins over other low-priority
                // behaviours.
                CurrentScore = 1;
                return;
            }

            // Get melee attack ability
            DataKeys.AbilityKey meleeAttackAbility = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.MeleeAttack);
            if (meleeAttackAbility == DataKeys.AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Found no abilities that matches AbilityAttribute: ", Ability.AbilityAttribute.MeleeAttack);
                return;
            }

            // Attack the target
            events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, meleeAttackAbility, adjacentTarget.gridPos.min, boardQuery.piece.gridPos.min));
            CurrentScore = 1;
        }
    }
}
