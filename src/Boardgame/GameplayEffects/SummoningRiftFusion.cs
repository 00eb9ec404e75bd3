/*
 * Fuses two pieces into one larger rift. The piece on the target tile is destroyed first, a
 * projectile arcs from it to the casting rift, the caster is then destroyed, and a bigger rift
 * spawns on the caster's tile. BuildSequence works out the network id, the spawn settings and the
 * projectile path before any node runs, and returns them as a sequential chain of nodes.
 * PlayDestructionVfxAndSfx gives both destroyed pieces the same death effect.
 */
using System;
using UnityEngine;
using Bowser;
using Boardgame.BoardEntities;
using Fidelity;
using Boardgame.Sequence;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Board;
using Boardgame.Haptic;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.GameplayEffects
{
    internal class SummoningRiftFusion : GameplaySequence
    {
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            SpellSequence spellSequence = GetComponent<SpellSequence>();
            
            Piece attacker = abilityContext.attacker.piece;
            Piece defender = gameContext.pieceAndTurnController.FindPieceWithPosition(abilityContext.targetTile, PieceAndTurnController.SearchPiece.All);

            // The id is generated while building, so the spawn settings below are complete before
            // any node runs.
            int networkId = NetworkIDController.GenerateLocalNetworkID();

            // Figure out which bigger sized rift we'll spawn
            DataKeys.BoardPieceId biggerRiftPiece = attacker.boardPieceId switch
            {
                DataKeys.BoardPieceId.SummoningRiftSmall => DataKeys.BoardPieceId.SummoningRiftMedium,
                _ => DataKeys.BoardPieceId.SummoningRiftBig
            };
            
            // A small caster becomes a medium rift, and any other caster falls through to the big
            // rift. The rotation comes from the defender's transform, read now while that piece
            // still exists.
            PieceSpawnSettings biggerRiftSpawnSettings = new PieceSpawnSettings(biggerRiftPiece, attacker.Team)
                .SetSpawnTile(attacker.gridPos.min) // The smaller rift already covers that tile and when the small piece is removed this is a newly empty spot on the board
                .SetFixedRotation(defender.GameObject.transform.rotation.y)
                .SetNetworkId(networkId);
            
            // Build actual timeline

            SequentialSequence container = new SequentialSequence();

            // Start and end are read from the mid transforms at build time, so the arc uses where
            // the pieces stand before any node runs.
            Vector3 start = defender.GetPieceInternalAssets().midTransform.position;
            Vector3 end = attacker.GetPieceInternalAssets().midTransform.position;
            Vector3 xzDelta = end - start;
            
            container.AddSequence(
                new LambdaSequenceNode(() =>
                {
                    // The death effect plays before DestroyPiece, while the piece's transform can
                    // still be read.
                    PlayDestructionVfxAndSfx(defender, abilityContext.randomSeed, gameContext.hapticModule);
                    
                    gameContext.pieceAndTurnController.DestroyPiece(defender);
                })
            );
            
            // Play projectile particle
            var projectileParticle = spellSequence.projectileParticle;
            // The projectile is acquired, placed at the start and its particles started during the
            // build, not inside a node. The pool reclaims it 0.1 s after the flight's duration.
            var spawnedProjectile =
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(projectileParticle.vfxId).gameObject, null);
           
            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(spawnedProjectile, projectileParticle.duration + 0.1f);
            spawnedProjectile.gameObject.transform.position = start;
            Fidelity.UnityMisc.Find.ComponentOnGameObject<ParticleSystem>(this, spawnedProjectile.gameObject).Play();

            System.Action<float> moveTile = (float t) =>
            {
                // t runs from 0 to 1. The straight part interpolates the full start-to-end vector,
                // and the sine adds an arc that is 0 at both ends and peaks 4 units up at t = 0.5.
                Vector3 pos = start + xzDelta * t;
                pos.y += Mathf.Sin(Mathf.PI * t) * 4;
                spawnedProjectile.gameObject.transform.position = pos;
            };

            // The tween is a node in the chain, so the caster is only destroyed after the
            // projectile has finished its flight.
            container.AddSequence(new TweenSequenceNode(LeanTween.value(spawnedProjectile.gameObject, 0f, 1f, projectileParticle.duration).setOnUpdate(moveTile)));
            
            container.AddSequence(new LambdaSequenceNode(() =>
            {
                PlayDestructionVfxAndSfx(attacker, abilityContext.randomSeed, gameContext.hapticModule);

                // The hit sound comes from the ability named in the damage context and plays at
                // the caster before the caster is removed.
                var ability = AbilityFactory.GetAbility(abilityContext.damage.AbilityKey);

                ability.soundTriggers.projectileHit.InjectHapticModule(gameContext.hapticModule);
                ability.soundTriggers.projectileHit.Play(attacker.GameObject.transform, abilityContext.randomSeed);

                gameContext.pieceAndTurnController.DestroyPiece(attacker);
            }));

            // The larger rift spawns on the caster's old min tile, which DestroyPiece has just
            // freed.
            container.AddSequence(new LambdaSequenceNode(0.8f, () =>
            {
                gameContext.pieceSpawner.SpawnNewPiece(biggerRiftSpawnSettings);
            }));
            
            container.AddSequence(new WaitSequenceNode(1));

            return container;
        }

        /// <summary>
        /// Plays the piece's configured death VFX at its local transform and hides the piece by
        /// scaling it to zero. It then plays the piece's death sound with haptics injected.
        /// </summary>
        void PlayDestructionVfxAndSfx(Piece piece, int randomSeed, IHapticModule hapticModule)
        {
            var transform = piece.GameObject.transform;
            piece.GetPieceConfig().CustomDeathVfx.Play(transform.localPosition, transform.localRotation, transform.localScale);
            
            piece.GameObject.transform.localScale = Vector3.zero;

            piece.GetPieceConfig().soundTriggers.onDeath.InjectHapticModule(hapticModule);
            piece.GetPieceConfig().soundTriggers.onDeath.Play(transform, randomSeed);
        }
    }
}
