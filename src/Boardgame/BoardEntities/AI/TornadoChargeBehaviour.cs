/*
 * Plans a TornadoCharge for the acting piece. It takes the usable melee-attack ability and stops
 * unless that ability is TornadoCharge. It then queues a use-ability event whose two positions are
 * both the piece's own minimum grid tile, and sets the score to 3.
 */
using UnityEngine;

using Boardgame.SerializableEvents;
using Boardgame.Board.HeatMaps;
using Fidelity.Collections;
using Boardgame.Data;
using Boardgame.Board;

namespace Boardgame.BoardEntities.AI
{
    public class TornadoChargeBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            DataKeys.AbilityKey ability = TryGetUsableAbilityWithAttribute(boardQuery.piece, Boardgame.BoardEntities.Abilities.Ability.AbilityAttribute.MeleeAttack);
            if(ability == DataKeys.AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Could not find ability with attribute: ", Boardgame.BoardEntities.Abilities.Ability.AbilityAttribute.MeleeAttack);
                return;
            }

            // The single ability returned must be TornadoCharge; any other melee ability ends
            // planning without setting a score.
            if(ability != DataKeys.AbilityKey.TornadoCharge)
            {
                Logger.LogAbility("Expected TornadoCharge ability but found: ", ability);
                return;
            }

            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, ability, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));

            CurrentScore = 3f;
        }
    }
}
