/*
 * Rains meteors on random walkable tiles and on every tile that holds an opposing piece. At build
 * time it collects the target tiles and skips those under protected boss pieces. It then builds
 * one sequence per tile, and each waits a random delay, flies a pooled meteor effect down onto the
 * tile and releases it. On landing it damages whatever TurnQueue piece stands there and plays the
 * hit effect. All the tile sequences run in parallel.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{    public class SnakeBossMeteorRain : GameplaySequence
    {
        /// <summary>
        /// How many individual tiles should explode
        /// </summary>
        public int NumTilesToBlowUp = 100;

        /// <summary>
        /// How long should this whole thing take
        /// </summary>
        public float MaximumMeteorDelay = 3.0f;

        /// <summary>
        /// Relative to the random position
        /// </summary>
        public Vector3 MeteorOrigin = new Vector3(10, 40, 10);

        /// <summary>
        /// How long do the meteors take to fall?
        /// </summary>
        public float MeteorFlightTime = 8;

        /// <summary>
        /// The tiles under these piece ids are removed from the target set, so no meteor is aimed
        /// at their positions.
        /// </summary>
        public List<DataKeys.BoardPieceId> PiecesToNotKill = new List<DataKeys.BoardPieceId>
        {
            DataKeys.BoardPieceId.SnakeBoss,
            DataKeys.BoardPieceId.SnakeTailBoss,
            DataKeys.BoardPieceId.WizardBoss
        };

        public DataKeys.VFXId MeteorVfx = DataKeys.VFXId.PfireBallProjectile;
        public DataKeys.VFXId MeteorHitVfx = DataKeys.VFXId.PfireBallOnHitExplosion;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            
            var randomGenerator = abilityContext.Random;

            var allOriginalTiles = new HashSet<Data.IntPoint2D>();
            int iterations = 0;
            // Random picks go into a set, so duplicates don't count toward NumTilesToBlowUp. The
            // 10000-iteration cap ends the loop when the board has fewer walkable tiles than
            // requested.
            while (allOriginalTiles.Count < NumTilesToBlowUp && iterations++ < 10000)
            {
                int tileX = randomGenerator.Range(0, gameContext.boardModel.tileSet.SizeX);
                int tileY = randomGenerator.Range(0, gameContext.boardModel.tileSet.SizeY);
                var tile = new Data.IntPoint2D(tileX, tileY);

                if (gameContext.boardModel.tileSet.IsTileWalkable(tile))
                {
                    allOriginalTiles.Add(tile);
                }
            }
            
            // Opposing pieces' tiles are added even after NumTilesToBlowUp is reached, so the
            // final count can exceed it. Protected ids are removed by their gridPos.min tile.
            foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (piece.Team != abilityContext.attacker.piece.Team)
                {
                    allOriginalTiles.Add(piece.gridPos.min);
                }

                if (PiecesToNotKill.Contains(piece.boardPieceId))
                {
                    allOriginalTiles.Remove(piece.gridPos.min);
                }
            }

            var parallelSequence = new ParallelSequence();

            foreach (var tile in allOriginalTiles)
            {
                var tilePos = gameContext.boardModel.GetLocalPosForTile(tile);
                var tileSequence = new SequentialSequence();
                // Start delays are spread from 0 to MaximumMeteorDelay and each flight takes
                // MeteorFlightTime, so with the defaults the last meteor lands up to about 3 + 8 =
                // 11 seconds after the start.
                tileSequence
                    .AddSequence(new WaitSequenceNode(randomGenerator.Range(0f, MaximumMeteorDelay)));

                // It is declared inside the loop, so each tile's spawn and landing closures share
                // their own meteor instance.
                PooledGameObject meteorVfx = default(PooledGameObject);
                var meteorFlightSequence = new SequentialSequence();
                // The tween is created inside the node so it starts from the meteor's spawn time,
                // not from build time; meteorFlightSequence is filled in just before it runs.
                tileSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    meteorVfx = GameplaySequence.AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX(MeteorVfx), null);
                    meteorVfx.gameObject.transform.localPosition = tilePos + MeteorOrigin;

                    meteorFlightSequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(meteorVfx.gameObject, tilePos, MeteorFlightTime)));
                }))
                    .AddSequence(meteorFlightSequence)
                    .AddSequence(new LambdaSequenceNode(() =>
                    {
                        StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObject(meteorVfx);

                        // The piece is looked up on landing, so whoever stands on the tile at that
                        // moment is hit, even if it moved there after the sequence was built.
                        var pieceOnTile = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.TurnQueue);
                        if (pieceOnTile != null)
                        {
                            DealAttackDamage(new Target(pieceOnTile), abilityContext, false);
                        }
                        
                        VFXExtensions.Play(MeteorHitVfx, tilePos);
                    }));

                parallelSequence.AddSequence(tileSequence);
            }
            
            return parallelSequence;
        }
    }
}
