/*
 * Connects achievements to Steam user stats. On construction it registers a callback and requests
 * the current stats; when they arrive, each progress achievement takes its local progress from its
 * Steam stat. Unlocks set the Steam achievement, and progress writes the new total to the stat,
 * storing stats each time.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

namespace Boardgame.Achievements
{
	public class AchievementModuleSteam : IAchievementModule
	{
		private readonly IReadOnlyList<Achievement> achievements;

		public AchievementModuleSteam(
			IReadOnlyList<Achievement> achievements
		)
		{
			this.achievements = achievements;
			
			Callback<UserStatsReceived_t>.Create(OnUserStatsRecevied);
			
			SteamUserStats.RequestCurrentStats();
		}

		private void OnUserStatsRecevied(UserStatsReceived_t message)
		{
			foreach (Achievement achievement in achievements)
			{
				if (achievement.Definition.Type == AchievementType.Progress)
				{
					if (SteamUserStats.GetStat(achievement.Definition.SteamStatId, out int steamProgress))
					{
						achievement.SetProgress(steamProgress);
					}
				}
			}
		}

		public void Tick()
		{
		}

		public List<AchievementSyncState> GetPlatformAchievementData()
		{
			return new List<AchievementSyncState>();
		}

		public void UnlockAchievement(AchievementDefinition achievementDefinition)
		{
			// Skips setting and storing when Steam already reports the achievement as unlocked.
			SteamUserStats.GetAchievement(achievementDefinition.GenericId, out bool alreadyUnlocked);
			if (!alreadyUnlocked)
			{
				SteamUserStats.SetAchievement(achievementDefinition.GenericId);
				SteamUserStats.StoreStats();
			}
		}

		public bool ProgressAchievement(AchievementDefinition achievementDefinition, int newProgressValue, int addedAmount)
		{
			// Sends the absolute new total, not addedAmount.
			SteamUserStats.SetStat(achievementDefinition.SteamStatId, newProgressValue);
			SteamUserStats.StoreStats();
			return true;
		}
	}
}
