/*
 * Makes the attacker leap onto a target tile and damage the defenders, with a grapple hook
 * launched alongside. BuildSequence waits for the attacker's animation, then runs
 * JumpDamageSequence and GrappleHookSequence in parallel. JumpDamageSequence moves the attacker's
 * piece, commits its board position, plays a hit sound and then damages each other defender. A
 * defender on the landing tile is moved to a nearby free tile; other defenders may be knocked
 * back.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.PrefabRegistries;
using Prefabs.ParticleEffects;
using UnityEngine;
using Fidelity.Singleton;
using Sequence = Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{

    public class PlayerLeap : GameplaySequence
    {
        public bool applyKnockback = false;
        public int knockbackDistance = 1;
        public float slideDuration = 0.25f;
        public float jumpHeight = 5f;
        public float heightGainTime = 1.25f;
        public DataKeys.VFXId impactVfx;

        public GameObject grappleHookPrefab;
        public GrappleHook.Config grappleConfig;

        internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var outerSeq = new Sequence.SequentialSequence();
            outerSeq.AddSequence(abilityContext.attacker.pieceAssets.CreateWaitForAnimationSequence());

            // The parallel part is created inside the LazySequenceNode callback rather than
            // directly in BuildSequence.
            var lambda = new Sequence.LazySequenceNode(
                    seq =>
                    {
                        var parSeq = new Sequence.ParallelSequence();
                        parSeq.AddSequence(JumpDamageSequence(abilityContext, gameContext));
                        parSeq.AddSequence(GrappleHookSequence(abilityContext, gameContext));
                        seq.AddSequence(parSeq);
                    }
                );

            outerSeq.AddSequence(lambda);

            return outerSeq;
        }

        Sequence.ISequenceNode JumpDamageSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // pieceGettingJumpedOn holds the attacker's piece; it is the one that moves, and it is
            // skipped when damage is dealt.
            var pieceGettingJumpedOn = abilityContext.attacker.piece;

            var targetTile = abilityContext.targetTile;

            var pieceGO = pieceGettingJumpedOn.GameObject;
            var bm = abilityContext.boardModel;

            var pieceAlreadyAtTarget =
                abilityContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.All);

            // The free tile found near the target is used either as the fallback landing or as the
            // spot a displaced occupant goes to. If none is found, the whole jump is dropped and
            // null is returned.
            if (!bm.GetClosestFreeTileTo(new Data.TileRect(targetTile), 50,
                    out var posForPieceAlreadyAtTarget, false))
            {
                return null;
            }

            if (pieceAlreadyAtTarget != null)
            {
                System.Func<bool> ifPieceAlreadyAtTargetOverlapWithSpellTarget = () =>
                {
                    foreach (var defender in abilityContext.defenders)
                    {
                        if (defender.piece == pieceAlreadyAtTarget)
                        {
                            return true;
                        }
                    }

                    return false;
                };

                // An occupant that is Immovable, or not among the defenders, stays put and the
                // attacker lands on the free tile instead. Clearing pieceAlreadyAtTarget stops the
                // damage step from moving it. Only a movable occupant that is also a defender
                // keeps the original landing tile.
                if (pieceAlreadyAtTarget.HasPieceType(DataKeys.PieceType.Immovable) ||
                    !ifPieceAlreadyAtTargetOverlapWithSpellTarget()
                   )
                {
                    targetTile = posForPieceAlreadyAtTarget;
                    pieceAlreadyAtTarget = null;
                }
            }

            Vector3 v3Destination = bm.GetLocalPosForTile(targetTile);

            var jumpSeq = new Sequence.SequentialSequence();

            // jump / slide to target

            var parSeq = new Sequence.ParallelSequence();
            
            // Vertical motion is two chained tweens, a rise over heightGainTime to jumpHeight
            // above the destination and then a fall, running beside the x and z tweens that each
            // take slideDuration.
            var lerpYSeq = new Sequence.SequentialSequence();
            {
                lerpYSeq.AddSequence(new Sequence.TweenSequenceNode(LeanTween.moveY(pieceGO, v3Destination.y + jumpHeight, heightGainTime).setEaseOutCubic()));
                lerpYSeq.AddSequence(new Sequence.TweenSequenceNode(LeanTween.moveY(pieceGO, v3Destination.y, slideDuration-heightGainTime).setEaseInQuart()));
            }
            
            parSeq.AddSequence(lerpYSeq);
            parSeq.AddSequence(new Sequence.TweenSequenceNode(LeanTween.moveX(pieceGO, v3Destination.x, slideDuration)));
            parSeq.AddSequence(new Sequence.TweenSequenceNode(LeanTween.moveZ(pieceGO, v3Destination.z, slideDuration)));

            jumpSeq.AddSequence(parSeq);

            // The board position is committed only after the movement tweens finish.
            jumpSeq.AddSequence(new UpdatePiecePositionSequence(pieceGettingJumpedOn.networkID, targetTile,
                abilityContext.Random.Next(), gameContext));

            jumpSeq.AddSequence(new Sequence.LambdaSequenceNode(
                () =>
                {
                    var abilityHitSoundTrigger = Ability.soundTriggers.projectileHit;
                    abilityHitSoundTrigger.InjectHapticModule(gameContext.hapticModule);
                    abilityHitSoundTrigger.Play(pieceGO.transform, abilityContext.randomSeed);
                }));

            var damageSequence = new Sequence.ParallelSequence();

            // Every defender other than the leaping piece gets its own damage node, and all of
            // them run in parallel after the hit sound.
            foreach (var defender in abilityContext.defenders)
            {
                if (defender.piece != pieceGettingJumpedOn)
                {
                    damageSequence.AddSequence(new Sequence.LambdaSequenceNode(() =>
                    {
                        DealAttackDamage(defender, abilityContext, true);

                        // The occupant of the landing tile is moved to the free tile found earlier
                        // and snapped there, and it skips knockback.
                        if (defender.piece == pieceAlreadyAtTarget)
                        {
                            OnPieceUpdatedPosition(defender.piece.networkID, posForPieceAlreadyAtTarget);
                            SnapPieceToTile(defender.piece, posForPieceAlreadyAtTarget, bm);
                            return;
                        }

                        if (applyKnockback)
                        {
                            // Push direction is the defender's offset from the landing tile: a
                            // defender at (5, 3) with landing (4, 3) is pushed along (1, 0) by
                            // knockbackDistance.
                            TriggerPushback(defender.piecePosition - targetTile, defender.piece, knockbackDistance, bm);
                        }
                    }));
                }
            }

            if (impactVfx != DataKeys.VFXId.None)
            {
                damageSequence.AddSequence(new Sequence.LambdaSequenceNode(() =>
                {
                    impactVfx.Play(pieceGO.transform);
                }));
            }

            jumpSeq.AddSequence(damageSequence);

            return jumpSeq;
        }

        Sequence.ISequenceNode GrappleHookSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var seq = new Sequence.SequentialSequence();
            // Waits for the attacker's animation again before taking the hook from the pool and
            // initialising it with the board, random source, config, attacker and target tile.
            seq.AddSequence(abilityContext.attacker.pieceAssets.CreateWaitForAnimationSequence());
            seq.AddSequence(new Sequence.LambdaSequenceNode(() =>
            {
                var grappleHook = StartupSingleInstanceBehaviour<GameObjectPool>.Instance
                    .AquireGameObject(grappleHookPrefab, null);
                grappleHook.gameObject.GetComponent<GrappleHook>().Init(grappleHook, gameContext.boardModel,
                    gameContext.pieceAndTurnController, abilityContext.Random, grappleConfig,
                    abilityContext.attacker.piece, abilityContext.targetTile, true);
            }));
            return seq;
        }
    }
}
