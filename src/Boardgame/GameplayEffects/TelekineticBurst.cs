/*
 * Pushes pieces away from an epicenter tile while a shockwave plays at the caster. Eligible pieces
 * are lifted, held, flung along the line from the epicenter through them, and damaged on landing.
 * BuildSequence picks and sorts the pieces, then plans each landing tile with
 * GetTileToPushTargetTo and TileIsEmptyAndWalkable. The two planning lists are shared across
 * defenders, so each plan depends on the ones made before it. All visual and damage sequences run
 * in parallel, and only then are grid positions updated one by one.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using UnityEngine;
using Boardgame.Sequence;
using Boardgame.Haptic;
using Boardgame.PrefabRegistries;
using Boardgame.Board;


namespace Boardgame.GameplayEffects
{
    public class TelekineticBurst : GameplaySequence
    {
        [Header("Launch animation settings")]
        public float pickUpHeight = 3f;
        public float pickUpDuration = 0.3f;
        /// <summary>
        /// pickUpDuration plus this pause is also the delay before the epicenter shockwave, so the
        /// burst lines up with the launch.
        /// </summary>
        public float pauseBeforeLaunchDuration = 1.5f;
        [Range(0, 1)]
        public float airDurationMultiplier = 0.01f;
        /// <summary>
        /// Pieces whose tile height differs from the target tile's by more than this are left in
        /// place.
        /// </summary>
        [SerializeField] private float maxTileHeightDifference = 1.75f;

        [SerializeField] private SoundTriggerCollection soundLiftPiece;
        [SerializeField] private SoundTriggerCollection soundBurst;
        [SerializeField] private SoundTriggerCollection soundWallImpact;

        public float GetMaxTileHeightDifference => maxTileHeightDifference;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            List<DefenderPiece> defenderPieces = new List<DefenderPiece>();

            BoardModel boardModel = gameContext.boardModel;
            PieceAndTurnController pieceAndTurnController = gameContext.pieceAndTurnController;
            
            IntPoint2D targetTile = abilityContext.targetTile;
            
            foreach (Target target in abilityContext.defenders)
            {
                IntPoint2D targetPieceTile = target.piecePosition;
                
                float tileHeightDifference = boardModel.GetTileHeightDifference(targetPieceTile, targetTile);
                Piece piece = target.piece;
                
                // A piece is pushed only if the height gap is small enough, it is not on the
                // epicenter tile, and it is not Immovable. Excluding the epicenter tile also keeps
                // the direction in GetTileToPushTargetTo from being zero.
                if (tileHeightDifference <= maxTileHeightDifference && 
                    piece.gridPos.min != abilityContext.targetTile &&
                    !piece.HasPieceType(DataKeys.PieceType.Immovable))
                {
                    // Chessboard distance counts a diagonal step as one, so an offset of (3,1)
                    // gives 3.
                    defenderPieces.Add(new DefenderPiece(piece, IntPoint2D.ChessboardDistance(targetTile, piece.gridPos.min)));
                }
            }

            DefenderPiece[] defenderPieceArray = defenderPieces.ToArray();
            
            // Sorting farthest first means outer pieces are planned before inner ones. An inner
            // piece can then slide into a tile an outer piece has just left.
            Array.Sort(defenderPieceArray, (DefenderPiece x, DefenderPiece y) => y.distanceFromEpicenter.CompareTo(x.distanceFromEpicenter));

            SequentialSequence container = new SequentialSequence();
            ParallelSequence parallelSequence = new ParallelSequence();
            
            // Logical moves are kept separate and run only after every visual sequence has
            // finished, so damage is dealt while grid positions still show the old tiles.
            SequentialSequence logicalMovement = new SequentialSequence();

            List<IntPoint2D> tileEmptiedDuringPush = new List<IntPoint2D>();
            List<IntPoint2D> tileOccupiedAfterPush = new List<IntPoint2D>();
            
            parallelSequence.AddSequence(GetEpicenterEffectSequence(abilityContext.attacker.piece, abilityContext.targetTile, abilityContext, boardModel));

            foreach (DefenderPiece defenderPiece in defenderPieceArray)
            {
                Piece piece = defenderPiece.piece;
                // Right after planning, the source tile is recorded as emptied and the destination
                // as occupied. Later pieces use these lists so two pieces never land on the same
                // tile.
                IntPoint2D defenderPieceTarget = GetTileToPushTargetTo(targetTile, piece.gridPos.min, tileEmptiedDuringPush, tileOccupiedAfterPush, boardModel, pieceAndTurnController);
                tileEmptiedDuringPush.Add(piece.gridPos.min);
                tileOccupiedAfterPush.Add(defenderPieceTarget);

                parallelSequence.AddSequence(GetVisualMovementAndDamageSequence(piece, defenderPieceTarget, abilityContext, boardModel));
                logicalMovement.AddSequence(GetLogicalMovementSequence(piece, defenderPieceTarget));
            }

            container.AddSequence(parallelSequence);
            container.AddSequence(logicalMovement);

            return container;
        }

        /// <summary>
        /// Walks away from attackerPos, one tile at a time, starting at the defender. It returns
        /// the last tile that passed TileIsEmptyAndWalkable. If the very first step fails, it
        /// returns the defender's own tile and the piece stays put.
        /// </summary>
        private IntPoint2D GetTileToPushTargetTo(
            IntPoint2D attackerPos,
            IntPoint2D defenderPos,
            List<IntPoint2D> tileEmptiedDuringPush,
            List<IntPoint2D> tileOccupiedAfterPush,
            BoardModel boardModel,
            PieceAndTurnController pieceAndTurnController)
        {
            IntPoint2D result = defenderPos;

            Vector2 distance = new Vector2((float)(defenderPos.x - attackerPos.x), (float)(defenderPos.y - attackerPos.y));
            
            // The axis with the larger offset becomes the main axis. On a tie, the vertical branch
            // is used and every step is diagonal.
            bool isCastedHorizontallyIfFalseVertically = Mathf.Abs(distance.x) > Mathf.Abs(distance.y);
            // After this division, the main component has magnitude 1 and the other lies between 0
            // and 1. That second value is the fraction of a side step owed per main step.
            distance /= isCastedHorizontallyIfFalseVertically ? Mathf.Abs(distance.x) : Mathf.Abs(distance.y);

            int deltaX = distance.x < 0 ? -1 : 1; //this also covers straight lines in sideways movement due to inverted cube layout
            int deltaY = distance.y < 0 ? -1 : 1;

            IntPoint2D posToCompare;

            //this algorithm is a form of dithering
            if (isCastedHorizontallyIfFalseVertically)
            {
                // Adds up the side fraction and takes a side step each time the total reaches 0.5,
                // then subtracts 1. Example: with the epicenter at (0,0) and the defender at
                // (4,2), the offset becomes (1,0.5), so the steps visit (5,3), (6,3), (7,4), (8,4)
                // until one fails.
                float positionBySide = 0;
                
                float absDeltaY = Mathf.Abs(distance.y);

                posToCompare = defenderPos;
                // The loop ends at the first tile that fails the check, so a piece never passes
                // over a blocked tile.
                while (true)
                {
                    posToCompare.x += deltaX;
                    positionBySide += absDeltaY;

                    if(positionBySide >= 0.5f)
                    {
                        positionBySide--;
                        posToCompare.y += deltaY;
                    }

                    // posToCompare is either empty
                    // or is occupied and was freed by another defender
                    if (TileIsEmptyAndWalkable(posToCompare, tileEmptiedDuringPush, tileOccupiedAfterPush, boardModel, pieceAndTurnController))
                    {
                        result = posToCompare;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Same walk with the axes swapped. When the x offset is 0, no side step is ever
                // taken and the push runs straight along y.
                float positionBySide = 0;
                
                float absDeltaX = Mathf.Abs(distance.x);

                posToCompare = defenderPos;
                while (true)
                {
                    posToCompare.y += deltaY;
                    positionBySide += absDeltaX;

                    if (positionBySide >= 0.5f)
                    {
                        positionBySide--;
                        posToCompare.x += deltaX;
                    }

                    if (TileIsEmptyAndWalkable(posToCompare, tileEmptiedDuringPush, tileOccupiedAfterPush, boardModel, pieceAndTurnController))
                    {
                        result = posToCompare;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// A tile is a valid landing spot when it is walkable, no earlier defender is planned to
        /// land there, and it is either empty now or vacated by an earlier planned defender.
        /// </summary>
        private static bool TileIsEmptyAndWalkable(
            IntPoint2D tile,
            List<IntPoint2D> tileEmptiedDuringPush,
            List<IntPoint2D> tileOccupiedAfterPush,
            BoardModel boardModel,
            PieceAndTurnController pieceAndTurnController)
        {
            if (!boardModel.IsWalkable(tile))
            {
                return false;
            }

            // pieceOnTile holds true when the search finds no piece on the tile.
            var pieceOnTile = pieceAndTurnController.FindPieceWithPosition(
                pos: tile,
                search: PieceAndTurnController.SearchPiece.All
            ) is null;
            var emptiedDuringPush = tileEmptiedDuringPush.Contains(tile);
            var occupiedAfterPush = tileOccupiedAfterPush.Contains(tile);

            return !occupiedAfterPush && (pieceOnTile || emptiedDuringPush);
        }

        /// <summary>
        /// Lifts the piece, holds it, flies it to the target tile, then plays the impact effects
        /// and deals damage. The chain ends with a 1 s wait.
        /// </summary>
        private SequentialSequence GetVisualMovementAndDamageSequence(Piece piece, IntPoint2D targetTile, AbilityContext abilityContext, BoardModel boardModel)
        {
            GameObject targetPieceGO = piece.GameObject;

            float yHeightLocalPos = targetPieceGO.transform.localPosition.y;

            // Flight time grows with grid distance, so a piece that stays on its own tile gets a
            // zero-length flight.
            float travelTime = IntPoint2D.Distance(piece.gridPos.min, targetTile) * airDurationMultiplier;
            Vector3 targetEndPos = boardModel.GetLocalPosForTile(targetTile);

            SequentialSequence container = new SequentialSequence();
            
            container.AddSequence(
                new LambdaSequenceNode(() =>
                {
                    PooledGameObject pooledMainVFX = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(DataKeys.VFXId.elvenSummonImpact), PrefabRegistry.Instance.DefaultSpawnHolder);
                    pooledMainVFX.gameObject.transform.position = targetPieceGO.transform.position;

                    // The lift VFX is released after the lift and hold, just as the flight begins.
                    StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(pooledMainVFX, pickUpDuration + pauseBeforeLaunchDuration);

                    soundLiftPiece.Play(targetPieceGO.transform, abilityContext.Random.Next());
                })
                );
            
            container.AddSequence(new TweenSequenceNode(LeanTween.moveLocalY(targetPieceGO, yHeightLocalPos + pickUpHeight, pickUpDuration)));
            container.AddSequence(new WaitSequenceNode(pauseBeforeLaunchDuration));
            // The flight goes straight to the tile's local position, so the piece comes down from
            // its lifted height within the same tween.
            container.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(targetPieceGO, targetEndPos, travelTime)));
            container.AddSequence(
                new LambdaSequenceNode(() =>
                {
                    var pooledMainVFX = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(DataKeys.VFXId.PhitEffectM), PrefabRegistry.Instance.DefaultSpawnHolder);
                    pooledMainVFX.gameObject.transform.position = targetEndPos;
                    StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(pooledMainVFX, 3);

                    // Damage is applied here, before GetLogicalMovementSequence moves the piece on
                    // the grid.
                    DealAttackDamage(new Target(piece), abilityContext);

                    soundWallImpact.Play(targetPieceGO.transform, abilityContext.Random.Next());
                }));
            
            container.AddSequence(new WaitSequenceNode(1));

            return container;
        }

        private SequentialSequence GetLogicalMovementSequence(Piece piece, IntPoint2D targetTile)
        {
            SequentialSequence container = new SequentialSequence();
            container.AddSequence(new LambdaSequenceNode(() =>
            {
                // Moves the grid area so its min corner is the target tile, then reports the new
                // position.
                piece.gridPos = piece.gridPos.GetMoveTo(targetTile);
                OnPieceUpdatedPosition(piece.networkID, targetTile);
            }));
            return container;
        }

        private SequentialSequence GetEpicenterEffectSequence(Piece caster, IntPoint2D targetTile, AbilityContext abilityContext, BoardModel boardModel)
        {
            SequentialSequence container = new SequentialSequence();
            // Waiting through the lift and hold makes the shockwave and burst sound play as the
            // pieces launch.
            container.AddSequence(new WaitSequenceNode(pickUpDuration + pauseBeforeLaunchDuration));
            container.AddSequence(new LambdaSequenceNode(() =>
            {
                PooledGameObject pooledMainVFX = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(DataKeys.VFXId.elvenSummonerShockwave), PrefabRegistry.Instance.DefaultSpawnHolder);
                pooledMainVFX.gameObject.transform.position = caster.GameObject.transform.position;
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(pooledMainVFX, 1);
                soundBurst.Play(caster.GameObject.transform, abilityContext.Random.Next());
            }));
            return container;
        }

        /// <summary>
        /// Pairs a pushed piece with its chessboard distance from the epicenter; the distance is
        /// used only for ordering.
        /// </summary>
        private struct DefenderPiece
        {
            public Piece piece;
            public int distanceFromEpicenter;

            public DefenderPiece(Piece piece, int distanceFromEpicenter)
            {
                this.piece = piece;
                this.distanceFromEpicenter = distanceFromEpicenter;
            }
        }
    }
}
