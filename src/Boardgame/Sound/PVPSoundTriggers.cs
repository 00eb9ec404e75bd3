/*
 * Serializable set of sound triggers for player-versus-player match events: turn timer warnings
 * and timeout, the match start countdown, rounds remaining, heroes downed or dead, results, the
 * starting team and team chat toggling. It holds no logic, and every field starts unassigned until
 * serialized data fills it.
 */
using System;

namespace Boardgame.Sound
{
    [Serializable]
    public class PVPSoundTriggers
    {
        /// <summary>
        /// Two warning stages come before turnTimeRanOut, and the match start countdown has three.
        /// </summary>
        public SoundTriggerCollection turnTimeRunningOutWarning1;
        public SoundTriggerCollection turnTimeRunningOutWarning2;
        public SoundTriggerCollection turnTimeRanOut;
        public SoundTriggerCollection matchStartsWarning1;
        public SoundTriggerCollection matchStartsWarning2;
        public SoundTriggerCollection matchStartsWarning3;
        public SoundTriggerCollection threeRoundsLeft;
        public SoundTriggerCollection twoRoundsLeft;
        public SoundTriggerCollection oneRoundLeft;
        public SoundTriggerCollection aHeroIsDowned;
        public SoundTriggerCollection yourHeroIsDowned;
        public SoundTriggerCollection aHeroHasDied;
        public SoundTriggerCollection yourHeroHasDied;
        public SoundTriggerCollection wonGame;
        public SoundTriggerCollection wonGameByPoints;
        public SoundTriggerCollection wonGameByElimination;
        public SoundTriggerCollection lostGame;
        public SoundTriggerCollection teamOneStarts;
        public SoundTriggerCollection teamTwoStarts;
        public SoundTriggerCollection teamChatOn;
        public SoundTriggerCollection teamChatOff;
    }
}
