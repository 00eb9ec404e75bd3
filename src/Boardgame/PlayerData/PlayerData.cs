/*
 * Serializable player profile data: chosen cosmetics, playtime counters, dread level unlock and
 * completion ids, tutorial chapters, and account and backend identifiers. The abstract base
 * SynchronizedPlayerData holds the fields that are synchronized under string ids built from a
 * shared "PlayerData." prefix, along with their cloud-only defaults and range check.
 * FormerlySerializedAs attributes let Unity load data saved under the older field names into
 * accountID and playerBackendId.
 */
using System;
using UnityEngine;
using Boardgame;
using DataKeys;

namespace Boardgame.PlayerData
{
    /// <summary>
    /// Every field except enemy has a set default; enemy takes its enum's zero value.
    /// </summary>
    [Serializable]
    public class UnlockHistoryEntry
    {
        public BoardPieceId enemy;
        public AbilityKey card = AbilityKey.Invalid;
        public string level = string.Empty;
    }
    
    [Serializable]
    public class PlayerData : SynchronizedPlayerData
    {
        // Current Cosmetic Items
        public DataKeys.GuardianCosmetic guardianCosmetic;
        public DataKeys.HunterCosmetic hunterCosmetic;
        public DataKeys.AssassinCosmetic assasinCosmetic;
        public DataKeys.SorcererCosmetic sorcererCosmetic;
        public DataKeys.BardCosmetic bardCosmetic;
        public DataKeys.WarlockCosmetic warlockCosmetic;
        public DataKeys.DrawLineCosmetic drawLineCosmetic;
        public DataKeys.GloveCosmetic gloveCosmetic;
        public DataKeys.BaseplateCosmetic baseplateCosmetic;
        public DataKeys.MaskCosmetic maskCosmetic;
        public DataKeys.Dice12Cosmetic dice12Cosmetic;
        
        // Total Time Played - SynchronizedPlayerData.totalPlaytimeMinutes

        public int playtimeMinutesSinceLastLevel;

        public int playtimeMinutesSinceLastDreadUnlock;

        /// <summary>
        /// These arrays start empty rather than null.
        /// </summary>
        public int[] unlockedDreadLevels = new int[0];

        public int[] completedDreadIds = new int[0];
        
        // Progress to date: (from TopLevelState)
        public int[] completedPVPTutorialChapters = new int[0];
        
        //previously profileID

        [UnityEngine.Serialization.FormerlySerializedAsAttribute("profileID")]
        public string accountID;
        public string accountName;
        
        // previously playfabID
        [UnityEngine.Serialization.FormerlySerializedAsAttribute("playerPlayFabId")]
        public string playerBackendId = string.Empty;

        /// <summary>
        /// MemberwiseClone is a shallow copy, so the clone shares its arrays with the original;
        /// changing an element of unlockedDreadLevels in one changes it in the other.
        /// </summary>
        public PlayerData Clone()
        {
            return (PlayerData) this.MemberwiseClone();
        }
        
        public string playerNickName;
        public MotherbrainPlatform playerPlatform;
    }

    public abstract class SynchronizedPlayerData
    {
        /// <summary>
        /// nameof yields only the simple name, so experienceId is "PlayerData.experience".
        /// </summary>
        public const string prefix = nameof(PlayerData) + "."; // All synchronized data prefixed with this string
        
        public const string experienceId = prefix + nameof(experience);
        public const string totalPlaytimeMinutesId = prefix + nameof(totalPlaytimeMinutes);
        public const string cloudUserNameId = prefix + nameof(cloudUserName);

        /// <summary>
        /// Lists the ids of the three synchronized fields declared below.
        /// </summary>
        public static readonly string[] requiredIds = {
            experienceId,
            totalPlaytimeMinutesId,
            cloudUserNameId,
        };

        public int experience = 0; // XP -- PlayerData.experience
        public int totalPlaytimeMinutes; // PlayerData.totalPlaytimeMinutes

        public int DataIntegrity;
        
        public string cloudUserName = string.Empty;
        
        /// <summary>
        /// Both fields are set to -1, which is outside the range Validate enforces; calling
        /// Validate afterwards turns experience into 0.
        /// </summary>
        public void LoadUnsynchronizedDefaults()
        {
            experience = -1; // override as cloud-only data
            totalPlaytimeMinutes = -1; // override as cloud-only data
        }
        
        public void Validate()
        {
            // Only experience is clamped; for example, 140000 becomes 135000 and -1 becomes 0.
            // totalPlaytimeMinutes is not checked.
            experience = Mathf.Clamp(experience, 0, 135000);
        }
    }
}
