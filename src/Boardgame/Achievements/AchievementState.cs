/*
 * Holds per-achievement progress as string key/value pairs, plus a set of achievement ids
 * currently marked unobtainable. Every state key is stored as the achievement id's string form, a
 * plus sign and the caller's key, so one dictionary serves all achievements and ClearState can
 * drop one achievement's keys by prefix. Typed setters store text and typed getters parse it back,
 * falling back to the caller's default when the key is missing or unparsable. Both collections can
 * be copied out and replaced through a plain snapshot object, or written to and read from a binary
 * stream, where DeserializeFrom must read exactly the layout SerializeTo wrote.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Boardgame.SerializableEvents;

namespace Boardgame.Achievements
{
    public class AchievementState
    {
        private const string LogCategory = "AchievementState";

        /// <summary>
        /// Maps a composite key to a text value; ints and bools are kept as their ToString text, so
        /// a value written with SetStateInt(…, 42) reads back through GetState as "42".
        /// </summary>
        private Dictionary<string, string> achievementStates = new Dictionary<string, string>();
        /// <summary>
        /// Ids of achievements that are locked out; absence means obtainable, so after construction
        /// or Clear every achievement is obtainable.
        /// </summary>
        private HashSet<AchievementId> unobtainableAchievements = new HashSet<AchievementId>();

        /// <summary>
        /// Example: for an achievement whose id formats as 12 and the key "count", the result is
        /// "12+count". ClearState's prefix depends on this layout: the trailing plus keeps id 1
        /// from matching keys of id 12.
        /// </summary>
        private string GetAchievementStateKey(Achievement achievement, string key)
        {
            return string.Format("{0}+{1}", achievement.Definition.AchievementId, key);
        }

        /// <summary>
        /// Empties both collections in place, so every achievement becomes obtainable and every
        /// getter returns its default.
        /// </summary>
        public void Clear()
        {
            achievementStates.Clear();
            unobtainableAchievements.Clear();
        }

        /// <summary>
        /// Indexer assignment overwrites any earlier value for the same achievement and key, so
        /// repeated writes never throw.
        /// </summary>
        public void SetState(Achievement achievement, string key, string value)
        {
            achievementStates[GetAchievementStateKey(achievement, key)] = value;
        }

        public void SetStateInt(Achievement achievement, string key, int value)
        {
            SetState(achievement, key, value.ToString());
        }

        /// <summary>
        /// bool.ToString writes "True" or "False", and bool.TryParse in GetStateBool accepts both.
        /// </summary>
        public void SetStateBool(Achievement achievement, string key, bool value)
        {
            SetState(achievement, key, value.ToString());
        }
        
        /// <summary>
        /// This is a read, then a write: a missing or unparsable value counts as 0. Adding 3 to an
        /// absent key stores "3", and adding 2 afterwards stores "5".
        /// </summary>
        public void AddStateInt(Achievement achievement, string key, int value)
        {
            SetStateInt(achievement, key, GetStateInt(achievement, key, 0) + value);
        }

        /// <summary>
        /// Returns the stored text unparsed; a missing key yields defaultValue, which may be null.
        /// </summary>
        public string GetState(Achievement achievement, string key, string defaultValue)
        {
            var achievementStateKey = GetAchievementStateKey(achievement, key);
            if (achievementStates.TryGetValue(achievementStateKey, out var value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Falls back to defaultValue both when the key is absent and when its text does not parse
        /// as an int, for example text written by SetStateBool.
        /// </summary>
        public int GetStateInt(Achievement achievement, string key, int defaultValue)
        {
            var achievementStateKey = GetAchievementStateKey(achievement, key);
            if (achievementStates.TryGetValue(achievementStateKey, out var str)
                && int.TryParse(str, out var value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Uses the same fallback rule as GetStateInt: a missing key, or text that is not a bool
        /// spelling, returns defaultValue.
        /// </summary>
        public bool GetStateBool(Achievement achievement, string key, bool defaultValue)
        {
            var achievementStateKey = GetAchievementStateKey(achievement, key);
            if (achievementStates.TryGetValue(achievementStateKey, out var str)
                && bool.TryParse(str, out var value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Removing an absent key from a Dictionary does nothing, so unknown keys never cause a
        /// failure here.
        /// </summary>
        public void RemoveState(Achievement achievement, string key)
        {
            var keyToRemove = GetAchievementStateKey(achievement, key);
            achievementStates.Remove(keyToRemove);
        }

        /// <summary>
        /// Drops every key of one achievement but leaves the unobtainable set untouched, so a
        /// locked achievement stays locked after its progress is wiped.
        /// </summary>
        public void ClearState(Achievement achievement)
        {
            // Keys are gathered first and removed in a second pass, because removing from a
            // Dictionary while enumerating its Keys throws InvalidOperationException.
            List<string> keysToRemove = new List<string>();

            string prefix = string.Format("{0}+", achievement.Definition.AchievementId);
            foreach (var key in achievementStates.Keys)
            {
                if (key.StartsWith(prefix))
                {
                    keysToRemove.Add(key);
                }
            }

            foreach (var keyToRemove in keysToRemove)
            {
                achievementStates.Remove(keyToRemove);
            }
        }

        public bool IsObtainable(Achievement achievement)
        {
            return !unobtainableAchievements.Contains(achievement.Definition.AchievementId);
        }

        /// <summary>
        /// Passing true removes the id and false adds it. Both calls can be repeated safely,
        /// because a HashSet ignores duplicate adds and removes of missing items.
        /// </summary>
        public void SetObtainable(Achievement achievement, bool state)
        {
            if (state)
            {
                unobtainableAchievements.Remove(achievement.Definition.AchievementId);
                return;
            }

            unobtainableAchievements.Add(achievement.Definition.AchievementId);
        }

        /// <summary>
        /// Copies both collections into new arrays, so later changes to this object do not alter
        /// the returned snapshot; ids are stored by their int Value.
        /// </summary>
        public BackwardsCompatibleAchievementState GetBackwardsCompatibleState()
        {
            return new BackwardsCompatibleAchievementState
            {
                achievementStates = achievementStates
                    .Select(keyValue =>
                        new BackwardsCompatibleAchievementState.AchievmentState
                        {
                            key = keyValue.Key,
                            value = keyValue.Value
                        })
                    .ToArray(),
                unobtainableAchievements = unobtainableAchievements
                    .Select(id => id.Value)
                    .ToArray()
            };
        }

        /// <summary>
        /// Replaces both collections with new ones built from the snapshot. ToDictionary throws
        /// ArgumentException if two entries share a key, while ToHashSet silently drops repeated
        /// ids.
        /// </summary>
        public void ApplyBackwardsCompatibleState(BackwardsCompatibleAchievementState state)
        {
            achievementStates = state.achievementStates.ToDictionary(item => item.key, item => item.value);
            unobtainableAchievements = state.unobtainableAchievements
                .Select(id => new AchievementId(id))
                .ToHashSet();
        }

        /// <summary>
        /// Writes the key/value block before the unobtainable block; DeserializeFrom reads them in
        /// the same order, since nothing in the stream marks where one block ends.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter gameStateBinaryWriter)
        {
            SerializeAchievementStates(gameStateBinaryWriter);
            SerializeUnobtainableAchievements(gameStateBinaryWriter);
        }

        /// <summary>
        /// Layout: an int count, then for each entry its key string followed by its value string.
        /// For example, two entries give count 2 and then four strings.
        /// </summary>
        private void SerializeAchievementStates(GameStateBinaryWriter gameStateBinaryWriter)
        {
            gameStateBinaryWriter.Write(achievementStates.Keys.Count);
            AchievementLog.Log(LogCategory, $"Serialized: achievementStates.Keys.Count = {achievementStates.Keys.Count}");
            foreach (var achievementStateKey in achievementStates.Keys)
            {
                gameStateBinaryWriter.Write(achievementStateKey);
                AchievementLog.Log(LogCategory, $"Serialized: {nameof(achievementStateKey)} = {achievementStateKey}");
                gameStateBinaryWriter.Write(achievementStates[achievementStateKey]);
                AchievementLog.Log(LogCategory, $"Serialized: {nameof(achievementStates)}[{nameof(achievementStateKey)}] = {achievementStates[achievementStateKey]}");
            }
        }
        
        /// <summary>
        /// Layout: an int count followed by one int per id.
        /// </summary>
        private void SerializeUnobtainableAchievements(GameStateBinaryWriter gameStateBinaryWriter)
        {
            gameStateBinaryWriter.Write(unobtainableAchievements.Count);
            AchievementLog.Log(LogCategory, $"Serialized: unobtainableAchievements.Count = {unobtainableAchievements.Count}");
            foreach (var unobtainableAchievement in unobtainableAchievements)
            {
                gameStateBinaryWriter.Write(unobtainableAchievement.Value);
                AchievementLog.Log(LogCategory, $"Serialized: (int)unobtainableAchievement.id = {unobtainableAchievement} = {unobtainableAchievement}");
            }
        }
        
        public void DeserializeFrom(BinaryReader binaryReader)
        {
            DeserializeAchievementStates(binaryReader);
            DeserializeUnobtainableAchievements(binaryReader);
        }

        /// <summary>
        /// Clearing first lets the stream fully replace earlier entries; if the stream repeats a
        /// key, indexer assignment keeps the later value.
        /// </summary>
        private void DeserializeAchievementStates(BinaryReader binaryReader)
        {
            achievementStates.Clear();
            AchievementLog.Log(LogCategory, "Cleared obtainabilityScopeEventToAchievementMap");

            var numKeys = binaryReader.ReadInt32();
            AchievementLog.Log(LogCategory, $"Deserialized: {nameof(numKeys)} = {numKeys}");
            for (var i = 0; i < numKeys; i++)
            {
                var achievementStateKey = binaryReader.ReadString();
                AchievementLog.Log(LogCategory, $"Deserialized: {nameof(achievementStateKey)} = {achievementStateKey}");
                var achievementStateValue = binaryReader.ReadString();
                AchievementLog.Log(LogCategory, $"Deserialized: {nameof(achievementStateValue)} = {achievementStateValue}");
                achievementStates[achievementStateKey] = achievementStateValue;
            }
        }
        
        /// <summary>
        /// Reads ids as raw ints; any duplicates collapse into one entry in the HashSet.
        /// </summary>
        private void DeserializeUnobtainableAchievements(BinaryReader binaryReader)
        {
            unobtainableAchievements.Clear();
            AchievementLog.Log(LogCategory, "Cleared unobtainableAchievements");

            var numAchievements = binaryReader.ReadInt32();
            AchievementLog.Log(LogCategory, $"Deserialized: {nameof(numAchievements)} = {numAchievements}");
            for (var i = 0; i < numAchievements; i++)
            {
                var achievement = new AchievementId(binaryReader.ReadInt32());
                unobtainableAchievements.Add(achievement);
                AchievementLog.Log(LogCategory, $"Deserialized: {nameof(achievement)}.id = {achievement}");
            }
        }
    }
}
