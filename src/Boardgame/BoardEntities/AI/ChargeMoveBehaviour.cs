/*
 * Plans an awake piece's approach to BoardQuery's attack target. It uses the ChargeMove ability
 * when the piece can see the target and can reach a tile beside it within its move range.
 * Otherwise it falls back to a plain walk toward a tile beside the target.
 */
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class ChargeMoveBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                return;
            }

            //get closest priority attackable target
            var attackTarget = boardQuery.FindAttackTarget();
            if (!attackTarget.Valid)
            {
                return;
            }

            //Charge at priority target
            var thisPiece = boardQuery.piece;
            DataKeys.AbilityKey chargeMoveAbility = DataKeys.AbilityKey.ChargeMove;
            if (chargeMoveAbility == DataKeys.AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Found no abilities that matches AbilityAttribute: ", Ability.AbilityAttribute.MeleeAttack);
                return;
            }

            TileRect from = thisPiece.gridPos;
            TileRect temp = from;
            // GetPathTiles adds no events, so on success the plan is a single UseAbility aimed at
            // the target's min tile from the piece's own tile. No EndTurn is added here;
            // CreatePlan later appends an EndAction.
            if (GetPathTiles(out var pathTiles, boardQuery, from, attackTarget.piece.gridPos,
                    thisPiece.GetMoveRange(), true, boardModel) == MoveResult.Success
                && boardModel.CanSeeTile(thisPiece, from, attackTarget.piece.gridPos))
            {
                CurrentScore = BehaviourScores.ChargeMove;
                events.Add(SerializableEvent.CreateUseAbility(thisPiece.networkID, chargeMoveAbility,
                    attackTarget.piece.gridPos.min, temp.min));
                return;
            }

            var moveResult = MoveTowardsAdjacentTile(boardQuery, from, attackTarget.piece.gridPos, thisPiece.GetMoveRange(),
                boardModel, out TileRect _);
            // Invalid leaves no events and the score at -1. Partial and Success both keep the move
            // events and set the ChargeMove score, so the piece walks closer even when it cannot
            // arrive this round.
            if (moveResult != MoveResult.Success)
            {
                if (moveResult == MoveResult.Invalid)
                {
                    Logger.Log("Cannot move to adjacent tile");
                    return;
                }
                else if (moveResult == MoveResult.Partial)
                {
                    Logger.Log("Cannot reach my target this round");
                    CurrentScore = BehaviourScores.ChargeMove;
                    return;
                }
            }

            Logger.LogAbility("Using ability: ", chargeMoveAbility);
            
            CurrentScore = BehaviourScores.ChargeMove;
        }
    }
}
