/*
 * Changes one stat by a multiplicative factor and an additive amount.
 */
using System;
using DataKeys;

namespace Boardgame.BoardEntities.Abilities
{
    [Serializable]
    public struct StatModifier
    {
        public Stats.Type stat;
        public float multiplicative;
        public int additive;
    }
}
