/*
 * Lets an awake piece use a CastSpellOnAllies ability on one of BoardQuery's priority attackable
 * targets for its team, then end its turn with score 4.
 */
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class CastOnTeamBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                return;
            }
            
            DataKeys.AbilityKey castOnAllies = TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.CastSpellOnAllies);
            if (castOnAllies == DataKeys.AbilityKey.Invalid)
                return;
            // The chance roll happens before any target search, so it is drawn even when no target
            // is found.
            if (!GetPassesRandomChance(castOnAllies))
            {
                return;
            }
            Logger.LogAbility("Try use ability: ", castOnAllies);

            var visiblePlayerPieces = boardQuery.GetPriorityAttackableTargets(boardQuery.piece.Team);
            
            // Iterating backwards keeps RemoveAt from shifting entries not yet visited. Pieces
            // immune to damage are dropped.
            for (var i = visiblePlayerPieces.Count - 1; i >= 0; i--)
            {
                if (visiblePlayerPieces[i].IsImmuneToDamage())
                {
                    visiblePlayerPieces.RemoveAt(i);
                }
            }

            // For TeleportEnemy the ordering in GetStrongest is inverted. An empty list yields
            // null and the behaviour aborts.
            bool invertDirection = castOnAllies == DataKeys.AbilityKey.TeleportEnemy;
            Piece bestTarget = boardQuery.GetStrongest(visiblePlayerPieces,invertDirection);
            if (bestTarget == null)
            {
                Logger.Log("Abort, cannot see any targets.");
                return;
            }
            Logger.LogPiece("Found best visible attack target: ", bestTarget);

            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId, castOnAllies, bestTarget.gridPos.min, boardQuery.piece.gridPos.min));
            events.Add(SerializableEvent.CreateEndTurn(boardQuery.PieceId));

            CurrentScore = 4;
        }
    }
}
