/*
 * A hit effect whose on-hit sequence is the tsunami sequence built by CircularTsunami. It uses the
 * ability passed in together with this component's own epicenter and tile VFX choices.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class CircularTsunamiHitEffect : CustomSpellSequenceHitEffect
    {
        [SerializeField] DataKeys.VFXId vfxEpicenter = DataKeys.VFXId.waterSplashHit;
        [SerializeField] DataKeys.VFXId vfxTile = DataKeys.VFXId.tsunamiTile;

        public override ISequenceNode OnHitSequence(Ability ability, AbilityContext abilityContext, GameContext gameContext)
        {
            return CircularTsunami.CircularTsunamiSequence(abilityContext, gameContext, ability, vfxEpicenter, vfxTile);
        }
    }
}
