/*
 * Serializable data record that pairs an achievement id string with a progress count and an
 * achieved flag, all set once by the constructor.
 */
using System;

namespace Boardgame.Achievements
{
    [Serializable]
    public class AchievementSyncState
    {
        public string achievementId;
        public int currentProgress;
        public bool achieved;

        public AchievementSyncState(string achievementId, int currentProgress, bool achieved)
        {
            this.achievementId = achievementId;
            this.currentProgress = currentProgress;
            this.achieved = achieved;
        }
    }
}
