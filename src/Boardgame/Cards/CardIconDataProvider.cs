/*
 * Turns an ability, and optionally the piece using it, into the list of icon entries shown on its
 * card. Entries are appended in a fixed order: damage, crit damage, area, crit area, healing,
 * armor. The icon row shows only the first three entries, so this order sets their priority. Each
 * check adds nothing when its value is zero or doesn't apply, so the list can be empty.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.GameplayEffects;
using UnityEngine;

namespace Boardgame.Cards {
    /// <summary>
    /// One icon entry: the icon type selects the icon object, and the text is shown on it.
    /// </summary>
    public class CardIconData {
        public CardIconType iconType;
        public string text;

        public CardIconData(CardIconType iconType, string text) {
            this.iconType = iconType;
            this.text = text;
        }
    }

    public class CardIconDataProvider : ICardIconDataProvider {
        public List<CardIconData> GetIconData(Ability ability, Piece piece) {
            List<CardIconData> icons = new List<CardIconData>();
            TryAddDamageIcons(icons, ability, piece);
            TryAddAOEIcon(icons, ability.AreaOfEffectShape, ability.areaOfEffectRange, ability.areaOfEffectCritRange);
            TryAddHealthIcon(icons, ability.abilityHeal);
            TryAddArmorIcon(icons, ability);
            return icons;
        }

        /// <summary>
        /// Damage is calculated twice, without and with crit. The crit icon appears only when crit
        /// damage is strictly higher. For example, 3 and 5 give a 3 damage icon and a 5 crit icon,
        /// while 3 and 3 give only the first.
        /// </summary>
        private void TryAddDamageIcons(List<CardIconData> icons, Ability ability, Piece piece) {
            if (!ShouldCalculateDamage(ability.damageMode, piece)) {
                return;
            }

            TargetAndSplashDamage damage = Damage.CalculateTargetAndSplashDamage(ability, piece, false);
            if (damage.targetDamage > 0) {
                icons.Add(new CardIconData(CardIconType.Damage, damage.targetDamage.ToString()));
            }

            TargetAndSplashDamage damageWithCrit = Damage.CalculateTargetAndSplashDamage(ability, piece, true);
            if (damageWithCrit.targetDamage > damage.targetDamage) {
                icons.Add(new CardIconData(CardIconType.CritDamage, damageWithCrit.targetDamage.ToString()));
            }
        }

        private void TryAddArmorIcon(List<CardIconData> icons, Ability ability) {
            // Only an armor stat modifier on the ability adds an icon, and it shows the modifier's
            // additive bonus.
            if (ability.TryGetComponent(out GameplayEffects.StatModifier statModifier) && statModifier.Stat == Stats.Type.Armor) {
                icons.Add(new CardIconData(CardIconType.Armor, statModifier.AdditiveBonus.ToString()));
            }
        }

        /// <summary>
        /// Damage based on the piece's attack can't be computed without a piece, so that mode is
        /// skipped when piece is null; every other mode is computed regardless.
        /// </summary>
        private bool ShouldCalculateDamage(Ability.DamageMode damageMode, Piece piece) {
            return damageMode != Ability.DamageMode.PieceAttackDamage || piece != null;
        }

        private void TryAddHealthIcon(List<CardIconData> icons, Ability.AbilityHeal abilityHeal) {
            int healAmount = abilityHeal.GetHealAmount(false);
            // Only a positive heal amount adds an icon.
            if (healAmount > 0) {
                icons.Add(new CardIconData(CardIconType.Healing, healAmount.ToString()));
            }
        }

        /// <summary>
        /// A zero range adds nothing. Circle areas are squares of side 2r+1, so range 1 gives 3x3
        /// and range 2 gives 5x5, plus a second crit-area icon when critRange is positive. Line and
        /// wall shapes show the range by one, for example 4x1. Other shapes add no icon.
        /// </summary>
        private void TryAddAOEIcon(List<CardIconData> icons, AreaOfEffect.Shape shape, int range, int critRange) {
            if (range == 0) {
                return;
            }
            switch (shape) {
                case AreaOfEffect.Shape.Circle:
                    icons.Add(new CardIconData(CardIconType.AreaOfEffect, $"{range * 2 + 1}x{range * 2 + 1}"));
                    if (critRange > 0) {
                        icons.Add(new CardIconData(CardIconType.CritAOE, $"{critRange * 2 + 1}x{critRange * 2 + 1}"));
                    }
                    break;
                case AreaOfEffect.Shape.LineToEdge:
                case AreaOfEffect.Shape.LineToTarget:
                case AreaOfEffect.Shape.MagicWall:
                    icons.Add(new CardIconData(CardIconType.AreaOfEffect, $"{range}x1"));
                    break;
            }
        }
    }
}
