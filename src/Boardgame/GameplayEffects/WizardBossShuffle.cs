/*
 * Builds the boss wizards' shuffle as sequence nodes: every WizardBoss piece, including inactive
 * ones, lifts off its tile, hovers through a series of random ring formations and lands on a tile
 * from the last ring. GetCenterAndCount averages the wizards' tiles, GenerateShiftToMiddle nudges
 * that center toward the board middle with random jitter, and GenerateRing turns center, offset
 * and radius into one free tile per wizard, in shuffled order. ShuffleOne reads each ring by the
 * order in which wizards are enumerated, so ring size and that enumeration must stay in step. Each
 * wizard's steps run in sequence and the wizards run in parallel.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using Utils;
using static Boardgame.BoardEntities.Stats.Type;
using Object = UnityEngine.Object;

namespace Boardgame.GameplayEffects
{
    public class WizardBossShuffle : GameplaySequence
    {
        [Serializable]
        public struct ShuffleParams
        {
            [Tooltip("The wizards all move into a ring - what's the radius of that ring?")]
            public float RingRadius;
            [Tooltip("The fight should happen in the middle of the map, by the snake. If we're not at the center, this is how many tiles to bias the shuffle towards the center.")]
            public float ShiftToMiddleRate;
            [Tooltip("To not have the wizards teleport to the same exact locations over and over, RNG move the ring around a bit. This is how many tiles a circle-center-bias can be at maximum.")]
            public float RandomOriginBias;
            [Tooltip("How high the wizards hover over the board when they're shuffling.")]
            public float HoverHeight;
            [Tooltip("For shuffle #1, how big the up/down offset is after hovering.")]
            public float Shuffle1HeightDelta;
            [Tooltip("For shuffle #1, how many times the shuffle happens.")]
            public int Shuffle1NumberOfShuffles;
            [Tooltip("For shuffle #1, how long the translate-shuffle takes.")]
            public float Shuffle1TimePerShuffle;

            /// <summary>
            /// Sound sets for the lift, the lowering, the ring-to-ring move and the up/down bob;
            /// ShuffleOne plays each of them only from the first wizard's sequence, so the group
            /// makes one sound per step rather than one per wizard.
            /// </summary>
            public SoundTriggerCollection lift;
            public SoundTriggerCollection lower;
            public SoundTriggerCollection moveShuffleAcross;
            public SoundTriggerCollection moveShuffleUpDown;
        }
        /// <summary>
        /// GetShuffleParams picks the berserk set whenever the given wizard has the Berserk effect
        /// state, otherwise the normal set.
        /// </summary>
        public ShuffleParams NormalShuffleParams;
        public ShuffleParams BerserkShuffleParams;
        /// <summary>
        /// Played when each wizard's landing tween completes, seeded with
        /// abilityContext.randomSeed; unlike the other sounds it plays for every wizard.
        /// </summary>
        public SoundTriggerCollection onPieceLandedSoundTrigger;
        public const DataKeys.VFXId TrueWizardHighlightVfx = DataKeys.VFXId.PbanishTeleportTravel;
        
        public ShuffleParams GetShuffleParams(Piece wiz)
        {
            return wiz.HasEffectState(DataKeys.EffectStateType.Berserk)
                ? BerserkShuffleParams
                : NormalShuffleParams;
        }

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var rand = abilityContext.Random;
            return ShuffleOne(abilityContext, gameContext, rand);
        }

        public ISequenceNode ShuffleOne(AbilityContext abilityContext, GameContext gameContext, IRnd rand)
        {
            var shuffleParams = GetShuffleParams(abilityContext.attacker.piece);
             var (center, wizardCount) = GetCenterAndCount(abilityContext.pieceAndTurnController);
             // The averaged center is rounded to the nearest tile and raised to hover height, so
             // the camera looks at the point the wizards float around.
             var highlightPos = gameContext.boardModel.GetLocalPosForTile(new IntPoint2D(Mathf.RoundToInt(center.x),Mathf.RoundToInt(center.y)));
             highlightPos.y += shuffleParams.HoverHeight;

             NonVRCameraHighlight.RunCameraHighlight(highlightPos,2,0,15);
             var shiftToMiddle = GenerateShiftToMiddle(gameContext, shuffleParams, rand, center);
            // One ring per shuffle step, each with wizardCount tiles and read by wizardIndex
            // below; the last ring holds the final landing tiles.
            var nextTargets = new List<IntPoint2D>[shuffleParams.Shuffle1NumberOfShuffles];
            for (int j = 0; j < nextTargets.Length; j++)
            {
                nextTargets[j] = GenerateRing(gameContext,rand,center,shiftToMiddle,shuffleParams.RingRadius, wizardCount);
            }

            var parallel = new ParallelSequence();
            int wizardIndex = 0;
            // Dead wizards are included too (includeInactivePieces: true), so the ring size from
            // GetCenterAndCount matches this loop.
            foreach (var piece in abilityContext.pieceAndTurnController.Pieces(includeInactivePieces: true))
            {
                 if(piece.boardPieceId!=DataKeys.BoardPieceId.WizardBoss)
                     continue;

                 // The trail is switched on after the lift and off again after landing, so it
                 // shows only during the hover moves.
                 var trail = piece.GetPieceInternalAssets().trail;
                 var seq = new SequentialSequence();
                 // The first hover spot is straight above the wizard's current tile (gridPos.min),
                 // so the lift is a vertical rise.
                 var pos = TileToHoverSpot(piece.gridPos.min, shuffleParams, gameContext);
                 // Each wizard picks up or down at random, so wizards bob out of step; e.g. with
                 // delta 0.3 one may sit 0.3 below hover height while another sits 0.3 above.
                 var heightOffset = Vector3.up * (rand.Value < .5f ? -shuffleParams.Shuffle1HeightDelta : shuffleParams.Shuffle1HeightDelta);
                 var go = piece.GameObject;
                 // Grabbing is disabled and the info panel undocked before anything moves; the
                 // matching SetGrabEnabled(true) is the last step of this sequence.
                 seq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece,false,gameContext));
                seq.AddSequence(WizardBossBehaviour.ForceUndockInfoPanel(piece, gameContext)); // If the player is hovering the archmage, we need to move the archmage but keep the snake-view, so that there isn't an extra snake.
                 if(wizardIndex==0)seq.AddSequence(new LambdaSequenceNode(()=>shuffleParams.lift.Play(piece.GameObject?.transform,rand.Next())));
                seq.AddSequence(LiftWizard(piece,pos, 1f));
                 seq.AddSequence(new WaitSequenceNode(.25f));
                 seq.AddSequence(new LambdaSequenceNode(()=>{trail.gameObject.SetActive(true);trail.Play();}));
                 if(wizardIndex==0)seq.AddSequence(new LambdaSequenceNode(()=>shuffleParams.moveShuffleUpDown.Play(piece.GameObject?.transform,rand.Next())));
                 seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, pos + heightOffset, 0.5f)));
                seq.AddSequence(new WaitSequenceNode(.25f));
                 for (int j = 0; j < nextTargets.Length; j++)
                 {
                     var wizpos = TileToHoverSpot(nextTargets[j][wizardIndex], shuffleParams, gameContext);
                     if(wizardIndex==0)seq.AddSequence(new LambdaSequenceNode(()=>shuffleParams.moveShuffleAcross.Play(piece.GameObject?.transform,rand.Next())));
                     seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, wizpos + heightOffset, shuffleParams.Shuffle1TimePerShuffle).setEaseInOutQuad()));
                     seq.AddSequence(new WaitSequenceNode(.25f));
                     if(wizardIndex==0)seq.AddSequence(new LambdaSequenceNode(()=>shuffleParams.moveShuffleUpDown.Play(piece.GameObject?.transform,rand.Next())));

                     // The last step returns the wizard to plain hover height over its final tile
                     // so the lowering below is a straight drop; earlier steps draw a fresh random
                     // offset for the next ring.
                     if (j == nextTargets.Length - 1)
                     {
                         seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, wizpos,1)));
                     }
                     else
                     {
                         heightOffset = Vector3.up * (rand.Value < .5f ? -shuffleParams.Shuffle1HeightDelta : shuffleParams.Shuffle1HeightDelta);
                         seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, wizpos + heightOffset,1)));
                     }

                     seq.AddSequence(new WaitSequenceNode(.25f));
                 }

                 var dest = nextTargets[nextTargets.Length-1][wizardIndex];
                 if(wizardIndex==0)seq.AddSequence(new LambdaSequenceNode(()=>shuffleParams.lower.Play(piece.GameObject?.transform,rand.Next())));
                 seq.AddSequence(new LambdaSequenceNode(()=>trail.Stop()));
                 // Descends from hover to the tile's board position; the landing sound hangs on
                 // the tween's completion rather than on a separate node.
                 seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go,gameContext.boardModel.GetLocalPosForTile(dest),1f).addOnComplete(()=>onPieceLandedSoundTrigger.Play(go.transform,abilityContext.randomSeed))));
                 // The logical grid position changes only after the visual landing, and
                 // OnPieceUpdatedPosition is given the same tile.
                 seq.AddSequence(new LambdaSequenceNode(()=>
                 {
                     piece.gridPos = piece.gridPos.GetMoveTo(dest);
                     OnPieceUpdatedPosition(piece.networkID, dest);
                     trail.gameObject.SetActive(false);
                 }));

                // If the player is hovering over the archmage, we forced them to undock, so we need to make sure they can hover over him again now!
                seq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece, true, gameContext));

                parallel.AddSequence(seq);
                wizardIndex++;
            }
            
            return parallel;
        }

        /// <summary>
        /// Tweens the piece in local space to dest over time seconds; both shuffles use it for the
        /// rise above the current tile.
        /// </summary>
        public static ISequenceNode LiftWizard(Piece piece, Vector3 dest, float time)
        {
            return new TweenSequenceNode(LeanTween.moveLocal(piece.GameObject, dest, time));
        }

        /// <summary>
        /// A simpler variant: three independent rings and fixed one-second moves, with no sounds,
        /// trail or height bobbing; the third ring gives the landing tiles.
        /// </summary>
        private ISequenceNode RingShuffle(AbilityContext abilityContext, GameContext gameContext, IRnd rand)
        {
             var shuffleParams = GetShuffleParams(abilityContext.attacker.piece);
             var (center, wizardCount) = GetCenterAndCount(abilityContext.pieceAndTurnController);
             var shiftToMiddle = GenerateShiftToMiddle(gameContext, shuffleParams, rand, center);
             var ringOne = GenerateRing(gameContext,rand,center,shiftToMiddle,shuffleParams.RingRadius,
                 wizardCount);
             var ringTwo = GenerateRing(gameContext,rand,center,shiftToMiddle,shuffleParams.RingRadius,
                 wizardCount);
             var ringThree = GenerateRing(gameContext,rand,center,shiftToMiddle,shuffleParams.RingRadius,
                 wizardCount);

            var parallel = new ParallelSequence();
            int wizardIndex = 0;
            foreach (var piece in abilityContext.pieceAndTurnController.Pieces(includeInactivePieces: true))
            {
                if(piece.boardPieceId!=DataKeys.BoardPieceId.WizardBoss)
                    continue;

                var seq = new SequentialSequence();
                // The lambda below runs when the sequence plays, after wizardIndex has been
                // incremented past every wizard, so it needs this per-iteration copy to read the
                // right slot.
                int wizzyIndexCopy = wizardIndex;
                var go = piece.GameObject;

                seq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece,false,gameContext));
                seq.AddSequence(WizardBossBehaviour.ForceUndockInfoPanel(piece, gameContext));
                var dest = TileToHoverSpot(piece.gridPos.min, shuffleParams, gameContext);
                seq.AddSequence(LiftWizard(piece, dest, 1));
                seq.AddSequence(new WaitSequenceNode(1));
                dest = TileToHoverSpot(ringOne[wizardIndex], shuffleParams, gameContext);
                seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, dest, 1)));
                seq.AddSequence(new WaitSequenceNode(.25f));
                dest = TileToHoverSpot(ringTwo[wizardIndex], shuffleParams, gameContext);
                seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go,dest,1)));
                seq.AddSequence(new WaitSequenceNode(.25f));
                dest = TileToHoverSpot(ringThree[wizardIndex], shuffleParams, gameContext);
                seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go,dest,1)));
                seq.AddSequence(new WaitSequenceNode(.25f));
                dest = gameContext.boardModel.GetLocalPosForTile(ringThree[wizardIndex]);
                seq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go,dest,1)));
                seq.AddSequence(new LambdaSequenceNode(() =>
                {
                    piece.gridPos = piece.gridPos.GetMoveTo(ringThree[wizzyIndexCopy]);
                    OnPieceUpdatedPosition(piece.networkID, ringThree[wizzyIndexCopy]);
                }));
                // If the player is hovering over the archmage, we forced them to undock, so we need to make sure they can hover over him again now!
                seq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece, true, gameContext));

                parallel.AddSequence(seq);
                wizardIndex++;
            }
            
            return parallel;
        }


        /// <summary>
        /// Averages gridPos.min over all WizardBoss pieces, including inactive ones, and returns
        /// the count too; e.g. wizards at (2,3), (4,3) and (6,6) sum to (12,12), giving center
        /// (4,4) and count 3. With no wizards the count is 0 and both float divisions give NaN.
        /// </summary>
        public static (Vector2, int) GetCenterAndCount(PieceAndTurnController pieceAndTurnController)
        {
            IntPoint2D ptot=new();
            int cnt = 0;
            foreach (var piece in pieceAndTurnController.Pieces(includeInactivePieces: true))
            {
                if(piece.boardPieceId != DataKeys.BoardPieceId.WizardBoss)
                    continue;

                ptot += piece.gridPos.min;
                cnt++;
            }

            return (new Vector2(ptot.x/(float)cnt,ptot.y/(float)cnt),cnt);
        }

        private Vector2 GenerateShiftToMiddle(GameContext gameContext, ShuffleParams shuffleParams, IRnd rand, Vector2 wizardCenter)
        {
            var dim = gameContext.boardModel.GetGridDimension();
            var boardMid = (new Vector2(dim.x,dim.y)) / 2f;
            Vector2 shiftToMiddle = boardMid - wizardCenter;
            // We want to shift the center a bit towards the middle of the map.
            // Note: we don't want to attempt to shift to the exact center of the map.
            // Picture the scenario where the phyllosnake is at the upper right of the map,
            // and MazeBlockers go up the middle of the map. The wizards are going to try their shuffle, while the
            // chaser piece (in Divination) gets very close to them but can't quite reach, so he doesn't leave fog clean up!
            if (shiftToMiddle.sqrMagnitude >= 1 &&
                shiftToMiddle.sqrMagnitude > shuffleParams.ShiftToMiddleRate*shuffleParams.ShiftToMiddleRate)
            {
                // Clamps the shift to ShiftToMiddleRate tiles: on a 20x20 board with center (4,4)
                // the shift is (6,6), length about 8.49, and with rate 2 it becomes about
                // (1.41,1.41). A shift shorter than the rate, or under one tile, is kept whole.
                shiftToMiddle = shiftToMiddle.normalized * shuffleParams.ShiftToMiddleRate;
            }

           
            // Random jitter from RndExt.Disk, scaled by RandomOriginBias, so repeated shuffles
            // from the same spot don't reuse the same ring.
            return (RndExt.Disk(rand) * shuffleParams.RandomOriginBias) + shiftToMiddle;
        }

        /// <summary>
        /// Places wizardCount points evenly on a circle of ringRadius around wizardCenter +
        /// ringOffset, rounds each to a tile and snaps it to the closest spawnable tile that no
        /// earlier point of this ring took.
        /// </summary>
        public static List<IntPoint2D> GenerateRing(GameContext gameContext, IRnd rand, Vector2 wizardCenter, Vector2 ringOffset, float ringRadius, int wizardCount)
        {
            // A fresh transient state per ring, so tiles claimed here only block later points of
            // this same ring.
            var transientState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController, -1);
            // Fraction of one slot by which the whole ring is rotated; e.g. 3 wizards with offset
            // 0.5 sit at 60, 180 and 300 degrees.
            var offsetRad = rand.Range(0, 1f);
            var res = new List<IntPoint2D>(wizardCount);
            for (int j = 0; j < wizardCount; j++)
            {
                var angle = (j+offsetRad)*2*Mathf.PI/wizardCount;
                var offset = new Vector2(Mathf.Cos(angle),Mathf.Sin(angle))*ringRadius;
                var pt = wizardCenter+offset + ringOffset;
                var target = new IntPoint2D(Mathf.RoundToInt(pt.x), Mathf.RoundToInt(pt.y));
                
                var unoccupiedTile = FindTeleportSpot(transientState, target);
                res.Add(unoccupiedTile);
            }

            // Shuffles which wizard gets which slot, since callers read slots by wizard
            // enumeration index.
            rand.DeterministicShuffle(ref res);
            return res;
        }

        /// <summary>
        /// Marks the chosen tile occupied in the transient state so the next call for this ring
        /// picks a different one.
        /// </summary>
        static IntPoint2D FindTeleportSpot(TransientBoardState state, IntPoint2D target)
        {
            // find a spot for it to land on
            var unoccupiedTile = state.FindClosestSpawnableTile(target);
            state.MarkTileAsOccupied(unoccupiedTile);
            return unoccupiedTile;
        }

        private Vector3 TileToHoverSpot( IntPoint2D tile, ShuffleParams shuffleParams, GameContext gameContext)
        {
            var pos = gameContext.boardModel.GetLocalPosForTile(tile);
            pos.y += shuffleParams.HoverHeight;
            return pos;
        }
    }
}
