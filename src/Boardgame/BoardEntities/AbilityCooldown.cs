/*
 * Tracks a cooldown counter per ability in two parallel lists, where the same index in keys and
 * values pairs an ability with its remaining count. SetCooldown is the single write path: it
 * clamps the value, adds abilities it has not seen, and records each real change in a pending list
 * that GetCooldownsToSync drains. Tick lowers every counter through SetCooldown, so decrements
 * also queue syncs. SerializeTo and Deserialize write and rebuild the full key/value lists but
 * leave the pending list untouched.
 */
namespace Boardgame.BoardEntities
{
    using DataKeys;
    using System.Collections.Generic;
    using System.IO;

    public class AbilityCooldown : IGameStateSerializable
    {
        private bool Contains(AbilityKey ability)
        {
            return keys.Contains(ability);
        }

        private void Add(AbilityKey abilityKey)
        {
            keys.Add(abilityKey);
            values.Add(-1);
        }

        /// <summary>
        /// Precondition, as for Get: the key must already be present, or IndexOf returns -1 and the
        /// list indexer throws.
        /// </summary>
        private void Set(AbilityKey abilityKey, int value)
        {
            var index = keys.IndexOf(abilityKey);
            values[index] = value;
        }

        private int Get(AbilityKey abilityKey)
        {
            var index = keys.IndexOf(abilityKey);
            return values[index];
        }

		public void SetCooldown(AbilityKey abilityKey, int cooldown)
		{
			// -1 is the resting floor. A Tick on an idle ability gives -2, which clamps back to
			// -1, matches the stored value, and queues no sync.
			if (cooldown < -1)
			{
				cooldown = -1;
			}

			if (!Contains(abilityKey))
			{
				// An unknown ability with no cooldown is not stored, so the lists only grow for
				// abilities that once cooled down. Entries are never removed.
				if(cooldown == -1)
				{
					return;
				}
				Add(abilityKey);
			}
			if (Get(abilityKey) != cooldown)
			{
				Set(abilityKey, cooldown);
				AddToSyncList(abilityKey);
			}
		}

        public int GetCooldown(AbilityKey ability)
        {
            if(Contains(ability))
            {
                return Get(ability);
            }
            // Unknown abilities report -999, which is distinct from the -1 of a stored idle
            // ability.
            return INVALID_COOLDOWN;
        }

        public void Tick()
        {
            // SetCooldown on an existing key never adds entries, so Count stays fixed during the
            // loop. For example, 2 ticks down to 1, then 0, then -1, and stays there.
            for (int i = 0; i < keys.Count; ++i)
            {
                SetCooldown(keys[i], values[i]-1);
            }
        }

        public void SerializeTo(GameStateBinaryWriter writer)
        {
            int length = keys.Count;
            writer.Write(length);
            for (int i = 0; i < length; i++)
            {
                writer.DebugDescribe(keys[i].ToString());
                writer.Write((int)keys[i]);
                writer.Write(values[i]);
            }
        }
        public void Deserialize(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            keys.Clear();
            values.Clear();
            for (int i = 0; i < length; ++i)
            {
                keys.Add((AbilityKey)reader.ReadInt32());
                values.Add(reader.ReadInt32());
            }
        }

        public bool NeedsSync()
        {
            return needsSync.Count > 0;
        }

        public struct CooldownsToSync
        {
            public int length;
            public AbilityKey[] keys;
            public int[] values;
        }

        public CooldownsToSync GetCooldownsToSync()
        {
            int length = needsSync.Count;
            CooldownsToSync cooldowns = new CooldownsToSync();
            cooldowns.length = length;
            cooldowns.keys = needsSync.ToArray();
            cooldowns.values = new int[length];
            for(int i = 0; i < length; i++)
            {
                cooldowns.values[i] = Get(needsSync[i]);
            }
            // Clearing means each change is reported once. The values sent are the current ones,
            // not the ones at the moment of change.
            needsSync.Clear();
            return cooldowns;
        }

        private void AddToSyncList(AbilityKey abilityKey)
        {
            if(!needsSync.Contains(abilityKey))
            {
                needsSync.Add(abilityKey);
            }
        }

        private List<AbilityKey> keys = new List<AbilityKey>();
        private List<int> values = new List<int>();
        private List<AbilityKey> needsSync = new List<AbilityKey>();
        private const int INVALID_COOLDOWN = -999;
    }
}
