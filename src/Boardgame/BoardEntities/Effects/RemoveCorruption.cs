/*
 * Clears corruption at random from tiles in the ability's move area, in a node that does all its
 * work on its first Tick. A corrupted tile is cleared when a roll from the ability's random source
 * falls below ProbabilityRemoveCorruption. Tiles that survive the roll are removed and added back
 * as single-tile layers after the scan. The probability is copied from the config when the node is
 * built.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.BoardEntities.Effects
{
    public class RemoveCorruption : GameplayEffects.GameplaySequence
    {
        public ParticleSetting areaOfEffectParticles;
        
        [SerializeField]
        private float ProbabilityRemoveCorruption = .75f;
        
        [SerializeField]
        private int minDuration = 1;
        
        [SerializeField]
        private int maxDuration = 3;
        
        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            return new RemoveCorruptionSequence(abilityContext, this);
        }
        
        private class RemoveCorruptionSequence : SequenceNode
        {
            private GameplayEffects.AbilityContext abilityContext;
            private bool isDone;
            private float probRemove;
            public RemoveCorruptionSequence(GameplayEffects.AbilityContext abilityContext, RemoveCorruption config)
            {
                this.abilityContext = abilityContext;
                probRemove = config.ProbabilityRemoveCorruption;
            }
            
            public override void Tick()
            {
                var random = abilityContext.Random;
                var bm = abilityContext.boardModel;
                var aoe = abilityContext.areaOfEffect;
                
                List<IntPoint2D> corTilesToUpdate = new List<IntPoint2D>();
                // Only tiles from ForEachMove are checked, and tiles without an active Corruption
                // effect use no random roll, so the number of rolls depends on how many tiles are
                // corrupted.
                aoe.ForEachMove((tile, action, dist) =>
                {
                    if(bm.GetTileEffectState(tile).IsActive(Boardgame.Board.TileEffect.Corruption))
                    {
                        if(random.Value < probRemove)
                        {
                            bm.RemoveTileLayer(Boardgame.Board.TileEffect.Corruption, tile);
                        } 
                        else
                        {
                            corTilesToUpdate.Add(tile);
                        }
                    }
                });

                // Kept tiles are rebuilt only after the scan over the area has finished.
                foreach(IntPoint2D tileToUpdate in corTilesToUpdate)
                {
                    bm.RemoveTileLayer(Boardgame.Board.TileEffect.Corruption, tileToUpdate);
                    //Dunno why this refresh is needed, but it is
                    bm.AddTileLayer(Boardgame.Board.TileEffect.Corruption, new TileRect(tileToUpdate));
                }

                // IsDone turns true after the first Tick.
                isDone = true;
            }
            public override bool IsDone()
            {
                return isDone;
            }
        }
    }
}
