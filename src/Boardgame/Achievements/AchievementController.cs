/*
 * Keeps the achievements keyed by id and applies unlocks and progress to both the local
 * Achievement objects and the platform module. Each request is first checked against the
 * achievement's type, and a mismatch is logged and ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.Achievements
{
	public class AchievementController
	{
		private const string LogCategory = nameof(AchievementController);
		
		private readonly IAchievementModule achievementModule;
		private readonly Dictionary<AchievementId, Achievement> achievements;
		private readonly Networking.IAccountIDProvider accountIDProvider;
		private readonly GameContext gameContext;

		private bool initializeSuccess = false;
		
		public AchievementController(IAchievementModule achievementModule, Networking.IAccountIDProvider accountIDProvider, GameContext gameContext, List<Achievement> achievementList)
		{
			this.achievementModule = achievementModule;
			this.accountIDProvider = accountIDProvider;
			this.gameContext = gameContext;
			
			// Two achievements with the same id make ToDictionary throw, so ids must be unique.
			achievements = achievementList.ToDictionary(achievement => achievement.Definition.AchievementId);
		}

		public Dictionary<AchievementId, Achievement> GetAllAchievements()
		{
			// Returns the live dictionary rather than a copy, so changes made by callers affect
			// the controller.
			return achievements;
		}

		public void UnlockAchievement(Achievement achievement)
		{
			if (achievement.Definition.Type != AchievementType.Basic)
			{
				AchievementLog.LogError(LogCategory, $"Trying to unlock a non-basic achievement: {achievement.Definition}");
				return;
			}
			
			AchievementLog.Log(LogCategory, $"Unlocking achievement {achievement.Definition}. Old achieved state: {achievement.achieved}");
			
			// Local state is set before the platform call and tracking, so it is already updated
			// if either of those throws.
			achievement.SetAchieved(true);
			achievementModule.UnlockAchievement(achievement.Definition);
			
			MotherTracker.TrackAchievementUnlocked(achievement.Definition);
		}

		public void ProgressAchievement(Achievement achievement, int amount)
		{
			if (achievement.Definition.Type != AchievementType.Progress)
			{
				AchievementLog.LogError(LogCategory, $"Trying to progress a non-progress achievement: {achievement.Definition}");
				return;
			}
			
			// The module receives the capped total and the raw amount: with a target of 10,
			// progress 8 and amount 5, it gets 10 and 5.
			achievement.AddProgress(amount);
			achievementModule.ProgressAchievement(achievement.Definition, achievement.currentProgress, amount);
			
			AchievementLog.Log(LogCategory, $"Achievement progress for {achievement.Definition}. Progress added: {amount}. Progress: {achievement.currentProgress} / {achievement.Definition.TargetProgress}");
		}

		public void LogProgress()
		{
			foreach (var achievement in achievements.Values)
			{
				AchievementLog.Log(LogCategory, $"{achievement.Definition}: Progress: {achievement.currentProgress} / {achievement.Definition.TargetProgress} - Achieved: {achievement.achieved}");
			}
		}

		public Achievement GetAchievementFromId(AchievementId achievementId)
		{
			// An unknown id leaves achievement null, and null is returned.
			achievements.TryGetValue(achievementId, out var achievement);

			return achievement;
		}
	}
}
