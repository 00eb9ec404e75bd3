/*
 * Builds the Steam achievement module and hooks its Tick onto the RG tick listener; each call adds
 * another listener.
 */
using System.Collections.Generic;
using Prototyping;

namespace Boardgame.Achievements
{
	public static class AchievementModuleFactory
	{
		public static IAchievementModule CreateAchievementModule(
			IReadOnlyList<Achievement> achievements)
		{
			IAchievementModule achievementModule = new AchievementModuleSteam(achievements);
			
			RG.OnTickListener += () => achievementModule.Tick();
			return achievementModule;
		}
	}
}
