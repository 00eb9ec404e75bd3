using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// Picks one target per turn for a turret ability, healing allies when the ability casts on
    /// allies and otherwise attacking the other team.
    /// </summary>
    public class TurretBehaviour : Behaviour
    {
        /// <summary>
        /// Network IDs of pieces hit during this turret's current turn, so repeated actions spread
        /// across different targets.
        /// </summary>
        private List<int> targetedThisTurn = new List<int>();

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            // When no usable turret ability exists this logs and plans nothing.
            DataKeys.AbilityKey abilityKey =
                TryGetUsableAbilityWithAttribute(boardQuery.piece, Ability.AbilityAttribute.TurretAbility);
            if (abilityKey == DataKeys.AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Could not find ability with attribute: ", Ability.AbilityAttribute.TurretAbility);
                return;
            }
            
            //reset the list of things this is targeting for once per individual turret's turn
            //can't just do it once per board turn because it is 3 turrets total on the board
            if (boardQuery.piece.GetPieceConfig().ActionPoint == boardQuery.piece.GetActionPoints())
            {
                // Full action points means this is the first action of the turret's own turn, so
                // earlier turns' targets no longer count.
                targetedThisTurn.Clear();
            }

            var targetAllies =
                AbilityFactory.GetAbility(abilityKey).abilityAttributes.Contains(Ability.AbilityAttribute
                    .CastSpellOnAllies);

            // For healing abilities the "other team" is the turret's own team.
            var otherTeam = targetAllies
                ? boardQuery.piece.Team
                : TeamData.GetOtherTeam(boardQuery.piece.Team);

            List<Piece> check = boardQuery.
                GetPriorityAttackableTargets(otherTeam);
            

            int visionRange = boardQuery.piece.GetVisionRange();
            //trim the ones out of vision range
            for (int i = check.Count - 1; i >= 0; i--)
            {
                // Iterating backwards keeps indices valid while removing out-of-view pieces.
                if (!boardQuery.IsWithinViewDistance(check[i].gridPos.min, visionRange))
                {
                    check.RemoveAt(i);
                }
            }
            
            if (check.Count == 0)
            {
                Logger.Log("No targets in range");
                return;
            }
            
            Piece bestPiece = null;
            if (targetAllies)
            {
                bestPiece = GetBestHealTarget(check);
            }
            else
            {
                //if all the possible attack targets have been targeted this round
                //then re-target the same ones
                bestPiece = GetBestAttackTarget(check, targetedThisTurn);
            }
            // Heal selection returns null when every candidate is at full health.
            if (bestPiece == null)
            {
                Logger.Log("No targets in range");
                return;
            }
            targetedThisTurn.Add(bestPiece.networkID);
            var ability = boardQuery.piece;
            events.Add(SerializableEvent.CreateUseAbility(ability.networkID, abilityKey, bestPiece.gridPos.min,
                ability.gridPos.min));
            // Fixed score used when this behaviour competes with other planned behaviours.
            CurrentScore = 4f;
        }

        /// <summary>
        /// Prefers a random piece not yet in tryAvoid; if every piece was already hit, returns the
        /// first after shuffling, so repeats happen only when unavoidable.
        /// </summary>
        private Piece GetBestAttackTarget(List<Piece> pieceList, List<int> tryAvoid)
        {
            if (pieceList.Count == 1)
            {
                return pieceList[0];
            }
            // The shuffle is deterministic, so every client sharing the same random state picks
            // the same target.
            rnd.DeterministicShuffle(ref pieceList);
            foreach (Piece piece in pieceList)
            {
                //if the minion has already been targeted, skip it, retry it if there are no other options
                if (tryAvoid.Contains(piece.networkID))
                {
                    continue;
                }
                return piece;
            }
            //if it didn't find one not in our avoid list, just pick one
            if (pieceList.Count > 0)
            {
                return pieceList[0];
            }
            return null;
        }

        /// <summary>
        /// Chooses the wounded piece with the highest priority, then the lowest current health;
        /// ties are broken by coin flip.
        /// </summary>
        private Piece GetBestHealTarget(List<Piece> pieceList)
        {
            // Higher priority is better. To prioritize player will return 3.
            int GetTargetPriority(Piece target)
            {
                // Players and warlock minions rank 3, props 1, everything else 2.
                if (target.IsPlayer() ||
                    target.boardPieceId == DataKeys.BoardPieceId.WarlockMinion)
                    return 3;
                else
                    return target.IsProp() ? 1 : 2;
            }

            Piece bestMinion = null;
            int bestTargetSoFarPriority = int.MinValue; // it's supposed to be the lowest.
            // Acts as "no health seen yet"; this only works while real health values stay at or
            // below 999.
            int minHealAmount = 999;
            foreach (Piece target in pieceList)
            {
                int currentHealth = target.GetHealth();
                int maxHealth = target.GetMaxHealth();

                // This will be used to compare two targets in terms of target priority.
                int targetPriority = GetTargetPriority(target);

                // Skip targets with lower priority, more health than the best so far at equal priority, or full health.
                if (bestTargetSoFarPriority > targetPriority || (bestTargetSoFarPriority == targetPriority && currentHealth > minHealAmount) || currentHealth == maxHealth)
                    continue;

                // On an exact tie in health and priority, the later piece replaces the current
                // pick half the time.
                if (currentHealth == minHealAmount && bestTargetSoFarPriority == targetPriority)
                {
                    if (rnd.Value < .5f) bestMinion = target;
                }
                else
                {
                    // Reached when priority is higher or health is lower, so a higher-priority
                    // piece can replace one with less health.
                    minHealAmount = currentHealth;
                    bestMinion = target;
                    bestTargetSoFarPriority = targetPriority;
                }
            }

            return bestMinion;
        }
    }
}
