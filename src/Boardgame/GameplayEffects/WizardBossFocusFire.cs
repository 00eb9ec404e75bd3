/*
 * Builds the wizard boss's focus-fire attack: every WizardBoss piece is lifted onto a ring above
 * the center given by WizardBossShuffle, spun around it, and dropped onto its own tile of a newly
 * generated ring, while a projectile flies from the ring's center to the target tile and deals the
 * damage. Each wizard gets a sequential sequence, and those sequences run side by side with the
 * attack sequence inside one parallel sequence. The local function procedure maps a ring slot and
 * a normalized time to a position, so the lift, the spin and the landing choice all agree on where
 * a slot is. Which ShuffleParams set is used depends on whether the attacking wizard is Berserk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Boardgame.GameplayEffects {
    public class WizardBossFocusFire : GameplaySequence {
        public ShuffleParams NormalShuffleParams;
        public ShuffleParams BerserkShuffleParams;

        private const float ProjectileTimeOfFlight = 2.0f;
        
        private const VFXId ProjectileVfx = VFXId.wizardBossFocusFireProjectile;
        private const VFXId HitVfx = VFXId.wizardBossFocusFireHit;


        /// <summary>
        /// Tuning for one style of shuffle; one instance is used for normal wizards and one for
        /// berserk ones.
        /// </summary>
        [Serializable]
        public struct ShuffleParams {
            [Tooltip("The radius of the ring over time as they're spinning. The length of this animation is the length of the spin in seconds.")]
            public AnimationCurve RingRadius;
            
            [Tooltip("The radius of the ring the wizards land in.")]
            public float DestinationRingRadius;
            
            [Tooltip("Take the height of the tile in the center of the wizards and add this number to get the height of the ring.")]
            public float HoverHeight;
            
            [Tooltip("Min number of times the wizards spin in a circle (can be non-integer, random min range).")]
            public float WizardRevolutionsMin;
            
            [Tooltip("Max number of times the wizards spin in a circle (can be non-integer, random max range).")]
            public float WizardRevolutionsMax;
            
            [Tooltip("The wizards wobble as they're spinning: how many times should that wobble's normal spin in a circle.")]
            public float TipsyRevolutions;
            
            [Tooltip("The wizards wobble as they're spinning: what is the maximum offset of the wobble, in degrees.")]
            public float TipsyDegrees;

            public SoundTriggerCollection lift;
            public SoundTriggerCollection lower;
            public SoundTriggerCollection spin;

            /// <summary>
            /// The spin lasts as long as the RingRadius curve, read from the time of its last key,
            /// so the curve needs at least one key.
            /// </summary>
            public float WizardSpinnyTime {
                get {
                    var keys = RingRadius.keys;
                    return keys[keys.Length - 1].time;
                }
            }
        }

        public ShuffleParams GetShuffleParams(Piece wiz) {
            return wiz.HasEffectState(DataKeys.EffectStateType.Berserk) ? BerserkShuffleParams : NormalShuffleParams;
        }
        
        /// <summary>
        /// The damage, ring and slot count all come from how many wizards GetCenterAndCount
        /// reports, so every WizardBoss piece on the board takes part in the same shuffle.
        /// </summary>
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
            var shuffleParams = GetShuffleParams(abilityContext.attacker.piece);

            ParallelSequence seq = new ParallelSequence();

            var rand = abilityContext.Random;
            var (centerTile, count) = WizardBossShuffle.GetCenterAndCount(abilityContext.pieceAndTurnController);
            var swirlCenter = gameContext.boardModel.tileSet.GetLocalPosForTile(centerTile) + (Vector3.up * shuffleParams.HoverHeight);
            NonVRCameraHighlight.RunCameraHighlight(swirlCenter, ProjectileTimeOfFlight, 0f, 15f, 0f, LeanTweenType.notUsed, false);
            // Damage scales with the wizard count: three wizards give a damage of six.
            abilityContext.damage = abilityContext.damage.CloneWithNewDamage(count * 2, 0, (count, 2));
            
            // Landing tiles are generated up front; each wizard later claims and removes one, so
            // no two land on the same tile.
            var destinations = WizardBossShuffle.GenerateRing(gameContext, rand, centerTile, Vector2.zero, shuffleParams.DestinationRingRadius, count);
            var wizardsAvailable = new List<int>(count);
            for (var i = 0; i < count; ++i) wizardsAvailable.Add(i);

            var wizardRevolutions = rand.Range(shuffleParams.WizardRevolutionsMin, shuffleParams.WizardRevolutionsMax);
            // The shift is divided by count in procedure, so it turns the whole ring by less than
            // one slot gap; with four wizards it is at most a quarter turn.
            var thetaShift = rand.Range(0.0f, 1.0f);

            foreach (var piece in abilityContext.pieceAndTurnController.Pieces()) {
                if (piece.boardPieceId != BoardPieceId.WizardBoss)
                    continue;

                SequentialSequence wizzySeq = new();
                var go = piece.GameObject;

                var trail = piece.GetPieceInternalAssets().trail;

                //Find the closest open spot to the wizard
                var minWizzyDist = float.MaxValue;
                int closestIndex = -1;
                for (var i = 0; i < wizardsAvailable.Count; ++i)
                {
                    // Greedy matching: each wizard, in the order Pieces() returns them, takes the
                    // free slot whose starting point (time 0) is nearest its current tile, which
                    // keeps the lift short.
                    var dist = Vector3.Distance(abilityContext.boardModel.GetLocalPosForTile(piece.gridPos.min), procedure(wizardsAvailable[i], 0f));
                    if (dist < minWizzyDist)
                    {
                        closestIndex = i;
                        minWizzyDist = dist;
                    }
                }
                var wizzyIndex = wizardsAvailable[closestIndex];
                wizardsAvailable.RemoveAt(closestIndex);

                wizzySeq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece, false, gameContext));
                wizzySeq.AddSequence(WizardBossBehaviour.ForceUndockInfoPanel(piece, gameContext));

                // Only the wizard in slot 0 plays the lift, spin and lower sounds, so each sound
                // plays once per shuffle rather than once per wizard.
                if (wizzyIndex == 0)
                    wizzySeq.AddSequence(new LambdaSequenceNode(() => {
                        shuffleParams.lift.Play(piece.GameObject?.transform, rand.Next());
                    }));
                
                // Lifts straight to the slot's time-0 point, which is where spinRoutine begins, so
                // the spin starts without a jump.
                wizzySeq.AddSequence(WizardBossShuffle.LiftWizard(piece, procedure(wizzyIndex, 0.0f), 1.0f));
                wizzySeq.AddSequence(new WaitSequenceNode(0.25f));

                wizzySeq.AddSequence(new LambdaSequenceNode(() => {
                    trail.gameObject.SetActive(true);
                    trail.Play();
                }));
                
                if (wizzyIndex == 0)
                    wizzySeq.AddSequence(new LambdaSequenceNode(() => {
                        shuffleParams.spin.InjectHapticModule(gameContext.hapticModule);
                        shuffleParams.spin.Play(piece.GameObject?.transform, rand.Next());
                    }));
                
                // spinRoutine drives the transform every frame until procedure reaches time 1.
                wizzySeq.AddSequence(new EnumerableSequenceNode(spinRoutine));
                wizzySeq.AddSequence(new WaitSequenceNode(0.25f));

                if (wizzyIndex == 0)
                    wizzySeq.AddSequence(new LambdaSequenceNode(() => {
                        shuffleParams.lower.Play(piece.GameObject?.transform, rand.Next());
                    }));
                wizzySeq.AddSequence(new LambdaSequenceNode(() => {
                    trail.Stop();
                }));

                // The landing tile is the remaining ring tile nearest to where this wizard's spin
                // ends.
                var dest = FindAndRemoveClosestPoint(abilityContext.boardModel, destinations, procedure(wizzyIndex, 1.0f));
                wizzySeq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, abilityContext.boardModel.GetLocalPosForTile(dest), 1.0f)));

                // The board data and network are updated only after the move tween has finished,
                // so gridPos stays on the old tile while the wizard is in the air.
                wizzySeq.AddSequence(new LambdaSequenceNode(() => {
                    //Update Data
                    piece.gridPos = piece.gridPos.GetMoveTo(dest);
                    OnPieceUpdatedPosition(piece.networkID, dest);
                    trail.gameObject.SetActive(false);
                }));

                wizzySeq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece, true, gameContext));
                
                seq.AddSequence(wizzySeq);

                IEnumerator<ISequenceNode> spinRoutine() {
                    //Run the merry-go-round spin transform routine; value is from [0, 1];
                    var start = Time.realtimeSinceStartup;
                    while (true) {
                        // Real time is used, so the spin ignores Time.timeScale; value rises from
                        // 0 to 1 over WizardSpinnyTime seconds and the loop exits only after the
                        // final position at 1 has been applied.
                        float value = Mathf.Clamp01((Time.realtimeSinceStartup - start) / shuffleParams.WizardSpinnyTime);
                        
                        go.transform.localPosition = procedure(wizzyIndex, value);

                        if (value >= 1.0f) break;
                        
                        yield return null;
                    }
                }

                // Returns the ring point for a slot at a normalized time from 0 to 1, offset from
                // swirlCenter.
                Vector3 procedure(int wizzyIndex, float time) {
                    // 4(t − t²) is 0 at both ends and 1 at t = 0.5, so the tilt is flat at
                    // lift-off and landing and reaches TipsyDegrees halfway through.
                    var wibbleAngle = 4.0f * (-time * time + time) * shuffleParams.TipsyDegrees;
                    
                    // The tilt axis turns around the vertical TipsyRevolutions times over the
                    // spin, which makes the ring wobble.
                    var wibbleAxis = Quaternion.AngleAxis(time * (shuffleParams.TipsyRevolutions * 360.0f), Vector3.up) * Vector3.right;
                    
                    //At its absolute most basic, we just feed the time into a cube function, which gets us an easing curve
                    var weirdoTheta = 3.0f * time * time - 2.0f * time * time * time;
                    
                    // Slot spacing plus an eased number of turns: with count 4, slot 1 and
                    // thetaShift 0.25, time 0 gives 1.25/4 = 0.3125 of a turn (112.5°), and time 1
                    // adds wizardRevolutions full turns.
                    var baseTheta = ((wizzyIndex + thetaShift) / count + weirdoTheta * wizardRevolutions) * Mathf.PI * 2.0f;
                    // Scaling time by WizardSpinnyTime makes 0 to 1 cover the whole RingRadius
                    // curve.
                    var result = new Vector3(Mathf.Cos(baseTheta), 0.0f, Mathf.Sin(baseTheta)) * shuffleParams.RingRadius.Evaluate(time * shuffleParams.WizardSpinnyTime);

                    var wibble = Quaternion.AngleAxis(wibbleAngle, wibbleAxis);
                    result = wibble * result;
                    return swirlCenter + result;
                }
            }



            // Assigned only when the projectile lambda runs, then read by the later steps.
            PooledGameObject vfx = default;
            
            //Wait till just after the wizard lands, for the biggest effect
            var wizAttackSeq = new SequentialSequence();
            // 1.25 equals the 1.0 passed to LiftWizard plus the 0.25 wait before spinning, so the
            // projectile launches halfway through the spin.
            wizAttackSeq.AddSequence(new WaitSequenceNode(1.25f + (shuffleParams.WizardSpinnyTime / 2.0f)));
            var target = gameContext.boardModel.GetLocalPosForTile(abilityContext.targetTile);
            wizAttackSeq.AddSequence(new LambdaSequenceNode(() => {
                vfx = AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX(ProjectileVfx), null);
                vfx.gameObject.transform.SetPositionAndRotation(swirlCenter, Quaternion.LookRotation(target - swirlCenter));
                //Projectile Fire
                Ability.soundTriggers.projectile.Play(vfx.gameObject.transform, rand.Next());
            }));
            // Lazy, because vfx is still default when the sequence is built; the tween can only be
            // created once the lambda above has acquired the projectile.
            wizAttackSeq.AddSequence(new LazySequenceNode(s => s.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(vfx.gameObject, target, ProjectileTimeOfFlight)))));
            wizAttackSeq.AddSequence(new LambdaSequenceNode(() => {
                //Do the actual damage
                foreach (var defender in abilityContext.defenders)
                    DealAttackDamage(defender, abilityContext);
                //Release the projectile
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObject(vfx);
                //Projectile Hit
                Ability.soundTriggers.projectileHit.Play(target);
                //Fire the damage vfx
                VFXId.wizardBossFocusFireHit.Play(target);
            }));
            
            seq.AddSequence(wizAttackSeq);
            
            return seq;
        }


        //Returns and removes the closest point to a location
        private static IntPoint2D FindAndRemoveClosestPoint(BoardModel boardModel, List<IntPoint2D> tiles, Vector3 position) {
            var minDist = float.MaxValue;
            int minIndex = -1;
            for (var i = 0; i < tiles.Count; ++i)
            {
                var dist = Vector3.Distance(boardModel.GetLocalPosForTile(tiles[i]), position);
                if (dist < minDist)
                {
                    minIndex = i;
                    minDist = dist;
                }
            }
            var result = tiles[minIndex];
            tiles.RemoveAt(minIndex);
            return result;
        }
    }
}
