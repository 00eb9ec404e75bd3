using System;
using UnityEngine;

namespace Boardgame.Sound
{
    /// <summary>
    /// Sound cues for the level merchant, from first reveal through the end of a trade.
    /// </summary>
    [Serializable]
    public class LevelMerchantSoundTriggers
    {
        // Sounds for when the player walks up to the merchant and the thought window gets initialized
        public SoundTriggerCollection OnMerchantRevealed;

        // Sounds for actual merchant inspect
        public SoundTriggerCollection OnStartTrade;
        public SoundTriggerCollection OnCancelTrade;
        public SoundTriggerCollection OnCompleteTrade;

    }
}
