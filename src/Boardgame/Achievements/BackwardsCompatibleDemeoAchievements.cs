/*
 * Serializable snapshot of achievement runtime state in plain ints and arrays: ids of listening
 * achievements, locked achievement ids grouped per event, and nested key/value state. The arrays
 * default to empty, so a fresh snapshot restores empty collections.
 */
#pragma warning disable CS0169, CS0414, CS1591, CS8632, CS0108
namespace Boardgame.Achievements
{
    [System.Serializable]
    public class BackwardsCompatibleDemeoAchievements
    {
        public int[] achievementsListeningToEvents = new int[0];
        public ObtainabilityScopeList[] obtainabilityScopeMap = new ObtainabilityScopeList[0];
        public BackwardsCompatibleAchievementState achievementState = new BackwardsCompatibleAchievementState();

        [System.Serializable]
        public class ObtainabilityScopeList
        {
            public SerializableEvents.SerializableEvent.Type serializableEventType;
            
            public int[] achievements;
        }
    }
}
