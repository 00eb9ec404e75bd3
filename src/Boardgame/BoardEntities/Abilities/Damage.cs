/*
 * Builds and applies damage for board pieces. A Damage value carries an amount, a splash amount
 * and the flags compiled from an ability and its attacker. The ability constructor gets its
 * amounts from CalculateTargetAndSplashDamage, and CloneWithNewDamage re-issues the same flags
 * with new amounts. DealDamage passes that value against one target through a fixed chain:
 * rejection checks, additive bonuses, halving and doubling steps, armor, and death limits. It then
 * subtracts health or heals, and handles downing, key hand-over, scoring, notifications and
 * tracking. The order of the chain matters, because each halving, doubling or clamping step acts
 * on everything added before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fidelity.Localization;
using Boardgame;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.BoardEntities.AI;
using Prototyping;
using RG = Prototyping.RG;
using Rnd = Utils.Rnd;
using static Boardgame.BoardEntities.Stats;
using static Boardgame.BoardEntities.Piece;

namespace Boardgame.BoardEntities.Abilities
{
    /// <summary>
    /// Immutable from outside: every property has a private setter, so new values come only from
    /// the two constructors or from CloneWithNewDamage.
    /// </summary>
    public struct Damage
    {
        public DataKeys.AbilityKey AbilityKey { get; private set; }
        public int Amount { get; private set; }
        /// <summary>
        /// Used instead of Amount when the damaged piece is not anchored on the aimed tile.
        /// </summary>
        public int SplashDamage { get; private set; }
        /// <summary>
        /// The amount of times the amount and splash damage should be multiplied on display. The first int is damage, and the second is splash damage.
        /// </summary>
        public (int, int) DisplayTextMultiplier { get; private set; }
        public int SneakBonusDamage { get; private set; }
        public int StrengthBonusDamage { get; private set; }
        public int MagicBonusDamage { get; private set; }
        public bool IsCritical { get; private set; }
        public bool IsCritFail { get; private set; }
        public bool IsStealthed { get; private set; }
        public bool IsBackStab { get; private set; }
        /// <summary>
        /// Pieces that block this hit. A hit on one of them is cut to 1 and may push the piece
        /// back, and Mark of Verga bonuses skip it.
        /// </summary>
        public List<Piece> BlockingTargets { get; private set; }
        public bool IsAcid { get; private set; }
        public bool IsDisease { get; private set; }
        public bool EnableFrozenBonusDamage { get; private set; }
        public bool EnableSpellPowerDamage { get; private set; }
        public bool EnableCorruptionNodeBonusDamage { get; private set; }
        public int ExtraCorruptionDamage { get; private set; }
        public bool EnableWeakenPenalty { get; private set; }
        /// <summary>
        /// When true, a final result of zero or less shows no hit text. A downed target forces this
        /// on for that call.
        /// </summary>
        public bool MuteZeroDamage { get; private set; }
        /// <summary>
        /// Cap on how much a CorruptedRage target can be healed by fire. Every constructor and the
        /// clone set it to 3.
        /// </summary>
        public int MaxCorruptionHeal { get; private set; }
        public DataKeys.DamageTag[] Tags => tags;
        /// <summary>
        /// Backing array for Tags. The clone shares the same array reference rather than copying
        /// it.
        /// </summary>
        private DataKeys.DamageTag[] tags;

        /// <returns>A damage object with all properties not explicitly changed in this method copied from this object.</returns>
        /// <remarks>Put all properties compiled from the ability here. Then in the DealDamage function, assume the rest will be copied from the ability prefab.</remarks>
        public Damage CloneWithNewDamage(int damageAmount, int splashDamageAmount, (int, int)? displayTextMultiplier = null)
        {
            // Amounts and the display multiplier come from the arguments, with the multiplier kept
            // when null is passed. Other listed properties are copied from this instance,
            // including the BlockingTargets list reference. Properties not listed in the
            // initializer take their default values.
            return new Damage
            {
                Amount = damageAmount,
                SplashDamage = splashDamageAmount,
                DisplayTextMultiplier = displayTextMultiplier ?? DisplayTextMultiplier,
                SneakBonusDamage = SneakBonusDamage,
                StrengthBonusDamage = StrengthBonusDamage,
                MagicBonusDamage = MagicBonusDamage,
                EnableSpellPowerDamage = EnableSpellPowerDamage,

                IsCritical = IsCritical,
                IsStealthed = IsStealthed,
                IsBackStab = IsBackStab,
                BlockingTargets = BlockingTargets,

                IsAcid = IsAcid,
                IsDisease = IsDisease,
                EnableFrozenBonusDamage = EnableFrozenBonusDamage,
                EnableCorruptionNodeBonusDamage = EnableCorruptionNodeBonusDamage,
                ExtraCorruptionDamage = ExtraCorruptionDamage,
                EnableWeakenPenalty = EnableWeakenPenalty,
                MuteZeroDamage = MuteZeroDamage,
                tags = tags,
                MaxCorruptionHeal = 3
            };
        }

        /// <summary>
        /// Builds damage with no ability or attacker. Splash equals the main amount, the display
        /// multiplier is (1, 1), no bonuses are set, and zero-damage text is muted. An empty tag
        /// list leaves IsAcid and IsDisease false.
        /// </summary>
        public Damage(int damageAmount, params DataKeys.DamageTag[] tags)
        {
            Amount = damageAmount;
            SplashDamage = damageAmount;
            DisplayTextMultiplier = (1, 1);
            this.tags = tags;
            IsDisease = false;
            IsAcid = false;
            IsCritical = false;
            IsCritFail = false;
            IsStealthed = false;
            IsBackStab = false;
            BlockingTargets = null;
            AbilityKey = DataKeys.AbilityKey.Invalid;
            SneakBonusDamage = 0;
            StrengthBonusDamage = 0;
            MagicBonusDamage = 0;
            EnableFrozenBonusDamage = false;
            EnableSpellPowerDamage = false;
            EnableCorruptionNodeBonusDamage = false;
            ExtraCorruptionDamage = 0;
            EnableWeakenPenalty = false;
            MuteZeroDamage = true;
            MaxCorruptionHeal = 3;
            // HasTag is an instance method, so it can only run once every field of the struct has
            // been assigned. That is why IsAcid and IsDisease are first set to false above and
            // overwritten here. The Poison tag is what marks damage as disease.
            IsAcid = HasTag(DataKeys.DamageTag.Acid);
            IsDisease = HasTag(DataKeys.DamageTag.Poison);
        }

        /// <summary>
        /// Compiles damage from an ability. The dice outcome selects crit or crit-fail. The
        /// attacker supplies stealth state and Strength and MagicBonus stats, each read as 0 when
        /// there is no attacker. The ability's switches then clear bonuses it does not allow.
        /// </summary>
        public Damage(Ability ability, Piece attacker = null, Dice.Outcome diceOutcome = Dice.Outcome.None, bool isBackStab = false, List<Piece> blockingTargets = null)
        {
            Amount = 0;
            SplashDamage = 0;

            IsCritical = diceOutcome == Dice.Outcome.Crit;
            IsCritFail = diceOutcome == Dice.Outcome.Miss;

            // The crit flag must be set before this call, because crits change the amounts chosen
            // for both the target and the splash.
            var damages = CalculateTargetAndSplashDamage(ability, attacker, IsCritical);
            Amount = damages.targetDamage;
            SplashDamage = damages.splashDamage;

            DisplayTextMultiplier = (1, 1);

            tags = ability.damageTags;
            AbilityKey = ability.abilityKey;

            // Any one of the three stealth-like states counts. A null attacker gives false.
            IsStealthed = attacker?.HasAnyEffectState(DataKeys.EffectStateType.Stealthed, DataKeys.EffectStateType.PVPStealthed, DataKeys.EffectStateType.Invisibility) ?? false;
            IsBackStab = isBackStab;
            BlockingTargets = blockingTargets;

            IsAcid = false;
            IsDisease = false;

            SneakBonusDamage = ability.stealthBonusDamage;
            StrengthBonusDamage = attacker == null ? 0 : attacker.GetStat(Stats.Type.Strength);
            MagicBonusDamage = attacker == null ? 0 : attacker.GetStat(Stats.Type.MagicBonus);
            EnableSpellPowerDamage = ability.enableMagicBonus;
            EnableFrozenBonusDamage = ability.dealExtraDamageOnFrozenTargets;
            EnableCorruptionNodeBonusDamage = ability.dealExtraDamageToCorruption;
            ExtraCorruptionDamage = ability.extraCorruptionDamage;
            EnableWeakenPenalty = ability.enableWeakenPenalty;
            MuteZeroDamage = ability.muteTextOutputIfZeroDamage;
            MaxCorruptionHeal = 3;
            IsAcid = HasTag(DataKeys.DamageTag.Acid);
            IsDisease = HasTag(DataKeys.DamageTag.Poison);
            // The stats are read first and then zeroed here, so an ability with the switch off
            // never adds Strength or magic bonus in DealDamage.
            if (!ability.enableStrengthBonus)
            {
                StrengthBonusDamage = 0;
            }

            if (!ability.enableMagicBonus)
            {
                MagicBonusDamage = 0;
            }

            // Backstab is only kept when the ability allows it, whatever the caller passed in.
            if (!ability.enableBackstabBonus)
            {
                IsBackStab = false;
            }
        }

        /// <summary>
        /// Linear scan of the tag array. It returns on the first match.
        /// </summary>
        public bool HasTag(DataKeys.DamageTag tag)
        {
            for (int i = 0; i < tags.Length; ++i)
            {
                if (tags[i] == tag)
                    return true;
            }
            return false;
        }
        public override string ToString()
        {
            // Debug text only. Flags are appended in the order backstab, critical, sneak.
            string txt = $"Damage {Amount}, splashDamage {SplashDamage}, for ability " + AbilityKey.ToString();
            if (IsBackStab)
                txt += "BACKSTAB ";
            if (IsCritical)
                txt += "CRITICAL ";
            if (IsStealthed)
                txt += "SNEAK ATTACK ";

            return txt;
        }

        //Make sure that Damage instances that are dealt off of a Damage instance that has used damage.BlockingTargets.Contains  make sure to have the BlockingTargets retained correctly
        internal static int DealDamage(Piece target, Damage damage, IntPoint2D targetTile, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, OverkillController overkillController, Piece attacker = null, bool skipDamagePushback = false)
        {
            // Wraps the pieces in Target values and forwards to the main overload. A null attacker
            // is wrapped as well, and the main overload checks attacker.piece for null where it
            // matters.
            var targetObj = new Target(target);
            var attackerObj = new Target(attacker);
            return DealDamage(targetObj, damage, targetTile, attackerObj, pieceAndTurnController, boardModel, overkillController, skipDamagePushback);
        }

        /// <summary>
        /// Scales one base value by the attacker's AbilityDamageModifierPercent, read with a second
        /// argument of 100, or 100 with no attacker. Example: base 3 at 150 percent gives 4.5
        /// before rounding under UpAndDown. Under DownOnly the multiplier is capped at 1, so it
        /// stays 3. At 50 percent both modes give 1.5 before rounding. Both scaling modes floor the
        /// result at 1. An unlisted mode returns 0.
        /// </summary>
        public static int CalculateAutoBalanceSingleSourceDamage(Piece attacker, int baseDamage, Ability.DamageAutoBalanceOptions balanceMode)
        {
            int damage = 0;
            float damageMultiplier = (attacker?.GetStat(Stats.Type.AbilityDamageModifierPercent, 100) ?? 100) / 100f;
            if (balanceMode == Ability.DamageAutoBalanceOptions.NoAutobalance)
            {
                damage = baseDamage;
            }
            else if (balanceMode == Ability.DamageAutoBalanceOptions.AutoBalanceUpAndDown)
            {
                damage = Math.Max(1, MathUtils.RoundToInt(baseDamage * damageMultiplier));
            }
            else if (balanceMode == Ability.DamageAutoBalanceOptions.AutoBalanceDownOnly)
            {
                damage = Math.Max(1, MathUtils.RoundToInt(baseDamage * Math.Min(1f, damageMultiplier)));
            }
            return damage;
        }

        /// <summary>
        /// In AbilityDamage mode, the target and splash amounts come from the ability's crit-aware
        /// table and are each auto-balanced the same way as in
        /// CalculateAutoBalanceSingleSourceDamage. In PieceAttackDamage mode, the attacker's stats
        /// are used and the attacker must not be null. Any other mode returns the freshly built
        /// object unchanged.
        /// </summary>
        internal static TargetAndSplashDamage CalculateTargetAndSplashDamage(Ability ability, Piece attacker, bool isCritical)
        {
            TargetAndSplashDamage damage = new TargetAndSplashDamage();
            if (ability.damageMode == Ability.DamageMode.AbilityDamage)
            {
                float damageMultiplier = (attacker?.GetStat(Stats.Type.AbilityDamageModifierPercent, 100) ?? 100) / 100f;

                int targetDamage = ability.abilityDamage.GetAbilityTargetDamage(isCritical);
                int splashDamage = ability.abilityDamage.GetAbilitySplashDamage(isCritical);

                if (ability.DamageAutoBalance == Ability.DamageAutoBalanceOptions.NoAutobalance)
                {
                    damage.targetDamage = targetDamage;
                    damage.splashDamage = splashDamage;
                }
                else if (ability.DamageAutoBalance == Ability.DamageAutoBalanceOptions.AutoBalanceUpAndDown)
                {
                    damage.targetDamage = Math.Max(1, MathUtils.RoundToInt(targetDamage * damageMultiplier));
                    damage.splashDamage = Math.Max(1, MathUtils.RoundToInt(splashDamage * damageMultiplier));
                }
                else if (ability.DamageAutoBalance == Ability.DamageAutoBalanceOptions.AutoBalanceDownOnly)
                {
                    damage.targetDamage = Math.Max(1, MathUtils.RoundToInt(targetDamage * Math.Min(1f, damageMultiplier)));
                    damage.splashDamage = Math.Max(1, MathUtils.RoundToInt(splashDamage * Math.Min(1f, damageMultiplier)));
                }
            }
            else if (ability.damageMode == Ability.DamageMode.PieceAttackDamage)
            {
                // On a crit, CritDamage is tried first. If that stat is 0, or the hit is not a
                // crit, the targetDamage is still 0 and AttackDamage is used. Splash then copies
                // the result.
                if (isCritical)
                {
                    damage.targetDamage = attacker.GetStat(Stats.Type.CritDamage);
                }
                if (damage.targetDamage == 0)
                {
                    damage.targetDamage = attacker.GetStat(Stats.Type.AttackDamage);
                }                
                damage.splashDamage = damage.targetDamage;
            }
            return damage;
        }
        internal static int DealDamage(Target target, Damage damage, IntPoint2D targetTile, Target attacker, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, OverkillController overkillController, bool skipDamagePushback = false)
        {
            // Only piece targets are processed. Anything else falls through to the final return of
            // 0.
            if (target.piece != null)
            {
                // A dead target takes nothing. A warlock minion hitting an ExposeEnergy piece
                // still earns kill experience here.
                if (target.piece.IsDead())
                {
                    // Track
                    if (attacker.piece?.boardPieceId == DataKeys.BoardPieceId.WarlockMinion &&
                        target.piece.HasEffectState(DataKeys.EffectStateType.ExposeEnergy))
                    {
                        MinionHelper.AddMinionKillExperience(attacker.piece, pieceAndTurnController);
                    }
                    return 0;
                }

                // Counter damage, can be mitigated by magic armor if damage tag includes magic, otherwise it goes through Armor. Reflects the result.
                var (counterDamageType, counterDamage) = CounterDamage.GetCounterDamage(damage.Tags, attacker.piece, target.piece, boardModel);
                if(counterDamageType == CounterDamage.CounterDamageType.Damage)
                {
                    Notification.ShowHit(target.piece, $"{GetLocalizedText("Ui/pieceUi/notification/damage/counter")} {counterDamage}");
                    attacker.piece.effectSink.SubtractHealth(counterDamage);

                    // An Overcharged defender also stuns an attacker that received counter damage,
                    // with a duration argument of 2.
                    if (target.piece.effectSink.HasEffectState(DataKeys.EffectStateType.Overcharge))
                    {
                        attacker.piece.EnableEffectState(DataKeys.EffectStateType.Stunned, 2);
                    }
                }
                else if(counterDamageType == CounterDamage.CounterDamageType.Blocked)
                {
                    string feedbackText = GetLocalizedText("Ui/pieceUi/notification/damage/noDamage");
                    Notification.ShowGoldenText(attacker.piece, attacker.gameObject, feedbackText);
                }

                // Bark armor absorbs the whole hit and loses one layer, unless the damage is
                // disease. It is checked before immunities, so a bark layer is spent even on a
                // target that would be immune.
                if (target.piece.GetStat(Stats.Type.BarkArmor) > 0 && !damage.IsDisease)
                {
                    target.piece.effectSink.AddToRootBark(-1);
                    string feedbackText = GetLocalizedText("Ui/pieceUi/notification/damage/barkArmor");
                    Notification.ShowGoldenText(target.piece, target.gameObject, feedbackText);
                    return 0;
                }

                // Each of the following checks ends the call with 0 and shows the same golden
                // no-damage text: general immunity, Ice or Fire immunity against a matching tag,
                // and untargetable.
                if (target.piece.IsImmuneToDamage())
                {
                    string feedbackText = GetLocalizedText("Ui/pieceUi/notification/damage/noDamage");
                    Notification.ShowGoldenText(target.piece, target.gameObject, feedbackText);
                    return 0;
                }

                if (damage.HasTag(DataKeys.DamageTag.Ice) && target.piece.HasEffectState(DataKeys.EffectStateType.IceImmunity))
                {
                    string feedbackText = GetLocalizedText("Ui/pieceUi/notification/damage/noDamage");
                    Notification.ShowGoldenText(target.piece, target.gameObject, feedbackText);
                    return 0;
                }

                if (damage.HasTag(DataKeys.DamageTag.Fire) && target.piece.HasEffectState(DataKeys.EffectStateType.FireImmunity))
                {
                    string feedbackText = GetLocalizedText("Ui/pieceUi/notification/damage/noDamage");
                    Notification.ShowGoldenText(target.piece, target.gameObject, feedbackText);
                    return 0;
                }

                if (target.piece.Untargetable)
                {
                    string feedbackText = GetLocalizedText("Ui/pieceUi/notification/damage/noDamage");
                    Notification.ShowGoldenText(target.piece, target.gameObject, feedbackText);
                    return 0;
                }

                // set base damage
                int baseDamage = target.piece != null && target.piece.gridPos.min != targetTile ? damage.SplashDamage : damage.Amount;
                // apply attacker's bonuses
                baseDamage += damage.StrengthBonusDamage + damage.MagicBonusDamage;

                // check for effects that contradict the action and have the defender deal with the consequences instead:
                //Electric attacks deal triple to wet targets
                if (damage.HasTag(DataKeys.DamageTag.Electricity) && target.piece.HasEffectState(DataKeys.EffectStateType.Wet))
                {
                    baseDamage = Mathf.CeilToInt(baseDamage * 3.0f);
                    target.piece.DisableEffectState(DataKeys.EffectStateType.Wet);
                }
                //Ice attacks deal (two) extra damage to wet targets
                if (damage.HasTag(DataKeys.DamageTag.Ice) && target.piece.HasEffectState(DataKeys.EffectStateType.Wet))
                {
                    baseDamage = Mathf.CeilToInt(baseDamage + 2.0f);
                    target.piece.DisableEffectState(DataKeys.EffectStateType.Wet);
                }
                //Fire attacks have half effect on wet targets
                if (damage.HasTag(DataKeys.DamageTag.Fire) && target.piece.HasEffectState(DataKeys.EffectStateType.Wet))
                {
                    // Integer division truncates, so 5 fire damage on a wet target becomes 2.
                    baseDamage /= 2;
                    target.piece.DisableEffectState(DataKeys.EffectStateType.Wet);
                }

                // Each attacker buff below adds a flat 1 and saves a suffix, which is shown only
                // if the final damage is positive.
                string berserkAdjustment = "";
                    if(attacker.HasEffectState(DataKeys.EffectStateType.Berserk) || attacker.HasEffectState(DataKeys.EffectStateType.PlayerBerserk))
                    {
                        baseDamage += 1;
                        berserkAdjustment = GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/berserk", "+1", true);
                    }
                string battleSongAdjustment = "";
                if (attacker.HasEffectState(DataKeys.EffectStateType.BattleSong))
                {
                    baseDamage += 1;
                    battleSongAdjustment = GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/battleSong", "+1", true);
                }
                string frenzyAdjustment = "";
                if (attacker.HasEffectState(DataKeys.EffectStateType.Frenzy) && damage.HasTag(DataKeys.DamageTag.PhysicalMelee))
                {
                    baseDamage += 1;
                    frenzyAdjustment = GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/frenzy", "+1", true);
                }

                bool wasWeakenedByAttacker = false;
                // Halving uses integer division and clamps at 0, so a negative value becomes 0.
                // The flag adds the weak suffix to the text and is passed to tracking.
                if (damage.EnableWeakenPenalty && attacker.piece != null && attacker.piece.HasAnyEffectState(StatusEffectsConfig.effectsWeaken))
                {
                    baseDamage = Mathf.Max(baseDamage / 2, 0);
                    wasWeakenedByAttacker = true;
                }
                // Stacks with the weaken penalty. Example: 9 becomes 4 when weakened and then 2
                // through the shield.
                if (target.HasEffectState(DataKeys.EffectStateType.MagicShield) || target.HasEffectState(DataKeys.EffectStateType.MagicShield1))
                {
                    baseDamage = Mathf.Max(baseDamage / 2, 0);
                }
                bool hitWhileFrozen = false;
                // The frozen bonus needs damage left after the halving steps, so a hit already
                // reduced to 0 stays 0.
                if (target.HasEffectState(DataKeys.EffectStateType.Frozen) && baseDamage > 0 && damage.EnableFrozenBonusDamage)
                {
                    hitWhileFrozen = true;
                    baseDamage += 2;
                }
                string frozenAdjustment = hitWhileFrozen ? GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/frozen", "+2", true) : "";

                // Adds the ability's configured extra only against corruption pieces, and only
                // when the running value is not negative.
                if (target.piece.HasPieceType(DataKeys.PieceType.Corruption) && baseDamage >= 0 && damage.EnableCorruptionNodeBonusDamage)
                {
                    baseDamage += damage.ExtraCorruptionDamage;
                }

                int targetDefence = 0;

                    // Under either mark, the target's Defence is subtracted with a floor of 0. A
                    // negative Defence raises damage instead. Example: a base of 4 against Defence
                    // -2 becomes 6, and the text later reports 2 extra. Without a mark
                    // targetDefence stays 0 and no Defence text is shown.
                    if (target.HasEffectState(DataKeys.EffectStateType.MarkOfAvalon) || target.HasEffectState(DataKeys.EffectStateType.PVPHuntersMark))
                    {
                        target.piece.effectSink.TryGetStat(Stats.Type.Defence, out targetDefence);
                        baseDamage = Mathf.Max(0, baseDamage - targetDefence);
                    }

                int targetFlatDamageReduction = 0;
                // DamageResist is read here but only used in the armor step, where it reduces just
                // the part that gets through armor.
                target.piece.effectSink.TryGetStat(Stats.Type.DamageResist, out targetFlatDamageReduction);

                string thornsAdjustment = "";
                // Thorns on the target add 1 to the damage it takes.
                if (target.HasEffectState(DataKeys.EffectStateType.Thorns))
                {
                    thornsAdjustment += GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/thorns", $"+{1}", true);
                    baseDamage += 1;
                }

                string sneakAdjustment = "";
                // The sneak bonus needs a stealthed attacker at build time. Its suffix only
                // appears when the bonus is positive.
                if (damage.IsStealthed)
                {
                    baseDamage += damage.SneakBonusDamage;
                    if (damage.SneakBonusDamage > 0)
                    {
                        sneakAdjustment += GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/stealth", $"+{damage.SneakBonusDamage}", true);
                    }
                }

                string backstabAdjustment = "";
                if (damage.IsBackStab)
                {
                    baseDamage += 2;
                    backstabAdjustment += GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/backstab", "+2", true);
                }

                    string displayMultiplierToAppend = "";
                    // Produces text such as (2x3) when either multiplier is above 1. It is shown
                    // only with positive final damage.
                    if (damage.DisplayTextMultiplier.Item1 > 1 || damage.DisplayTextMultiplier.Item2 > 1)
                    {
                        displayMultiplierToAppend += $" ({damage.DisplayTextMultiplier.Item1}x{damage.DisplayTextMultiplier.Item2})";
                    }

                // Heroic and Fearless are exclusive here: Heroic is checked first, and only a
                // non-Heroic Fearless attacker can panic an enemy target.
                if (attacker.HasEffectState(DataKeys.EffectStateType.Heroic))
                {
                    baseDamage += 1;
                }
                else if (attacker.HasEffectState(DataKeys.EffectStateType.Fearless))
                {
                    baseDamage += 1;
                    if (attacker.piece.Team != target.piece.Team && ShouldPanicTarget(target))
                    {
                        RG.Log("Damage", "Adding Panic to target.");
                        target.EnableEffectState(DataKeys.EffectStateType.Panic);

                        StrengthenCourage.PlayFearlessPanicVFX(target.piece);
                    }
                }

                // Any one of these target states removes 1 point, with a floor of 0.
                if (target.HasEffectState(DataKeys.EffectStateType.Courageous) || target.HasEffectState(DataKeys.EffectStateType.Heroic) || target.HasEffectState(DataKeys.EffectStateType.Fearless))
                {
                    baseDamage = Mathf.Max(baseDamage - 1, 0);
                }

                baseDamage += GetMinionLevelAttackBoostFromTarget(attacker);

                //If we miss, hitting self gives 0 damage instead
                if (damage.IsCritFail)
                {
                    if (targetTile == attacker.piecePosition)
                        baseDamage = 0;

                    if (AbilityFactory.GetAbilityCritFailType(damage.AbilityKey) == Ability.CritFailType.NoDamage)
                        baseDamage = 0;
                }

                //spell power effect
                if (attacker.HasEffectState(DataKeys.EffectStateType.SpellPower) && damage.EnableSpellPowerDamage)
                {
                    attacker.DisableEffectState(DataKeys.EffectStateType.SpellPower);
                    baseDamage += 3;
                }

                //corrupted rage
                if (target.HasEffectState(DataKeys.EffectStateType.CorruptedRage) && damage.tags.Contains(DataKeys.DamageTag.Fire))
                {
                    baseDamage -= (baseDamage * 2);
                    baseDamage = Mathf.Max(baseDamage, -damage.MaxCorruptionHeal);
                }

                bool targetIsDowned = target.piece.HasEffectState(DataKeys.EffectStateType.Downed);
                bool muteZeroDamageAfterCalculations = damage.MuteZeroDamage;

                // A downed target takes 0 at this point, and zero results are muted for it
                // whatever the damage setting.
                if (targetIsDowned)
                {
                    baseDamage = 0;
                    muteZeroDamageAfterCalculations = true;
                }

                // Doubles the running value as it stands, so 4 becomes 8 and 0 stays 0.
                if (attacker.HasEffectState(DataKeys.EffectStateType.Enraged))
                {
                    baseDamage = baseDamage * 2;
                }

                string markOfVergaAdjustment = "";
                    // Requires melee damage and a Verga-marked attacker, and skips a crit fail
                    // that left nothing to add to. Blocking targets never receive the bonus.
                    if (damage.HasTag(DataKeys.DamageTag.PhysicalMelee) && attacker.HasEffectState(DataKeys.EffectStateType.MarkOfVerga) && (!damage.IsCritFail || baseDamage != 0))
                    {                    
                        if(damage.BlockingTargets == null || !damage.BlockingTargets.Contains(target.piece))
                        {
                            // The mark's remaining turns act as a damage pool. Only enough is
                            // converted to reach the target's current health. Example: 5 turns,
                            // target health 6, base 3 gives Clamp(3, 0, 5) = 3, so the base
                            // becomes 6. The mark is then re-enabled with the leftover 2 turns. If
                            // the base already matches the health, nothing is converted and the
                            // mark stays as it was.
                            int vergaDamage = attacker.piece.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.MarkOfVerga);
                            int vergaDamageToConvert = Mathf.Clamp(target.piece.GetHealth() - baseDamage, 0, vergaDamage);
                            int remainingVergaDamage = vergaDamage - vergaDamageToConvert;
                            if (vergaDamageToConvert > 0)
                            {
                                baseDamage += vergaDamageToConvert;

                                //can only have 1 verga on each of your own characters
                                attacker.piece.DisableEffectState(DataKeys.EffectStateType.MarkOfVerga);

                                markOfVergaAdjustment += GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/markofverga", $"+{vergaDamageToConvert}", true);

                                if (remainingVergaDamage > 0)
                                {
                                    attacker.piece.EnableEffectState(DataKeys.EffectStateType.MarkOfVerga, remainingVergaDamage);
                                }
                            }
                        }                    
                    }                         

                // A positive hit on a blocking piece is cut to exactly 1, and the piece is pushed
                // back one step unless the caller asked to skip pushback. Heals and zero hits are
                // left alone.
                if (damage.BlockingTargets != null && damage.BlockingTargets.Contains(target.piece) && baseDamage > 0)
                {
                    if (!skipDamagePushback)
                    {
                        GameplaySequence.TriggerPushback(attacker.piece, target.piece, 1, boardModel);
                    }
                    baseDamage = 1;
                }
                //End of Damage Negative Modifier Section

                //apply target's reductions
                int targetHealthBeforeDamage = target.piece.GetHealth();
                int targetArmourBeforeDamage = target.piece.GetArmor();
                int targetMagicArmourBeforeDamage = target.piece.GetMagicArmor();
                int totalArmour = targetArmourBeforeDamage + targetMagicArmourBeforeDamage;
                int damageToPierceArmor = baseDamage - totalArmour;
                if (damageToPierceArmor > 0)
                {
                    damageToPierceArmor = Mathf.Max(0, damageToPierceArmor - targetFlatDamageReduction);
                    baseDamage = totalArmour + damageToPierceArmor;
                }

                //apply death damage limiter, player pieces cannot die by default
                int targetMaxHealthBeforeDamage = targetHealthBeforeDamage + targetArmourBeforeDamage + targetMagicArmourBeforeDamage;
                bool targetIsPlayerOne = target.piece.IsPlayer();
                // A player piece that is not already downed never takes more than its pool, so
                // pool minus damage never goes below 0.
                if(targetIsPlayerOne && targetMaxHealthBeforeDamage - baseDamage < 0 && !targetIsDowned) //when we are going to end up dead
                {
                    baseDamage = targetMaxHealthBeforeDamage;
                }

                // These pieces keep at least 1 point of their pool. With a pool of exactly 1, the
                // damage becomes 0 and the no-damage text appears.
                if (targetMaxHealthBeforeDamage - baseDamage < 1 && target.piece.CannotGoBelow1HP())
                {
                    baseDamage = targetMaxHealthBeforeDamage - 1;
                    if(targetMaxHealthBeforeDamage == 1)
                    {
                        string feedbackText = GetLocalizedText("Ui/pieceUi/notification/damage/noDamage");
                        Notification.ShowGoldenText(target.piece, target.gameObject, feedbackText);
                    }
                }

                // Only real damage clears the effects that end on being hit, plays the damage
                // audio and lets an invisible attacker disorient the target for 1.
                if (baseDamage > 0)
                {
                    target.piece.DisableEffectStates(StatusEffectsConfig.effectsRemovedWhenTakingDamage);

                    MotherbrainAudio.OnPieceDamaged(
                        target.piece,
                        target.piece.gridPos.min.x * target.piece.gridPos.min.y + target.piece.GetHealth());

                    if (attacker.HasEffectState(DataKeys.EffectStateType.Invisibility))
                    {
                        target.piece.EnableEffectState(DataKeys.EffectStateType.Disoriented, 1);
                    }
                }

                // LEGACY HACK FOR HANDLING Stonetooth Duel's healing between attackers
                if (target.piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
                {
                    // A doppelganger boss takes damage equal to its current health. The other boss
                    // passes the same amount to every other WizardBoss with a different network
                    // id, before taking it itself.
                    if (target.piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger))
                    {
                        baseDamage = target.piece.GetHealth();
                    }
                    else
                    {
                        var pieces = pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All);
                        foreach (var piece in pieces)
                        {
                            if (piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && piece.networkID != target.piece.networkID)
                            {
                                piece.effectSink.SubtractHealth(baseDamage);
                            }
                        }
                    }
                }

                // A negative result heals by its absolute value and shows heal text. Zero still
                // goes through SubtractHealth.
                if (baseDamage < 0)
                {
                    target.piece.effectSink.Heal(baseDamage * -1);
                    Notification.ShowHeal(target.piece, target.piece.GameObject, baseDamage * -1);
                }
                else
                {
                    target.piece.effectSink.SubtractHealth(baseDamage);
                }

                var newHealth = target.piece.GetHealth();
                // Overkill is judged from the pool minus the damage, which can be negative for
                // non-player pieces.
                var isOverkill = overkillController.IsOverkill(targetMaxHealthBeforeDamage - baseDamage, target.piece);
                if(isOverkill)
                {
                    target.piece.effectSink.SetOverkilled();
                }

                if (target.piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && target.piece.HasEffectState(DataKeys.EffectStateType.Berserk) && target.piece.HasEffectState(DataKeys.EffectStateType.Invisible))
                {
                    MotherTracker.TrackSpecialEvent(MotherTracker.SpecialEvent.DesertBossRevealed);
                    var positionsToClear = new List<(IntPoint2D position, TileEffect effect)>();
                    // Matching effects are collected first and removed afterwards, so the tile
                    // effects are not changed while ForEachTileEffect walks them.
                    boardModel.ForEachTileEffect((tile, effect) =>
                    {
                        if (effect.IsWizardBossRelated())
                        {
                            positionsToClear.Add((tile, effect));
                        }
                    });

                    foreach (var (position, effect) in positionsToClear)
                    {
                        boardModel.GetTileEffectsModel().RemoveTileAttrib(effect, position);
                    }

                    target.piece.DisableEffectState(DataKeys.EffectStateType.Invisible);
                    target.piece.GetPieceFogOfWar().OnRevealed();
                }

                // Applies only when an enemy attacker hits a target whose config names an on-hit
                // effect. The target becomes Aggroed and the attacker receives the effect.
                if (attacker.piece != null && target.piece != null && target.pieceConfig.ApplyEffectOnHit != DataKeys.EffectStateType.Undefined && target.piece != attacker.piece && attacker.piece.Team != target.piece.Team)
                {
                    // This effect is first stripped from every piece, so the attacker becomes the
                    // only holder left by this step.
                    if (target.pieceConfig.ApplyEffectOnHit == DataKeys.EffectStateType.ScorpionFrenzyTarget)
                    {
                        var pieces = pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All);
                        foreach (var piece in pieces)
                        {
                            if (piece.HasEffectState(DataKeys.EffectStateType.ScorpionFrenzyTarget))
                            {
                                piece.effectSink.RemoveStatusEffect(DataKeys.EffectStateType.ScorpionFrenzyTarget);
                            }
                        }
                    }
                    target.EnableEffectState(DataKeys.EffectStateType.Aggroed);
                    attacker.piece.EnableEffectState(target.pieceConfig.ApplyEffectOnHit);
                }

                if (newHealth <= 0)
                {
                    // A downable target that reached 0 health is downed instead of simply dying,
                    // unless it carries SuddenDeath. An already downed piece is not downed again.
                    bool downTarget = target.HasPieceType(DataKeys.PieceType.Downable);
                    if (target.HasEffectState(DataKeys.EffectStateType.SuddenDeath))
                    {
                        downTarget = false;
                    }

                    if (downTarget && !target.piece.IsDowned())
                    {
                        target.piece.SetIsDowned(true, pieceAndTurnController);
                    }

                    if (attacker.piece != null && attacker.piece != target.piece)
                    {
                        target.piece.KillerPhotonID = attacker.piece.networkID;
                    }

                    // A key carried by the dying piece is handed over in priority order. First
                    // comes a living, unconfused attacker whose uncharmed base team is Two. Next
                    // is the current piece if it is a living player. Then comes a warlock minion's
                    // associated warlock if it is a living player, then the first living player,
                    // and last any player piece.
                    if (target.HasEffectState(DataKeys.EffectStateType.Key))
                    {
                        RG.Log(target.piece + " LOST THE KEY!");
                        target.piece.DisableEffectState(DataKeys.EffectStateType.Key);

                        if (attacker.piece != null && attacker.piece.GetHealth() > 0 && attacker.piece.UncharmedBaseTeam == Team.Two && !attacker.piece.IsConfused())
                        {
                            RG.Log(attacker.piece + " GOT THE KEY INSTEAD (alt a)");
                            attacker.piece.EnableEffectState(DataKeys.EffectStateType.Key, -1);
                        }
                        else
                        {
                            //second best, current active piece gets the key
                            var currentPiece = pieceAndTurnController.GetPiece(pieceAndTurnController.CurrentPieceId);
                            if (currentPiece != null && currentPiece.IsPlayer() && currentPiece.GetHealth() > 0)
                            {
                                RG.Log(currentPiece + " CURRENT PIECE GOT THE KEY INSTEAD (alt b)");
                                var transform = currentPiece.GameObject != null ? currentPiece.GameObject.transform : target.piece.GameObject.transform;
                                MotherbrainAudio.KeyObtained(transform);
                                currentPiece.EnableEffectState(DataKeys.EffectStateType.Key, -1);
                            }
                            // else, give key to someone else
                            else
                            {
                                Piece keyTarget;
                                if (attacker.piece != null
                                    && attacker.piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion
                                    && attacker.piece.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out var warlock)
                                    && warlock.IsPlayer() && warlock.GetHealth() > 0)
                                {
                                    keyTarget = warlock;
                                }
                                else
                                {
                                    keyTarget = pieceAndTurnController.FindFirstPiece(p => p.IsPlayer() && p.GetHealth() > 0);
                                }

                                if (keyTarget == null)
                                {
                                    keyTarget = pieceAndTurnController.FindFirstPiece(p => p.IsPlayer());
                                }
                                RG.Log(keyTarget + " GOT THE KEY INSTEAD (alt c)");
                                keyTarget.EnableEffectState(DataKeys.EffectStateType.Key, -1);
                            }
                        }
                    }
                }

                //Is attacker is player and damage is done to someone else?
                if (target.piece != null && !targetIsPlayerOne && attacker.piece != null && attacker.piece.IsPlayer() && baseDamage > 0)
                {
                    float powderMultiplier = isOverkill ? 3f : 1f;
                    pieceAndTurnController.CardPowder.OnPlayerDealtDamage(baseDamage, pieceAndTurnController.GetNumberOfPlayerPieces(), powderMultiplier);
                }

                // Handle  unfavourable for Warlock Minion attack targeting.
                if (attacker.piece?.boardPieceId == DataKeys.BoardPieceId.WarlockMinion && target.piece.HasEffectState(DataKeys.EffectStateType.ExposeEnergy))
                {
                        if (newHealth > 0)
                        {
                            MinionHelper.AddMinionDamageExperience(attacker.piece, pieceAndTurnController);
                        }
                        else
                        {
                            MinionHelper.AddMinionKillExperience(attacker.piece, pieceAndTurnController);
                        }
                }

                // Text starts with the final number. The weak suffix is always added, while the
                // bonus breakdown is added only for positive damage. Defence text reports absorbed
                // or extra points under the marks.
                string displayNotificationString = baseDamage.ToString();
                if (wasWeakenedByAttacker)
                {
                    displayNotificationString += GetLocalizedText("Ui/pieceUi/notification/damage/weak");
                }
                if (baseDamage > 0)
                {
                    displayNotificationString += sneakAdjustment;
                    displayNotificationString += backstabAdjustment;

                    displayNotificationString += displayMultiplierToAppend;

                    displayNotificationString += berserkAdjustment;
                    displayNotificationString += battleSongAdjustment;
                    displayNotificationString += frenzyAdjustment;
                    displayNotificationString += thornsAdjustment;
                    displayNotificationString += markOfVergaAdjustment;
                }
                if (targetDefence > 0)
                {
                    displayNotificationString += GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/absorbed", targetDefence, false);
                }
                else if(targetDefence < 0)
                {
                    displayNotificationString += GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/extra", -targetDefence, false);
                }

                if(hitWhileFrozen)
                {
                    displayNotificationString += frozenAdjustment;
                }

                // Text is shown unless the result is muted and not positive. One style is picked
                // in this order: overkill, disease, acid, blocked, plain hit. Negative results
                // reach none of them here because heal text was already shown.
                if (!muteZeroDamageAfterCalculations || baseDamage > 0)
                {
                    if (isOverkill)
                    {
                        Notification.ShowOverkill(target.piece, displayNotificationString);
                    }
                    else if(damage.IsDisease)
                    {
                        Notification.ShowDisease(target.piece, GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/poison", displayNotificationString));
                    }
                    else if (damage.IsAcid)
                    {
                        Notification.ShowAcid(target.piece, GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/slime", displayNotificationString));
                    }
                    else if (damage.BlockingTargets != null && damage.BlockingTargets.Contains(target.piece))
                    {
                        Notification.ShowHit(target.piece, GetLocalizedTextWithArgument("Ui/pieceUi/notification/damage/blocked", baseDamage, true));
                        MotherbrainAudio.OnAttackBlocked(target.piece.GameObject.transform);
                    }
                    else if (baseDamage >= 0)
                    {
                        Notification.ShowHit(target.piece, displayNotificationString);
                    }
                }

                // The hit animation is triggered only when the piece's animator defines the
                // parameter.
                if (target.piece.HasAnimationParameter("ReceiveHit"))
                {
                    target.piece.TriggerPieceAnimation("ReceiveHit");
                }

                if (ShouldCountAsScore(damage) && target.piece.GetPieceConfig().PVPAddsScoreWhenDamaged)
                {
                    // Score counts damage past plain armor, capped by health before the hit.
                    // Example: base 5, armor 2, health 2 gives 3, capped to 2 points for the
                    // target's team.
                    var damageApplied = baseDamage - targetArmourBeforeDamage;
                    damageApplied = Math.Clamp(damageApplied, 0, int.MaxValue);
                    int totalHealth = damageApplied < targetHealthBeforeDamage ? damageApplied : targetHealthBeforeDamage;
                    PVPSession.AddDamageScoreToTeam(target.piece.Team, totalHealth);
                    Notification.ShowScore(target.piece, totalHealth, 0);
                }



                //Track OnThisTurn 
                MotherTracker.TrackDamageDealt(attacker.piece, wasWeakenedByAttacker, target.piece, targetHealthBeforeDamage, baseDamage, wasWeakenedByAttacker, damage);

                // A target that was already downed before this hit is not reported as defeated
                // again.
                if (newHealth <= 0 && !targetIsDowned)//needs to be checked *after* we give the key away
                {
                    DataKeys.BoardPieceId callerId = DataKeys.BoardPieceId.None;

                    if (attacker.piece != null)
                        callerId = attacker.piece.boardPieceId;

                    MotherTracker.TrackUnitDefeated(target.piece, callerId, attacker.piece, damage);
                }

                // Self-damage leaves the last attacker id unchanged.
                if (attacker.piece != null && attacker.piece != target.piece)
                {
                    target.piece.LastAttackerPhotonID = attacker.piece.networkID;
                }

                if (isOverkill)
                {
                    overkillController.PlayOverkillAnimation(target.piece);
                    overkillController.WobbleBoardpiecesNotInvolvedInDamage(pieceAndTurnController, attacker.piece, target.piece);
                }
                // Boss-part hooks run after all bookkeeping, including for hits that dealt 0.
                if (target.piece.boardPieceId == DataKeys.BoardPieceId.SnakeTailBoss)
                {
                    SnakeBossBehaviour.OnTailDamaged(target.piece, pieceAndTurnController);
                }
                else if (target.piece.HasPieceType(DataKeys.PieceType.MadElvenKingHand))
                {
                    MadElvenKingHandBehaviour.OnHandDamaged(target.piece);
                }
                // The returned value is negative when the hit healed the target.
                return baseDamage;
            }
                return 0;
        }

        /// <summary>
        /// Damage tagged LimitArena is excluded from PVP score. Everything else counts.
        /// </summary>
        private static bool ShouldCountAsScore(Damage damage)
        {
            if (damage.tags.Contains(DataKeys.DamageTag.LimitArena))
            {
                return false;
            }
            return true;
        }
     
        private static bool ShouldPanicTarget(Target target)
        {
            // Passes x * y + health of the target's anchor to Rnd.Factory and panics only when the
            // draw from 0 to 1 exceeds 0.5.
            float chanceRoll = Rnd.Factory(target.piece.gridPos.min.x * target.piece.gridPos.min.y + target.piece.GetHealth()).Range(0f, 1f);
            return 0.50f < chanceRoll;
        }

        public static int GetMinionLevelAttackBoostFromPiece(Piece attackerPiece)
        {
            return GetMinionLevelAttackBoostFromTarget(new Target(attackerPiece));
        }

        /// <summary>
        /// The first matching state wins, in the order MinionLevel2, MinionLevel3,
        /// MinionLevelBoost, giving 1, 2 or 3. Without any of them the boost is 0.
        /// </summary>
        private static int GetMinionLevelAttackBoostFromTarget(Target attacker)
        {
            if (attacker.HasEffectState(DataKeys.EffectStateType.MinionLevel2)) return 1;
            if (attacker.HasEffectState(DataKeys.EffectStateType.MinionLevel3)) return 2;
            if (attacker.HasEffectState(DataKeys.EffectStateType.MinionLevelBoost)) return 3;
            return 0;
        }

        #region Localization
        /// <summary>
        /// Formats the localized pattern with the value and can prepend a space for suffixes. A
        /// missing key is logged and the raw key is returned unformatted.
        /// </summary>
        private static string GetLocalizedTextWithArgument(string localizationKey, object value, bool prependWithWhiteSpace = false)
        {
            var localization = Locale.Instance;
            if (localization.TryGetString(localizationKey, out var localizedTextString))
            {
                localizedTextString = string.Format(localizedTextString, value);

                if (prependWithWhiteSpace)
                {
                    localizedTextString = " " + localizedTextString;
                }

                return localizedTextString;
            }

            RG.LogError($"Localization missing for {localizationKey}");
            return localizationKey;
        }

        /// <summary>
        /// Same lookup without formatting. A missing key is logged and the key itself is returned.
        /// </summary>
        private static string GetLocalizedText(string localizationKey, bool prependWithWhiteSpace = false)
        {
            var localization = Locale.Instance;
            if (localization.TryGetString(localizationKey, out var localizedTextString))
            {
                if (prependWithWhiteSpace)
                {
                    localizedTextString = " " + localizedTextString;
                }

                return localizedTextString;
            }

            RG.LogError($"Localization missing for {localizationKey}");
            return localizationKey;
        }
        #endregion
    }
}
