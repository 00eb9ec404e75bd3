/*
 * Moves each target one step along a configured ladder of effect states. BuildSequence stores the
 * ladder length in a field that UpdateEffectsOnTarget reads, so it has to run before any update,
 * and an empty ladder logs an error and returns a no-op node. The returned node can swap the
 * defenders for every turn-queue piece that is a valid target for the attacker's team, then
 * advances each one. No state gives the first, a middle state is swapped for the next, and the
 * last is enabled again.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using DataKeys;
using Prototyping;
using UnityEngine;
using static Boardgame.PrefabRegistries.GameObjectPool;

namespace Boardgame.GameplayEffects
{
    public class StrengthenCourage : GameplaySequence {
        
        /// <summary>
        /// When set, the context's defenders are replaced by all turn-queue pieces that pass
        /// Ability.IsValidTarget for the attacker's team.
        /// </summary>
        [SerializeField]
        private bool targetAllSimilarPieces;

        /// <summary>
        /// The ladder, lowest index first; each update moves a piece at most one step up it.
        /// </summary>
        [SerializeField]
        private EffectStateType[] orderedEffects;

        private const string LOG_CAT = "StrengthenCourage";
        /// <summary>
        /// Set in BuildSequence and read by UpdateEffectsOnTarget.
        /// </summary>
        private int orderedEffectsLength;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
            orderedEffectsLength = orderedEffects.Length;

            if(orderedEffectsLength == 0) {
                RG.LogError($"StrengthenCourage: No ordered effects specified. Aborting.");
                return new LambdaSequenceNode(() => { });
            }

            return new LambdaSequenceNode(() => {
                var defenders = abilityContext.defenders;

                if(targetAllSimilarPieces) {
                    
                    // The list is built when the node runs, not when BuildSequence is called.
                    List<Piece> pieces = new List<Piece>();

                    foreach (Piece pc in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.TurnQueue)) {
                        if (Ability.IsValidTarget(pc, abilityContext.attacker.piece.Team)) {
                            pieces.Add(pc);
                        }
                    }

                    defenders = Target.CreateArray(pieces.ToArray());
                }

                foreach(var def in defenders) {
                    UpdateEffectsOnTarget(def, abilityContext);
                }
            });
        }

        private void UpdateEffectsOnTarget(Target target, AbilityContext abilityContext) {
            ApplyEffectStates(target.piece, abilityContext);
            // -1 means the piece holds none of the ladder's states.
            int activeIndex = -1;  

            // Determine which state is currently active and return its index
            for (int i = 0; i < orderedEffectsLength; i++) {
                // The lowest index wins when a piece holds several ladder states.
                if (target.piece.effectSink.HasEffectState(orderedEffects[i])) {
                    activeIndex = i;
                    break;
                }
            }

            // If no effect was found on the target add the first effect
            if (activeIndex == -1) {
                target.piece.EnableEffectState(orderedEffects[0]);
                RG.Log(LOG_CAT, $"Piece had no effects. Adding effect {orderedEffects[0]}");
                return;
            }

            // If there's another effect add that effect and remove the current one
            if (activeIndex < orderedEffectsLength - 1) {
                target.piece.DisableEffectState(orderedEffects[activeIndex]);
                target.piece.EnableEffectState(orderedEffects[activeIndex + 1]);
                RG.Log(LOG_CAT, $"Removing effect {orderedEffects[activeIndex]} and adding effect {orderedEffects[activeIndex + 1]}");
                return;
            }

            // If the last effect has been active reset its duration
            RG.Log(LOG_CAT, $"Resetting counter of effect {orderedEffects[activeIndex]}");
            target.piece.EnableEffectState(orderedEffects[activeIndex]);
        }

        // Made public to call from UI/Tutorial Abundance effects.
        public static void PlayFearlessPanicVFX(Piece piece) {
            // The VFX is parented to the piece, moved to its position and released after 4.
            var fearlessVfx = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(VFXId.strengthenCourageMeleeHit), piece.GameObject.transform);
            fearlessVfx.gameObject.transform.position = piece.GameObject.transform.position;
            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(fearlessVfx, 4);
        }
    }
}
