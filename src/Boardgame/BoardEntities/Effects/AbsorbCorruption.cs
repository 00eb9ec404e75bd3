/*
 * Builds the visual and gameplay sequence for an ability that strips corruption from the tiles in
 * its area of effect and grants the attacker CorruptedRage. Tiles are cleansed while the sequence
 * is being built. The VFX and the rage effect are wrapped in lambda nodes that run later, when the
 * returned SequentialSequence plays. Playback order is the impact VFX at the attacker's shoot
 * point, then one particle per cleansed tile in parallel, a wait of projectileTime, and finally
 * the rage effect. A captured counter carries the number of cleansed tiles from build time into
 * that final node.
 */
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Fidelity.UnityMisc;
using System.Collections.Generic;
using UnityEngine;
using Boardgame.BoardEntities.Abilities;
using Boardgame.PrefabRegistries;

namespace Boardgame.BoardEntities.Effects
{
    public class AbsorbCorruption : GameplaySequence
    {
        [SerializeField]
        private float projectileTime = 0.3f;

        [SerializeField]
        private DataKeys.VFXId vfxId;
        [SerializeField]
        private DataKeys.VFXId impactID;


        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            Transform levelAssets = Find.ChildTransformByName(this, "/LevelAssets");

            var mainSeq = new SequentialSequence();
            var particlesSequence = new ParallelSequence();
            BoardModel bm = abilityContext.boardModel;
            var moveset = abilityContext.areaOfEffect;

            int numberAbsorbed = 0;
            List<Data.IntPoint2D> corrTiles = new List<Data.IntPoint2D>();

            // Spawns the impact VFX at the attacker's shoot transform, converted into levelAssets
            // local space because the pooled object is parented under levelAssets.
            var projectile = new LambdaSequenceNode(() => {
                Transform shootTransform = abilityContext.attacker.pieceAssets.shootTransform;

                Vector3 localFrom = levelAssets.InverseTransformPoint(shootTransform.position);
                var pooledVFX = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(impactID), levelAssets);
                pooledVFX.gameObject.transform.localPosition = localFrom;

                foreach (ParticleSystem particleSystem in pooledVFX.gameObject.GetComponentsInChildren<ParticleSystem>())
                {
                    particleSystem.Play();
                }

                //release
                GameObjectPool.Instance.ReleaseAfterTime(pooledVFX, projectileTime + 3);
            });

            mainSeq.AddSequence(projectile);
            moveset.ForEachMove((tile, action, dist) => 
            {
                // Corruption is removed here, during building, not when the sequence plays;
                // corrTiles is read right after, so it holds only the tiles collected by then.
                if (bm.GetTileEffectState(tile).IsActive(TileEffect.Corruption))
                {
                    bm.RemoveTileLayer(TileEffect.Corruption, tile);
                    corrTiles.Add(tile);
                    numberAbsorbed++;
                }
            });

            foreach(var tile in corrTiles)
            {
                // Each tile gets its own node inside the parallel sequence, so every cleansed tile
                // shows its particle at the same time.
                var particleSeq = new SequentialSequence();

                var particle = new LambdaSequenceNode(() => {

                    var pooledVFX = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject, levelAssets);
                    GameObjectPool.Instance.ReleaseAfterTime(pooledVFX, projectileTime + 3);
                    pooledVFX.gameObject.transform.localPosition = bm.GetLocalPosForTile(tile);
                    Find.ComponentOnGameObject<ParticleSystem>(this, pooledVFX.gameObject).Play();
                });

                particleSeq.AddSequence(particle);
                particlesSequence.AddSequence(particleSeq);
            }

            mainSeq.AddSequence(particlesSequence);
            mainSeq.AddSequence(new WaitSequenceNode(projectileTime));

            var effect = new LambdaSequenceNode(() =>
            {
                bool canProc = true;
                // BigBoiMutant and ReptileMutantWizard attackers still cleanse tiles but gain no
                // rage.
                switch (abilityContext.attacker.piece.boardPieceId)
                {
                    case DataKeys.BoardPieceId.BigBoiMutant:
                    {
                        canProc = false;
                        break;
                    }
                    case DataKeys.BoardPieceId.ReptileMutantWizard:
                    {
                            canProc = false;
                            break;
                    }
                }       
                if (canProc)
                {
                        // Stacks are half the cleansed tiles, rounded down and capped at 2, with a
                        // floor of 1: 5 tiles gives min(2,2)=2, 1 tile gives 0 which becomes 1,
                        // and 0 tiles also yields 1.
                        int numStacked = Mathf.Min((numberAbsorbed / 2), 2);
                        abilityContext.attacker.piece.EnableEffectState(DataKeys.EffectStateType.CorruptedRage, numStacked > 0 ? numStacked : 1);
                }
            });

            mainSeq.AddSequence(effect);
            return mainSeq;
        }
    }
}
