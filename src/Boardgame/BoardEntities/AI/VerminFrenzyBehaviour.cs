using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// Calls a rat frenzy on the closest, lowest-health visible enemy, then ends the turn.
    /// </summary>
    public class VerminFrenzyBehaviour : Behaviour
    {
        // If there's fewer rats than this on the team, the effect of the ability won't work anyway
        public const int MinNumberOfRatsToTriggerFrenzyEffect = 3;

        /// <summary>
        /// See also AbilityVerminFrenzy.ValidReceiverForVerminFrenzyStatus
        /// </summary>
        public static bool ValidReceiverForVerminFrenzyStatus(Piece piece, Piece attacker, BoardModel boardModel)
        {
            // A rat that is visible, can be seen by the caster, and is not the caster or an
            // immovable rat counts as a frenzy receiver.
            if (attacker == piece) return false;
            if (!piece.HasPieceType(DataKeys.PieceType.Rat)) return false;
            if (piece.HasPieceType(DataKeys.PieceType.Immovable)) return false; // for Horrendous Rat
            if (!boardModel.IsVisibleInFogOfWar(piece.gridPos.min)) return false;
            if (boardModel.CanSeeTile(attacker, attacker.gridPos.min, piece.gridPos.min)) return true;
            return false;
        }

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            if (!CanUseAbility(boardQuery.piece, DataKeys.AbilityKey.VerminFrenzy)) return;
            if (!GetPassesRandomChance(DataKeys.AbilityKey.VerminFrenzy)) return;

            // Determine if any piece is already the target of Vermin Frenzy. Currently - only one at a time.
            bool foundVerminFrenzyTarget = false;
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.TurnQueue))
            {
                if (piece.HasEffectState(DataKeys.EffectStateType.FrenzyTarget))
                {
                    foundVerminFrenzyTarget = true;
                    break;
                }
            }

            // Only one frenzy target may exist at a time across the turn queue.
            if (foundVerminFrenzyTarget) return;

            var ratFrenzyAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.VerminFrenzy);
            var possibleTargets = boardQuery.GetVisiblePriorityAttackTargets(TeamData.GetOtherTeam(boardQuery.piece.Team), ratFrenzyAbility.maxRange);
            if (possibleTargets.Count == 0) return;

            var numRatsOnTeam = pieceAndTurnController.GetPieces(
                (piece) => ValidReceiverForVerminFrenzyStatus(piece, boardQuery.piece, boardModel)).Length;
            // With exactly 3 valid receivers this still returns, so at least 4 are needed even
            // though the constant is 3.
            if (numRatsOnTeam <= MinNumberOfRatsToTriggerFrenzyEffect) return;
            
            var target = boardQuery.GetClosestWithLowestHealth(possibleTargets);
            if (target == null) return;

            // VerminFrenzyBehavior ends the turn, since it generally makes no sense to do anything else afterwards
            events.Add(new SerializableEventUseAbility(boardQuery.PieceId, target.gridPos.min,
                DataKeys.AbilityKey.VerminFrenzy, boardQuery.piece.gridPos.min));
            events.Add(new SerializableEventEndTurn(boardQuery.PieceId));

            // High score, so the frenzy takes priority over ordinary actions.
            CurrentScore = BehaviourScores.VerminFrenzy;
        }

    }
}
