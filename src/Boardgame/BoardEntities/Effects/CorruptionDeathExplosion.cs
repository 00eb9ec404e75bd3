/*
 * Builds a one-tick sequence node that acts only when the attacker has the CorruptedRage state. It
 * then emits a configured effect on every tile of the area of effect and deals fixed damage with
 * the configured tags to each piece found at the area's action points. The node does all its work
 * in its first Tick and then reports done; without CorruptedRage it finishes at once with no
 * effect. The node keeps the config instance, so damage, tags and effect are read when it ticks,
 * not when it is built.
 */
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using UnityEngine;
using DataKeys;
using Boardgame.GameplayEffects;
using Boardgame.PrefabRegistries;

namespace Boardgame.BoardEntities.Effects
{
    public class CorruptionDeathExplosion : GameplayEffects.GameplaySequence
    {
        [SerializeField]
        public ParticleSetting areaOfEffectParticles;

        /// <summary>
        /// Flat damage per hit, 3 by default, passed with damageTags into each Damage that is
        /// created.
        /// </summary>
        public int damage = 3;

        public DamageTag[] damageTags;


        [SerializeField]
        private VFXId vfxOnAffectedTiles;
        [SerializeField]
        private ParticleEmitter particleEmitter = new ParticleEmitter();

        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            return new CorruptionDeathExplosionSequence(abilityContext, this);
        }
        
        private class CorruptionDeathExplosionSequence : SequenceNode
        {
            private GameplayEffects.AbilityContext abilityContext;
            private bool isDone;
            private CorruptionDeathExplosion config;

            public CorruptionDeathExplosionSequence(GameplayEffects.AbilityContext abilityContext, CorruptionDeathExplosion config)
            {
                this.abilityContext = abilityContext;
                this.config = config;
            }

            public override void Tick()
            {
                // The state is checked at tick time, so a rage state added or removed after the
                // sequence was built still decides the outcome.
                if(abilityContext.attacker.piece.HasEffectState(EffectStateType.CorruptedRage))
                {
                    GameObject vfxObject = VFXRegistry.Instance.GetVFX(config.vfxOnAffectedTiles);
                        

                    // The visuals cover every tile of the area, while the damage below visits only
                    // action points, so the two sets can differ.
                    abilityContext.areaOfEffect.ForEach((tile, action, d) =>
                    {
                        Vector3 p = abilityContext.boardModel.GetLocalPosForTile(tile);
                        config.particleEmitter.Emit(vfxObject, p);
                    });

                    abilityContext.areaOfEffect.ForEachAction((point, action, dist) =>
                    {
                        Piece piece = abilityContext.pieceAndTurnController.FindPieceWithPosition(point, PieceAndTurnController.SearchPiece.All);
                        // Pieces of any team are hit, and a piece found at more than one action
                        // point takes one hit per point.
                        if (piece != null)
                        {
                            BoardEntities.Abilities.Damage hitDamage = new BoardEntities.Abilities.Damage(config.damage, config.damageTags);
                        
                            // Damage is dealt at the piece's gridPos.min corner with the attacker
                            // as the source.
                            Boardgame.BoardEntities.Abilities.Damage.DealDamage(new Boardgame.GameplayEffects.Target(piece), hitDamage, piece.gridPos.min, 
                                abilityContext.attacker, abilityContext.pieceAndTurnController, abilityContext.boardModel, 
                                abilityContext.overkillController);
                        }
                    });
                }

                // Set on every path, so IsDone is true after the first Tick.
                isDone = true;
            }
            public override bool IsDone()
            {
                return isDone;
            }
        }
    }
}
