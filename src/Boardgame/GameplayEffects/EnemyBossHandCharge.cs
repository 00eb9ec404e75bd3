/*
 * Builds the animated charge of a boss hand piece from its tile to the ability's target tile and
 * schedules every hit along the way. The sequence constructor reads the attacker's start state
 * once, lowers the hand's animator, turns on the charge animation, then runs a parallel block in
 * which the move, the per-defender hit sequences and the sounds share one timeline. MoveInALine
 * computes the rotation and slide timing and hands that timing to HitEnemiesInLine, which walks
 * the line of tiles, widened by chargeWidth, and gives each defender its own delayed hit.
 * Afterwards the hand waits, returns to its start position and switches to its idle state.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Boardgame.Sound;
using DataKeys;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class EnemyBossHandCharge : GameplaySequence
    {
        /// <summary>
        /// Serializable so these values can be edited on the effect in Unity; the speeds are units
        /// per second and are divided into distances to get tween durations.
        /// </summary>
        [Serializable]
        public class ChargeSettings
        {
            public float moveDownSpeed = 5f;
            public float moveTowardsTargetSpeed = 10f;
            public float moveBackToOriginalPosSpeed = 5f;
            /// <summary>
            /// Damage used only for defenders on the team opposite the hand; every other valid
            /// defender takes the ability's own damage amount.
            /// </summary>
            [Space] public int opposingTeamDamageAmount;
            [Space] public VFXId chargeEffect;
            public SoundTriggerCollection chargeSound;
            public SoundTriggerCollection targetReachedSound;
            [Space] public SoundTriggerWithBoardPieceOverrides overrideDamageSound;
            public float targetReachedSoundDelay;
            [Space] public string animation;
            [Space] public float rotateTowardTargetTime = 0.3f;
            public float postRotatePause = 0.15f;
            [Space] public PieceType pieceTypeToIgnore;
            /// <summary>
            /// Total width of the swept band in tiles, centred on the line. Each side gets
            /// (chargeWidth - 1) / 2 extra lines, so 1 or 2 means the line only, 3 means one extra
            /// tile each side, and 0 also gives the line only.
            /// </summary>
            public int chargeWidth;
        }

        public ChargeSettings chargeSettings;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new EnemyBossHandChargeSequence(gameContext, abilityContext, chargeSettings);
        }

        /// <summary>
        /// All steps are built in the constructor, so positions and transforms are read when the
        /// sequence is built, not when it plays.
        /// </summary>
        private class EnemyBossHandChargeSequence : SequentialSequence
        {
            private readonly ChargeSettings settings;
            private readonly int randomSeed;
            private readonly IntPoint2D targetLocation;
            private readonly IntPoint2D startLocation;
            private readonly Vector3 startPiecePos;
            private readonly PieceInternalAssets attackerInternalAssets;
            /// <summary>
            /// Charge speed is multiplied by this, so the slide tween takes half as long as
            /// moveTowardsTargetSpeed alone would give.
            /// </summary>
            private const float speedAdjustmentDueToEasing = 2f;

            public EnemyBossHandChargeSequence(GameContext gameContext, AbilityContext abilityContext, ChargeSettings settings)
            {
                this.settings = settings;
                
                Piece attacker = abilityContext.attacker.piece;
                randomSeed = abilityContext.randomSeed;
                targetLocation = abilityContext.targetTile;
                // The lower corner of the attacker's footprint is used as the start of the line
                // and is the one tile skipped during hit checks.
                startLocation = attacker.gridPos.min;
                startPiecePos = attacker.GameObject.transform.position;
                attackerInternalAssets = attacker.GetPieceInternalAssets();

                GameObject pieceAnimatorGO = attackerInternalAssets.pieceAnimator.gameObject;
                Vector3 originalHandAnimPos = pieceAnimatorGO.transform.position;
                // Time to drop the animator to local height zero; for example a local y of 2.5 at
                // moveDownSpeed 5 gives 0.5 seconds.
                float moveToBottomTime = pieceAnimatorGO.transform.localPosition.y / settings.moveDownSpeed;
                float moveBackToOriginalPosTime = (pieceAnimatorGO.transform.position - abilityContext.boardModel.GetLocalPosForTile(targetLocation)).magnitude / settings.moveBackToOriginalPosSpeed;
                GameObject handGO = attacker.GameObject;
                
                // The drop step is added only when the animator is raised above 0.5, so a hand
                // that is already low starts charging straight away.
                if (pieceAnimatorGO.transform.localPosition.y > 0.5f)
                {
                    AddSequence(new TweenSequenceNode(LeanTween.moveLocalY(pieceAnimatorGO, 0.0f, moveToBottomTime)));
                }

                // The charge bool is set on and later off only if the animator has that parameter;
                // otherwise both steps are left out.
                bool hasChargeAnimation = attackerInternalAssets.HasAnimationParameter(settings.animation);
                
                if (hasChargeAnimation)
                {
                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        attackerInternalAssets.SetAnimationBool(settings.animation, true);
                    }));
                }
                
                ParallelSequence mainParallelSequence = new ParallelSequence();
                
                // Shared by every hit check in this charge so each piece is hit at most once, even
                // when several swept tiles cover it.
                List<Piece> hitPieces = new List<Piece>();
                
                
                Vector3 faceDirection = handGO.transform.forward;
                float hitDelay = 0f;
                SequenceContainer moveSeq = new SequentialSequence();
                // hitDelay goes in as zero and comes back as rotation time plus pause plus slide
                // time. The move steps run in their own sequential child, while the hits are added
                // straight into mainParallelSequence with delays matching that child's timing.
                faceDirection = MoveInALine(moveSeq, mainParallelSequence, gameContext, abilityContext, hitPieces, attacker, faceDirection, ref hitDelay);
                mainParallelSequence.AddSequence(moveSeq);
                
               
                
                // The charge sound starts at the same moment as the rotation, since it sits beside
                // the move sequence in the parallel block.
                mainParallelSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    settings.chargeSound.InjectHapticModule(gameContext.hapticModule);
                    settings.chargeSound.Play(handGO.transform, abilityContext.randomSeed);
                }));

                // Delayed so the target-reached sound lines up with the end of the slide, using
                // the total hitDelay plus the configured extra delay.
                mainParallelSequence.AddSequence(new LambdaSequenceNode(Mathf.Clamp(0, hitDelay + settings.targetReachedSoundDelay, 10), () =>
                {
                    settings.targetReachedSound.InjectHapticModule(gameContext.hapticModule);
                    settings.targetReachedSound.Play(pieceAnimatorGO.transform, randomSeed);
                }));
                // The whole parallel block must finish, including the last delayed hit, before the
                // charge animation is turned off.
                AddSequence(mainParallelSequence);
                
                if (hasChargeAnimation)
                {
                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        attackerInternalAssets.SetAnimationBool(settings.animation, false);
                    }));
                }
                
                
                // After a half-second pause the hand and its animator tween back together. The
                // idle-state switch runs alongside them rather than after them.
                AddSequence(new WaitSequenceNode(0.5f));
                ParallelSequence endingParallel = new ParallelSequence();
                endingParallel.AddSequence(new TweenSequenceNode(LeanTween.move(handGO, startPiecePos, moveBackToOriginalPosTime)));
                endingParallel.AddSequence(new TweenSequenceNode(LeanTween.move(pieceAnimatorGO, originalHandAnimPos, moveBackToOriginalPosTime)));
                endingParallel.AddSequence(CreateSwitchToIdleStateSequence(attacker));
                AddSequence(endingParallel);
            }

            /// <summary>
            /// The helper is passed the boss hand state list as the states to remove and
            /// BossHandIdleState as the one to add, with no visual flags.
            /// </summary>
            private ISequenceNode CreateSwitchToIdleStateSequence(Piece hand)
            {
                return new LambdaSequenceNode(() =>
                {
                    EnemyBossHandSwitchStateHelper.SwitchState(hand, new BossHandSwitchStateData(EnemyBossHandSwitchStateHelper.bossHandStates, new[] { EffectStateType.BossHandIdleState }, new PieceVisualStateFlag[0]));
                });
            }

            /// <summary>
            /// Returns the direction the hand now faces, so a caller can chain another segment from
            /// that heading.
            /// </summary>
            private Vector3 MoveInALine(SequenceContainer moveSeq, ParallelSequence parallelSequence, GameContext gameContext, AbilityContext abilityContext, List<Piece> hitPieces, Piece hand, Vector3 faceDirection, ref float hitDelay)
            {
                BoardModel boardModel = gameContext.boardModel;
                PooledGameObject chargeVfx = default;

                // Example: a distance of 5 tiles at moveTowardsTargetSpeed 10 gives a chargeTime
                // of 5 / (10 * 2) = 0.25 seconds.
                float chargeLength = IntPoint2D.Distance(startLocation, targetLocation);
                float chargeTime = chargeLength / (settings.moveTowardsTargetSpeed * speedAdjustmentDueToEasing);

                Vector3 desiredDirection = (new Vector3(targetLocation.x, 0, targetLocation.y) - new Vector3(startLocation.x, 0, startLocation.y)).normalized;
                // The signed angle around world up lets rotateAround turn the hand either way by
                // the shortest angle onto the grid direction.
                float angleToRotate = Vector3.SignedAngle(faceDirection, desiredDirection, Vector3.up);
                moveSeq.AddSequence(new TweenSequenceNode(LeanTween.rotateAround(hand.GameObject, Vector3.up, angleToRotate, settings.rotateTowardTargetTime)));
                moveSeq.AddSequence(new WaitSequenceNode(settings.postRotatePause));

                // Hits are timed from here, since the slide only begins after the rotation and
                // pause.
                hitDelay = settings.rotateTowardTargetTime + settings.postRotatePause; 

                // The acquire and release lambdas capture the same local chargeVfx, so the release
                // after the slide gets the object acquired just before it.
                moveSeq.AddSequence(new LambdaSequenceNode(() =>
                {
                    chargeVfx = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(settings.chargeEffect), hand.GetPieceInternalAssets().midTransform);
                }));

                moveSeq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(hand.GameObject, boardModel.GetLocalPosForTile(targetLocation), chargeTime).setEaseOutBounce()));

                moveSeq.AddSequence(new LambdaSequenceNode(() =>
                {
                    GameObjectPool.Instance.ReleaseGameObject(chargeVfx);
                }));
                
                // The value is copied before the slide time is added, so hits are offset from the
                // start of the slide and not from its end.
                float currentHitDelay = hitDelay;
                HitEnemiesInLine(startLocation, targetLocation, parallelSequence, hand, chargeTime, currentHitDelay, gameContext, abilityContext, hitPieces);
                
                hitDelay += chargeTime;

                return desiredDirection;
            }

            /// <summary>
            /// Adds one sequential child per valid defender to parallelSequence. Each child waits
            /// until the hand should reach that defender, wobbles it, then either triggers a wall
            /// interaction or deals damage and plays the damage sound.
            /// </summary>
            private void HitEnemiesInLine(IntPoint2D start, IntPoint2D end, ParallelSequence parallelSequence, Piece hand, float slideTime, float delay, GameContext gameContext, AbilityContext abilityContext, List<Piece> hitPieces)
            {
                var allTiles = IntPoint2D.Bresenhams(start, end);
                var lastTile = allTiles[allTiles.Length - 1];
                Vector2 direction = new Vector2(lastTile.x, lastTile.y) - new Vector2(allTiles[0].x, allTiles[0].y);
                // Picks the grid axis across the charge. A mostly vertical charge (|dy| >= |dx|,
                // including a perfect diagonal) widens along x as (1,0); a mostly horizontal one
                // widens along y as (0,1).
                IntPoint2D horizontal = new IntPoint2D(Math.Abs(direction.y) >= Math.Abs(direction.x) ? 1 : 0, Math.Abs(direction.x) > Math.Abs(direction.y) ? 1 : 0);
                IntPoint2D boardReferencingLeftDir = horizontal;
                IntPoint2D boardReferencingRightDir = -horizontal;

                // C# integer division truncates toward zero, so widths of 0, 1 and 2 all give 0
                // extra lines per side.
                int maxLinesPerSide = (settings.chargeWidth - 1) / 2;
                List<IntPoint2D> chargedTiles = new List<IntPoint2D>();
                
                Ability ability = AbilityFactory.GetAbility(abilityContext.damage.AbilityKey);
                
                for (int i = 0; i < allTiles.Length; i++)
                {
                    // The list is refilled for each line tile, so a piece covered by neighbouring
                    // rows is caught by the hitPieces check rather than by the tile list.
                    CalculateChargedTiles(chargedTiles, maxLinesPerSide, allTiles[i], boardReferencingLeftDir, boardReferencingRightDir);

                    foreach (var tile in chargedTiles)
                    {
                        Piece defender = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                        if (tile == startLocation || defender == null || hitPieces.Contains(defender))
                            continue;

                        if (defender.HasPieceType(settings.pieceTypeToIgnore))
                            continue;
            
                        // Town breakable walls skip the ability's IsValidEffect check and are
                        // interacted with instead of damaged.
                        bool isWall = defender.IsInteractable() && defender.GetInteractable().type == Interactable.Type.TownBreakableWall;
                        if (!isWall && !ability.IsValidEffect(defender, hand.Team))
                            continue;
                    
                        SequentialSequence seq = new SequentialSequence();

                        Vector2 deltaFromStart = new Vector2(defender.gridPos.min.x, defender.gridPos.min.y) - new Vector2(allTiles[0].x, allTiles[0].y);
                        // Projects the defender's offset onto the charge line to get the fraction
                        // of the slide completed. From (0,0) to (4,0), a defender at (2,1) gives
                        // dot 8 / 16 = 0.5, so it is hit halfway through slideTime, after the
                        // rotation delay.
                        float hitTime = Vector2.Dot(direction, deltaFromStart) / direction.sqrMagnitude * slideTime;
                        seq.AddSequence(new WaitSequenceNode(hitTime + delay));
                        seq.AddSequence(new LambdaSequenceNode(() => { defender.AnimateWobble(); }));

                        if (isWall)
                        {
                            seq.AddSequence(new LambdaSequenceNode(() =>
                            {
                                defender.GetInteractable().OnInteraction(hand.networkID, defender.gridPos.min, gameContext, abilityContext.randomSeed);
                            }));
                        }
                        else
                        {
                            // Only the other team gets opposingTeamDamageAmount; pieces on the
                            // hand's own team or on neither team that pass IsValidEffect take the
                            // ability's damage.
                            int damageAmount  = defender.Team == TeamData.GetOtherTeam(hand.Team) ? settings.opposingTeamDamageAmount : abilityContext.damage.Amount;
                            
                            seq.AddSequence(MakeDealDamageSequence(damageAmount, gameContext, defender, hand));

                            seq.AddSequence(new LambdaSequenceNode(() =>
                            {
                                settings.overrideDamageSound.GetSoundTrigger(defender.boardPieceId).InjectHapticModule(gameContext.hapticModule);
                                settings.overrideDamageSound.GetSoundTrigger(defender.boardPieceId).Play(defender.GameObject.transform, abilityContext.randomSeed);
                            }));
                        }
                        parallelSequence.AddSequence(seq);
                        // Recorded when the hit is scheduled, before it plays, so later tiles in
                        // this same loop skip the piece.
                        hitPieces.Add(defender);
                    }
                }
            }

            /// <summary>
            /// Fills the list with the centre tile first, then maxLinesPerSide tiles stepping out
            /// along leftDir, then the same along rightDir. With width 3 on a vertical line through
            /// (5,2), the list is (5,2), (6,2), (4,2).
            /// </summary>
            private void CalculateChargedTiles(List<IntPoint2D> chargedTiles, int maxLinesPerSide, IntPoint2D middleTile, IntPoint2D leftDir, IntPoint2D rightDir)
            {
                chargedTiles.Clear();
                chargedTiles.Add(middleTile);
                for (int lineIndex = 0; lineIndex < maxLinesPerSide; lineIndex++)
                {
                    chargedTiles.Add(middleTile + (leftDir * (lineIndex + 1)));
                }
                for (int lineIndex = 0; lineIndex < maxLinesPerSide; lineIndex++)
                {
                    chargedTiles.Add(middleTile + (rightDir * (lineIndex + 1)));
                }
            }
            
            private ISequenceNode MakeDealDamageSequence(int damageAmount, GameContext gameContext, Piece pieceToDamage, Piece hand)
            {
                return new LambdaSequenceNode(() =>
                {
                    // Damage is placed at the defender's own lower-corner tile and credited to the
                    // hand as the source.
                    Damage.DealDamage(pieceToDamage, new Damage(damageAmount), pieceToDamage.gridPos.min, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, hand);
                });
            }
        }
    }
}
