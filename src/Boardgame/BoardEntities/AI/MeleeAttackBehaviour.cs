/*
 * Plans a melee attack for a piece. It finds a target in melee range and a usable melee ability,
 * then moves next to the target if the two are not adjacent. Next it queues the attack from the
 * tile where the piece ends up, and may then retreat from that tile. The retreat strategy is set
 * beforehand through the chainable setter and defaults to no retreat.
 */
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class MeleeAttackBehaviour : Behaviour
    {
        public enum RetreatStrategy
        {
            None,
            RandomTile,
            ToOwner,
        }
        
        /// <summary>
        /// Read only after the attack event is queued; None skips the retreat step.
        /// </summary>
        private RetreatStrategy retreatStrategy = RetreatStrategy.None;

        /// <summary>
        /// Returns the same instance so the call can be chained where the behaviour is built.
        /// </summary>
        public MeleeAttackBehaviour SetRetreatAfterAttackStrategy(RetreatStrategy strategy)
        {
            retreatStrategy = strategy;
            return this;
        }

        /// <summary>
        /// Without a valid target in melee range, or without a usable melee ability, the method
        /// returns without setting a score.
        /// </summary>
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            var target = boardQuery.FindAttackTarget();
            if (!target.Valid || !target.inMeleeAttackRange)
            {
                Logger.Log("No targets in range");
                return;
            }

            var piece = boardQuery.piece;
            var ability = TryGetUsableAbilityWithAttribute(piece, Ability.AbilityAttribute.MeleeAttack);
            if (ability == DataKeys.AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Found no abilities that matches AbilityAttribute: ", Ability.AbilityAttribute.MeleeAttack);
                return;
            }
            
            // Move towards target
            var ourPos = piece.gridPos;
            // Starts as the current tile, so an adjacent piece attacks without moving; a
            // successful move replaces it with the tile next to the target.
            TileRect? newMovePos = ourPos;
            if (!ourPos.IsAdjacent(in target.piece.gridPos))
            {
                var result = MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, target.piece.gridPos,
                    boardQuery.piece.GetMoveRange(), boardModel, out TileRect currentTargetMovePos);
                switch (result)
                {
                    case MoveResult.Invalid:
                        Logger.Log("Cannot move to adjacent tile");
                        return;
                    // A partial move sets the melee score but queues no attack; the piece only
                    // closes distance this turn.
                    case MoveResult.Partial:
                        Logger.Log("Cannot reach my target this round");
                        CurrentScore = BehaviourScores.MeleeAttack;
                        return;
                    case MoveResult.Success:
                        newMovePos = currentTargetMovePos;
                        break;
                    default:
                        return;
                }
            }
            
            // Attack target
            Logger.LogAbility("Using ability: ", ability);
            // The attack event carries the tile the attack is made from, which is the new position
            // when the piece moved.
            events.Add(SerializableEvent.CreateUseAbility(piece.networkID, ability, target.piece.gridPos.min, newMovePos.Value.min));

            //RetreatAfterAttack
            var retreatPoint = IntPoint2D.Invalid;
            bool foundRetreatPoint = false;
            switch (retreatStrategy)
            {
                case RetreatStrategy.RandomTile:
                    foundRetreatPoint = boardQuery.FindFleeFromPiecesTile(piece.GetMoveRange(), piece.Team, out retreatPoint, pieceAndTurnController.GetPlayerPieces());
                    break;
                case RetreatStrategy.ToOwner:
                    // Retreating to the owner happens only when no patrol target tile is saved; if
                    // one is saved, no retreat point is found and a message is logged.
                    if (!boardQuery.piece.pieceAI.memory.HasValidPatrolTargetTile)
                    {
                        
                        if (boardQuery.piece.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out Piece owner) && owner != null)
                        {
                            retreatPoint = owner.gridPos.min;
                            foundRetreatPoint = true;
                        }
                    }
                    break;
            }
            if (retreatStrategy != RetreatStrategy.None)
            {
                if (foundRetreatPoint)
                {
                    Logger.LogIntPoint("AttackAndRetreat to tile ", retreatPoint);
                    // The retreat path starts from the attack tile, not from the piece's position
                    // at the start of the turn.
                    MoveTowardsTile(boardQuery, newMovePos.Value, new TileRect(retreatPoint), piece.GetMoveRange(), out TileRect _, boardModel);
                }
                else
                {
                    Logger.Log("AttackAndRetreat, but nowhere to run to");
                }
            }
            
            TryEndTurnAfterAttack(boardQuery.piece);
            
            // Modify action plan score
            CurrentScore = BehaviourScores.MeleeAttack;
        }
    }
}
