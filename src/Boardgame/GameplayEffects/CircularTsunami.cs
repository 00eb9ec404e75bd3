/*
 * Builds a tsunami spreading from the target tile. Each defender is pushed away from the
 * epicenter, animated and damaged when the wave reaches it, and each tile in the area of effect
 * splashes and has Corruption replaced by Water. The built sequence runs a parallel visual phase
 * first (epicenter VFX, per-defender move and damage, per-tile splash), then a sequential logical
 * phase that commits grid positions. Defenders are handled farthest first. Two shared lists of
 * vacated and claimed tiles let nearer defenders move into tiles that farther ones vacate, but
 * never onto a claimed tile. CircularTsunamiSequence is public and static so the hit effect can
 * reuse it.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame.Board;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class CircularTsunami : GameplaySequence
    {
        /// <summary>
        /// Played once at the target tile when the visual phase starts.
        /// </summary>
        [SerializeField] DataKeys.VFXId vfxEpicenter = DataKeys.VFXId.waterSplashHit;
        /// <summary>
        /// Played on every area-of-effect tile as the wave reaches it.
        /// </summary>
        [SerializeField] DataKeys.VFXId vfxTile = DataKeys.VFXId.tsunamiTile;
        [SerializeField] DataKeys.VFXId vfxImpact = DataKeys.VFXId.tsunamiTile;

        /// <summary>
        /// Used as tiles per second: a piece 3 tiles from the epicenter is reached after 0.3
        /// seconds.
        /// </summary>
        private const float waveSpeed = 10f;
        /// <summary>
        /// Extra wait after the wave arrives, before a piece moves and before a tile's layers
        /// change.
        /// </summary>
        private const float pushDelay = 0.3f;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var sequentialSequence = new SequentialSequence();
            sequentialSequence.AddSequence(CircularTsunamiSequence(abilityContext, gameContext, Ability, vfxEpicenter, vfxTile));
            return sequentialSequence;
        }

        static readonly TileEffect[] tileEffectToRemove = new TileEffect[]{ TileEffect.Corruption };
        static readonly TileEffect[] tileEffectToAdd = new TileEffect[]{ TileEffect.Water };

        static public ISequenceNode CircularTsunamiSequence (AbilityContext abilityContext, GameContext gameContext, Ability ability, DataKeys.VFXId vfxEpicenter, DataKeys.VFXId vfxTile)
        {
            var sortedDefenders = new List<DefenderPiece>();

            var boardModel = gameContext.boardModel;

            var epicenter = abilityContext.targetTile;

            foreach (var defender in abilityContext.defenders)
            {
                var defenderPos = defender.piecePosition;
                boardModel.GetTileHeightDifference(defenderPos, epicenter);

                var piece = defender.piece;
                // Chessboard distance, the larger of |dx| and |dy|, measured from the epicenter to
                // the piece's min corner.
                sortedDefenders.Add(new DefenderPiece(piece, IntPoint2D.ChessboardDistance(epicenter, piece.gridPos.min)));
            }

            var defendersSortedByDistance = sortedDefenders.ToArray();
            
            // Sorts in descending order, so distances 1, 3, 2 become 3, 2, 1 and the farthest
            // defender claims its tile first.
            Array.Sort(defendersSortedByDistance, (x, y) => y.distanceFromEpicenter.CompareTo(x.distanceFromEpicenter));

            var sequence = new SequentialSequence();
            
            var pushingSequences = new ParallelSequence();

            var logicalSequences = new SequentialSequence();
            var pushedPieces = defendersSortedByDistance.Length;
            // takenTiles collects original tiles and is passed as the tiles emptied during the
            // push. freedTiles collects destinations and is passed as the tiles occupied after the
            // push.
            List<IntPoint2D> takenTiles = new List<IntPoint2D>();
            List<IntPoint2D> freedTiles = new List<IntPoint2D>();
            pushingSequences.AddSequence(new LambdaSequenceNode( () =>
            {
                VFXExtensions.Play(vfxEpicenter, boardModel.GetLocalPosForTile(abilityContext.targetTile));
            }));
            foreach (var item in defendersSortedByDistance)
            {
                Piece piece = item.piece;
                TileRect pieceRect = piece.gridPos;
                IntPoint2D tileToPushTargetTo;
                // Immovable pieces keep their tile and join neither list, so their tile stays
                // blocked for every later check.
                if (piece.HasPieceType(DataKeys.PieceType.Immovable))
                {
                    tileToPushTargetTo = pieceRect.min;
                }
                else
                {
                    tileToPushTargetTo = GetTileToPushTargetTo(epicenter, pieceRect.min, takenTiles, freedTiles, ability.areaOfEffectRange, abilityContext.boardModel, gameContext.pieceAndTurnController);
                    takenTiles.Add(pieceRect.min);
                    freedTiles.Add(tileToPushTargetTo);
                }

                pushingSequences.AddSequence(GetVisualMovementAndDamageSequence(piece, tileToPushTargetTo, abilityContext, boardModel, ability));

                logicalSequences.AddSequence(GetLogicalMovementSequence(piece, tileToPushTargetTo));
            }

            pushingSequences.AddSequence(GetSplashSequences(abilityContext, boardModel, vfxTile));

            // The visual phase must end before positions are committed, because the logical phase
            // runs after it.
            sequence.AddSequence(pushingSequences);
            sequence.AddSequence(logicalSequences);
            return sequence;
        }

        /// <summary>
        /// Steps outward along a rasterized line from the epicenter through the defender and keeps
        /// the last free tile, stopping at the first blocked one. The count starts at the
        /// defender's chessboard distance and runs while it is at most range: a defender at
        /// distance 1 with range 3 can move up to three tiles.
        /// </summary>
        static IntPoint2D GetTileToPushTargetTo(IntPoint2D epicenter, IntPoint2D defenderPos, List<IntPoint2D> tileEmptiedDuringPush, List<IntPoint2D> tileOccupiedAfterPush, int range, BoardModel boardModel, PieceAndTurnController pieceAndTurnController)
        {
            // A defender on the epicenter has no direction, so it stays where it is.
            if(epicenter == defenderPos)
            {
                return epicenter;
            }
            IntPoint2D tileToPushTargetTo = defenderPos;

            var direction = new Vector2(defenderPos.x - epicenter.x, defenderPos.y - epicenter.y);
            var distanceToTarget = IntPoint2D.ChessboardDistance(epicenter, defenderPos);
            bool xChangesMoreThanY = Mathf.Abs(direction.x) > Mathf.Abs(direction.y);
            // Normalizes the major axis to ±1 and the minor axis to a slope of at most 1. Equal
            // |x| and |y| fall to the Y-major branch.
            direction /= xChangesMoreThanY ? Mathf.Abs(direction.x) : Mathf.Abs(direction.y);
            int xDir = direction.x < 0 ? -1 : 1;
            int yDir = direction.y < 0 ? -1 : 1;
            if (xChangesMoreThanY)
            {
                // Y goes up more slowly than X
                float y = 0;
                float yInc = Mathf.Abs(direction.y);
                IntPoint2D pos = defenderPos;
                // The minor axis moves when its accumulator reaches 0.5, and 1 is then subtracted.
                // For a slope of 0.5, the accumulator runs 0.5 (move, back to -0.5), 0 (no move),
                // 0.5 (move).
                for (; distanceToTarget <= range; ++distanceToTarget)
                {
                    pos.x += xDir;
                    y += yInc;
                    if(y >= 0.5f)
                    {
                        y--;
                        pos.y += yDir;
                    }
                    if (TileIsEmptyAndWalkable(pos, tileEmptiedDuringPush, tileOccupiedAfterPush, boardModel, pieceAndTurnController))
                    {
                        tileToPushTargetTo = pos;
                    }
                    else
                    {
                        // avoid having diagonal pushes ending "on top" of occupied tiles
                        break;
                    }
                }
            }
            else
            {
                // X goes up more slowly than Y
                float x = 0;
                float xInc = Mathf.Abs(direction.x);
                IntPoint2D pos = defenderPos;
                for (; distanceToTarget <= range; ++distanceToTarget)
                {
                    pos.y += yDir;
                    x += xInc;
                    if (x >= 0.5f)
                    {
                        x--;
                        pos.x += xDir;
                    }
                    if (TileIsEmptyAndWalkable(pos, tileEmptiedDuringPush, tileOccupiedAfterPush, boardModel, pieceAndTurnController))
                    {
                        tileToPushTargetTo = pos; 
                    }
                    else
                    {
                        // avoid having diagonal pushes ending "on top" of occupied tiles
                        break;
                    }
                }
            }
            return tileToPushTargetTo;
        }

        /// <summary>
        /// A tile qualifies when it is walkable and not already claimed as a destination, and it is
        /// either empty or held by a piece that is being pushed out of it.
        /// </summary>
        static bool TileIsEmptyAndWalkable(IntPoint2D tile, List<IntPoint2D> tileEmptiedDuringPush, List<IntPoint2D> tileOccupiedAfterPush, BoardModel boardModel, PieceAndTurnController pieceAndTurnController)
        {
            if(!boardModel.IsWalkable(tile))
            {
                return false;
            }
            bool aPieceIsOnTile = pieceAndTurnController.FindPieceWithPosition(tile) != null;
            bool aPieceWillBeOnTile = tileEmptiedDuringPush.Contains(tile);
            return !tileOccupiedAfterPush.Contains(tile) && (!aPieceIsOnTile || aPieceWillBeOnTile);
        }

        /// <summary>
        /// Waits until the wave reaches the piece plus pushDelay, then slides the piece for a time
        /// proportional to the push distance. The slide is skipped when that time is zero. The
        /// ability's target effects and damage then land on the piece, followed by a one-second
        /// wait.
        /// </summary>
        static SequentialSequence GetVisualMovementAndDamageSequence(Piece piece, IntPoint2D targetTile, AbilityContext abilityContext, BoardModel boardModel, Ability ability)
        {
            var pieceGO = piece.GameObject;
            Vector3 position = pieceGO.transform.localPosition;

            var timeUntilWaveHitsPiece = IntPoint2D.Distance(piece.gridPos.min, abilityContext.targetTile) / waveSpeed;
            var timeItTakesForWaveToPushPieceToTarget = IntPoint2D.Distance(piece.gridPos.min, targetTile) / waveSpeed;

            var targetPos = boardModel.GetLocalPosForTile(targetTile);

            var subsequence = new SequentialSequence();
            subsequence.AddSequence(new WaitSequenceNode(timeUntilWaveHitsPiece + pushDelay));
            if (timeItTakesForWaveToPushPieceToTarget > 0)
            {
                subsequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(pieceGO, targetPos, timeItTakesForWaveToPushPieceToTarget)));
            }
            subsequence.AddSequence(new LambdaSequenceNode(() =>
            {
                piece.EnableEffectStates(ability.targetEffects);
                DealAttackDamage(new Target(piece), abilityContext);
            }));
            subsequence.AddSequence(new WaitSequenceNode(1));
            return subsequence;
        }

        static SequentialSequence GetLogicalMovementSequence(Piece piece, IntPoint2D targetTile)
        {
            var sequence = new SequentialSequence();
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // We wait until the very end to move the piece, because there are more important tweens that need to happen.
                if (piece.gridPos.min != targetTile)
                {
                    // The grid position moves only when the piece has a new tile, and
                    // OnPieceUpdatedPosition is called only then.
                    piece.gridPos = piece.gridPos.GetMoveTo(targetTile);
                    OnPieceUpdatedPosition(piece.networkID, targetTile);
                }
            }));
            return sequence;
        }

        /// <summary>
        /// For each area tile, waits (1 + distance) / waveSpeed, so a tile 2 away waits 0.3
        /// seconds. It then plays the tile VFX, waits pushDelay, removes the Corruption layers and
        /// adds the Water layers.
        /// </summary>
        static ParallelSequence GetSplashSequences(AbilityContext abilityContext, BoardModel boardModel, DataKeys.VFXId vfxTile)
        {
            var pseq = new ParallelSequence();
            abilityContext.areaOfEffect.ForEach((tile, action, dist) =>
            {
                float delay = (1 + IntPoint2D.Distance(tile, abilityContext.targetTile)) / waveSpeed;
                var sequence = new SequentialSequence();
                sequence.AddSequence(new WaitSequenceNode(delay));
                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    VFXExtensions.Play(vfxTile, boardModel.GetLocalPosForTile(tile));
                }));
                sequence.AddSequence(new WaitSequenceNode(pushDelay));
                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    foreach (var tileEffect in tileEffectToRemove)
                    {
                        boardModel.RemoveTileLayer(tileEffect, tile);
                    }
                    foreach (var tileEffect in tileEffectToAdd)
                    {
                        boardModel.AddTileLayer(tileEffect, new TileRect(tile));
                    }
                }));
                
                pseq.AddSequence(sequence);
            });
            return pseq;
        }

        /// <summary>
        /// Pairs a piece with its epicenter distance, used only for the farthest-first sort.
        /// </summary>
        struct DefenderPiece
        {
            public Piece piece;
            public int distanceFromEpicenter;
            public DefenderPiece(Piece piece, int distanceFromEpicenter) { this.piece = piece; this.distanceFromEpicenter = distanceFromEpicenter; }
        }
    }
}
