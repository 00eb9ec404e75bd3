/*
 * Builds a sequence node that, when run, moves each target one step along an ordered chain of
 * effect states. Each target's first active effect in the chain is swapped for the next one, a
 * target with none gets the first, and a target already at the last one has it enabled again. The
 * targets are the ability's defenders or, with targetAllSimilarPieces, every turn-queue piece the
 * ability accepts against the attacker's team. BuildSequence caches the chain length that
 * UpdateEffectsOnTarget reads, so UpdateEffectsOnTarget must run only from the node it builds.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame;
using Prototyping;
using UnityEngine;
namespace Boardgame.GameplayEffects
{
    public class Bleeding : GameplaySequence
    {
        /// <summary>
        /// When set, the defenders in the ability context are ignored and replaced by every valid
        /// piece in the turn queue.
        /// </summary>
        [SerializeField] private bool targetAllSimilarPieces;
        /// <summary>
        /// Progression order of the effect states. When a piece holds several of them, the lowest
        /// index decides its position in the chain.
        /// </summary>
        [SerializeField] private DataKeys.EffectStateType[] orderedEffects;
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // Cached before the lambda is built because UpdateEffectsOnTarget loops on it. An
            // empty array returns a no-op node, so orderedEffects[0] is never read on an empty
            // array.
            orderedEffectsLength = orderedEffects.Length;
            if(orderedEffectsLength == 0)
            {
                RG.LogError("Bleeding: No ordered effects specified. Aborting.");
                return new LambdaSequenceNode(()=>{});
            }
            return new LambdaSequenceNode(()=>
            {
                Target[] targets = abilityContext.defenders;
                if(targetAllSimilarPieces)
                {
                    List<Piece> pieces = new List<Piece>();
                    foreach (Piece piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.TurnQueue))
                    {
                        if (this.Ability.IsValidTarget(piece, abilityContext.attacker.piece.Team))
                        {
                            pieces.Add(piece);
                        }
                    }
                    targets = Target.CreateArray(pieces.ToArray());
                }

                Ability bleedingAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyMeleeBleed);
                // A single roll covers all targets, so either every target advances or none does.
                // The probability comes from the EnemyMeleeBleed ability, not from this sequence's
                // own Ability.
                if(abilityContext.Random.Value < bleedingAbility.applyAndDisableTargetEffectsProbability)
                {
                    foreach (var target in targets)
                    {
                        UpdateEffectsOnTarget(target, abilityContext);
                    }
                }
            }
            );
        }

        private void UpdateEffectsOnTarget(Target target, AbilityContext abilityContext)
        {
            // States from ApplyEffectStates are applied before the scan, so the scan already sees
            // them.
            ApplyEffectStates(target.piece, abilityContext);
            int currentEffectIndex = -1;
            // Find index of first active effect in array.
            for (int i = 0; i < orderedEffectsLength; ++i)
            {
                if (target.piece.effectSink.HasEffectState(orderedEffects[i]))
                {
                    currentEffectIndex = i;
                    break;
                }
            }
            // -1 means no state from the chain is active, so the chain starts at its first entry.
            if (currentEffectIndex == -1)
            {
                target.piece.EnableEffectState(orderedEffects[0]);
                RG.Log(LOG_CAT, $"Piece had no effects. Adding effect {orderedEffects[0]}");
                return;
            }
            // With effects [A, B, C], a piece holding B (index 1) loses B and gains C. A piece
            // holding C (index 2, the last) keeps C, which is enabled again and logged as a
            // counter reset.
            if (currentEffectIndex < orderedEffectsLength-1)
            {
                target.piece.DisableEffectState(orderedEffects[currentEffectIndex]);
                target.piece.EnableEffectState(orderedEffects[currentEffectIndex + 1]);
                RG.Log(LOG_CAT, $"Removing effect {orderedEffects[currentEffectIndex]} and adding effect {orderedEffects[currentEffectIndex + 1]}");
            }
            else{
                RG.Log(LOG_CAT, $"Resetting counter of effect {orderedEffects[currentEffectIndex]}");
                target.piece.EnableEffectState(orderedEffects[currentEffectIndex]);
            }
        }

        private const string LOG_CAT = "Bleeding";
        /// <summary>
        /// Set by BuildSequence, and read only by UpdateEffectsOnTarget.
        /// </summary>
        private int orderedEffectsLength;
    }
}
