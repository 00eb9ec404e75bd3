using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Spell hit variant of Gravity. It reuses the same pull sequence and picks the critical VFX on
    /// a crit.
    /// </summary>
    public class GravityHitEffect : CustomSpellSequenceHitEffect
    {
        [SerializeField] private DataKeys.VFXId vfxId;
        [SerializeField] private DataKeys.VFXId vfxIdCrit;

        /*
         * The gravity ability will cause all pieces in its radius to be attracted to the spawning Totem,
         * in the order such that those closest to the totem will be handled first.
         *
         * For example, if A is directly west of B is directly west of the totem, the gravity effect
         * will process B first (attract B to the totem), then A (if B vacates the spot, A will
         * get attracted to the Totem -- if B is still there, A can only go as far west as B's old tile).
         */
        public override ISequenceNode OnHitSequence(Ability ability, AbilityContext abilityContext, GameContext gameContext)
        {
            var vfx = abilityContext.damage.IsCritical ? vfxIdCrit : vfxId;
            return Gravity.GravitySequence(abilityContext, gameContext, ability, vfx);
        }
    }
}
