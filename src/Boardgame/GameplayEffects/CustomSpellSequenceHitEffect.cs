/*
 * Base component for custom spell hit effects. Subclasses override OnHit to act directly or
 * OnHitSequence to supply a sequence node. By default, OnHit does nothing and OnHitSequence
 * returns null rather than an empty node.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public abstract class CustomSpellSequenceHitEffect : MonoBehaviour
    {
        public virtual void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context) {}

        public virtual ISequenceNode OnHitSequence(Ability ability, AbilityContext abilityContext, GameContext gameContext)
        {
            return null;
        }
    }
}
