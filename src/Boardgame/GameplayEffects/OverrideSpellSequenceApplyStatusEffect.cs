/*
 * Enables each status effect listed in effectModifiers on each defender hit, subject to the
 * ability's applyAndDisableTargetEffectsProbability.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
    public class OverrideSpellSequenceApplyStatusEffect : CustomSpellSequenceHitEffect
    {
        [Header("Specify damage for specific boardPieceIds, if not specified it will use default from ability")]
        [SerializeField] StatusEffectModifier[] effectModifiers;

        void Awake()
        {
        }

        /// <summary>
        /// Serialized entry naming one effect state to enable.
        /// </summary>
        [Serializable]
        struct StatusEffectModifier
        {
            public DataKeys.EffectStateType effectType;
        }
        

        public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders,
            Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
        {
            // Below 1, every defender and effect pair rolls separately, so with probability 0.3 a
            // roll of 0.25 enables that effect and 0.31 does not. At 1 or above every effect is
            // applied without drawing random values, so the random stream advances only in this
            // branch.
            if (ability.applyAndDisableTargetEffectsProbability < 1f)
            {
                for (int i = 0, len = defenders.Length; i < len; i++)
                {
                    var rndGen = context.Random;
                    
                    for (int j = 0; j < effectModifiers.Length; j++)
                    {
                        var rnd =  rndGen.Value;
                        
                        if (rnd < ability.applyAndDisableTargetEffectsProbability)
                        {
                            defenders[i].EnableEffectState(effectModifiers[j].effectType);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0, len = defenders.Length; i < len; i++)
                {
                    for (int j = 0; j < effectModifiers.Length; j++)
                    {
                        defenders[i].EnableEffectState(effectModifiers[j].effectType);
                    }
                }
            }
        }
    }
}
