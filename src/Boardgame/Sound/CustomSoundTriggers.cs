/*
 * Serializable list that pairs SoundTriggerKey values with trigger strings. These are the same
 * keys that AnimStateCustomAudioTrigger passes to MotherbrainAudio.OnCustomSoundEvent. Nothing
 * here stops one key from appearing in several entries.
 */
using System.Collections.Generic;

namespace Boardgame.Sound
{
    [System.Serializable]
    public class CustomSoundTriggers
    {
        public enum SoundTriggerKey
        {
            PhonebookShow,
            PhonebookHide,
            PhonebookOpening,
            PhonebookClosing,
            PhoneShow,
            PhoneHide,
            PostitShow,
            PostitHide,
            ConnectionAttempt,
            ConnectionFailed
        }

        [System.Serializable]
        public class SoundTrigger
        {
            public SoundTriggerKey key;
            public string trigger;
        }

        public List<SoundTrigger> soundTriggers = new List<SoundTrigger>();
    }
}
