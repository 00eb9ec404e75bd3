/*
 * Builds the sequence for a whirlwind attack. When the sequence starts, it plays the attacker's
 * hit particles and an area effect at the attacker. Each frame it counts down to the animation hit
 * time, then in a single tick it damages, wobbles and optionally pushes back every defender that
 * is not the attacker, and marks itself done.
 */
using UnityEngine;

namespace Boardgame.BoardEntities.Effects
{
    public class Whirlwind : Boardgame.GameplayEffects.GameplaySequence
    {
        /// <summary>
        /// Holds the area effect VFX played at the attacker and the pushback strength applied to
        /// each hit target.
        /// </summary>
        public Boardgame.GameplayEffects.GameplaySequence.ParticleSetting areaOfEffectParticles;

        internal override Boardgame.Sequence.ISequenceNode BuildSequence(Boardgame.GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            return new WhirlwindSequence(abilityContext, this);
        }

        class WhirlwindSequence : Boardgame.Sequence.SequenceNode
        {
            float animationHitTime;
            Boardgame.GameplayEffects.AbilityContext abilityContext;
            Whirlwind config;

            bool isDone;

            public WhirlwindSequence(Boardgame.GameplayEffects.AbilityContext abilityContext, Whirlwind config)
            {
                (this.abilityContext, this.config) = (abilityContext, config);

                // The countdown is worked out once, from the attacker's piece config, the damage
                // and the context's hit time.
                this.animationHitTime = Boardgame.GameplayEffects.GameplaySequence.CalcAnimationHitTimeDelay(abilityContext.attacker.pieceConfig, abilityContext.damage, abilityContext.animationHitTime);
            }

            protected override void OnStarted()
            {
                var attacker = abilityContext.attacker;
                var damage = abilityContext.damage;
                // Critical damage picks the critical-hit particles and any other damage picks the
                // normal ones; either may be missing, and then nothing plays.
                var particles = damage.IsCritical ? attacker.pieceAssets.criticalHitParticles : attacker.pieceAssets.attackHitParticles;

                if (particles != null)
                    particles.Play();

                config.areaOfEffectParticles.vfxId.Play(attacker.gameObject.transform);
            }

            public override void Tick()
            {
                // Counted down by frame time, e.g. a 0.5 s hit time at 60 fps fires on about the
                // 30th tick. The hit logic runs once, when the value reaches zero or below.
                animationHitTime -= Time.deltaTime;
                if (animationHitTime <= 0)
                {
                    var attacker = abilityContext.attacker;
                    var defenders = abilityContext.defenders;

                    // remove attacker enemy
                    var removedAttacker = new Boardgame.GameplayEffects.Target[defenders.Length - 1];
                    var removedAttackerCounter = 0;
                    foreach (var defender in defenders)
                    {
                        if (defender.piece != attacker.piece)
                        {
                            removedAttacker[removedAttackerCounter] = defender;
                            removedAttackerCounter++;
                        }
                    }

                    for (int i = 0, n = removedAttacker.Length; i < n; i++)
                    {
                        // The sound is placed at the target if it has an object, otherwise at the
                        // attacker, and otherwise at this config's own object.
                        UnityEngine.Transform transform;
                        if (removedAttacker[i].gameObject != null)
                        {
                            transform = removedAttacker[i].gameObject.transform;
                        }
                        else if (attacker.gameObject != null)
                        {
                            transform = attacker.gameObject.transform;
                        }
                        else
                        {
                            transform = config.gameObject.transform;
                        }

                        MotherbrainAudio.OnMeleeHit(transform, abilityContext.randomSeed);
                        Boardgame.GameplayEffects.GameplaySequence.DealAttackDamage(removedAttacker[i], abilityContext, false);
                        removedAttacker[i].piece.AnimateWobble();
                        // Pushback is applied only for a positive strength, and it pushes each
                        // target away from the attacker's piece.
                        if (config.areaOfEffectParticles.pushback > 0)
                            Boardgame.GameplayEffects.GameplaySequence.TriggerPushback(attacker.piece, removedAttacker[i].piece, config.areaOfEffectParticles.pushback, abilityContext.boardModel);
                    }
                    isDone = true;
                }
            }

            public override bool IsDone()
            {
                return isDone;
            }
        }
    }
}
