/*
 * Deals damage to each defender on hit, replacing it with a configured damage for defenders whose
 * board piece id has an entry in damageModifiers. OnHit asks TryGetDamageModifier for each
 * defender, passing the current number of player pieces. It then either clones the incoming damage
 * with the override's target and splash values or deals the incoming damage unchanged.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
    public class OverrideSpellSequenceApplyDamage : CustomSpellSequenceHitEffect
    {
        [Header("Specify damage for specific boardPieceIds, if not specified it will use default from ability")]
        [SerializeField] DamageModifier[] damageModifiers;

        void Awake()
        {
        }

        /// <summary>
        /// One override rule: a single fixed damage, or, when useOverrideDependingOnNumPlayers is
        /// set, one of four damages chosen by player count.
        /// </summary>
        [Serializable]
        struct DamageModifier
        {
            public DataKeys.BoardPieceId overrideForDefender;
            public bool useOverrideDependingOnNumPlayers;
            public Ability.AbilityDamage overrideDamage;
            public Ability.AbilityDamage overrideDamage1Player;
            public Ability.AbilityDamage overrideDamage2Players;
            public Ability.AbilityDamage overrideDamage3Players;
            public Ability.AbilityDamage overrideDamage4Players;
        }
        
        /// <summary>
        /// Scans entries in order and returns the first one that yields a damage for this piece. An
        /// entry using player-count overrides yields nothing when numPlayers is outside 1 to 4, so
        /// the scan moves on to later entries and ends false if none matches. For example, 5
        /// players with only a player-count entry falls back to the ability's own damage.
        /// </summary>
        bool TryGetDamageModifier(DataKeys.BoardPieceId piece, int numPlayers, out Ability.AbilityDamage dmg)
        {
            dmg = default;
            if (damageModifiers.Length == 0)
            {
                return false;
            }
            
            for (int i = 0; i < damageModifiers.Length; i++)
            {
                var dmgMod = damageModifiers[i];
                if (dmgMod.overrideForDefender == piece)
                {
                    if (!dmgMod.useOverrideDependingOnNumPlayers)
                    {
                        dmg = dmgMod.overrideDamage;
                        return true;
                    }
                    switch (numPlayers)
                    {
                        case 1:
                            dmg = dmgMod.overrideDamage1Player;
                            return true;
                        case 2:
                            dmg = dmgMod.overrideDamage2Players;
                            return true; 
                        case 3:
                            dmg = dmgMod.overrideDamage3Players;
                            return true; 
                        case 4:
                            dmg = dmgMod.overrideDamage4Players;
                            return true;
                    }
                }
            }

            return false;
        }
        
        public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders,
            Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
        {
            for (int i = 0, len = defenders.Length; i < len; i++)
            {
                if (TryGetDamageModifier(defenders[i].piece.boardPieceId, pieceAndTurnController.GetNumberOfPlayerPieces(), out var dmg))
                {
                    // The override supplies both values, choosing its critical or normal numbers
                    // from the incoming hit's crit flag.
                    int target = dmg.GetAbilityTargetDamage(damage.IsCritical);
                    int splash = dmg.GetAbilitySplashDamage(damage.IsCritical);

                    var modifiedDamage = damage.CloneWithNewDamage(target, splash);


                    Damage.DealDamage(defenders[i], modifiedDamage, targetTile, attacker, pieceAndTurnController,
                        context.boardModel, overkillController);
                }
                else
                {
                    Damage.DealDamage(defenders[i], damage, targetTile, attacker, pieceAndTurnController,
                        context.boardModel, overkillController);
                }
            }
        }
    }
}
