/*
 * Builds the timed chain of sequence nodes that plays a spell: a charge-up sound and optional
 * wait, buildup particles at the spell origin, an optional projectile flight for each bounce
 * segment, then hit particles and sounds running alongside the gameplay impact. BuildSequence
 * calls Setup first, which fills origin, hitPosition, spellParent, customHitEffects and
 * gameContext; the stage lambdas read these fields when they run, so Setup must come before any
 * node executes. Particles are taken from GameObjectPool and released after their stage. Sounds go
 * through Ability.soundTriggers keyed by a transform, so each Stop uses the same transform its
 * Play used.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Prototyping;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
namespace Boardgame.GameplayEffects
{
    public class SpellSequence : GameplaySequence
    {
        [Header("Main Settings")]
        [Tooltip("Use when the spell triggers the spell sequence manually")]
        public bool useCustomTriggers = false;
        /// <summary>
        /// When true, DoImpact skips DealAndShowDamage; the FormerlySerializedAs attribute keeps
        /// values saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("manuallyDealDamageSomewhereElse")]
        [Tooltip("In cases where a second GameplaySequence component is the one that deals the damage")]
        public bool skipApplySpellDamage = false;
        /// <summary>
        /// When true, DoImpact skips the pushback loop even if Ability.pushbackTiles is above zero.
        /// </summary>
        [Tooltip("In cases where a second GameplaySequence component is the one that triggers pushback on the defenders")]
        public bool skipTriggerPushback = false;
        /// <summary>
        /// When true, DoImpact adds no GetSpawnBoardPiecesSequence step.
        /// </summary>
        [Tooltip("For when spawning is handled in custom gameplay sequences")]
        public bool skipSpawnStep = false;
        
        /// <summary>
        /// GetInitSequence adds its wait only when this is true and the attacker is visible or fog
        /// of war is off; the charge-up sound plays either way.
        /// </summary>
        [FormerlySerializedAs("hasPreInitState")]
        public bool hasInitState = true;
        /// <summary>
        /// When false, GetProjectileSequence returns null and the spell goes straight from buildup
        /// to hit.
        /// </summary>
        public bool hasProjectile = false;
        /// <summary>
        /// When true, the init and buildup waits come from the attacker's animation-event listener
        /// instead of fixed durations.
        /// </summary>
        [SerializeField] private bool isControlledByAnimationEvents = false;

#region projectile settings
        [DrawIf("hasProjectile", true, DrawIfAttribute.DisablingType.DontDraw)][SerializeField] private TrajectoryType trajectoryType;
        [Header("Projectile Settings")]
        [DrawIf("hasProjectile", true, DrawIfAttribute.DisablingType.DontDraw)][SerializeField] private float speed = 1f;
        /// <summary>
        /// Each hop except the last covers the remaining horizontal distance divided by this, e.g.
        /// 10 units with 1.25 gives an 8 unit hop.
        /// </summary>
        [DrawIf("hasProjectile", true, DrawIfAttribute.DisablingType.DontDraw), DrawIf("trajectoryType", TrajectoryType.Throwing, DrawIfAttribute.DisablingType.DontDraw), SerializeField] [Range(1, 4)] private float bounceFalloff = 1.25f;
        /// <summary>
        /// Hop count used only on the final segment; every other segment flies a single hop.
        /// </summary>
        [DrawIf("hasProjectile", true, DrawIfAttribute.DisablingType.DontDraw), DrawIf("trajectoryType", TrajectoryType.Throwing, DrawIfAttribute.DisablingType.DontDraw), SerializeField] private int numberOfBounces = 1;
        /// <summary>
        /// Apex height above the landing point for the first hop.
        /// </summary>
        [DrawIf("hasProjectile", true, DrawIfAttribute.DisablingType.DontDraw), DrawIf("trajectoryType", TrajectoryType.Throwing, DrawIfAttribute.DisablingType.DontDraw), SerializeField] private float throwingHeight = 8f;
        /// <summary>
        /// Multiplies the apex height on each hop after the first, e.g. 8, then 4, then 2 with 0.5.
        /// </summary>
        [DrawIf("hasProjectile", true, DrawIfAttribute.DisablingType.DontDraw), DrawIf("trajectoryType", TrajectoryType.Throwing, DrawIfAttribute.DisablingType.DontDraw), SerializeField] private float bounciness = .5f;

        private enum TrajectoryType
        {
            Throwing,
            Projectile
        }
#endregion
#region particle settings
        [Header("Particle Settings")]
        [FormerlySerializedAs("initialParticlesDelay")] public float initialStateTime = 0f;
        [FormerlySerializedAs("initialParticles")] public ParticleSetting buildupParticles;
        public bool wobbleTargetsOnHit = false;
        public ParticleSetting projectileParticle;
        /// <summary>
        /// Wait inserted after the hit particles start and before the impact, when above zero.
        /// </summary>
        public float impactParticlesStartAheadTime;
        public ParticleSetting hitParticles;
        #endregion
        #region spell origin and target settings
        [Header("Spell Origin and Hit Transform Settings")]
        public TransformSettings transformSettings;
        #endregion
        
        private GameContext gameContext;

        /// <summary>
        /// Transform the buildup and projectile particles start from; set in Setup.
        /// </summary>
        private Transform origin;
        /// <summary>
        /// Target point of the spell; used as the hit particle's local position under spellParent
        /// and as the end of each bounce segment.
        /// </summary>
        private Vector3 hitPosition;

        /// <summary>
        /// Parent for projectile and hit particles, found by name in Setup.
        /// </summary>
        private Transform spellParent;

        /// <summary>
        /// All CustomSpellSequenceHitEffect components on this GameObject, run at the end of
        /// DoImpact.
        /// </summary>
        private CustomSpellSequenceHitEffect[] customHitEffects;
        /// <summary>
        /// Can return null when the attacker has no animation-event listener; that case only logs a
        /// warning.
        /// </summary>
        private ISequenceNode WaitForAnimation(AbilityContext abilityContext)
        {
            var waitForAnim = abilityContext.attacker.pieceAssets.CreateWaitForAnimationSequence();
            if (waitForAnim == null)
            {
                RG.LogWarn($"SpellSequence on ability {gameObject.name} is animation controlled, but no animation event listener exists.");
            }
            return waitForAnim;
        }

        private void StopOnUseSound(AbilityContext abilityContext)
        {
            Ability.soundTriggers.onUse.Stop(abilityContext.attacker.gameObject.transform);
        }
        private void PlayChargeUpSound(AbilityContext abilityContext)
        {
            // The haptic module comes from the gameContext stored in Setup, so this needs Setup to
            // have run.
            Ability.soundTriggers.chargeUp.InjectHapticModule(gameContext.hapticModule);
            Ability.soundTriggers.chargeUp.Play(abilityContext.attacker.gameObject.transform, abilityContext.randomSeed);
        }
        
        private void StopChargeUpSound(AbilityContext abilityContext)
        {
            Ability.soundTriggers.chargeUp.Stop(abilityContext.attacker.gameObject.transform);
        }
        private void PlayProjectileSound(AbilityContext abilityContext, Transform onTransform)
        {
            Ability.soundTriggers.projectile.InjectHapticModule(gameContext.hapticModule);
            Ability.soundTriggers.projectile.Play(onTransform, abilityContext.randomSeed);
        }
        private void StopProjectileSound(Transform onTransform)
        {
            Ability.soundTriggers.projectile.Stop(onTransform);
        }
        private void PlayProjectileHitSound(AbilityContext abilityContext, Transform onTransform)
        {
            Ability.soundTriggers.projectileHit.InjectHapticModule(gameContext.hapticModule);
            Ability.soundTriggers.projectileHit.Play(onTransform, abilityContext.randomSeed);
        }
        
        private void PlayProjectileHitArmorSound(AbilityContext abilityContext, Transform onTransform)
        {
            Ability.soundTriggers.projectileHitArmor.InjectHapticModule(gameContext.hapticModule);
            Ability.soundTriggers.projectileHitArmor.Play(onTransform, abilityContext.randomSeed);
        }
        private void StopProjectileHitSound(Transform onTransform)
        {
            Ability.soundTriggers.projectileHit.Stop(onTransform);
        }

        /// <summary>
        /// Starts with the charge-up sound, which keeps playing until the buildup stage stops it.
        /// </summary>
        public ISequenceNode GetInitSequence(AbilityContext abilityContext)
        {
            SequentialSequence initSequence = new SequentialSequence();
            initSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // play charge up sound on init, to prevent it being pre-empted by the projectile sound
                PlayChargeUpSound(abilityContext);
            }));
            
            var pieceFogOfWar = abilityContext.attacker.piece.GetPieceFogOfWar();
            // A piece with no fog-of-war component counts as not visible.
            var isVisible = pieceFogOfWar != null && pieceFogOfWar.IsVisible;
            var fogOfWarEnabled = abilityContext.attacker.piece.GetPieceConfig().fogOfWarEnabled;
            if (hasInitState)
            {
                // Hidden attackers skip the wait entirely when fog of war is on.
                if(isVisible || !fogOfWarEnabled)
                {
                    if (isControlledByAnimationEvents)
                    {
                        initSequence.AddSequence(WaitForAnimation(abilityContext));
                    }
                    else
                    {
                        initSequence.AddSequence(new WaitSequenceNode(initialStateTime));
                    }
                }
            }
            
            return initSequence;
        }

        /// <summary>
        /// The particle local is shared by the first and last lambdas: the first assigns it and the
        /// last releases it.
        /// </summary>
        public ISequenceNode GetBuildupSequence(AbilityContext abilityContext)
        {
            SequentialSequence buildupSequence = new SequentialSequence();
            bool hasParticle = buildupParticles.GetVFXPrefab() != null;
            PooledGameObject particle = default;
            if (hasParticle)
            {
                buildupSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    var pos = origin.position;
                    // The local position is computed against spellParent while the parent given is
                    // origin, so the world position is set explicitly right after creation.
                    var particlePos = spellParent.InverseTransformPoint(pos);
                    particle = CreateParticleSystem(buildupParticles.vfxId, particlePos, origin);
                    particle.gameObject.transform.position = pos;
                }));
            }
            
            var pieceFogOfWar = abilityContext.attacker.piece.GetPieceFogOfWar();
            var isVisible = pieceFogOfWar != null && pieceFogOfWar.IsVisible;
            // Unlike the init stage, fog of war being off does not count here; only a visible
            // attacker waits on animation.
            if (isControlledByAnimationEvents && isVisible)
            {
                buildupSequence.AddSequence(WaitForAnimation(abilityContext));
            }
            else
            {
                buildupSequence.AddSequence(new WaitSequenceNode(buildupParticles.duration));
            }
                        
            // Runs after the wait, whichever kind was chosen, releasing the particle and ending
            // the charge-up sound.
            buildupSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                if (hasParticle)
                {
                    GameObjectPool.Instance.ReleaseAfterTime(particle, buildupParticles.recycleEffectAfterSeconds);
                }
                
                StopChargeUpSound(abilityContext);
            }));
            return buildupSequence;
        }

        /// <summary>
        /// Returns null when there is no projectile or no projectile VFX; otherwise one lazy flight
        /// node plus one cleanup lambda per bounce segment.
        /// </summary>
        public ISequenceNode GetProjectileSequence(AbilityContext abilityContext)
        {
            if (!hasProjectile) return null;
            if (projectileParticle.GetVFXPrefab() == null)
            {
                RG.LogWarn(gameObject.name + " hasProjectile is true, but projectileParticle VFX was not set");
                return null;
            }
            
            SequentialSequence projectileSequence = new SequentialSequence();
            for (int i = 0; i < abilityContext.NumBounceSegments; i++)
            {
                // Copying the loop index gives each closure its own value instead of the shared
                // loop variable.
                int bounceIndex = i;
                PooledGameObject particle = default;
                // The callback receives this node's own SequentialSequence and fills it, so the
                // origin position and segment are read when this node is reached rather than when
                // the sequence is built.
                projectileSequence.AddSequence(new LazySequenceNode((SequentialSequence delayedFilledOutNode) =>
                {
                    var pos = origin.position;
                    var particlePos = spellParent.InverseTransformPoint(pos);
                    particle = CreateParticleSystem(projectileParticle.vfxId, particlePos, spellParent);
                    PlayProjectileSound(abilityContext, particle.gameObject.transform);
                    var (start, end) = abilityContext.GetBounceSegment(pos, hitPosition, bounceIndex);
                    // convert positions from grid space to world space
                    start = transform.TransformPoint(start);
                    end = transform.TransformPoint(end);

                    // True only for the segment past the last bounce, e.g. index 2 when bounces
                    // has 2 entries; only that segment uses numberOfBounces hops.
                    bool isFinalBounce = bounceIndex == abilityContext.bounces.Length;
                    switch (trajectoryType)
                    {
                        case TrajectoryType.Throwing:
                            delayedFilledOutNode.AddSequence(new CoroutineSequenceNode(FireBouncingProjectile(abilityContext, particle, start, end, isFinalBounce ? numberOfBounces : 1)));
                            break;
                        case TrajectoryType.Projectile:
                            delayedFilledOutNode.AddSequence(FireStraightProjectile(particle, start, end));
                            break;
                    }

                    // The final segment has no bounce entry, so no bounce actions are added for
                    // it.
                    if (bounceIndex < abilityContext.bounces.Length)
                    {
                        delayedFilledOutNode.AddSequence(abilityContext.bounces[bounceIndex].TriggerBounceActions());
                    }
                }));
                
                projectileSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    StopProjectileSound(particle.gameObject.transform);
                    float recycleDelay =  projectileParticle.recycleEffectAfterSeconds;
                    // A zero delay becomes the smallest positive float, so ReleaseAfterTime always
                    // gets a delay above zero.
                    if (recycleDelay == 0f) recycleDelay = float.Epsilon;
                    GameObjectPool.Instance.ReleaseAfterTime(particle, recycleDelay);
                }));
            }
            
            return projectileSequence;
        }

        /// <summary>
        /// Flight time is distance over speed, e.g. 6 units at speed 2 takes 3 seconds.
        /// </summary>
        private SequenceNode FireStraightProjectile(PooledGameObject particle, Vector3 start, Vector3 end)
        {
            Vector3 direction = end - start;
            float flightTime = direction.magnitude / speed;
            SequentialSequence firingSequence = new SequentialSequence();
            firingSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                if (projectileParticle.faceTarget)
                {
                    // LookRotation of the negated direction points the particle's forward axis
                    // back toward the start.
                    var rot = Quaternion.LookRotation(-direction.normalized);
                    particle.gameObject.transform.SetPositionAndRotation(start, rot);
                }
                else
                {
                    particle.gameObject.transform.position = start;
                }
            }));
            firingSequence.AddSequence(new TweenSequenceNode(LeanTween.move(particle.gameObject, end, flightTime)));
            return firingSequence;
        }
        
        /// <summary>
        /// Flies numBounces ballistic hops from start to end, using speed as gravity; after each
        /// hop the projectile is placed exactly on the landing point, which becomes the next start.
        /// </summary>
        private IEnumerator FireBouncingProjectile(AbilityContext abilityContext, PooledGameObject particle, Vector3 start, Vector3 end, int numBounces)
        {
            Transform projectile = particle.gameObject.transform;
            float height = throwingHeight;
            projectile.position = start;
            Vector3 prevPos = Vector3.zero;
            for (int i = 0; i < numBounces; i++)
            {
                // Only the horizontal offset to the end counts, so hops are spaced by ground
                // distance.
                Vector3 direction = new Vector3(end.x, 0f, end.z) - new Vector3(start.x, 0f, start.z);
                float distance;
                if (i == numBounces - 1)
                {
                    distance = direction.magnitude;
                }
                else
                {
                    distance = direction.magnitude / bounceFalloff;
                }

                
                Vector3 nextPos = start + direction.normalized * distance;
                var tileCoordsOfPos = abilityContext.boardModel.GetTileCoordinatesAtLocalPos(nextPos);
                // Intermediate landings take the height of the tile under them; the last hop lands
                // exactly on end.
                nextPos = (i == numBounces - 1) ? end : new Vector3(nextPos.x, abilityContext.boardModel.GetLocalPosForTile(tileCoordsOfPos).y, nextPos.z);

                if (i > 0)
                {
                    height *= bounciness;
                }

                // The apex is at least 2 units above both start and end, e.g. start.y 3 with
                // nextPos.y 0 and height 2 gives 2, which is raised to 5.
                float maxHeight = nextPos.y + height;
                if (maxHeight - start.y <= 0) maxHeight = start.y + 2f;
                if (maxHeight - end.y <= 0) maxHeight = end.y + 2; // so we don't land beneath the target
                // Launch speed is sqrt(2 g h) with speed as g, e.g. speed 1 and a rise of 8 gives
                // 4.
                Vector3 velocity = new Vector3
                {
                    y = Mathf.Sqrt(-2 * -speed * (maxHeight - start.y))
                };

                // bouncing up to max height
                var timeToMaxHeight = Mathf.Sqrt(-2 * (maxHeight - start.y) / -speed);
                // With speed 1 and apex 8 above both ends, each half takes 4 seconds, so flight
                // time is 8 and the horizontal speed is distance / 8.
                var timeToDropDown = Mathf.Sqrt(-2 * (maxHeight - nextPos.y) / -speed);
                var flightTime = timeToMaxHeight + timeToDropDown;
                var velocityXZ = distance / flightTime;
                velocity.x = velocityXZ * direction.normalized.x;
                velocity.z = velocityXZ * direction.normalized.z;
                float elapsedTime = 0f;
                // Per-frame stepping does not land exactly on nextPos, which is why the position
                // is snapped after the loop.
                while (elapsedTime < flightTime)
                {
                    projectile.Translate(
                        velocity.x * Time.deltaTime,
                        (velocity.y - speed * elapsedTime) * Time.deltaTime,
                        velocity.z * Time.deltaTime,
                        Space.World
                    );
                    // prevPos starts at zero and is updated only when facing is on; the rotation
                    // looks back along the path just travelled.
                    if (prevPos != projectile.position && projectileParticle.faceTarget)
                    {
                        var currPos = projectile.position;
                        var rotation = Quaternion.LookRotation(prevPos - currPos);
                        projectile.rotation = rotation;
                        prevPos = currPos;
                    }
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }

                projectile.position = nextPos;
                start = nextPos;
            }
        }
        /// <summary>
        /// The gameContext parameter hides the field of the same name inside this method.
        /// </summary>
        public ISequenceNode GetHitSequence(GameContext gameContext, AbilityContext abilityContext)
        {
            SequentialSequence hitSequence = new SequentialSequence();
            bool hasParticle = hitParticles.GetVFXPrefab() != null;
            PooledGameObject particle = default;
            hitSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                if (hasParticle)
                {
                    particle = CreateParticleSystem(hitParticles.vfxId, hitPosition, spellParent);    
                    // The armor sound plays only when a piece at the target tile has armor above
                    // zero and an armor sound trigger exists; otherwise the normal hit sound
                    // plays.
                    var attackedPiece = abilityContext.pieceAndTurnController.FindPieceWithPosition(abilityContext.targetTile, PieceAndTurnController.SearchPiece.TurnQueue);
                    var hitArmor = attackedPiece != null && attackedPiece.GetStat(Stats.Type.Armor) > 0;
                    var hasArmorSound = Ability.soundTriggers.projectileHitArmor.HasTrigger;
                    var playArmorSound = hitArmor && hasArmorSound;

                    RG.Log("hitArmor", $"projectile hit - hasArmour: {hitArmor}, hasArmourSound: {hasArmorSound}, playArmorSound: {playArmorSound}");

                    if (playArmorSound)
                    {
                        PlayProjectileHitArmorSound(abilityContext, particle.gameObject.transform);
                    }
                    else
                    {
                        // fallback to use the default sound if no armour sound, or if no armour is hit
                        PlayProjectileHitSound(abilityContext, particle.gameObject.transform);
                    }
                }

                // Tile particles show even when no hit VFX is set.
                ShowTileParticles(abilityContext);
            }));
            if (impactParticlesStartAheadTime > 0f)
            {
                hitSequence.AddSequence(new WaitSequenceNode(impactParticlesStartAheadTime));
            }
            // The impact runs in parallel with a wait of the longer particle duration, so this
            // stage lasts at least that long.
            var hitTime = Math.Max(hitParticles.duration, tileParticleCenter.particle.duration);
            hitSequence.AddSequence(ParallelSequence.InParallel(DoImpact(gameContext, abilityContext), new WaitSequenceNode(hitTime)));
            hitSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // Release and stop happen only when a hit particle was created.
                if (hasParticle)
                {
                    GameObjectPool.Instance.ReleaseAfterTime(particle, hitParticles.recycleEffectAfterSeconds);
                    StopProjectileHitSound(particle.gameObject.transform);
                }
            }));
            return hitSequence;
        }

        /// <summary>
        /// Gameplay part of the hit: wobble, damage, effect states, tile layers and pushback in one
        /// lambda, then optional gas, corruption, spawn and custom-effect steps in that order.
        /// </summary>
        private ISequenceNode DoImpact(GameContext gameContext, AbilityContext abilityContext)
        {
            SequentialSequence impactSequence = new SequentialSequence();
            impactSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // must be run at before custom effects, otherwise you might get in a situation where damage is dealt twice
                if (wobbleTargetsOnHit && abilityContext.defenders.Length > 0)
                {
                    for (int i = 0; i < abilityContext.defenders.Length; i++)
                    {
                        abilityContext.defenders[i].piece.AnimateWobble();
                    }
                }
                
                if (!skipApplySpellDamage)
                {
                    DealAndShowDamage(abilityContext);
                }
                ApplyEffectStates(abilityContext);
                AddTilesToTileLayer(abilityContext);
                if (!skipTriggerPushback && Ability.pushbackTiles > 0 )
                {
                    // Pushback is directed away from the last bounce exit, or from the attacker's
                    // grid corner when there are no bounces.
                    IntPoint2D bounceExit = abilityContext.bounces.Length == 0 ? abilityContext.attacker.piece.gridPos.min : abilityContext.bounces[abilityContext.bounces.Length - 1].BounceExit();
                    for (int i = 0; i < abilityContext.defenders.Length; i++)
                    {
                        TriggerPushback(abilityContext.defenders[i].piece.gridPos.min - bounceExit,
                            abilityContext.defenders[i].piece, Ability.pushbackTiles, abilityContext.boardModel);
                    }
                }
            }));
            
            if (Ability.ignitesGas)
            {
                // Square area centred on the target tile with side 2r+1, e.g. range 1 at (5,5)
                // gives corner (4,4) and (3,3) as second argument.
                var aoeRect = new TileRect(
                    new IntPoint2D(abilityContext.targetTile.x - Ability.GetAreaOfEffectRange(), abilityContext.targetTile.y - Ability.GetAreaOfEffectRange()),
                    new IntPoint2D(Ability.GetAreaOfEffectRange() * 2 + 1, Ability.GetAreaOfEffectRange() * 2 + 1)
                    );
                impactSequence.AddSequence(IgniteGas(aoeRect, abilityContext));
            }

            if (Ability.empowersCorruption)
            {
                impactSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    EmpowerCorruption(abilityContext);
                }));
            }
            
            if (!skipSpawnStep)
            {
                impactSequence.AddSequence(GetSpawnBoardPiecesSequence(gameContext, abilityContext, abilityContext.pieceAndTurnController, gameContext.gameDataAPI));
            }

            // Each custom effect's OnHit runs in one lambda first, then all their OnHitSequence
            // nodes run in parallel.
            if (customHitEffects.Length > 0)
            {
                impactSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    foreach (var customSpellAction in customHitEffects)
                    {
                        customSpellAction.OnHit(Ability, abilityContext.attacker, abilityContext.targetTile, abilityContext.defenders,
                            abilityContext.damage, abilityContext.pieceAndTurnController, abilityContext.overkillController, abilityContext);
                    }
                }));
                var customHitActions = new ParallelSequence();
                foreach (var customSpellAction in customHitEffects)
                {
                    customHitActions.AddSequence(customSpellAction.OnHitSequence(Ability, abilityContext, gameContext));
                }
                impactSequence.AddSequence(customHitActions);
            }
            
            return impactSequence;
        }

        /// <summary>
        /// Collects corrupted tiles in the area first, then spreads, so tiles corrupted during this
        /// call do not spread again in the same call.
        /// </summary>
        private void EmpowerCorruption(AbilityContext abilityContext)
        {
            MoveSet movesInAoe = abilityContext.areaOfEffect;
            var boardModel = abilityContext.boardModel;
            List<IntPoint2D> activeTiles = new List<IntPoint2D>();

            movesInAoe.ForEachMove((point, _, _) =>
            {
                var tileEffectState = boardModel.GetTileEffectState(point);

                if (tileEffectState.IsActive(Board.TileEffect.Corruption))
                {
                    activeTiles.Add(point);
                }
            });
            
            foreach (IntPoint2D pos in activeTiles)
            {
                foreach (IntPoint2D neighbor in boardModel.GetNeighborTiles(pos))
                {
                    var tileEffectState = boardModel.GetTileEffectState(neighbor);

                    // Only neighbours with no active layers for the current turn get an infinite
                    // corruption layer.
                    if (!tileEffectState.HasActiveLayers(abilityContext.pieceAndTurnController.CurrentTurn))
                    {
                        boardModel.AddInfiniteTileLayer(Board.TileEffect.Corruption, new TileRect(neighbor));
                    }
                }
            }
        }

        public void Setup(AbilityContext abilityContext, GameContext gameContext)
        {
            origin = GetSpellOriginTransform(transformSettings, abilityContext);
            hitPosition = GetHitPosition(transformSettings.spellTarget, abilityContext.targetTile, offsetY, gameContext.pieceAndTurnController, gameContext.boardModel);
            spellParent = Fidelity.UnityMisc.Find.ChildTransformByName(this, "/LevelAssets");
            // GetComponents returns an empty array when there are none, so DoImpact's Length check
            // leaves out the custom step.
            customHitEffects = GetComponents<CustomSpellSequenceHitEffect>();
            this.gameContext = gameContext;
        }

        /// <summary>
        /// Setup runs even when useCustomTriggers returns null, so the fields are ready for later
        /// calls to the public Get methods.
        /// </summary>
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            Setup(abilityContext, gameContext);
            if (useCustomTriggers)
            {
                return null;
            }

            SequentialSequence spellSequence = new SequentialSequence();
            spellSequence.AddSequence(GetInitSequence(abilityContext));
            spellSequence.AddSequence(GetBuildupSequence(abilityContext));
            spellSequence.AddSequence(GetProjectileSequence(abilityContext));
            spellSequence.AddSequence(GetHitSequence(gameContext, abilityContext));
            return spellSequence;
        }

        /// <summary>
        /// Takes a pooled instance of the registry prefab under parent, places it at localPos and
        /// plays every ParticleSystem in it and its children.
        /// </summary>
        private PooledGameObject CreateParticleSystem(DataKeys.VFXId vfxId, Vector3 localPos, Transform parent)
        {
            var particle = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId), parent);
            particle.gameObject.transform.localPosition = localPos;
            var particleSystems = particle.gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (var par in particleSystems)
            {
                par.Play();
            }
            return particle;
        }
    }
}
