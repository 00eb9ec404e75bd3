/*
 * Writes achievement log lines only when the AchievementLogging config flag is on, which is off by
 * default; errors are silenced too while it is off, and an exception is logged as a second line.
 */
using System;
using Prototyping;

namespace Boardgame.Achievements
{
	internal static class AchievementLog
	{
		public static void Log(string logCategory, string message)
		{
			if (AlmeTo.Config.Bool("AchievementLogging", false))
			{
				RG.Log(logCategory, message);
			}
		}

		public static void LogError(string logCategory, string message, Exception exception = null)
		{
			if (AlmeTo.Config.Bool("AchievementLogging", false))
			{
				RG.LogError(logCategory, message);
				if (exception != null)
				{
					RG.LogError(logCategory, $"{exception}");
				}
			}
		}
	}
}
