using System;
using UnityEngine;

namespace Boardgame.Sound
{
    /// <summary>
    /// Sound cues for the male and female villager NPCs.
    /// </summary>
    [Serializable]
    public class VillagerSoundTriggers
    {
        // Sounds used when the male villager is revealed
        public SoundTriggerCollection maleTownOnRevealed;

        // Sounds used when the male villager is interrated with and leaves again
        public SoundTriggerCollection maleTownOnCancelInteraction;
        public SoundTriggerCollection maleTownOnFinalizeInteraction;

        // Sound array with different sounds used when the male villager is initialized
        public SoundTriggerCollection[] maleTownOnStartInteration = new SoundTriggerCollection[3];

        // Sounds used when the female villager is revealed
        public SoundTriggerCollection femaleTownOnRevealed;

        // Sounds used when the female villager is interrated with and leaves again
        public SoundTriggerCollection femaleTownOnCancelInteraction;
        public SoundTriggerCollection femaleTownOnFinalizeInteraction;

        // Sound array with different sounds used when the female villager is initialized 
        public SoundTriggerCollection[] femaleTownOnStartInteration = new SoundTriggerCollection[3];

    }
}
