/*
 * Shared achievement types: a serializable wrapper around a list of sync states, a handler result
 * that says whether a listener keeps listening, the basic/progress split, and the module contract
 * that ticks, unlocks and advances achievements.
 */
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace Boardgame.Achievements
{
    [Serializable]
    public struct AchievementSyncStates
    {
        public List<AchievementSyncState> achievementSyncStates;
    }

    public enum HandlerAction
    {
        Continue,
        StopListening
    }

    public enum AchievementType
    {
        Basic,
        Progress
    }
    
    public interface IAchievementModule
    {
        void Tick();
        void UnlockAchievement(AchievementDefinition achievement);
        /// <summary>
        /// Receives both the new progress value and the amount just added.
        /// </summary>
        bool ProgressAchievement(AchievementDefinition achievement, int newProgressValue, int addedAmount);
    }
}
