/*
 * Serializable holder for achievement state as string key/value pairs plus an int list of
 * unobtainable achievements; both arrays start empty, not null.
 */
using System;
using Boardgame.Achievements;

namespace Boardgame.Achievements
{
	[Serializable]
	public class BackwardsCompatibleAchievementState
	{
		[Serializable]
		public class AchievmentState
		{
			public string key;
			public string value;
		}

		public AchievmentState[] achievementStates = new AchievmentState[] { };
		public int[] unobtainableAchievements = new int[] { };
	}
}
