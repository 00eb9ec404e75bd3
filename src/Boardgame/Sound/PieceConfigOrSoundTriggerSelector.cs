using System;

namespace Boardgame.Sound
{
    /// <summary>
    /// Picks between a piece's own configured sound and a custom trigger, or neither.
    /// </summary>
    [Serializable]
    public class PieceConfigOrSoundTriggerSelector
    {
        public PieceConfigOrSoundTriggerSelector()
        {
            sourceType = PieceConfigOrSoundTriggerType.PlayNone;
            // soundTrigger is only read when sourceType plays a sound trigger.
            soundTrigger = default;
        }
        public SoundTriggerCollection soundTrigger;
        public PieceConfigOrSoundTriggerType sourceType;
    }
}
