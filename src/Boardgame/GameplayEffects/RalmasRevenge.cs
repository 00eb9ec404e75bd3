/*
 * After a spoken monologue, fires a projectile from above the attacker at every valid piece on the
 * board and damages each piece on impact. BuildSequence gathers candidate pieces by the ability's
 * validEffectTargets, starts the monologue at once, and builds one timed sub-sequence per valid
 * target, all run in parallel. Damage amounts, target positions and flight times are fixed while
 * the sequence is built, not when each projectile lands.
 */
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.PrefabRegistries;
using DarkTonic.MasterAudio;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using Utils;
using Sequence = Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class RalmasRevenge : GameplaySequence
    {
        [SerializeField] float pauseBetweenMonologueEndAndFire = 1f;
        [SerializeField] float recycleProjectileAfter = 3f;
        [SerializeField] float projectileSpeed = 0.5f;
        [SerializeField] float projectileSpacingTiming = 0.05f;
        [SerializeField] DataKeys.VFXId vfxId;
        [SerializeField] DataKeys.VFXId ImpactId = DataKeys.VFXId.RalmasRevengeImpact;
        [SerializeField] SoundTriggerCollection monologue;
        [SerializeField] float lowHandHealthThreshold = 0.4f;
        [SerializeField] int fixedDamage = 5;
        [SerializeField] int bossDamage = 8;

        internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // The ability is looked up by the key carried on the damage; its validEffectTargets
            // and IsValidEffect decide which pieces are hit.
            Ability ability = AbilityFactory.GetAbility(abilityContext.damage.AbilityKey);
            Team team = abilityContext.attacker.piece.Team;
            IRnd rnd = abilityContext.Random;
            Transform parent = Find.ChildTransformByName(this, "/LevelAssets");

            List<BoardEntities.Piece> allPossibleTargets = new List<BoardEntities.Piece>();

            // A piece with more than one listed type is kept once, so it is targeted once.
            foreach (DataKeys.PieceType t in ability.validEffectTargets)
            {
                allPossibleTargets.AddRange(gameContext.pieceAndTurnController.GetPieceByType(t));
            }
            allPossibleTargets = allPossibleTargets.Distinct().ToList();

            // Projectiles start 3 units above the attacker's mid transform.
            var casterPosition = abilityContext.attacker.pieceAssets.midTransform.position + new Vector3(0f, 3f, 0f);

            var i = 0;

            // Playing monologue and calculating its length
            var activeSounds = monologue.PlayAndReturnSoundResults(abilityContext.attacker.gameObject.transform,
                abilityContext.Random.Next());

            var monologueClipTimer = 0.0f;

            // The longest clip among the monologue's playing sounds sets the base wait for every
            // projectile.
            foreach (PlaySoundResult sound in activeSounds)
            {
                if (sound.ActingVariation.VarAudio.clip.length > monologueClipTimer)
                {
                    monologueClipTimer = sound.ActingVariation.VarAudio.clip.length;
                }
            }

            var seq = new Sequence.ParallelSequence();

            foreach (BoardEntities.Piece target in allPossibleTargets)
            {
                // Only pieces that pass IsValidEffect for the attacker's team get a sub-sequence
                // and advance i.
                if (ability.IsValidEffect(target, team))
                {
                    var targetSeq = new Sequence.SequentialSequence();
                    Transform tr = target.GetPieceInternalAssets().midTransform;
                    var targetDestination = tr.position;
                    var xzDelta = targetDestination - casterPosition;
                    var distF = xzDelta.magnitude;
                    // Flight time is distance divided by projectileSpeed; at the default 0.5, a
                    // target 6 units away takes 12 seconds.
                    float timeToTarget = distF / projectileSpeed;

                    var spawnProjectileSeq = new Sequence.LambdaSequenceNode(() =>
                    {
                        PooledGameObject newProjectile =
                            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(
                                VFXRegistry.Instance.GetVFX(vfxId).gameObject, parent);
                        StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(newProjectile,
                            recycleProjectileAfter);

                        newProjectile.gameObject.transform.position = casterPosition;
                        Find.ComponentOnGameObject<ParticleSystem>(this, newProjectile.gameObject).Play();

                        Ability.soundTriggers.projectile.InjectHapticModule(gameContext.hapticModule);
                        Ability.soundTriggers.projectile.Play(newProjectile.gameObject.transform, abilityContext.randomSeed);

                        // The projectile moves linearly along the full 3D offset, from the caster
                        // position to where the target's mid transform was at build time.
                        LeanTween.value(this.gameObject, 0, 1, timeToTarget)
                            .setOnStart(() => { })
                            .setOnUpdate(t =>
                            {
                                Vector3 xz = casterPosition + (xzDelta * t);
                                newProjectile.gameObject.transform.position = xz;
                            });
                    });


                    Vector3 cachedTargPos = targetDestination;
                    GameObject cachedTargetGO = target.GameObject;

                    var hitSequenceNode = new Sequence.LambdaSequenceNode(() =>
                    {
                        // Effects
                        ImpactId.Play(cachedTargPos);
                        Ability.soundTriggers.projectileHit.InjectHapticModule(gameContext.hapticModule);
                        Ability.soundTriggers.projectileHit.Play(cachedTargetGO.transform, abilityContext.randomSeed);
                    });

                    int max = target.GetMaxHealth();
                    float relativeHp = ((float)(target.GetHealth()) / (float)(max));

                    int damageDone;

                    if (target.HasPieceType(DataKeys.PieceType.MadElvenKingHand) &&
                        relativeHp > lowHandHealthThreshold)
                    {
                        // A MadElvenKingHand above lowHandHealthThreshold takes enough damage to
                        // bring it down to about the threshold, plus rnd.Range(0, 3). For example,
                        // max 40 and health 30 give relative 0.75 and ceil((0.75 - 0.4) × 40) =
                        // 14, before the random bonus.
                        damageDone = Mathf.CeilToInt((relativeHp - lowHandHealthThreshold) * max);
                        damageDone += rnd.Range(0, 3);
                    }
                    else
                    {
                        // All other pieces take a flat amount: bossDamage for a Boss, fixedDamage
                        // otherwise.
                        if (target.HasPieceType(DataKeys.PieceType.Boss))
                        {
                            damageDone = bossDamage;
                        }
                        else
                        {
                            damageDone = fixedDamage;
                        }
                    }
                    
                    var damage = new BoardEntities.Abilities.Damage(( damageDone)); 

                    var hitDamage = new Sequence.LambdaSequenceNode((() =>
                    {
                        var pp = target.gridPos;

                        // Damage is dealt at the minimum corner of the target's gridPos.
                        BoardEntities.Abilities.Damage.DealDamage(target,
                            damage,
                            pp.min,
                            gameContext.pieceAndTurnController,
                            gameContext.boardModel,
                            gameContext.overkillController,
                            null
                        );
                    }));


                    // The start delay is the longest monologue clip plus
                    // pauseBetweenMonologueEndAndFire plus i × projectileSpacingTiming. With a 4
                    // second clip and the defaults, the third target (i = 2) fires at 5.1 seconds.
                    targetSeq.AddSequence(
                        new Sequence.WaitSequenceNode(monologueClipTimer + pauseBetweenMonologueEndAndFire +
                                                          i * projectileSpacingTiming)
                    );
                    targetSeq.AddSequence(spawnProjectileSeq);
                    // Waiting the computed flight time lines up the impact effects and the damage
                    // with the projectile's arrival.
                    targetSeq.AddSequence(new Sequence.WaitSequenceNode(timeToTarget));
                    targetSeq.AddSequence(hitSequenceNode);
                    targetSeq.AddSequence(hitDamage);

                    seq.AddSequence(targetSeq);

                    i++;
                }
            }

            return seq;
        }
    }
}
