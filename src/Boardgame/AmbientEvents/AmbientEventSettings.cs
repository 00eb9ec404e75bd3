/*
 * Asset holding one ambient event's round-based cooldowns and the game type and level on which it
 * may play, read by AmbientEvent.
 */
using UnityEngine;

namespace Boardgame.AmbientEvents
{
    [CreateAssetMenu(menuName = "ScriptableObjects/AmbientEvents/AmbientEventSettings")]
    public class AmbientEventSettings : ScriptableObject
    {
        /// <summary>
        /// Because TickCooldown stops at -1 and playing requires a value below zero, a value of n
        /// makes the event playable after n + 1 ticks.
        /// </summary>
        [Tooltip("The number of rounds before the event is ready to play the first time")]
        public int initialCooldown;

        [Tooltip(
            "The number of rounds before the event can play again after it has been played once. Set to a very high number if the event should only play once")]
        public int cooldownAfterFirstPlay;

        [Tooltip("The GameType where the event should be played")]
        public LevelSequence.GameType playableGameType;

        [Tooltip(
            "The level index where the event should be played. For most adventures, this is a value between 0 and 5, where 0 is the first level and 5 is the boss level. Check the DefaultLevelSequenceConfig for more details.")]
        public int playableOnLevel;
    }
}
