/*
 * Fixed data of one achievement: its id, platform identifiers, type and target. Instances come
 * only from the two factories, so a basic achievement always has an empty Steam stat id and target
 * 0, while a progress achievement carries a stat id and a target.
 */
using System;
using Boardgame.Networking;
using UnityEngine;
using Object = System.Object;

namespace Boardgame.Achievements
{
	public class AchievementDefinition
	{
		public readonly AchievementId AchievementId;
		public readonly string GenericId;
		public readonly int TrophyId;
		public readonly string SteamStatId;
		public readonly AchievementType Type;
		/// <summary>
		/// Upper bound that Achievement.AddProgress caps progress at.
		/// </summary>
		public readonly int TargetProgress;
		
		private AchievementDefinition(
			AchievementId achievementId,
			string genericId,
			int trophyId,
			string steamStatId,
			AchievementType type,
			int targetProgress)
		{
			this.AchievementId = achievementId;
			GenericId = genericId;
			TrophyId = trophyId;
			SteamStatId = steamStatId;
			Type = type;
			TargetProgress = targetProgress;
		}

		public static AchievementDefinition CreateBasic(AchievementId achievementId, string genericId, int trophyId)
		{
			return new AchievementDefinition(achievementId, genericId, trophyId, "", AchievementType.Basic, 0);
		}

		public static AchievementDefinition CreateProgress(AchievementId achievementId, string genericId, int trophyId, string steamStatId, int targetProgress)
		{
			return new AchievementDefinition(achievementId, genericId, trophyId, steamStatId, AchievementType.Progress, targetProgress);
		}

		public override string ToString()
		{
			// Leaves out the Steam stat id and the target progress.
			return $"AchievementDefinition ({AchievementId} / {GenericId} / {TrophyId} / {Type})";
		}
	}
}
