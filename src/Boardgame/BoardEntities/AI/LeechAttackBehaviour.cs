/*
 * Plans a melee leech attack for a wounded piece. It requires the piece to be below maximum
 * health, LeechMelee to be usable, fog-of-war visibility ignoring darkness and a passed random
 * roll. It then needs a valid attack target and a successful move to a tile adjacent to it. On
 * success it queues a use-ability event cast from that tile, then an end-turn event, and scores
 * BehaviourScores.LeechAttack.
 */
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class LeechAttackBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {

            Piece piece = boardQuery.piece;
            // This is max health; a piece exactly at it aborts, so only damaged pieces leech.
            int heal_amount = piece.GetStatMax(Stats.Type.Health);

            if (piece.GetHealth() == heal_amount)
            {
                Logger.Log("Already at max health");
                return;
            }

            if (!CanUseAbility(piece, DataKeys.AbilityKey.LeechMelee))
                return;

            if (!boardQuery.IsVisibleInFowIgnoreDarkness())
            {
                Logger.Log("Abort, no players can see me");
                return;
            }

            if (!GetPassesRandomChance(DataKeys.AbilityKey.LeechMelee))
                return;

            AttackTarget target = boardQuery.FindAttackTarget();
            if (!target.Valid)
            {
                Logger.Log("No targets in range");
                return;
            }

            TileRect furthestMoveAble;
            Behaviour.MoveResult moveResult = MoveTowardsAdjacentTile(boardQuery, piece.gridPos, target.piece.gridPos,
                piece.GetMoveRange(), boardModel, out furthestMoveAble);
            // Any result other than Success, including a partial move, aborts without queuing
            // events.
            if (moveResult != Behaviour.MoveResult.Success)
            {
                Logger.Log("Cannot reach my target this round");
                return;
            }

            int networkId = boardQuery.piece.networkID;
            // Cast from furthestMoveAble.min, the adjacent tile reached, and aimed at the target's
            // min tile.
            SerializableEventUseAbility eventUt = SerializableEvent.CreateUseAbility(networkId,
                DataKeys.AbilityKey.LeechMelee, target.piece.gridPos.min, furthestMoveAble.min);
            events.Add(eventUt);
            SerializableEvent end_turn = SerializableEvent.CreateEndTurn(networkId);
            events.Add(end_turn);
            CurrentScore = BehaviourScores.LeechAttack;
        }
    }
}
