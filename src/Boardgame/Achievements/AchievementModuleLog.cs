/*
 * Achievement module with no platform behind it: unlocks and progress only go to the achievement
 * log, platform data is an empty list, and progress always reports success.
 */
using System.Collections.Generic;

namespace Boardgame.Achievements
{
	public class AchievementModuleLog : IAchievementModule
	{
		private const string LogCategory = nameof(AchievementModuleLog);
		
		public void Tick()
		{
		}

		public List<AchievementSyncState> GetPlatformAchievementData()
		{
			return new List<AchievementSyncState>();
		}

		public void UnlockAchievement(AchievementDefinition achievementDefinition)
		{
			AchievementLog.Log(LogCategory, $"Achievement Unlocked: {achievementDefinition} ");
		}

		public bool ProgressAchievement(AchievementDefinition achievementDefinition, int newProgressValue, int addedAmount)
		{
			AchievementLog.Log(LogCategory, $"Achievement progressed to {newProgressValue}: {achievementDefinition} ");
			return true;
		}
	}
}
