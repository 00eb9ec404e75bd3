/*
 * Holds a piece's numeric stats keyed by Stats.Type, each stored as an unscaled base value with a
 * min and a max plus a multiplier chosen by player count. Reads through Value, Min and Max return
 * the multiplied figures. The Scaled writers divide by the multiplier first, so callers work in
 * displayed units while the base stays in config units. Every write sets needSync, and
 * GetStatsInNeedOfSync collects and clears those flags. The whole set round-trips through a binary
 * writer and reader whose field order must match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Prototyping;
using UnityEngine;

namespace Boardgame.BoardEntities
{
    public class Stats : IGameStateSerializable
    {
        /// <summary>
        /// A single stat; all clamping acts on the unscaled base values, and modifier is applied
        /// only on reads or when converting scaled input.
        /// </summary>
        [Serializable]
        public class Stat : IGameStateSerializable
        {
            public Type Type { get; private set; }

            private float baseValue = 0;
            public float Value
            {
                // Returns baseValue * modifier unrounded, but a base that rounds above 0 never
                // reads as zero: base 1 with modifier 0.4 rounds to 0, so 1 is returned; base 10
                // with modifier 0.8 returns 8.
                get
                {
                    int autoBalancedValueInt = MathUtils.RoundToInt(baseValue * modifier);

                    if (MathUtils.RoundToInt(baseValue) > 0 && autoBalancedValueInt == 0)
                    {
                        return 1;
                    }
                    return baseValue * modifier;
                }
                private set
                {
                    baseValue = value;
                }
            }


            public float BaseValue => baseValue;
            public float CurrentModifier => modifier;

            private float baseMinValue;
            public float Min
            {
                get
                {
                    // Scaled with no rounding and no floor of 1, unlike Value and Max.
                    return baseMinValue * modifier;
                }
                private set
                {
                    baseMinValue = value;
                }
            }

            private float baseMaxValue = 0;
            public float Max
            {
                // Unlike Value, the scaled max is rounded to a whole number, with the same floor
                // of 1 for a positive base max.
                get
                {
                    int autoBalancedValueInt = MathUtils.RoundToInt(baseMaxValue * modifier);

                    if (MathUtils.RoundToInt(baseMaxValue) > 0 && autoBalancedValueInt == 0)
                    {
                        return 1;
                    }
                    return autoBalancedValueInt;
                }
                private set
                {
                    baseMaxValue = value;
                }
            }
            public float MaxUnscaled => baseMaxValue;

            /// <summary>
            /// Multipliers indexed by player count minus one; while this is empty,
            /// ModifyAutoBalance leaves modifier unchanged and the Scaled writers skip the
            /// conversion.
            /// </summary>
            private float[] autoBalanceModifiers = new float[0];
            private float modifier = 1;
            /// <summary>
            /// Set by every add, set and max write; cleared by SyncStat and by
            /// Stats.GetStatsInNeedOfSync.
            /// </summary>
            public bool needSync = false;


            /// <summary>
            /// Parameterless form used by Deserialize, which fills the fields directly.
            /// </summary>
            public Stat() { }

            public Stat(Type type, float baseValue, float min, float max)
            {
                Type = type;
                // Assigned through the private setters, so none of these values are clamped or
                // scaled.
                Value = baseValue;
                Min = min;
                Max = max;
            }

            public void SetAutoBalanceModifiers(float[] valueModifiers, int numberOfPlayers)
            {
                autoBalanceModifiers = valueModifiers;
                ModifyAutoBalance(numberOfPlayers);
            }

            /// <summary>
            /// Picks modifier for the given player count: with {0.5, 0.75, 1}, two players gives
            /// 0.75; zero, a negative count, or more players than entries falls back to 1 and logs.
            /// </summary>
            public void ModifyAutoBalance(int numberOfPlayers)
            {
                if (autoBalanceModifiers.Length == 0)
                {
                    return;
                }

                if (numberOfPlayers <= 0 || numberOfPlayers > autoBalanceModifiers.Length)
                {
                    modifier = 1;
                    Debug("Invalid numPlayers " + numberOfPlayers);
                }
                else
                {
                    modifier = autoBalanceModifiers[numberOfPlayers - 1];

                    Debug("ModifyAutoBalance numPlayers " + numberOfPlayers);
                }
            }


            /// <summary>
            /// Logs under the AutoBalance category; reading Value here applies the floor-of-1 rule,
            /// so the log shows the same number callers see.
            /// </summary>
            public void Debug(string label)
            {
                RG.Log("AutoBalance", $"{Type}, {label} : baseValue: {baseValue}, modifier: {modifier}, Value: {Value}");
            }

            public string GetDebug()
            {
                return $"{Type}, modifier: {modifier}, baseValue: {baseValue}, Value: {Value}, baseMaxValue: {baseMaxValue}, Max: {Max}";
            }

            public void AddScaled(float amount)
            {
                // Converts a displayed amount into base units: with modifier 0.5, AddScaled(2)
                // adds 4 to the base, which reads back as +2. The modifier > 0 check avoids
                // dividing by zero.
                if (autoBalanceModifiers.Length != 0 && modifier > 0)
                {
                    amount = amount * (1/modifier);
                }
                AddUnscaled(amount);
                Debug("AddScaled " + amount);
            }

            public void AddUnscaled(float amount)
            {
                // Clamped to the unscaled min and max, not the scaled ones.
                baseValue = Mathf.Clamp(baseValue + amount, baseMinValue, baseMaxValue);
                needSync = true;
                Debug("AddUnscaled " + amount);
            }

            public void SetScaledValue(float value)
            {
                // Same conversion as AddScaled, but the result replaces the base value instead of
                // adding to it.
                if (autoBalanceModifiers.Length != 0 && modifier > 0)
                {
                    value = value * (1/modifier);
                    SetUnscaledValue(value);
                    return;
                }
                else
                {
                    SetUnscaledValue(value);
                }

                
                Debug("SetScaledValue" + value);
            }

            public void SetUnscaledValue(float value)
            {
                baseValue = Mathf.Clamp(value, baseMinValue, baseMaxValue);
                needSync = true;
                Debug("SetUnscaledValue" + value);
            }

            public void SetMaxValue(float value)
            {
                // The current base value is not re-clamped against the new max.
                baseMaxValue = value;
                needSync = true;
            }

            /// <summary>
            /// Overwrites the base value and modifier as given, without clamping, and clears
            /// needSync.
            /// </summary>
            public void SyncStat(float baseValue, float modifier)
            {
                this.baseValue = baseValue;
                this.modifier = modifier;

                needSync = false;
            }

            public override string ToString()
            {
                return $"Stats.Stat [{Type.ToString()}], minmax: {baseMinValue}/{baseMaxValue}, baseVal: {baseValue}, mod: {modifier}";
            }

            /// <summary>
            /// Writes type, base, min, max and modifier, then the multiplier array as a length
            /// followed by its entries; Deserialize reads in the same order, so the two must change
            /// together.
            /// </summary>
            public void SerializeTo(GameStateBinaryWriter binaryWriter)
            {
                binaryWriter.DebugDescribe(Type.ToString());
                binaryWriter.Write((int)Type);
                binaryWriter.Write(baseValue);
                binaryWriter.Write(baseMinValue);
                binaryWriter.Write(baseMaxValue);
                binaryWriter.Write(modifier);

                int arrLength = autoBalanceModifiers.Length;
                binaryWriter.DebugDescribe("autobalance arr");
                binaryWriter.Write(arrLength);
                for (int i = 0; i < arrLength; i++)
                {
                    binaryWriter.Write(autoBalanceModifiers[i]);
                }
            }

            /// <summary>
            /// Bypasses the constructor and setters, so restored values are taken as stored, with
            /// no clamping.
            /// </summary>
            public static Stat Deserialize(BinaryReader binaryReader)
            {
                var stat = new Stat();
                stat.Type = (Type)binaryReader.ReadInt32();
                stat.baseValue = binaryReader.ReadSingle();
                stat.baseMinValue = binaryReader.ReadSingle();
                stat.baseMaxValue = binaryReader.ReadSingle();
                stat.modifier = binaryReader.ReadSingle();

                int arrLength = binaryReader.ReadInt32();
                stat.autoBalanceModifiers = new float[arrLength];
                for (int i = 0; i < arrLength; i++)
                {
                    stat.autoBalanceModifiers[i] = binaryReader.ReadSingle();
                }

                return stat;
            }
        }


        //NOTE: It is important the types are not reordered, as their ints are used in saved data
        public enum Type
        {
            Undefined = 0,
            ActionPoints = 1,
            Health = 2,
            AttackDamage = 3,
            CritChance = 4,
            CritDamage = 5,
            Duration = 6,
            VisionRange = 7,
            MoveRange = 8,
            CardPowder = 9,
            Strength = 10,
            Defence = 11,
            HealthPotion = 12,
            Speed = 13,
            Armor = 14,

            TemporaryArmor = 15,
            DownedTimer = 16,
            DownedCounter = 17,
            MagicArmor = 18,
            BarkArmor = 19,
            DamageResist = 20,
            MagicBonus = 21,
            Overkilled = 22,
            InnateCounterDamage = 23,
            InnateCounterDirections = 24,
            OverrideOverkillAnimation = 25,
            InnateCounterDamageExtraDamage = 26,
            BonusCorruptionDamage = 27,
            AbilityDamageModifierPercent = 28,
            MinionLevel = 29,
            CorruptionAP = 30,
            TileEffectsAppliedCounter = 31,
            MinionExperiencePoints = 32
        }


        /// <summary>
        /// One Stat per type; AddNewStat fails on a duplicate type, since Dictionary.Add throws for
        /// an existing key.
        /// </summary>
        private Dictionary<Type, Stat> stats = new Dictionary<Type, Stat>();

        public void AddNewStat(Type stat, float baseValue, float min, float max)
        {
            stats.Add(stat, new Stat(stat, baseValue, min, max));
        }

        /// <summary>
        /// Types not yet added are ignored without a warning, here and in ModifyAutoBalance and
        /// SyncStat.
        /// </summary>
        public void AddAutoBalanceModifiersToStat(Type stat, float[] modifiers, int numberOfPlayers)
        {
            if (stats.ContainsKey(stat))
            {
                stats[stat].SetAutoBalanceModifiers(modifiers, numberOfPlayers);
            }
        }

        public void ModifyAutoBalance(Type stat, int numberOfPlayers)
        {
            if (stats.ContainsKey(stat))
            {
                stats[stat].ModifyAutoBalance(numberOfPlayers);
            }
        }

        public string GetStatsDebug()
        {
            // Reads Health through the indexer, so it throws KeyNotFoundException when no Health
            // stat was added.
            return stats[Type.Health].GetDebug();
        }

        /// <summary>
        /// Returns false and logs a warning when the stat is missing; the value is given in scaled
        /// units.
        /// </summary>
        public bool TrySetStatScaled(Type stat, float value)
        {
            if (stats.ContainsKey(stat))
            {
                stats[stat].SetScaledValue(value);
                return true;
            }

            RG.LogWarn($"Failed to set stat {stat.ToString()} to {value} as it doesn't exist");
            return false;
        }


        public bool TrySetStatUnscaled(Type stat, float value)
        {
            if (stats.ContainsKey(stat))
            {
                stats[stat].SetUnscaledValue(value);
                return true;
            }

            RG.LogWarn($"Failed to set stat {stat.ToString()} to {value} as it doesn't exist");
            return false;
        }

        public bool TrySetStatMaxValue(Type stat, float value)
        {
            if (stats.ContainsKey(stat))
            {
                stats[stat].SetMaxValue(value);
                return true;
            }

            RG.LogWarn($"Failed to set stat {stat.ToString()} Max to {value} as it doesn't exist");
            return false;
        }

        public void SyncStat(Type stat, float baseValue, float modifier)
        {
            if (stats.ContainsKey(stat))
            {
                stats[stat].SyncStat(baseValue, modifier);
            }
        }

        /// <summary>
        /// Returns the scaled Value; for a missing stat, value is set to defaultValue (-1 unless
        /// given) and false is returned.
        /// </summary>
        public bool TryGet(Type stat, out float value, float defaultValue = -1)
        {
            if (stats.TryGetValue(stat, out var foundStat))
            {
                value = foundStat.Value;
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Returns the raw base value, without the modifier or the floor of 1.
        /// </summary>
        public bool TryGetUnscaled(Type stat, out float value, float defaultValue = -1)
        {
            if (stats.TryGetValue(stat, out var foundStat))
            {
                value = foundStat.BaseValue;
                return true;
            }
            value = defaultValue;
            return false;
        }


        public bool TryGetMax(Type stat, out float value, float defaultValue = -1)
        {
            if (stats.TryGetValue(stat, out var foundStat))
            {
                value = foundStat.Max;
                return true;
            }
            value = defaultValue;
            return false;
        }

        public bool TryGetMaxUnscaled(Type stat, out float value, float defaultValue = -1)
        {
            if (stats.TryGetValue(stat, out var foundStat))
            {
                value = foundStat.MaxUnscaled;
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Defaults to 0 rather than the -1 used by the other getters.
        /// </summary>
        public bool TryGetMin(Type stat, out float value, float defaultValue = 0)
        {
            if (stats.TryGetValue(stat, out var foundStat))
            {
                value = foundStat.Min;
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Missing stats return false without logging, unlike the TrySet methods.
        /// </summary>
        public bool TryAddToStat(Type stat, float amount, bool scaled = true)
        {
            if (stats.ContainsKey(stat))
            {
                if (scaled)
                {
                    stats[stat].AddScaled(amount);
                }
                else
                {
                    stats[stat].AddUnscaled(amount);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Negates the amount, so the same scaling and clamping as TryAddToStat apply.
        /// </summary>
        public bool TrySubtractFromStat(Type stat, float amount, bool scaled = true)
        {
            return TryAddToStat(stat, -amount, scaled);
        }


        /// <summary>
        /// Returns null, not an empty array, when no stat is flagged. Flags are cleared as stats
        /// are collected, so each change is reported once until the next write.
        /// </summary>
        public Stat[] GetStatsInNeedOfSync()
        {
            List<Stat> syncStats = null;

            foreach (var stat in stats)
            {
                if (stat.Value.needSync)
                {
                    if (syncStats == null)
                    {
                        syncStats = new List<Stat>();
                    }

                    syncStats.Add(stat.Value);
                    stats[stat.Key].needSync = false;
                }
            }

            return syncStats?.ToArray();
        }


        /// <summary>
        /// Writes the count, then each key followed by its Stat; Deserialize reads the key before
        /// calling Stat.Deserialize, so the two layouts must stay paired.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter binaryWriter)
        {
            binaryWriter.Write(stats.Count);
            foreach (var stat in stats)
            {
                binaryWriter.Write((int)stat.Key);
                binaryWriter.Serialize(stat.Value);
            }
        }

        public static Stats Deserialize(BinaryReader binaryReader)
        {
            int numberOfStats = binaryReader.ReadInt32();
            var stats = new Stats();

            for (int i = 0; i < numberOfStats; i++)
            {
                Type stat = (Type)binaryReader.ReadInt32();
                // Uses the indexer, so a repeated key in the data overwrites the earlier entry
                // instead of throwing.
                stats.stats[stat] = Stat.Deserialize(binaryReader);
            }

            return stats;
        }
    }
}
