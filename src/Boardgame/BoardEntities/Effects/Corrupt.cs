/*
 * Picks up to maxTargets creature pieces in the ability's area of effect and handles them one
 * after another. For each one it plays an impact effect on the target and a projectile effect from
 * the attacker, then gives the target the CorruptedRage effect state. The target list is gathered
 * and shuffled when the sequence is built, while the visual and state changes happen later in
 * lambda nodes as the returned sequential sequence runs. Each target adds a projectileTime wait,
 * so 4 targets at 0.3 s take about 1.2 s.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Sequence;
using UnityEngine;
using System.Collections.Generic;
using Boardgame.Data;
using DataKeys;
using Fidelity.UnityMisc;
using Utils;
using Boardgame.PrefabRegistries;

using Object = UnityEngine.Object;

namespace Boardgame.BoardEntities.Effects
{
    public class Corrupt : GameplayEffects.GameplaySequence
    {
        public ParticleSetting areaOfEffectParticles;

        [SerializeField]
        private VFXId vfxId;

        [SerializeField]
        private VFXId impactID;

        /// <summary>
        /// Duration passed to EnableEffectState; BuildSequence caps it at 2 and writes the capped
        /// value back into this field.
        /// </summary>
        [SerializeField]
        private int turnCounter = 1;

        [SerializeField]
        private int maxTargets = 4;

        [SerializeField]
        private float projectileTime = 0.3f;

        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            Transform parent = Fidelity.UnityMisc.Find.ChildTransformByName(this, "/LevelAssets");
            
            SequentialSequence sequence = new SequentialSequence();
            ParallelSequence vfxSequence = new ParallelSequence();
            GameplayEffects.AbilityContext attackerCaster = abilityContext;
            MoveSet aoe = attackerCaster.areaOfEffect;
            
            
            // A piece covering several tiles is found once per tile, so the Contains check keeps
            // each piece only once; props and non-creatures are skipped.
            List<Piece> pieces = new List<Piece>();
            aoe.ForEach((tile, action, dist) =>
            {
                Piece pieceAtTile = attackerCaster.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                if (pieceAtTile != null && pieceAtTile.IsCreature() && !pieceAtTile.IsProp() && !pieces.Contains(pieceAtTile))
                {
                    pieces.Add(pieceAtTile);
                }
            });
            // Shuffling with the ability's random source decides which creatures are kept when
            // more are found than maxTargets, instead of always the first ones in area order.
            abilityContext.Random.DeterministicShuffle(ref pieces);

            // Caps the state duration, so a configured 5 becomes 2; the field keeps the capped
            // value for later builds.
            turnCounter = Mathf.Min(turnCounter, 2);
            

            int numTargets = 0;
            
            foreach (Piece piece in pieces)
            {
                if (numTargets >= maxTargets)
                    break;

                var temp = piece;
                
                // Takes the impact effect from the pool under LevelAssets and places it at the
                // target's mid transform, converted into the parent's local space. It plays every
                // particle system in the effect and returns it to the pool projectileTime + 2
                // seconds later.
                LambdaSequenceNode IceShardEndNode = new LambdaSequenceNode(() =>
                {
                    Transform targetPos = temp?.GetPieceInternalAssets().midTransform;
                    var targetposvector = targetPos.position;
                    Vector3 localtargetpos = parent.InverseTransformPoint(targetposvector);
                    
                    var particleGO = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(impactID), parent);
                    particleGO.gameObject.transform.localPosition = localtargetpos;
                    ParticleSystem[] particleSystems = particleGO.gameObject.GetComponentsInChildren<ParticleSystem>();
                    foreach (var particleSystem in particleSystems)
                    {
                        particleSystem.Play();
                    }
                    StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(particleGO, projectileTime + 2);

                });

                sequence.AddSequence(IceShardEndNode);
                
                LambdaSequenceNode IceShardNode = new LambdaSequenceNode(() =>
                {
                    // The projectile effect starts at the attacker's shoot transform and is placed
                    // by world position, while the impact effect is placed in local space.
                    var particleGO = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject, parent);
                    StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(particleGO, projectileTime + 2);
                    particleGO.gameObject.transform.position = abilityContext.attacker.pieceAssets.shootTransform.position;
                    Fidelity.UnityMisc.Find.ComponentOnGameObject<ParticleSystem>(this, particleGO.gameObject).Play();
                });

                sequence.AddSequence(IceShardNode);
                
                // CorruptedRage is applied when this node runs, not at build time, and uses the
                // already capped turnCounter.
                LambdaSequenceNode node = new LambdaSequenceNode(() =>
                {
                    piece.EnableEffectState(EffectStateType.CorruptedRage, turnCounter);
                });
                sequence.AddSequence(node);
                // Paces the targets: each one takes projectileTime before the next target's nodes
                // run.
                sequence.AddSequence(new WaitSequenceNode(projectileTime));
                numTargets++;
            }

            return sequence;
        }
    }
}
