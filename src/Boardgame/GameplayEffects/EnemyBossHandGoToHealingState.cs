/*
 * Switches a boss hand piece into the state set given by the serialized settings, with a sound and
 * a one-shot effect. BuildSequence finds the piece on the ability's target tile and returns null
 * with a warning if there is none; otherwise the sequence runs the state switch, the sound and the
 * VFX at the same moment, then holds for one second.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Boardgame.Sound;
using DataKeys;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class EnemyBossHandGoToHealingState : GameplaySequence
    {
        /// <summary>
        /// Serializable settings edited in Unity; the status arrays and visual flags are passed
        /// unchanged to the state-switch helper.
        /// </summary>
        [Serializable]
        public struct EnemyBossHandGoToHealingStateSettings
        {
            public SoundTriggerCollection onUseSound;
            public VFXId onUseEffect;
            public EffectStateType[] statusesToAdd;
            public EffectStateType[] statusesToRemove;
            public PieceVisualStateFlag[] newVisualStateFlags;
        }
        public EnemyBossHandGoToHealingStateSettings settings;
        
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // The hand is found by the target tile, not taken from the attacker, so the ability
            // must target the hand's own tile.
            var hand = gameContext.pieceAndTurnController.FindPieceWithPosition(abilityContext.targetTile, PieceAndTurnController.SearchPiece.All);
            if (hand == null)
            {
                Debug.LogWarning("EnemyBossHandGoToHealingState: No target piece found");
                return null;
            }
            return new EnemyBossHandGoToHealingStateSequence(settings, abilityContext.randomSeed, hand);
        }

        public class EnemyBossHandGoToHealingStateSequence : SequentialSequence
        {
            private const float waitBeforeEnding = 1f;

            public EnemyBossHandGoToHealingStateSequence(EnemyBossHandGoToHealingStateSettings settings, int randomSeed, Piece hand)
            {
                // All three steps sit in one parallel block so the state change, sound and effect
                // begin together.
                ParallelSequence mainParallelSequence = new ParallelSequence();
                mainParallelSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    EnemyBossHandSwitchStateHelper.SwitchState(hand, new BossHandSwitchStateData(settings.statusesToRemove, settings.statusesToAdd, settings.newVisualStateFlags));
                }));
                mainParallelSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    settings.onUseSound.Play(hand.GetPieceInternalAssets().pieceAnimator.transform, randomSeed);
                }));
                mainParallelSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    var pooledGameObject = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(settings.onUseEffect), hand.GetPieceInternalAssets().pieceAnimator.transform);
                    // The pooled effect is handed back to the pool by the pool itself once it
                    // finishes, so this sequence never waits on it.
                    GameObjectPool.Instance.ReleaseGameObjectWhenFinished(pooledGameObject);
                }));
                AddSequence(mainParallelSequence);
                // Holds the sequence open for one second after the instant steps.
                AddSequence(new WaitSequenceNode(waitBeforeEnding));
            }
        }
    }
}
