using System;
using UnityEngine;

namespace Boardgame.Sound
{
    /// <summary>
    /// Sound cues for the Arbalestier sellsword NPC.
    /// </summary>
    [Serializable]
    public class SellswordSoundTriggers
    {
        // Sounds used when Arbelistier is revealed
        public SoundTriggerCollection ArbalestierOnRevealed;

        // Sounds used when Arbelistier is interrated with and leaves again
        public SoundTriggerCollection ArbalestierOnCancelInteraction;
        public SoundTriggerCollection ArbalestierOnFinalizeInteraction;

        // Sound array with different sounds used when Arbelistier is initialized 
        public SoundTriggerCollection[] ArbalestierOnStartInteration = new SoundTriggerCollection[3];
    }
}
