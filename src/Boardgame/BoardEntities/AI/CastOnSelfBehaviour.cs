/*
 * Lets an awake piece cast a usable spell ability on its own tile and end its turn. The ability is
 * picked at random among usable SpellAbility keys and must pass its configured probability roll.
 */
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class CastOnSelfBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                return;
            }

            DataKeys.AbilityKey selfCastAbility = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.SpellAbility);
            if(selfCastAbility == DataKeys.AbilityKey.Invalid)
                return;
            if (!GetPassesRandomChance(selfCastAbility))
            {
                return;
            }
            Logger.LogAbility("Try use ability: ", selfCastAbility);

            // Target and origin are both the piece's min tile. Score 1 is set only once the events
            // are in place.
            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, selfCastAbility, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
            events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));

            CurrentScore = 1;
        }
    }
}
