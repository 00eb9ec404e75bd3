/*
 * Squeezes the wizards' visible priority targets: each is moved into a ring above the wizards'
 * averaged center, pulled in along SqueezeAnimation while taking attack damage partway through,
 * then set down on a random free tile near that center. Targets animate in parallel beside one VFX
 * node timed to the hit.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using static Boardgame.BoardEntities.Stats.Type;

namespace Boardgame.GameplayEffects
{
    public class WizardBossSqueeze : GameplaySequence
    {
        [Serializable]
        public struct ShuffleParams
        {
            [Tooltip("When placing players back down on the board, the radius of the area they get scattered in.")]
            public int ShuffleLocationRadius;

            [Tooltip("The players are arranged in a ring while being squeezed. This animation controls the radius of the pieces in that ring over time during the sqeeze.")]
            public AnimationCurve SqueezeAnimation;
            /// <summary>
            /// The length is the time of the curve's last key, so the curve needs at least one key.
            /// </summary>
            public float SqueezeAnimationLength => SqueezeAnimation.keys[SqueezeAnimation.keys.Length-1].time;
            [Tooltip("Take the height of the tile in the center of the *wizards* and add this number to get the height of the squeeze ring.")]
            public float HoverHeight;

            public DataKeys.VFXId SqueezeVfx;
        }

        public ShuffleParams NormalShuffleParams;
        public ShuffleParams BerserkShuffleParams;

        public ShuffleParams GetShuffleParams(Piece wiz)
        {
            return wiz.HasEffectState(DataKeys.EffectStateType.Berserk)
                ? BerserkShuffleParams
                : NormalShuffleParams;
        }

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var rand = abilityContext.Random;
            var query = gameContext.boardModel.CreateBoardQuery(abilityContext.attacker.piece.networkID, gameContext.pieceAndTurnController, gameContext.boardModel, rand);

            var targets = query.GetVisiblePriorityAttackTargets();

            if (targets.Count == 0)
                return null;

            var shuffleParams = GetShuffleParams(abilityContext.attacker.piece);
            var parallel = new ParallelSequence();

            var (center,_) = WizardBossShuffle.GetCenterAndCount(abilityContext.pieceAndTurnController);
            var squeezeCenter = gameContext.boardModel.tileSet.GetLocalPosForTile(center)+Vector3.up*shuffleParams.HoverHeight;
            var transientState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController, -1);

            // The casts truncate toward zero, unlike the rounding in ShuffleOne, before snapping
            // to the closest walkable tile.
            var centerTile = gameContext.boardModel.tileSet.FindClosestWalkableTile(new IntPoint2D((int)center.x, (int)center.y));
            var shuffleLocations =
                gameContext.boardModel.FindAllFreeSpawnPointsInside(centerTile, shuffleParams.ShuffleLocationRadius, ref transientState);

            int index = 0;
            float offsetRad = rand.Range(0, 1f);
            foreach (var target in targets)
            {
                var seq = new SequentialSequence();

                var pieceGo = target.GameObject;
                IntPoint2D newPosition;
                if (shuffleLocations.Count > 0)
                {
                    // A chosen location is removed so each target lands on a different free tile;
                    // once the list is empty a target keeps its own tile.
                    var randomlyChosenLocation = rand.Range(0, shuffleLocations.Count);
                    newPosition = shuffleLocations[randomlyChosenLocation];
                    shuffleLocations.RemoveAt(randomlyChosenLocation);
                }
                else
                {
                    // Should not happen as it'd mean an almost full board but we don't know, just use current piece position
                    Prototyping.RG.LogWarn($"Unable to find free spawn tile in WizardBossSqueeze for {target}");
                    newPosition = target.gridPos.min;
                }
                
                // Targets are spaced evenly with a random rotation; e.g. 4 targets with offsetRad
                // 0.25 sit at 22.5, 112.5, 202.5 and 292.5 degrees, at the curve's radius at time
                // 0.
                var squeezeRad = ((float)index + offsetRad) / targets.Count * (2 * Mathf.PI);
                var squeezeOffset = new Vector3(Mathf.Cos(squeezeRad),0,Mathf.Sin(squeezeRad))*shuffleParams.SqueezeAnimation.Evaluate(0);
                var dest = squeezeCenter+squeezeOffset;
                // The pre-squeeze rotation is kept so the target comes down at its new tile facing
                // as before, undoing the random squeezeRotation.
                var restoredRotation = pieceGo.transform.rotation;
                var restorePose = new Pose(gameContext.boardModel.GetLocalPosForTile(newPosition), restoredRotation);
                var squeezeRotation = rand.Rotation;
                    
                seq.AddSequence(new TweenSequenceNode(pieceGo.TweenLocalPose(new Pose(dest, squeezeRotation), 2, LeanTweenType.linear)));

                seq.AddSequence(new WaitSequenceNode(.5f));

                var hitSeq = new ParallelSequence();
                
                // Lerping from squeezeCenter to dest makes the radius Evaluate(0) times the curve
                // value: with Evaluate(0) = 2 and a value of 0.5 the target sits 1 unit from the
                // center.
                hitSeq.AddSequence(new TweenSequenceNode(LeanTween.value(pieceGo,value =>
                {
                    pieceGo.transform.position = Vector3.Lerp(squeezeCenter, dest, shuffleParams.SqueezeAnimation.Evaluate(value));
                },0,shuffleParams.SqueezeAnimationLength,shuffleParams.SqueezeAnimationLength)));
                // targetTile on the shared abilityContext is set to this target's tile just before
                // its damage call, since every target uses the same context.
                hitSeq.AddSequence(new LambdaSequenceNode(shuffleParams.SqueezeAnimationLength/2,() =>
                {
                    abilityContext.targetTile = target.gridPos.min;
                    DealAttackDamage(new Target(target), abilityContext, false);
                }));
                    
                seq.AddSequence(hitSeq);
                    
                seq.AddSequence(new WaitSequenceNode(.5f));
                seq.AddSequence(new TweenSequenceNode(pieceGo.TweenLocalPose(restorePose, 2, LeanTweenType.linear)));

                seq.AddSequence(new LambdaSequenceNode(() =>
                {
                    // update grid pos for this piece
                    target.gridPos = target.gridPos.GetMoveTo(newPosition);
                    OnPieceUpdatedPosition(target.networkID, newPosition);
                }));

                parallel.AddSequence(seq);
                index++;
            }

            var vfxSeq = new SequentialSequence();
            // The delay of 2.5 s plus half the curve length equals the 2 s move, the 0.5 s wait
            // and the half-curve delay of the damage call.
            vfxSeq.AddSequence(new LambdaSequenceNode(2.5f + (shuffleParams.SqueezeAnimationLength/2),()=>shuffleParams.SqueezeVfx.Play(squeezeCenter,null)));
            
            parallel.AddSequence(vfxSeq);

            return parallel;
        }
    }
}
