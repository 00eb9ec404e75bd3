using System;

namespace Boardgame.Sound
{
    /// <summary>
    /// PlayNone is the first value and also the constructor default, so a new selector plays
    /// nothing.
    /// </summary>
    public enum PieceConfigOrSoundTriggerType
    {
        PlayNone,
        PlayOwnConfig,
        PlayCustomSoundTrigger
    }

    /// <summary>
    /// Picks between a piece's own configured sound and a custom trigger, or neither.
    /// </summary>
    [Serializable]
    public class PieceConfigOrSoundTriggerSelector
    {
        public PieceConfigOrSoundTriggerSelector()
        {
            sourceType = PieceConfigOrSoundTriggerType.PlayNone;
            // soundTrigger is only read when sourceType is PlayCustomSoundTrigger.
            soundTrigger = default;
        }
        public SoundTriggerCollection soundTrigger;
        public PieceConfigOrSoundTriggerType sourceType;
    }
}
