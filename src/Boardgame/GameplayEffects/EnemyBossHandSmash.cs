/*
 * Builds a timed sequence in which a boss hand smashes the board several times around the
 * ability's target tile. The constructor first collects candidate tiles and picks a centre tile
 * for each smash, optionally forcing the first one onto the selected tile or a nearby team one
 * piece. It then queues nodes that raise the hand, drop it and deal damage. Hit tiles and hit
 * pieces are worked out only when each smash's node runs, so they reflect the board at that
 * moment, and one CalculateHitsModel is reset and reused for every smash. Movement durations are
 * computed lazily from the hand's current position, and after the last smash the hand returns to
 * where it started and switches to its idle state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame.Sound;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Ability component whose BuildSequence hands its settings and the owning Ability to a new
    /// EnemyBossHandSmashSequence for each use.
    /// </summary>
    public class EnemyBossHandSmash : GameplaySequence
    {
        /// <summary>
        /// One settings object serves every smash of a use; each Smash struct keeps a reference to
        /// this same instance.
        /// </summary>
        public SmashSetting smashSettings;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new EnemyBossHandSmashSequence(abilityContext, Ability, smashSettings, gameContext);
        }

        [Serializable]
        public class SmashSetting
        {
            public int opposingTeamDamageAmount;
            public float heightAboveGround;
            [Tooltip("0 = only hit the target, 1 = 3x3, 2 = 5x5 etc.")]
            public int aoeRangePerSmash = 1;
            /// <summary>
            /// CalculateSmashes makes exactly this many smashes; zero or less queues no smash, but
            /// the hand still returns and switches to idle.
            /// </summary>
            public int numOfSmashes = 3;
            /// <summary>
            /// If this flag and firstSmashAlwaysHitsNearbyTarget are both set, this one wins
            /// because the constructor checks it first.
            /// </summary>
            public bool firstSmashAlwaysHitsSelectedTarget;
            public bool firstSmashAlwaysHitsNearbyTarget;
            /// <summary>
            /// A chessboard distance measured from the selected target tile; team one pieces
            /// farther away than this are ignored when choosing the first smash.
            /// </summary>
            public int nearbyTargetRange;
            public float smashSpeed = 20f;
            public float moveUpSpeed = 10f;
            public string animation;
            public DataKeys.VFXId hitGroundEffect;
            public SoundTriggerCollection moveSound;
            public SoundTriggerCollection hitGroundSound;
            /// <summary>
            /// Looked up by each damaged piece's board piece id and played on that piece after its
            /// damage is dealt.
            /// </summary>
            public SoundTriggerWithBoardPieceOverrides overrideDamageSound;
        }
        
        /// <summary>
        /// Every node is queued in the constructor, so the whole smash, return and idle switch are
        /// fixed when the sequence is built, apart from the lazily computed tweens and hit lists.
        /// </summary>
        private class EnemyBossHandSmashSequence : SequentialSequence
        {
            private readonly BoardModel boardModel;
            private readonly PieceAndTurnController pieceAndTurnController;
            private readonly Ability ability;
            
            private readonly PieceInternalAssets attackerInternalAssets;
            private SmashSetting smashSetting;
            
            /// <summary>
            /// One entry per piece hit by a smash; isInteractable marks town breakable walls, which
            /// get an interaction instead of damage.
            /// </summary>
            private class HitPiece
            {
                public Piece piece;
                public int damageAmount;
                public bool isInteractable;

                public HitPiece(Piece piece, int damageAmount, bool isInteractable = false)
                {
                    this.piece = piece;
                    this.damageAmount = damageAmount;
                    this.isInteractable = isInteractable;
                }
            }

            /// <summary>
            /// Precomputed data for one smash: its centre tile, the tile position the hand strikes
            /// and the raised position the drop starts from.
            /// </summary>
            private struct Smash
            {
                public IntPoint2D epicenter;
                public SmashSetting smashSetting;
                public Vector3 worldHitPos;
                public Vector3 startSmashPosition;
            }

            /// <summary>
            /// Scratch state shared by every smash of one use, because each smash's lambdas write
            /// into and read from the same instance.
            /// </summary>
            private class CalculateHitsModel
            {
                public IntPoint2D attackerPos;
                public IntPoint2D targetPos;
                public List<HitPiece> hitPieces;
                public List<IntPoint2D> hitTiles;
                
                public TileRect aoeRect;
                public IntPoint2D aoeEpicenter;
                public int aoeRange;

                public List<DataKeys.PieceType> validPieceTypes;

                /// <summary>
                /// The lists are created on the first call and cleared on later ones, so the
                /// previous smash's hits are gone once this runs.
                /// </summary>
                public void ResetHitPiecesAndTiles()
                {
                    hitPieces ??= new List<HitPiece>();
                    hitTiles ??= new List<IntPoint2D>();
                    hitPieces.Clear();
                    hitTiles.Clear();
                }

                public void CreateAoeRect(int aoeRange, IntPoint2D aoeEpicenter)
                {
                    this.aoeEpicenter = aoeEpicenter;
                    this.aoeRange = aoeRange;
                    
                    // Example: range 1 at epicenter (4,4) gives corner (3,3) and a 3 by 3 size,
                    // covering x and y from 3 to 5.
                    IntPoint2D areaStartCorner = new IntPoint2D(aoeEpicenter.x - aoeRange, aoeEpicenter.y - aoeRange);
                    IntPoint2D areaDimensions = new IntPoint2D(aoeRange * 2 + 1, aoeRange * 2 + 1);
                    aoeRect = new TileRect(areaStartCorner, areaDimensions);
                }
            }
            
            /// <summary>
            /// If no candidate tile exists, the constructor returns before queuing anything, so the
            /// sequence stays empty and the attacker's assets are never fetched.
            /// </summary>
            public EnemyBossHandSmashSequence(AbilityContext abilityContext, Ability ability, SmashSetting smashSetting, GameContext gameContext)
            {
                boardModel = abilityContext.boardModel;
                pieceAndTurnController = abilityContext.pieceAndTurnController;
                this.ability = ability;
                this.smashSetting = smashSetting;
                
                Target attacker = abilityContext.attacker;
                IRnd rng = abilityContext.Random;

                // All candidate tiles come from the ability's area of effect around the selected
                // tile, minus the attacker's own tile.
                List<IntPoint2D> allTargetTiles = CalculateAllTargetsInAbilityAOE(abilityContext, attacker.piece);
                if (allTargetTiles.Count == 0)
                {
                    Log("No smash targets found. Aborting.");
                    return;
                }
            
                attackerInternalAssets = abilityContext.attacker.piece.GetPieceInternalAssets();

                GameObject pieceSmashing = attackerInternalAssets.pieceAnimator.gameObject;
                // Captured at build time; the final tween moves the hand back to this position.
                Vector3 originalPiecePos = pieceSmashing.transform.position;
                // When the animator lacks this parameter, the animation bool is never set or
                // cleared.
                bool hasAnimation = attackerInternalAssets.HasAnimationParameter(smashSetting.animation);
                
                // Invalid means there is no override, and CalculateSmashes then picks every
                // epicenter at random.
                IntPoint2D overrideFirstSmashTarget = IntPoint2D.Invalid;
                if(smashSetting.firstSmashAlwaysHitsSelectedTarget)
                    overrideFirstSmashTarget = abilityContext.targetTile;
                else if (smashSetting.firstSmashAlwaysHitsNearbyTarget)
                {
                    // Starting from the selected tile means that if no team one piece qualifies,
                    // the first smash still lands on the selected tile.
                    var nearestTarget = abilityContext.targetTile;
                    overrideFirstSmashTarget = nearestTarget;
                    List<Piece> allTeamOnePieces = pieceAndTurnController.GetTeamPieces(Team.One);

                    int closesDistance = int.MaxValue;
                    int closestHealth = int.MaxValue;
                    bool isClosestPlayerPiece = false;
                    foreach (var teamOnePiece in allTeamOnePieces)
                    {
                        // Pieces carrying any effect that makes them untargetable by enemies are
                        // never chosen.
                        if(teamOnePiece.HasAnyEffectState(StatusEffectsConfig.effectsNotTargetableByEnemies))
                            continue;
                        // Distance is taken from the piece's minimum corner tile, which is also
                        // the tile the first smash aims at.
                        int distanceToTarget = IntPoint2D.ChessboardDistance(teamOnePiece.gridPos.min, nearestTarget);
                        if (distanceToTarget > smashSetting.nearbyTargetRange) 
                            continue;
                        
                        int health = teamOnePiece.GetHealth();
                        bool isPlayerPieceType = teamOnePiece.HasPieceType(DataKeys.PieceType.Player);
                        // Once the current choice is a Player-type piece, later non-player pieces
                        // are skipped whatever their distance.
                        if(!isPlayerPieceType && isClosestPlayerPiece) 
                            continue;
                            
                        // The smallest distance wins, and ties go to lower health; two pieces at
                        // distance 2 with health 5 and 3 leave the one with health 3.
                        if (distanceToTarget < closesDistance || (distanceToTarget == closesDistance && health < closestHealth))
                        {
                            closesDistance = distanceToTarget;
                            closestHealth = health;
                            overrideFirstSmashTarget = teamOnePiece.gridPos.min;
                            isClosestPlayerPiece = isPlayerPieceType;
                        }
                    }
                }

                List<Smash> smashes = CalculateSmashes(rng, allTargetTiles, overrideFirstSmashTarget);
            
                // A single model is captured by every smash's lambdas, which works because the
                // nodes run one after another.
                CalculateHitsModel calcModel = new CalculateHitsModel()
                {
                    attackerPos = attacker.piecePosition,
                    targetPos = abilityContext.targetTile,
                    validPieceTypes = ability.validEffectTargets
                };
                

                if (hasAnimation)
                {
                    AddSequence(new LambdaSequenceNode(() => attackerInternalAssets.SetAnimationBool(smashSetting.animation, true)));
                    AddSequence(new WaitSequenceNode(0.2f)); //Preparing the smash
                }
                
                // Shared by every lazy node below; each one overwrites it just before building its
                // tween.
                float moveDuration = 0f;
                foreach (var smash in smashes)
                {
                    // Each lambda captures the smash value of its own loop iteration, so later
                    // smashes do not change earlier nodes.
                    AddSequence(new LambdaSequenceNode(()=>
                    {
                        smash.smashSetting.moveSound.InjectHapticModule(gameContext.hapticModule);
                        smash.smashSetting.moveSound.Play(pieceSmashing.transform, -1, true);
                    }));
                    // Built only when reached, so the distance is measured from wherever the
                    // previous node left the hand, not from its position at build time.
                    AddSequence(new LazySequenceNode((s) =>
                    {
                        // Distance divided by speed gives the travel time in seconds. A
                        // distance of 20 at speed 10 takes 2 s, and a distance of 5 takes 0.5 s.
                        moveDuration = (pieceSmashing.transform.position - smash.startSmashPosition).magnitude /
                                       smash.smashSetting.moveUpSpeed;
                        s.AddSequence(new TweenSequenceNode(LeanTween.move(
                            pieceSmashing, smash.startSmashPosition, moveDuration)));
                    }));
                    
                    // Hits are computed here, just before the drop, so pieces that moved, died or
                    // went down during earlier smashes are judged as they are now.
                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        Log("Calculating smash");
                        calcModel.ResetHitPiecesAndTiles();
                        calcModel.CreateAoeRect(smash.smashSetting.aoeRangePerSmash, smash.epicenter);
                        CalculateHitTiles(calcModel);
                        // The attacker's team decides which damage each piece gets:
                        // opposingTeamDamageAmount for the other team, the ability's damage
                        // otherwise.
                        CalculateHitPieces(calcModel, attacker.piece.Team, 
                            smash.smashSetting.opposingTeamDamageAmount, abilityContext.damage.Amount);
                    }));
                    
                    // The drop runs its tween, ground effect and landing sound together, and the
                    // effect and sound nodes are given the same duration as the tween.
                    AddSequence(new LazySequenceNode((s) =>
                    {
                        moveDuration = (pieceSmashing.transform.position - smash.worldHitPos).magnitude /
                                       smash.smashSetting.smashSpeed;
                        ParallelSequence smashSequence = new ParallelSequence();
                        
                        smashSequence.AddSequence(new LambdaSequenceNode(moveDuration, ()=>
                        {
                            VFXExtensions.Play(smashSetting.hitGroundEffect, smash.worldHitPos, null);
                        }));
                        smashSequence.AddSequence(new TweenSequenceNode(LeanTween.move(
                            pieceSmashing, smash.worldHitPos, moveDuration)));
                        smashSequence.AddSequence(new LambdaSequenceNode(moveDuration,()=>
                        {
                            smash.smashSetting.moveSound.Stop(pieceSmashing.transform);
                            
                            // Stopping first means a hit sound still playing from the previous
                            // smash is cut off before it starts again.
                            smash.smashSetting.hitGroundSound.Stop(pieceSmashing.transform);
                            smash.smashSetting.hitGroundSound.Play(pieceSmashing.transform, -1, false);
                        }));

                        s.AddSequence(smashSequence);
                    }));

                    // Sequential order means damage is dealt only after the drop tween and its
                    // parallel nodes have finished.
                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        Log("Deal Damage");
                        DealDamageToHitPieces(smash, abilityContext, calcModel.hitPieces, gameContext);
                    }));
                    
                    AddSequence(new WaitSequenceNode(0.2f));
                }
                
                // The animation bool is cleared before the hand travels back, after the last
                // smash.
                if (hasAnimation)
                    AddSequence(new LambdaSequenceNode(() => attackerInternalAssets.SetAnimationBool(smashSetting.animation, false)));

                // The return speed is moveUpSpeed from the shared settings, measured from wherever
                // the last smash left the hand.
                AddSequence(new LazySequenceNode((s) =>
                {
                    moveDuration = (pieceSmashing.transform.position- originalPiecePos).magnitude /
                                   smashSetting.moveUpSpeed;
                    s.AddSequence(new TweenSequenceNode(LeanTween.move(
                        pieceSmashing, originalPiecePos, moveDuration)));
                }));

                AddSequence(CreateSwitchToIdleStateSequence(attacker.piece));
                
                AddSequence(new WaitSequenceNode(1f));
            }
            
            
            /// <summary>
            /// Clears the telegraph pose flag and swaps the smash effect state for the idle one, in
            /// that order.
            /// </summary>
            private ISequenceNode CreateSwitchToIdleStateSequence(Piece hand)
            {
                return new LambdaSequenceNode(() =>
                {
                    hand.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.HandTelegraphSmashPose, false);
                    hand.DisableEffectState(DataKeys.EffectStateType.BossHandSmashState);
                    hand.EnableEffectState(DataKeys.EffectStateType.BossHandIdleState);
                });
            }

            /// <summary>
            /// The raised start of a drop is this tile's position plus heightAboveGround straight
            /// up.
            /// </summary>
            private Vector3 CalculatePositionAboveGround(IntPoint2D tilePos)
            {
                return boardModel.GetLocalPosForTile(tilePos) + Vector3.up * smashSetting.heightAboveGround;
            }

            /// <summary>
            /// Picks with replacement, so the same tile can be the centre of more than one smash;
            /// an override tile is used even if it is not among the candidates.
            /// </summary>
            private List<Smash> CalculateSmashes(IRnd rng,
            List<IntPoint2D> smashTargets, IntPoint2D overrideFirstSmashTarget)
            {
                List<Smash> smashes = new List<Smash>();
                for (var i = 0; i < smashSetting.numOfSmashes; i++)
                {
                    IntPoint2D epicenter;
                    // The override affects only the first smash; every later one draws a random
                    // candidate.
                    if (i == 0 && overrideFirstSmashTarget != IntPoint2D.Invalid)
                    {
                        epicenter = overrideFirstSmashTarget;
                        Log("Using override target as first drop target");
                    }
                    else
                    {
                        epicenter = rng.RandomElement(smashTargets);
                    }
                    
                    smashes.Add(new Smash()
                    {
                        epicenter = epicenter,
                        smashSetting = smashSetting,
                        worldHitPos = boardModel.GetLocalPosForTile(epicenter),
                        startSmashPosition = CalculatePositionAboveGround(epicenter)
                    });
                }

                return smashes;
            }

            /// <summary>
            /// Makes a square of side range*2+1 around the selected tile; range 2 gives 25 tiles,
            /// or 24 if the attacker's tile lies inside. Tiles are not checked for existence here,
            /// since CalculateHitTiles filters them on each smash.
            /// </summary>
            private List<IntPoint2D> CalculateAllTargetsInAbilityAOE(AbilityContext abilityContext, Piece attackerPiece)
            {
                int range = ability.GetAreaOfEffectRange();
                TileRect aoeRect = new TileRect(
                    abilityContext.targetTile.x - range,
                    abilityContext.targetTile.y - range, range * 2 + 1);

                List<IntPoint2D> targetTiles = new List<IntPoint2D>();
                foreach (IntPoint2D tile in aoeRect.Points)
                {
                    // Only the attacker's minimum corner tile is excluded, so a range of 0 on the
                    // attacker's own tile leaves the list empty and aborts the smash.
                    if (tile == attackerPiece.gridPos.min)
                        continue;
                    targetTiles.Add(tile);
                }

                return targetTiles;
            }
            
            /// <summary>
            /// Tiles holding the attacker position or the selected target tile are skipped. A
            /// multi-tile piece found on several tiles is added only once, with damage chosen by
            /// its team; for example, opposingTeamDamage 3 and abilityDamage 1 give 3 to the other
            /// team and 1 to any other piece.
            /// </summary>
            private void CalculateHitPieces(CalculateHitsModel model, Team attackerTeam, int opposingTeamDamage, int abilityDamage)
            {
                foreach (IntPoint2D tilePos in model.hitTiles)
                {
                    if (tilePos == model.attackerPos || tilePos == model.targetPos)
                        continue;

                    Piece targetPiece = pieceAndTurnController.FindPieceWithPosition(tilePos, PieceAndTurnController.SearchPiece.All);

                        if (!ShouldPieceGetHit(targetPiece, attackerTeam))
                            continue;

                        if (model.hitPieces.Any(h => h.piece == targetPiece))
                            continue;

                        // Breakable town walls are flagged so that DealDamageToHitPieces triggers
                        // their interaction instead of dealing damage.
                        bool isBreakable = targetPiece.IsInteractable() && targetPiece.GetInteractable().type == Interactable.Type.TownBreakableWall;

                        int damageAmount = targetPiece.Team == TeamData.GetOtherTeam(attackerTeam) ? opposingTeamDamage : abilityDamage;
                        model.hitPieces.Add(new HitPiece(targetPiece, damageAmount, isBreakable));
                    }
            }

            /// <summary>
            /// Rejects empty tiles, pieces the ability cannot affect for this team, and pieces that
            /// are downed, dead or not attackable.
            /// </summary>
            private bool ShouldPieceGetHit(Piece piece, Team attackerTeam)
            {
                if (piece == null || !ability.IsValidEffect(piece, attackerTeam))
                    return false;

                if (piece.IsDowned() || piece.IsDead() || piece.IsNonAttackable())
                    return false;

                return true;
            }

            /// <summary>
            /// Drops area tiles that lie off the board; at a corner epicenter with range 1, only
            /// the 4 of the 9 rect tiles that exist are kept.
            /// </summary>
            private void CalculateHitTiles(CalculateHitsModel model)
            {
                foreach (IntPoint2D intPoint2D in model.aoeRect.Points)
                {
                    if(boardModel.TileExist(intPoint2D))
                        model.hitTiles.Add(intPoint2D);
                }
            }


            /// <summary>
            /// Every hit piece wobbles. Interactable pieces get OnInteraction and no damage or
            /// sound, while the rest receive a clone of the ability's damage with their own amount,
            /// dealt from the smash epicenter.
            /// </summary>
            private void DealDamageToHitPieces(Smash smash, AbilityContext abilityContext, List<HitPiece> hitPieces, GameContext gameContext)
            {
                foreach (HitPiece hitPiece in hitPieces)
                {

                    Piece pieceToBeAffected = hitPiece.piece;
                    pieceToBeAffected.AnimateWobble();
                    if (hitPiece.isInteractable)
                    {
                        pieceToBeAffected.GetInteractable().OnInteraction(abilityContext.attacker.piece,
                            pieceToBeAffected.gridPos.min, gameContext, abilityContext.randomSeed);
                        continue;
                    }

                    Damage hitPieceDamageModel = abilityContext.damage.CloneWithNewDamage(hitPiece.damageAmount, hitPiece.damageAmount);
                    
                    Target target = new Target(pieceToBeAffected);
                    Damage.DealDamage(target, hitPieceDamageModel, smash.epicenter, abilityContext.attacker, 
                        pieceAndTurnController, boardModel, abilityContext.overkillController);
                    smashSetting.overrideDamageSound.GetSoundTrigger(pieceToBeAffected.boardPieceId)
                        .Play(
                            pieceToBeAffected.GameObject.transform, abilityContext.randomSeed, false);
                }
            }

            /// <summary>
            /// Every message carries the class name as a prefix so the smash's log lines can be
            /// found.
            /// </summary>
            private void Log(string msg)
            {
                Debug.Log("EnemyBossHandSmash: " + msg);
            }
        }
        
    }
}
