using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Board;
using Boardgame.Sequence;
using DataKeys;
using Photon.Pun;
using System;
using System.Collections.Generic; 
using UnityEngine;
using Random = System.Random;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Moves the attacking piece to a tile chosen once while the sequence is built. The moving,
    /// sound and effects then run as timed steps.
    /// </summary>
    public class WizardBossEmergencyTeleport : GameplaySequence
    {
        [Tooltip("The maximum distance the piece may teleport"), SerializeField]
        private int maxBanishDistance = 40;

        [Tooltip("The minimum distance the piece *should* teleported"), SerializeField]
        private int minBanishDistance = 1;
        
        [Tooltip("The VFX for when the boss reveals himself"), SerializeField]
        private VFXId wizardEnterVFX = VFXId.wizardBossDoppelgangerHit;
        
        [Tooltip("The VFX for when the boss escapes"), SerializeField]
        private VFXId wizardExitVFX = VFXId.wizardSqueeze;

        private static readonly float wizardFloatHeight = 1.0f;
        private const float waitTimeWizardAppear = 0.5f;
        private const float waitTimeWizardExit = 0.5f;
        private const float wizardFloatTime = 2.0f;
                
        /// <summary>
        /// Returns null when there is no attacker piece, so no follow-up sequence runs at all.
        /// </summary>
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {

            // if the attacker somehow doesn't exist, just bail on the followup
            if (abilityContext.attacker.piece == null)
            {
                return null;
            }

            Target pieceToTeleport = new(abilityContext.attacker.piece);
            IntPoint2D tileToTeleportTo = GetTileToTeleportTo(pieceToTeleport, abilityContext, gameContext);
            // The sound variation comes from a generator seeded by the ability's random seed. The
            // same seed gives the same sound choices.
            return BuildTeleportSequence(pieceToTeleport, tileToTeleportTo, abilityContext, gameContext, global::Utils.Rnd.Factory(abilityContext.randomSeed));
        }
        
        
        protected ISequenceNode BuildTeleportSequence(Target target, IntPoint2D targetTile, AbilityContext abilityContext, GameContext gameContext, global::Utils.IRnd random) {
            // Don't use BuildSingleAttackSequence in this case, we do our own thing here.

            SequentialSequence seq = new();
            
            Piece wizard = target.piece;
            GameObject wizardGO = wizard.GameObject;
            GameObject wizardWobbleHolder = wizard.GetPieceInternalAssets().wobbleAnimator.gameObject;
            Transform wizardMid = wizard.GetPieceInternalAssets().midTransform;
            Transform wizardT = wizardGO.transform;

            // Captured at build time. The float target is this Y plus the float height, even
            // though the tween moves the local Y.
            Vector3 originPosition = wizardT.position;
            
            seq.AddSequence(new LambdaSequenceNode(() => {
                    PlayWizardVfx(wizardEnterVFX, wizardMid.position);
                    MotherbrainAudio.WizardBossEnterOrExit(wizard.GameObject.transform, random.Next());
                }
            ));
            
            // Each node's duration is the wait before it runs. Here the float starts 0.5s after
            // the enter effect.
            seq.AddSequence(new LambdaSequenceNode(waitTimeWizardAppear, () =>
            {
                wizardWobbleHolder.SetActive(true);
                LeanTween.moveLocalY(wizardGO, originPosition.y + wizardFloatHeight, wizardFloatTime).setEaseOutCubic();
                MotherbrainAudio.WizardBossLaugh(wizard.GameObject.transform, random.Next());
            })); 
            
            // Waits out the full float time so the exit effect plays once the rise has finished.
            seq.AddSequence(new LambdaSequenceNode(wizardFloatTime, () =>
                {
                    MotherbrainAudio.WizardBossEnterOrExit(wizard.GameObject.transform, random.Next());
                    PlayWizardVfx(wizardExitVFX, wizardMid.position);
                }
            ));
            
            // The grid position, the network update and the transform all change in one step. This
            // keeps the data and the visuals from disagreeing.
            seq.AddSequence(new LambdaSequenceNode(waitTimeWizardExit, () => {
                    wizardWobbleHolder.SetActive(false);
                    // move the wizard data position to the wizard's new home
                    wizard.gridPos = wizard.gridPos.GetMoveTo(targetTile);
                    // Sends the new tile through OnPieceUpdatedPosition so other clients see the
                    // same move.
                    OnPieceUpdatedPosition(target.piece.networkID, targetTile);
                    var tileWorldPosition = abilityContext.boardModel.GetLocalPosForTile(targetTile);
                    wizardT.localPosition = tileWorldPosition;
                    
                    // Chances are the wizard is going to get invisible and ambient after teleporting
                    foreach (EffectStateType n in wizard.effectSink.GetActiveStatusEffects()) {
                        // Invisible and AIDirectorAmbientEnemy are kept. Every other active status
                        // effect is removed.
                        if (n != EffectStateType.Invisible && n != EffectStateType.AIDirectorAmbientEnemy) {
                            wizard.effectSink.RemoveStatusEffect(n);
                        }
                    }
                }
            ));
                
            return seq;
        }
        
          
        /// <summary>
        /// Select a tile that is within X spaces of this piece at random
        /// </summary>
        /// <param name="pieceToTeleport">The piece that was hit by this attack</param>
        /// <param name="abilityContext">AbilityContext</param>
        /// <param name="gameContext">GameContext</param>
        /// <returns>The tile to be teleported to</returns>
        private IntPoint2D GetTileToTeleportTo(Target pieceToTeleport, AbilityContext abilityContext, GameContext gameContext)
        {
            // Hidden in-range tiles are tried first, then visible in-range ones, then tiles closer
            // than the minimum distance.
            List<IntPoint2D> validHiddenTiles = new();
            List<IntPoint2D> validVisibleTiles = new();
            List<IntPoint2D> invalidTiles = new();
            var startTile = pieceToTeleport.piecePosition;

            var gridDim = abilityContext.boardModel.GetGridDimension();
            
            // generate a fake board state that places no pieces - we want to be able to see all the possible safe tiles a piece can safely march to
            var boardState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController, -1);
            for (int y = 0; y < gridDim.y; y++)
            {
                for (int x = 0; x < gridDim.x; x++)
                {
                    IntPoint2D tile = new IntPoint2D(x, y);
                    // Chessboard distance counts a diagonal step as 1. For example, (3,4) to (5,9)
                    // is max(2,5) = 5.
                    int distance = IntPoint2D.ChessboardDistance(tile, startTile);
        
                    //If tile is not theoretically valid or too far, just skip it, don't add it to any list
                    if (!boardState.CanMoveTo(tile, false, false) || distance > maxBanishDistance)
                        continue;
        
                    //We MUST keep tiles that are too close, in case we can't find any valid tiles
                    if (distance < minBanishDistance)
                        invalidTiles.Add(tile);
                    //If we get here, tile is in-range
                    else if (GameHub.GetGameMode == GameHub.GameMode.PVP)
                        validVisibleTiles.Add(tile);
                    else if (!abilityContext.boardModel.IsVisibleInFogOfWar(tile))
                        validHiddenTiles.Add(tile);
                    else
                        validVisibleTiles.Add(tile);
                }
            }
        
            // Uses the ability's shared random source, so the same context picks the same tile.
            var rnd = abilityContext.Random;
            if (validHiddenTiles.Count > 0)
                return rnd.RandomElement(validHiddenTiles);
            
            if (validVisibleTiles.Count > 0)
                return rnd.RandomElement(validVisibleTiles);
            
            // When no tile is in range, the fallback picks the farthest too-close tile. If none
            // qualify, the attacker's own tile is returned. On ties, the first tile found is kept.
            var bestTile = abilityContext.attacker.piecePosition;
            var farthestTile = bestTile;
            var maxDist = 0;
            // We couldn't find a valid tile at all, just find the farthest one
            foreach (var invalidTile in invalidTiles)
            {
                var dist = IntPoint2D.ChessboardDistance(bestTile, invalidTile);
                if (dist <= maxDist)
                    continue;

                maxDist = dist;
                farthestTile = invalidTile;
            }

            // Farthest out of bounds tile 
            return farthestTile;
        }

        /// <summary>
        /// Plays every particle system on a pooled effect at pos. The pool then releases the effect
        /// once it has finished.
        /// </summary>
        internal static void PlayWizardVfx(VFXId vfx, Vector3 pos)
        {
            PooledGameObject pooledVfx = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfx), null, "");
            pooledVfx.gameObject.transform.position = pos;
            foreach (ParticleSystem particles in pooledVfx.gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                particles.Play();
            }
            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObjectWhenFinished(pooledVfx);
        }
    }
}
