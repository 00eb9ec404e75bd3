using System;
using UnityEngine;

namespace Boardgame.Sound
{
    /// <summary>
    /// Sound cues for the lore dispenser NPC.
    /// </summary>
    [Serializable]
    public class LoreDispenserSoundTriggers
    {
        // Sounds used when Clepto is revealed
        public SoundTriggerCollection blackSarcophagusCleeptoOnRevealed;

        // Sounds used when Clepto is interrated with and leaves again
        public SoundTriggerCollection blackSarcophagusCleeptoOnCancelInteraction;

        // Sound array with different sounds used when Clepto is initialized 
        public SoundTriggerCollection[] blackSarcophagusCleeptoOnStartInteration = new SoundTriggerCollection[5];
    }
}
