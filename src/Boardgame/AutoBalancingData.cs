/*
 * Asset holding per-entry float modifier arrays for enemy health, damage, ability damage and
 * armor.
 */
using UnityEngine;

namespace Boardgame
{
    public class AutoBalancingData : ScriptableObject
    {
        public float[] EnemyHPModifiers;

        public float[] EnemyDamageModifiers;

        public float[] BarkArmor;

        public float[] EnemyAbilityDamageModifiers;
    }
}
