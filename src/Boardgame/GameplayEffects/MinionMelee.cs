/*
 * Builds the timed sequences for two attacks: a minion's single-target melee hit and a randomized
 * missile volley. MinionMelee queues four nodes in order. The first plays the hit and deals
 * damage. The second heals the attacker from that damage when the defender is in the ExposeEnergy
 * state. The third is a wait, and the last clears the minion's chase and stay targets if the
 * defender is dead. MissileSwarm rolls every missile's destination while the sequence is being
 * built, using the ability context's random source over a weighted pool of area tiles, and merges
 * repeated tiles into per-tile hit counts. Its sequence waits, flies all missiles in parallel
 * (through a portal entrance and exit when the ability has bounces), then plays impact effects and
 * deals damage scaled by hit count for each distinct tile.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using Localization;
using Utils;
using Stats = Boardgame.BoardEntities.Stats;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Hit effect for a minion's basic attack; its nodes share captured locals, so they must run in
    /// the order they are added.
    /// </summary>
    public class MinionMelee : CustomSpellSequenceHitEffect
    {
        /// <summary>
        /// Time given to the node that heals the attacker and shows the leech text.
        /// </summary>
        [UnityEngine.SerializeField]
        private float showLeechTextWait = .8f;

        /// <summary>
        /// Wait appended after the attack; it is also the whole sequence when the attack critically
        /// fails or has no defenders.
        /// </summary>
        [UnityEngine.SerializeField]
        private float postAttackWait = 1;

        [UnityEngine.SerializeField]
        private SoundTriggerCollection onLeechSoundTrigger;

        [UnityEngine.SerializeField]
        private SoundTriggerCollection onHitSoundTrigger;

        /// <summary>
        /// Returns a SequentialSequence whose nodes run one after another, so the damage stored by
        /// the hit node is already set when the leech node reads it.
        /// </summary>
        public override ISequenceNode OnHitSequence(Ability ability, AbilityContext abilityContext, GameContext gameContext)
        {
            SequentialSequence abilitySequence = new SequentialSequence();

            // A critical failure or an empty defender list skips the hit, leech and cleanup nodes
            // entirely.
            if (abilityContext.damage.IsCritFail || abilityContext.defenders.Length == 0)
            {
                return abilitySequence.AddSequence(new WaitSequenceNode(postAttackWait));
            }

            float attackTime;
            Target attacker = abilityContext.attacker;

            //Only first defender, there shouldn't be an aoe in the minions
            Target defender = abilityContext.defenders[0];
            // Written by the hit node and read by the leech node through the closure; it stays 0
            // until the hit node runs.
            int damageAmount = 0;

            // Read at build time, before any damage is dealt, so the leech can be capped to the
            // health the defender actually had.
            int preAttackHealth = defender.piece.GetHealth();

            // The node time is the hit moment of the matching animation, which lines the damage up
            // with the strike.
            attackTime = abilityContext.damage.IsCritical
                ? attacker.pieceConfig.GetAnimationHitTime("CritAttack")
                : attacker.pieceConfig.GetAnimationHitTime("Attack");

            abilitySequence.AddSequence(new LambdaSequenceNode(attackTime, delegate
            {
                onHitSoundTrigger.InjectHapticModule(gameContext.hapticModule);
                onHitSoundTrigger.Play(defender.gameObject.transform, abilityContext.randomSeed, false);
                defender.piece.AnimateWobble();
                // The value returned by DealDamage is kept so the leech node can heal from it.
                damageAmount = Damage.DealDamage(defender, abilityContext.damage, abilityContext.targetTile, attacker, abilityContext.pieceAndTurnController,
                    abilityContext.boardModel, abilityContext.overkillController);
            }));

            // The ExposeEnergy state is checked while the sequence is built, not when the hit
            // lands.
            if (defender.piece.HasEffectState(DataKeys.EffectStateType.ExposeEnergy))
            {
                abilitySequence.AddSequence(new LambdaSequenceNode(showLeechTextWait, delegate
                {
                    // No heal when the attacker is already at or above max health or the hit dealt
                    // nothing.
                    if (attacker.piece.GetHealth() >= attacker.piece.GetMaxHealth() || damageAmount == 0)
                    {
                        return;
                    }

                    // Overkill is ignored: with the defender at 3 health and 5 damage dealt,
                    // baseDamage is 3; an attacker at 4/10 then gets newHealth 7 and leechHealed
                    // 3.
                    int baseDamage = System.Math.Min(damageAmount, preAttackHealth);
                    int newHealth = System.Math.Min(attacker.piece.GetHealth() + baseDamage, attacker.piece.GetMaxHealth());
                    // This is the amount actually restored, so the shown number matches newHealth
                    // minus current health.
                    int leechHealed = System.Math.Min(attacker.piece.GetMaxHealth() - attacker.piece.GetHealth(),
                        baseDamage);

                    // The healed amount is followed by an inline sprite tag before being passed to
                    // the localized text.
                    string leeched = MotherbrainLocalization.GetMinionLeechedText($"{leechHealed}<sprite=2 tint=1>");
                    Notification.ShowGoldenText(attacker.piece, attacker.gameObject, leeched);

                    onLeechSoundTrigger.InjectHapticModule(gameContext.hapticModule);
                    onLeechSoundTrigger.Play(attacker.gameObject.transform, abilityContext.randomSeed, false);

                    // Health is written last because leechHealed and the text above are computed
                    // from the attacker's health before the heal.
                    attacker.piece.SetStatAbsoluteValue(Stats.Type.Health, newHealth);
                }));
            }

            abilitySequence.AddSequence(new WaitSequenceNode(postAttackWait));
            abilitySequence.AddSequence(new LambdaSequenceNode(delegate
            {
                // Checked at run time after the post-attack wait, so a defender killed by this hit
                // clears the minion's targets.
                if (defender.piece.IsDead())
                {
                    MinionHelper.ClearChaseAndStayTargets(abilityContext.attacker.piece);
                }

            }));
            return abilitySequence;
        }
    }

    /// <summary>
    /// Missile volley whose targets are random, so every destination and damage amount is fixed
    /// while the sequence is being built.
    /// </summary>
    public class MissileSwarm : GameplaySequence
    {
        /// <summary>
        /// One rolled destination; position is the merge key, and counter is how many missiles land
        /// on that tile.
        /// </summary>
        private struct TargetCounter
        {
            public Target target;
            public int counter;
            public Data.IntPoint2D position;
        }

        /// <summary>
        /// Seconds before a pooled missile object is released back to the pool.
        /// </summary>
        [UnityEngine.SerializeField] 
        float recycleProjectileAfter = 3f;

        /// <summary>
        /// Travel time is distance divided by this value, so a distance of 2 at 0.5 takes 4
        /// seconds.
        /// </summary>
        [UnityEngine.SerializeField]
        float projectileSpeed = .5f;

        [UnityEngine.SerializeField]
        DataKeys.VFXId vfxId;

        /// <summary>
        /// Effect spawned on each distinct target tile when the missiles arrive.
        /// </summary>
        [UnityEngine.SerializeField]
        DataKeys.VFXId tileImpactId = DataKeys.VFXId.warlockMastersCallHit;

        /// <summary>
        /// Extra delay added to every impact and damage node.
        /// </summary>
        [UnityEngine.SerializeField]
        float extraDelayOnImpactVFX = .5f;

        /// <summary>
        /// Wait before any missile is launched.
        /// </summary>
        [UnityEngine.SerializeField]
        float startDelay = 2.85f;

        /// <summary>
        /// Number of missiles on a normal hit; critMaxTargets replaces it on a critical hit.
        /// </summary>
        [UnityEngine.SerializeField]
        private int maxTargets = 5;

        [UnityEngine.SerializeField]
        private int critMaxTargets = 10;

        [UnityEngine.SerializeField]
        private bool applyEffectToTargets;
        
        /// <summary>
        /// Enabled on each damaged piece only when applyEffectToTargets is set and the attack is
        /// not a critical failure.
        /// </summary>
        [RGEditor.ConditionalField(nameof(applyEffectToTargets))]
        public DataKeys.EffectStateType effectToApply;

        /// <summary>
        /// Tile weights for the destination roll when there are defenders; empty tiles are weighted
        /// zero in both the normal and the miss case.
        /// </summary>
        const float randomWeightForAttackableTiles = 80f;
        const float randomWeightForEmptyTiles = 0f;
        const float randomWeightForAttackableTilesWhenMissing = 80f;
        const float randomWeightForEmptyTilesWhenMissing = 0f;

        /// <summary>
        /// Builds the full timeline up front so that playback depends only on the rolls made here.
        /// </summary>
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            /*
            given that this mechanic is random, I'm pre calculating the sequence at building time
            instead of during execution
            */

            var parent = Fidelity.UnityMisc.Find.ChildTransformByName(this, "/LevelAssets");
            // Every destination roll below draws from this random source.
            var rnd = abilityContext.Random;

            // determines the target priority
            var defenders = abilityContext.defenders;
            var area = abilityContext.areaOfEffect;
            
            rnd.DeterministicShuffle(ref defenders); // this shuffle guarantees the AoE element of this mechanic

            var indexedTargets = new System.Collections.Generic.List<TargetCounter>(); // list of targets and how many hits they'll take

            var isCrit = abilityContext.damage.IsCritical;
            // With the default values, a critical hit fires 10 missiles instead of 5.
            var numberOfTargets = isCrit ? critMaxTargets : maxTargets;

            var tileListWeighted = new global::Utils.WeightedRandom<Data.IntPoint2D>();

            // With defenders, the attackable and empty weights are 80 and 0 under either
            // IsCritFail branch; with no defenders, every qualifying tile gets weight 1, which
            // makes the roll uniform.
            if (defenders.Length != 0)
            {
                ApplyWeightedRandomToAreaOfEffect(area, tileListWeighted, abilityContext.pieceAndTurnController,
                    abilityContext.damage.IsCritFail ? randomWeightForAttackableTiles : randomWeightForAttackableTilesWhenMissing,
                    abilityContext.damage.IsCritFail ? randomWeightForEmptyTiles : randomWeightForEmptyTilesWhenMissing);
            }
            else
            {
                ApplyWeightedRandomToAreaOfEffect(area, tileListWeighted, abilityContext.pieceAndTurnController, 1f, 1f);
            }
            
           
            
            //the target data per missile (pre calculated here, but needs to be used further on)
            var targetList = new TargetCounter[numberOfTargets];

            // Each missile rolls independently, so the same tile can be picked more than once.
            for(int i = 0; i < numberOfTargets; ++i) // getting a list of N target according to the weighted random
            {
                var targetPos = tileListWeighted.GetFromRandom(rnd.Value);
                var targetPiece = abilityContext.pieceAndTurnController.FindPieceWithPosition(targetPos, PieceAndTurnController.SearchPiece.All);

                // A tile without a piece gets an empty Target, and its missile flies to the tile
                // itself.
                Target target = targetPiece != null ? new Target(targetPiece) : new Target();

                targetList[i] = new TargetCounter { target = target, counter = 0, position = targetPos };
            }

            // Merges rolls by position: rolls A, B, A give [A:1], then [A:1, B:1], then [B:1,
            // A:2].
            foreach(var t in targetList)
            {
                var priorityTarget = new TargetCounter { target = t.target, counter = 1, position = t.position };
                // A counter of -1 marks that no earlier entry for this position has been found.
                TargetCounter oldTarget = new TargetCounter { target = t.target, counter = -1 };

                // updates already existing targets instead of adding new ones
                foreach(var indexed in indexedTargets)
                {
                    if (indexed.position.Equals(t.position)) 
                    { 
                        oldTarget = indexed;
                        priorityTarget.counter = indexed.counter; 
                        priorityTarget.counter++; 
                    }
                }

                // List.Remove compares the struct fields, so it removes the matching copy found in
                // the inner loop before the raised count is added.
                if (oldTarget.counter != -1) { indexedTargets.Remove(oldTarget); }

                indexedTargets.Add(priorityTarget);
            }

            //Building the sequence
            var abilitySequence = new SequentialSequence();

            // The start delay comes first in the outer sequential sequence.
            abilitySequence.AddSequence(new WaitSequenceNode(startDelay));

            // Holds the impact and damage nodes; it is appended after the flight phase, so its
            // delays count from when that phase ends.
            var missileParallel = new ParallelSequence();
            
            // Only the first bounce is used for the portal path.
            var hasBounces = abilityContext.bounces.Length != 0;

            // timeToTarget is shared: the impact loop sets it at build time and the flight nodes
            // overwrite it when they run.
            float timeToPortal = 0f;
            float timeToTarget = 0f;
            float highestMissileDelay = 0f;

            // Adds 0.1 s per missile to every impact delay, so 5 missiles add 0.5 s.
            var totalAnimationTime = numberOfTargets * 0.1f;

            // Missiles start one unit above the attacker's shoot transform.
            var casterPosition = abilityContext.attacker.pieceAssets.shootTransform.position + new UnityEngine.Vector3(0, 1f, 0);
            var portalPosition = UnityEngine.Vector3.zero;
            var portal2Position = UnityEngine.Vector3.zero;

            var upDelta = new UnityEngine.Vector3(0, 0.5f, 0);

            var count = 0;

            if (hasBounces)
            {
                // Portal entrance and exit positions come from the first bounce's enter and exit
                // tiles.
                portalPosition = abilityContext.boardModel.GetLocalPosForTile(abilityContext.bounces[0].BounceEnter());
                portal2Position = abilityContext.boardModel.GetLocalPosForTile(abilityContext.bounces[0].BounceExit());
                var distanceToPortal = (portalPosition + upDelta) - casterPosition;
                var distanceMagToPortal = distanceToPortal.magnitude;
                // Entrance leg time; a distance of 3 at the default speed of 0.5 gives 6 seconds.
                timeToPortal = distanceMagToPortal / projectileSpeed;
            }

            ParallelSequence missileFlightParallel = new ParallelSequence();

            // adds a sequence node for each missile
            foreach (var targetCounter in targetList)
            {
                LambdaSequenceNode missileSequence;

                if (hasBounces)
                {
                    // Copies count so the release time uses this missile's index rather than the
                    // loop variable.
                    var i = count;
                    // Launch delays are count * 0.05 computed at build time, so the fourth missile
                    // (count 3) leaves 0.15 s after the flight phase starts.
                    missileSequence =
                     new LambdaSequenceNode(() =>
                     {
                         var go = StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject, parent);
                         // This portal-leg object is released after the flight to the portal plus
                         // 0.055 s per missile index.
                         StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.ReleaseAfterTime(go,
                             timeToPortal + (i * 0.055f) 
                             );

                         var xzDelta = portalPosition - casterPosition;

                         go.gameObject.transform.position = casterPosition;
                         Fidelity.UnityMisc.Find.ComponentOnGameObject<UnityEngine.ParticleSystem>(this, go.gameObject).Play();
                         Ability.soundTriggers.projectile.InjectHapticModule(gameContext.hapticModule);
                         Ability.soundTriggers.projectile.Play(go.gameObject.transform);

                         if ((count * 0.05f) > highestMissileDelay) { highestMissileDelay = count * 0.05f; }

                         // Tweens t from 0 to 1 over timeToPortal and moves the missile linearly
                         // from the caster toward the portal entrance.
                         LeanTween.value(gameObject, 0, 1, timeToPortal)
                         .setOnStart(() =>
                         {

                         }).setOnUpdate((t) =>
                         {
                             var pos = casterPosition + xzDelta * t;
                             go.gameObject.transform.position = pos;

                         });
                     }).SetDelay(count * 0.05f);
                    missileFlightParallel.AddSequence(missileSequence);

                    // The first bounce's actions are added to the flight phase once per missile.
                    var bounceSequence = abilityContext.bounces[0].TriggerBounceActions();
                    missileFlightParallel.AddSequence(bounceSequence);

                    // Second leg: a new missile leaves the portal exit after timeToPortal plus 0.1
                    // s per missile index.
                    var enemyMissileSeq = new LambdaSequenceNode(() =>
                    {
                        var go = StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject, parent);
                        StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.ReleaseAfterTime(go, recycleProjectileAfter);

                        // A piece target is aimed half a unit above its object; an empty tile is
                        // aimed at the tile's board position.
                        var targetGO = targetCounter.target.piece?.GameObject;
                        var targPos = targetGO == null
                            ? abilityContext.boardModel.GetLocalPosForTile(targetCounter.position)
                            : targetGO.transform.position + upDelta;

                        var xzDelta = (targPos - portal2Position);

                        var distanceMag = xzDelta.magnitude;

                        // Leg time comes from the exit-to-target distance and is measured when the
                        // node runs.
                        timeToTarget = distanceMag / projectileSpeed;

                        if (timeToPortal + (count * 0.1f) > highestMissileDelay) { highestMissileDelay = timeToPortal + (count * 0.1f); }

                        go.gameObject.transform.position = portal2Position;
                        Fidelity.UnityMisc.Find.ComponentOnGameObject<UnityEngine.ParticleSystem>(this, go.gameObject).Play();
                        Ability.soundTriggers.projectile.InjectHapticModule(gameContext.hapticModule);
                        Ability.soundTriggers.projectile.Play(go.gameObject.transform);

                        LeanTween.value(gameObject, 0, 1, timeToTarget)
                        .setOnStart(() =>
                        {

                        }).setOnUpdate((t) =>
                        {
                            var pos = portal2Position + xzDelta * t;
                            go.gameObject.transform.position = pos;

                        });
                    }).SetDelay(timeToPortal + (count * 0.1f));

                    missileFlightParallel.AddSequence(enemyMissileSeq);

                    
                }
                else
                {
                    // Without bounces, each missile flies straight from the caster to its target.
                    missileSequence =
                   new LambdaSequenceNode(() =>
                   {
                       var go = StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject, parent);
                       StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.ReleaseAfterTime(go, recycleProjectileAfter);

                       var targetGO = targetCounter.target.piece?.GameObject;
                       // Same aiming rule as the portal-exit leg: half a unit above a piece, or
                       // the tile position when there is none.
                       var targPos = targetGO == null ? abilityContext.boardModel.GetLocalPosForTile(targetCounter.position) : targetGO.transform.position + upDelta;
                       var xzDelta = (targPos - casterPosition);

                       var distanceMag = xzDelta.magnitude;

                       timeToTarget = distanceMag / projectileSpeed;

                       if ((count * 0.05f) > highestMissileDelay) { highestMissileDelay = count * 0.05f; }

                       go.gameObject.transform.position = casterPosition;
                       Fidelity.UnityMisc.Find.ComponentOnGameObject<UnityEngine.ParticleSystem>(this, go.gameObject).Play();
                       Ability.soundTriggers.projectile.InjectHapticModule(gameContext.hapticModule);
                       Ability.soundTriggers.projectile.Play(go.gameObject.transform);

                       LeanTween.value(gameObject, 0, 1, timeToTarget)
                       .setOnStart(() =>
                       {

                       }).setOnUpdate((t) =>
                       {
                           var pos = casterPosition + xzDelta * t;
                           go.gameObject.transform.position = pos;

                       });
                   }).SetDelay(count * 0.05f);

                    missileFlightParallel.AddSequence(missileSequence);
                }

                count++;
            }

            // The flight nodes form one parallel step, so impacts begin only after that step has
            // finished.
            abilitySequence.AddSequence(missileFlightParallel);

            //only trigger impact VFX at the specified positions (regardless if it's a miss or not)
            foreach (var tc in indexedTargets)
            {
                // One impact and at most one damage node per distinct tile, however many missiles
                // picked it.
                var targetGO = tc.target.piece?.GameObject;
                var targPos = targetGO == null ? abilityContext.boardModel.GetLocalPosForTile(tc.position) : targetGO.transform.position;
                var flightEnd = targetGO == null ? targPos : targPos + upDelta;
                // Recomputed here at build time for the delay; without bounces, 5 missiles and a
                // distance of 2 give a delay of 0.5 + 0.5 + 0 + 4 = 5 seconds.
                timeToTarget = (flightEnd - (hasBounces ? portal2Position : casterPosition)).magnitude / projectileSpeed;

                var targSeq = new LambdaSequenceNode(() =>
                {
                    isCrit = abilityContext.damage.IsCritical;
                    numberOfTargets = isCrit ? critMaxTargets : maxTargets;

                    // The impact object is released after recycleProjectileAfter plus startDelay
                    // plus 0.1 s.
                    var go = StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(tileImpactId).gameObject, parent);
                    StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.ReleaseAfterTime(go, recycleProjectileAfter + startDelay + 0.1f);

                    // The impact effect is placed on the tile, while the sound below follows the
                    // piece when there is one.
                    go.gameObject.transform.position = abilityContext.boardModel.GetLocalPosForTile(tc.position);
                    if (targetGO != null)
                    {
                        Ability.soundTriggers.projectileHit.InjectHapticModule(gameContext.hapticModule);
                        Ability.soundTriggers.projectileHit.Play(targetGO.transform);
                    }
                    else
                    {
                        Ability.soundTriggers.projectileHit.InjectHapticModule(gameContext.hapticModule);
                        Ability.soundTriggers.projectileHit.Play(targPos);
                    }
                }).SetDelay(totalAnimationTime + extraDelayOnImpactVFX + timeToPortal + timeToTarget);

                missileParallel.AddSequence(targSeq);

                //the amount of dmg one missile deals is multiplied by the number of missiles that would hit the target
                var damage = new Damage((tc.counter * abilityContext.damage.Amount) + abilityContext.attacker.piece.GetStat(Stats.Type.MagicBonus));
                var isMiss = abilityContext.damage.IsCritFail;
                if (isMiss)
                {
                    // On a critical failure the damage is replaced by a zero-damage clone, and no
                    // effect is applied.
                    damage = abilityContext.damage.CloneWithNewDamage(0, 0, null);
                }

                // Empty tiles and portal pieces get the impact effect but no damage node.
                if (tc.target.piece != null && tc.target.piece.boardPieceId != DataKeys.BoardPieceId.Portal)
                {
                    var damageSeq = new LambdaSequenceNode(() =>
                    {
                        isCrit = abilityContext.damage.IsCritical;
                        numberOfTargets = isCrit ? critMaxTargets : maxTargets;
                        // Damage uses the game context's controllers, although the targets were
                        // found through the ability context's controller.
                        Damage.DealDamage(tc.target, damage, tc.target.piecePosition, abilityContext.attacker, gameContext.pieceAndTurnController,
                            gameContext.boardModel, gameContext.overkillController);
                        if(applyEffectToTargets && !isMiss)
                        {
                            tc.target.piece.EnableEffectState(effectToApply);
                        }
                    }).SetDelay(totalAnimationTime + extraDelayOnImpactVFX + timeToPortal + timeToTarget);

                    missileParallel.AddSequence(damageSeq);
                }

            }
            
            // Impacts and damage run as the final parallel step.
            abilitySequence.AddSequence(missileParallel);

            return abilitySequence;
        }

        /// <summary>
        /// Given a range MoveSet of AoE and an WeightedRandom&lt;IntPoint2D&gt; to use as a destination store,
        /// parses all tiles of the AoE and adds them to the WeightedRandom with a different weight based 
        /// if the tile has the attacker, an empty tile, or an enemy unit
        /// </summary>
        /// <param name="areaOfEffect">The MoveSet of range of the AoE</param>
        /// <param name="weightedRandom">The WeightedRandom to add the tiles to</param>
        /// <param name="pieceAndTurnController">Needed because some pieces, even though are attackable, dont affect the damage roll</param>
        /// <param name="weightForAttackableTile"></param>
        /// <param name="weightForEmptyTile"></param>
        void ApplyWeightedRandomToAreaOfEffect(Data.MoveSet areaOfEffect, WeightedRandom<Data.IntPoint2D> weightedRandom,
            PieceAndTurnController pieceAndTurnController, float weightForAttackableTile, float weightForEmptyTile)
        {
            // Tiles with the Attack action are added only when they hold a non-portal piece. Other
            // tiles are added only when they are empty, so occupied non-attack tiles, empty attack
            // tiles and portals are never candidates.
            areaOfEffect.ForEach((tile, action, _) =>
            {
                var piece = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);

                if (action == Data.ActionType.Attack)
                {
                    if( piece != null && !piece.HasPieceType(DataKeys.PieceType.Portal))
                    {
                        weightedRandom.Add(tile, weightForAttackableTile);
                    }
                }
                else if( piece == null)
                {
                    weightedRandom.Add(tile, weightForEmptyTile);
                }
            });
        }


    }
}
