using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine;
using DataKeys;
using System.Diagnostics.CodeAnalysis;
using Prototyping;

namespace Boardgame.BoardEntities
{
    //Class that will be attached to a piece. Handles all stat changes and effects that happen on a piece
    //Status effects are applied and removed this class according to timing and duration laid out in StatusEffectsConfig
    //This class also handles information syncing to controllers(visual).
    //This class operates the stat system and manages effect types like Health, Armor, Magic Armor 
    //This class talks to the Status Effect Controller that visualises stats.
    //This class supplies status effect info for the status effect description panel.

    public class EffectSink : IGameStateSerializable
    {
        private const string LOG_TAG = "EffectSink";

        //All data saved here need to be synced and/or serialized!!! 
        private Stats stats = new Stats();
        private AbilityCooldown cooldowns = new AbilityCooldown();
        private readonly List<StatusEffect> activeStatusEffects = new List<StatusEffect>();
        int ownerPieceId;

        private readonly List<EffectStateType> effectsToRemove = new List<EffectStateType>();
        private readonly List<StatusEffect> clonedStatusEffects = new List<StatusEffect>();
        private readonly StringBuilder tickSb = new StringBuilder();
        private readonly StatusEffectCombinatoric statusEffectCombinatorics = new StatusEffectCombinatoric();
        private readonly List<(int, Ui.StatusEffectsController)> statusEffectsControllers = new List<(int, Ui.StatusEffectsController)>();

        public void SetOwner(Piece piece)
        {
            // Entries added by ReplaceViewWith are discarded; the owner's own controller becomes
            // the only view.
            ownerPieceId = piece.networkID;

            statusEffectsControllers.Clear();
            var controller = piece.GetStatusEffectsController();
            statusEffectsControllers.Add((piece.networkID, controller));
            // Effects restored by deserialization may carry another owner id, so each is
            // re-pointed at this piece.
            for (int i = 0, count = activeStatusEffects.Count; i < count; i++)
            {
                activeStatusEffects[i].SetOwner(ownerPieceId);
            }
        }

        public void ReplaceViewWith(Piece other)
        {
            // The views move to the other sink and this sink keeps none, so later changes here no
            // longer reach any view.
            other.effectSink.statusEffectsControllers.AddRange(statusEffectsControllers);
            statusEffectsControllers.Clear();

            other.effectSink.SyncStatusEffectsToController();
        }

        public void SyncStatusEffectsToController()
        {
            TrimStatusEffectsControllers();
            foreach (var (cid, controller) in statusEffectsControllers)
            {
                controller.Sync(GetActiveEffectStatesDescription());
            }
        }

        private void TrimStatusEffectsControllers()
        {
            // Walks backwards because entries are removed by index.
            for (int i = statusEffectsControllers.Count - 1; i >= 0; i--)
            {
                var item = statusEffectsControllers[i];
                // Unity's overloaded bool check treats a destroyed controller as false, so this
                // catches views whose objects are gone as well as null ones.
                if (!item.Item2)
                {
                    // A stale view is first re-resolved from the piece with the stored network id,
                    // so a rebuilt piece keeps its entry.
                    if (StatusEffect.pieceAndTurnController.TryGetPiece(item.Item1, out var p))
                    {
                        item.Item2 = p.GetStatusEffectsController();
                        statusEffectsControllers[i] = item;
                    }

                    //note: status effects with a stale view return null. This code will replace stale views in Sync calls as you will have noticed
                    //(statusEffectsControllers[index] = item), or drop the controller altogether.
                    //That narrowly prevents this log from being spammed
                    if (!item.Item2)
                    {
                        RG.Log($"Removing effectSink view of piece {ownerPieceId} on piece {item.Item1} (index {i})");
                        statusEffectsControllers.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh list in active-list order for each call, so every view gets its own copy.
        /// </summary>
        private List<EffectStateDescr> GetActiveEffectStatesDescription()
        {
            var effectState = new List<EffectStateDescr>();
            for (int i = 0, count = activeStatusEffects.Count; i < count; i++)
            {
                var stateType = activeStatusEffects[i].effectStateType;
                var turnsLeft = activeStatusEffects[i].DurationTurnsLeft;
                var maxTurns = activeStatusEffects[i].DurationTurns;

                effectState.Add(new EffectStateDescr
                {
                    name = stateType.ToString(),
                    type = stateType,
                    turnsLeft = turnsLeft,
                    maxTurns = maxTurns,
                });
            }

            return effectState;
        }

        public void Tick(StatusEffectsConfig.TickWhen tickWhen)
        {
            //Tick through all status effects and check for expired effects that need to be removed.
            CloneActiveStatusEffects();

            effectsToRemove.Clear();

            //cooldowns are ticked with Start
            if (tickWhen == StatusEffectsConfig.TickWhen.StartTurn)
            {
                cooldowns.Tick();
            }

            // With no effects there is nothing to log or copy back, so the method stops after the
            // cooldown tick.
            if (clonedStatusEffects.Count == 0)
            {
                return;
            }

            tickSb.Clear();
            tickSb.AppendLine("Ticking active effects");
            for (int i = clonedStatusEffects.Count - 1; i >= 0; i--)
            {
                var statusEffect = clonedStatusEffects[i];

                if (statusEffect.TickWhen == tickWhen)
                {
                    tickSb.AppendLine($"Tick: {statusEffect}");
                    //now a status effect might implement its own Tick, so as well as removal we need to check for duration changes
                    var lastTick = statusEffect.DurationTurnsLeft;
                    // Ticking runs on the clone, so a tick that adds or removes effects on this
                    // sink cannot shift the list being walked. The walk is backwards because
                    // clones are removed by index.
                    if (statusEffect.Tick() == StatusEffect.TickEval.Remove)
                    {
                        tickSb.AppendLine($"Remove {statusEffect}");
                        clonedStatusEffects.RemoveAt(i);

                        // Removals are collected by type and applied after the loop, once per
                        // type, so RemoveStatusEffect never runs while the cloned list is being
                        // iterated.
                        if (!effectsToRemove.Contains(statusEffect.effectStateType))
                        {
                            effectsToRemove.Add(statusEffect.effectStateType);
                        }
                    }
                    else if (statusEffect.DurationTurnsLeft != lastTick)
                    {
                        TrimStatusEffectsControllers();
                        foreach (var (cid, controller) in statusEffectsControllers)
                        {
                            controller.UpdateDuration(statusEffect.effectStateType, statusEffect.DurationTurnsLeft);
                        }
                    }
                }
            }

            RG.Log(LOG_TAG, tickSb.ToString());

            for (int i = 0; i < effectsToRemove.Count; i++)
            {
                RemoveStatusEffect(effectsToRemove[i]);
            }

            // Durations ticked on the clones are copied back by effect type. Any active effect
            // with a matching type gets the clone's value, and effects added during this tick have
            // no clone and keep their own duration.
            UpdateDurationOfActiveStatusEffectsFromClonedEffects();
        }

        //When we iterate over the active status effects we risk removing the SE from the list.
        //Remember: Status Effects are allowed to tick other status effects together with the timing control on status effects (like: take X amount of damage every turn)
        //So we utilities a cloned list of effects for this purpose. 
        private void CloneActiveStatusEffects()
        {
            clonedStatusEffects.Clear();
            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                clonedStatusEffects.Add(activeStatusEffects[i].Clone());
            }
        }

        private void UpdateDurationOfActiveStatusEffectsFromClonedEffects()
        {
            for (int i = 0; i < clonedStatusEffects.Count; i++)
            {
                for (int j = 0; j < activeStatusEffects.Count; j++)
                {
                    if (activeStatusEffects[j].effectStateType == clonedStatusEffects[i].effectStateType)
                    {
                        activeStatusEffects[j].SetDurationTurnsLeft(clonedStatusEffects[i].DurationTurnsLeft);
                    }
                }
            }
        }

        #region StatusEffects
        private void DebugActiveStatusEffects(string append = "")
        {
            string debug = "";
            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                debug += activeStatusEffects[i].effectStateType.ToString() + "  ";
            }


            RG.Log(LOG_TAG, "Active status effects on piece " + ownerPieceId + " :: " + debug + "   (" + append + ")");
        }

        //Manually set the duration of a status effect. Used for special case scenarios where you dont want the Effect Configs to apply
        public void SetStatusEffectDuration(EffectStateType statusEffect, int duration)
        {
            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                // Every active effect of this type gets the new duration, and the views are told
                // through AddStatusEffect with it.
                if (activeStatusEffects[i].effectStateType == statusEffect)
                {
                    activeStatusEffects[i].SetDurationTurnsLeft(duration);

                    TrimStatusEffectsControllers();
                    foreach (var (cid, controller) in statusEffectsControllers)
                    {
                        controller.AddStatusEffect(statusEffect, duration);
                    }
                }
            }
        }

        //NOTE: overrideDuration will not be preserved
        public void AddStatusEffect(EffectStateType effectStateType, int overrideDuration = -1, bool shouldShowEffect = true)
        {
            //if we have => Petrified and we are trying to add Downed => remove Petrified
            //if we have => Downed and we are trying to add Petrified => skip Petrified
            if (ShouldRemovePetrified(effectStateType))
            {
                // This runs for every Downed add as well, even if no Petrified is present; removal
                // of an absent type does nothing.
                RemoveStatusEffect(EffectStateType.Petrified);

                //if we have downed, and are adding petrified, skip the effect
                if (effectStateType == EffectStateType.Petrified)
                {
                    return;
                }
            }

            //if we add downed, remove recovery
            if (effectStateType == EffectStateType.Downed)
            {
                RemoveStatusEffect(EffectStateType.Recovery);
            }

            //not good to copy the entire struct!!!
            var statusEffectConfig = StatusEffectsConfig.GetConfigFor(effectStateType);

            // Only a positive override replaces the configured duration, so 0 and the -1 default
            // both keep the config value. The change lives only on this local copy of the config.
            if (overrideDuration > 0)
            {
                statusEffectConfig.durationTurns = overrideDuration;
            }

            RG.Log(LOG_TAG, $"Add status effect {effectStateType}, duration: {statusEffectConfig.durationTurns}, on piece {ownerPieceId}");
            var se = new StatusEffect(statusEffectConfig, ownerPieceId);

            // Each active effect may veto, replace or force the new one. The first non-None answer
            // decides and returns, so later active effects are not consulted.
            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                var action = activeStatusEffects[i].ValidateAddStatusEffect(se);
                if (action == StatusEffect.ReplaceAction.Nothing)
                {
                    //do nothing
                }
                else if (action == StatusEffect.ReplaceAction.Skip)
                {
                    return;
                }
                else if (action == StatusEffect.ReplaceAction.Replace)
                {
                    var remove = activeStatusEffects[i];
                    activeStatusEffects.RemoveAt(i);
                    // The replacement goes to the end of the list, not to the old index, so list
                    // order follows insertion order.
                    activeStatusEffects.Add(se);

                    remove.OnRemoved(true);
                    // The true flag tells both effects this is a swap rather than a plain add or
                    // remove.
                    se.OnAdded(true);

                    TrimStatusEffectsControllers();
                    foreach (var (cid, controller) in statusEffectsControllers)
                    {
                        controller.AddStatusEffect(effectStateType, se.DurationTurnsLeft);
                    }

                    UpdatePieceInformation();

                    DebugActiveStatusEffects("Replaced old effect" + effectStateType.ToString());
                    return;
                }
                else if (action == StatusEffect.ReplaceAction.Add)
                {
                    activeStatusEffects.Add(se);
                    se.OnAdded(false);

                    TrimStatusEffectsControllers();
                    foreach (var (cid, controller) in statusEffectsControllers)
                    {
                        controller.AddStatusEffect(effectStateType, se.DurationTurnsLeft);
                    }

                    UpdatePieceInformation();

                    DebugActiveStatusEffects("An effect forced us to add this " + effectStateType.ToString());
                    return;
                }
            }

            activeStatusEffects.Add(se);
            se.OnAdded(false);

            TrimStatusEffectsControllers();
            // shouldShowEffect is honoured only on the plain add path; the replace and forced-add
            // paths above always notify the views.
            if (shouldShowEffect)
            {
                foreach (var (cid, controller) in statusEffectsControllers)
                {
                    controller.AddStatusEffect(effectStateType, se.DurationTurnsLeft);
                }
            }

            UpdatePieceInformation();

            DebugActiveStatusEffects("Add " + effectStateType.ToString());

            // Combination checks run only on the plain add path and see the full set of active
            // types, including the one just added.
            statusEffectCombinatorics.CheckForEffectCombinatorics(activeStatusEffects.Select(e => e.effectStateType).ToList(), effectStateType, ownerPieceId);
        }

        void UpdatePieceInformation()
        {
            if (StatusEffect.pieceAndTurnController.TryGetPiece(ownerPieceId, out var ownerPiece))
            {
                ownerPiece.UpdateAnimationsFromStatusEffects();
                if (ownerPiece.IsPlayer())
                {
                    ownerPiece.ChangeAbilitiesOnStatusEffect();
                    ownerPiece.UpdateAbilityDisabledOnStatusEffect();
                }
            }
        }

        private bool ShouldRemovePetrified(EffectStateType effectToAdd)
        {
            // && binds tighter than ||, so this is true for any Downed add, or for a Petrified add
            // while Downed is active.
            return effectToAdd == EffectStateType.Petrified && HasEffectState(EffectStateType.Downed) || effectToAdd == EffectStateType.Downed;
        }

        //we can clear status effecst marked on certain effects when the level ends, because all enemies are wiped anyway
        //no curses should stick around
        public void ClearStatusEffectsOnNewLevel()
        {
            for (int i = activeStatusEffects.Count - 1; i >= 0; i--)
            {
                // Removed without OnRemoved or view updates; each effect's config decides whether
                // it survives a new level.
                if (StatusEffectsConfig.GetConfigFor(activeStatusEffects[i].effectStateType).clearOnNewLevel)
                {
                    activeStatusEffects.RemoveAt(i);
                }
            }
        }

        //called from status effects
        public void RemoveStatusEffect(EffectStateType effectStateType)
        {
            var remove = false;
            // All entries of the type are removed, since duplicates of one type may exist.
            for (int i = activeStatusEffects.Count - 1; i >= 0; i--)
            {
                if (activeStatusEffects[i].effectStateType == effectStateType)
                {
                    var effect = activeStatusEffects[i];
                    activeStatusEffects.RemoveAt(i);
                    effect.OnRemoved(false);
                    remove = true;
                }
            }

            // When nothing matched, views and piece animations are left untouched.
            if (!remove) return;

            TrimStatusEffectsControllers();
            foreach (var (cid, controller) in statusEffectsControllers)
            {
                controller.RemoveStatusEffect(effectStateType);
            }

            UpdatePieceInformation();

            DebugActiveStatusEffects("Remove " + effectStateType.ToString());
        }

        public EffectStateType[] GetActiveStatusEffects()
        {
            var effectStates = new EffectStateType[activeStatusEffects.Count];

            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                effectStates[i] = activeStatusEffects[i].effectStateType;
            }

            return effectStates;
        }
        #endregion

        #region Status Info

        public string DebugHealthStat()
        {
            return stats.GetStatsDebug();
        }

        public bool HasEffectState(EffectStateType effectState)
        {
            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                if (activeStatusEffects[i].effectStateType == effectState)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasAnyEffectState(EffectStateType[] effectStates)
        {
            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                for (int j = 0; j < effectStates.Length; j++)
                {
                    if (activeStatusEffects[i].effectStateType == effectStates[j])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public int GetEffectStateDurationTurnsLeft(EffectStateType effectState)
        {
            for (int i = 0; i < activeStatusEffects.Count; i++)
            {
                if (activeStatusEffects[i].effectStateType == effectState)
                {
                    return activeStatusEffects[i].DurationTurnsLeft;
                }
            }
            // Zero means the effect is absent; callers cannot tell that apart from an effect with
            // zero turns left.
            return 0;
        }
        #endregion

        #region Abilities

        public void SetAbilityCountdown(DataKeys.AbilityKey ability, int countdown)
        {
            cooldowns.SetCooldown(ability, countdown);
        }

        public int GetCooldownForAbility(DataKeys.AbilityKey ability)
        {
            return cooldowns.GetCooldown(ability);
        }

        /// <summary>
        /// Used during AI evaluation
        /// </summary>
        /// <returns></returns>
        public bool HasCooldownsToSync()
        {
            return cooldowns.NeedsSync();
        }

        /// <summary>
        /// Used during AI evaluation
        /// </summary>
        /// <returns></returns>
        public AbilityCooldown.CooldownsToSync CooldownsToSync()
        {
            return cooldowns.GetCooldownsToSync();
        }

        #endregion

        #region Stats


        public void SetAutoBalanceModifiers(Stats.Type affectedType, float[] modifiers, int numPlayers)
        {
            stats.AddAutoBalanceModifiersToStat(affectedType, modifiers, numPlayers);
        }

        public void SetAutoBalanceModifiers(Stats.Type affectedType, float[] modifiers, int numPlayers, float multiplier)
        {
            // Scales a copy, so the caller's modifiers array is left unchanged. Example: modifiers
            // {1, 2} with multiplier 0.5 pass {0.5, 1}.
            var modifiersMultiplied = new float[modifiers.Length];
            for (int i = 0; i < modifiers.Length; i++)
            {
                modifiersMultiplied[i] = modifiers[i] * multiplier;
            }

            stats.AddAutoBalanceModifiersToStat(affectedType, modifiersMultiplied, numPlayers);
        }

        public void UpdateAutoBalance(Stats.Type type, int numPlayers)
        {
            stats.ModifyAutoBalance(type, numPlayers);
        }

        //should only be called on initialization. Will NOT initialize the stat if it already exists
        public void AddStat(Stats.Type type, float baseValue, float min, float max)
        {
            stats.AddNewStat(type, baseValue, min, max);
        }

        public bool TryGetStat(Stats.Type type, out int value, int defaultValue = -1)
        {
            if (!stats.TryGet(type, out float floatValue, -1f))
            {
                value = defaultValue;
                return false;
            }

            // Stats are stored as floats; this rounds to the nearest int for callers.
            value = MathUtils.RoundToInt(floatValue);
            return true;
        }

        public bool TryGetStatUnscaled(Stats.Type type, out float value, float defaultValue = -1f)
        {
            return stats.TryGetUnscaled(type, out value, defaultValue);
        }

        //returns a value for a stat that ensures it ignores modifiers, and the value is rounded. This should always be used when declaring maximum health, where we need to know to display maximum health
        public bool TryGetStatMaxUnscaled(Stats.Type type, out int value, int defaultValue = -1)
        {
            if (!stats.TryGetMaxUnscaled(type, out float floatValue, -1f))
            {
                value = defaultValue;
                return false;
            }

            value = MathUtils.RoundToInt(floatValue);
            return true;
        }

        public bool TryGetStatMax(Stats.Type type, out int value, int defaultValue = -1)
        {
            if (!stats.TryGetMax(type, out float floatValue, -1f))
            {
                value = defaultValue;
                return false;
            }

            value = MathUtils.RoundToInt(floatValue);
            return true;
        }

        /// <summary>
        /// The default is handed to the stat lookup as its fallback; a missing stat yields the
        /// default and false, otherwise the result is rounded into value.
        /// </summary>
        public bool TryGetStatMin(Stats.Type type, out int value, int defaultValue = -1)
        {
            if (!stats.TryGetMin(type, out float floatValue, defaultValue))
            {
                value = defaultValue;
                return false;
            }

            value = MathUtils.RoundToInt(floatValue);
            return true;
        }

        //will add modifiers to the value of the stat and clamp it.
        public bool TrySetStatScaled(Stats.Type type, float value)
        {
            return stats.TrySetStatScaled(type, value);
        }

        public bool TrySetStatBaseValue(Stats.Type type, float baseValue)
        {
            return stats.TrySetStatUnscaled(type, baseValue);
        }

        public bool TrySetStatMaxValue(Stats.Type type, float value)
        {
            return stats.TrySetStatMaxValue(type, value);
        }


        //Add a roots health value to the Root's bark stat. 
        public void AddToRootBark(int n)
        {
            stats.TryAddToStat(Stats.Type.BarkArmor, n, true);
        }

        //Returns the damage taken
        public float SubtractHealth(float amount)
        {
            // A downed piece takes no damage at all: no armor is consumed, no berserk check runs
            // and zero is returned.
            if (HasEffectState(EffectStateType.Downed))
            {
                return 0;
            }

            stats.TryGet(Stats.Type.Health, out float originalHealth, -1f);
            stats.TryGet(Stats.Type.Armor, out float armorAmount, -1f);
            stats.TryGet(Stats.Type.MagicArmor, out float magicArmorAmount, -1f);

            RG.Log(LOG_TAG, $"piece {ownerPieceId} with {originalHealth} health and {armorAmount} armor and {magicArmorAmount} magic armor is dealt {amount} damage");

            // Magic armor absorbs first. Example: 5 damage against 3 magic armor subtracts 5 from
            // the stat (clamped there) and carries 2 on to armor.
            if (magicArmorAmount > 0)
            {
                stats.TrySubtractFromStat(Stats.Type.MagicArmor, amount, true);
                amount -= magicArmorAmount;
            }

            // A hit smaller than the magic armor leaves a negative remainder, so it is floored at
            // zero before armor is touched.
            if (amount < 0) { amount = 0; }

            if (armorAmount > 0)
            {
                stats.TrySubtractFromStat(Stats.Type.Armor, amount, true);
                amount -= armorAmount;
            }

            // Same floor after armor, so health is never "healed" by a negative remainder.
            if (amount < 0) { amount = 0f; }

            //catch inside Stats LowerBound but because we check Health before InstaDeath rolls
            if (TryGetStat(Stats.Type.Health, out var health, 0) && health - amount <= 0)
            {
                // When the hit would take health to zero or below, one extra point is subtracted
                // so the stored value ends strictly below zero rather than resting on zero; the
                // caller still gets the unpadded amount back.
                stats.TrySubtractFromStat(Stats.Type.Health, amount + 1f, true);
            }
            else
            {
                stats.TrySubtractFromStat(Stats.Type.Health, amount, true);
            }

            CheckBerserk();

            if (StatusEffect.pieceAndTurnController.TryGetPiece(ownerPieceId, out var ownerPiece))
            {
                // The AI memory gets the post-armor damage truncated to an int, so 2.7 is recorded
                // as 2.
                ownerPiece.pieceAI?.memory.AddDamageReceivedDuringRound((int)amount);
            }

            // Returns damage after both armor layers, which can be less than the health actually
            // removed near zero because of the padding above.
            return amount;
        }

        //Ai charecters with the proper PieceConfig can transform to "Berserk" upon taking damage below a health threshold to gain extra damage
        void CheckBerserk()
        {
            if (!StatusEffect.pieceAndTurnController.TryGetPiece(ownerPieceId, out var ownerPiece))
            {
                return;
            }

            var health = ownerPiece.GetHealth();
            var config = ownerPiece.GetPieceConfig();

            // Pieces at zero health or with a threshold of zero or less never enter or leave
            // berserk here.
            if (health <= 0 || config.BerserkBelowHealth <= 0)
            {
                return;
            }

            // Health as a fraction of max health. Example: 3 of 12 gives 0.25, which triggers with
            // a threshold of 0.3.
            var healthP = (float)health / ownerPiece.GetMaxHealth(0);
            var berserk = ownerPiece.IsPlayer() ? EffectStateType.PlayerBerserk : EffectStateType.Berserk;

            // A threshold above 1 means berserk at any health above zero.
            if (healthP < config.BerserkBelowHealth || config.BerserkBelowHealth > 1)
            {
                ownerPiece.EnableEffectState(berserk);
            }
            //disable berserk, do not disable on bosses, player has "sequentialStackable: true" so error will appear if the player triggers this.
            else if (!ownerPiece.HasPieceType(DataKeys.PieceType.Boss))
            {
                ownerPiece.DisableEffectState(berserk);
            }
        }

        public void SetOverkilled()
        {
            stats.TryAddToStat(Stats.Type.Overkilled, 1, true);
        }

        public void DecreaseDownedTimer()
        {
            stats.TrySubtractFromStat(Stats.Type.DownedTimer, 1, false);
        }

        //returns the healed amount
        public int Heal(float amount)
        {
            stats.TryGet(Stats.Type.Health, out var originalHealth, -1f);

            RG.Log(LOG_TAG, "piece " + ownerPieceId + " with " + originalHealth + " health is healed for " + amount + " health");

            stats.TryAddToStat(Stats.Type.Health, amount, true);

            CheckBerserk();

            stats.TryGet(Stats.Type.Health, out var newHealth, -1f);

            // Rounds the healed difference to the nearest int. Example: 4.4 to 9.0 gives 4.6 +
            // 0.5, truncated to 5.
            return (int)(newHealth - originalHealth + 0.5f);
        }

        //returns the amount of AP added to the pool
        public int TryAddActionPoints(int amount)
        {
            stats.TryGet(Stats.Type.ActionPoints, out var originalAP, -1f);

            stats.TryAddToStat(Stats.Type.ActionPoints, amount, true);

            stats.TryGet(Stats.Type.ActionPoints, out var newAP, -1f);

            // The return is the AP actually added after clamping, which can be less than asked
            // when the pool is near its max.
            return Mathf.FloorToInt(newAP - originalAP);
        }

        public bool TrySubtractActionPoints(int amount)
        {
            stats.TryGet(Stats.Type.ActionPoints, out var originalAP, 0f);

            // A missing stat reads as 0, so any positive cost fails; a cost equal to the current
            // AP is allowed.
            if (originalAP < amount) { return false; }

            return stats.TrySubtractFromStat(Stats.Type.ActionPoints,  amount, true);
        }

        public bool TryAddTileEffectsAppliedCounter(int n)
        {
            return stats.TryAddToStat(Stats.Type.TileEffectsAppliedCounter, n, true);
        }

        public Stats.Stat[] GetStatsInNeedOfSync()
        {
            return stats.GetStatsInNeedOfSync();
        }

        #endregion

        //dont forget new seriablizable data structs
        public void SerializeTo(GameStateBinaryWriter binaryWriter)
        {
            binaryWriter.Serialize(stats);
            binaryWriter.Serialize(cooldowns);

            binaryWriter.Write(activeStatusEffects.Count);
            binaryWriter.Write(activeStatusEffects);

            binaryWriter.Write(ownerPieceId);

            //this is somewhat redundant because when the block is finally called SetOwner is called which rebuilds everything from pieceView but this is more verbose and doesnt assume
            binaryWriter.Write(statusEffectsControllers.Count);
            foreach (var (cid, _) in statusEffectsControllers)
            {
                var networkID = cid;
                binaryWriter.Write(networkID);
            }
        }

        public static EffectSink Deserialize(BinaryReader binaryReader)
        {
            var es = new EffectSink();

            es.stats = Stats.Deserialize(binaryReader);

            es.cooldowns = new AbilityCooldown();
            es.cooldowns.Deserialize(binaryReader);

            var numEffects = binaryReader.ReadInt32();
            es.activeStatusEffects.Clear();
            for (int i = 0; i < numEffects; i++)
            {
                // Effects are read with owner -1; SetOwner assigns the real owner once the piece
                // exists.
                var effect = StatusEffect.Deserialize(binaryReader, -1);
                es.activeStatusEffects.Add(effect);
            }

            //resolve ownerPiece from pieceAndTurnController
            es.ownerPieceId = binaryReader.ReadInt32();

            var numCons = binaryReader.ReadInt32();
            es.statusEffectsControllers.Clear();
            for (int i = 0; i < numCons; i++)
            {
                var id = binaryReader.ReadInt32();
                if (StatusEffect.pieceAndTurnController.TryGetPiece(id, out var p))
                {
                    es.statusEffectsControllers.Add((id, p.GetStatusEffectsController()));
                }
                else
                {
                    RG.Log($"Deserializing effectSink: networkId {id} not found, will be found and resolved later");
                    // An unresolved view is kept with a null controller so
                    // TrimStatusEffectsControllers can resolve it later by id, or drop it.
                    es.statusEffectsControllers.Add((id, null));
                }
            }

            return es;
        }

        public void ReconstructFrom(BinaryReader binaryReader)
        {
            stats = Stats.Deserialize(binaryReader);

            // Cooldowns are restored into the existing instance, while stats are replaced with a
            // new object.
            cooldowns.Deserialize(binaryReader);

            var numEffects = binaryReader.ReadInt32();
            activeStatusEffects.Clear();
            for (int i = 0; i < numEffects; i++)
            {
                // Unlike Deserialize, effects get this sink's current owner straight away, because
                // this instance already has one.
                var effect = StatusEffect.Deserialize(binaryReader, ownerPieceId);
                activeStatusEffects.Add(effect);
            }

            // The stored owner id must be read to keep the stream aligned, but this sink keeps its
            // current owner.
            var _ownerPiece = binaryReader.ReadInt32();

            var numCons = binaryReader.ReadInt32();
            statusEffectsControllers.Clear();
            for (int i = 0; i < numCons; i++)
            {
                var id = binaryReader.ReadInt32();
                //note: there is no fallback if pieces que deserialization late.
                if (StatusEffect.pieceAndTurnController.TryGetPiece(id, out var p))
                {
                    statusEffectsControllers.Add((id, p.GetStatusEffectsController()));
                }
                else
                {
                    RG.Log($"Deserializing effectSink: networkId {id} not found");
                    // Null entries go through the same re-resolve or drop step in
                    // TrimStatusEffectsControllers on the next view update.
                    statusEffectsControllers.Add((id, null));
                }
            }
        }

        public void SyncStat(Stats.Type type, float baseValue, float modifier)
        {
            stats.SyncStat(type, baseValue, modifier);
        }
    }
}
