using UnityEngine;

namespace Boardgame.Sound
{
    // To allow for arranging multiple sound triggers in a single file when using SoundTriggerCollections, these sound triggers need to be handled from a single spot,
    // otherwise cutting a sound off for one item would cut off sounds for all items in the stack
    public class TimelineSoundTriggerController : MonoBehaviour
    {
        /// <summary>
        /// Index order here is the contract with the timeline signals that pass
        /// PlayTimelineSoundTriggerWithIndex an index.
        /// </summary>
        [SerializeField]
        TimelineSoundTrigger[] timelineSoundTriggers;

        // Called as the first thing in the timeline to ensure that the correct seed is applied
        public void SetSoundTriggerRandomSeed(int randomSeed)
        {
            // Every trigger gets the same seed, so a replay with that seed picks the same random
            // variations.
            foreach (TimelineSoundTrigger timelineSoundTrigger in timelineSoundTriggers)
            {
                timelineSoundTrigger.SetRandomSeed(randomSeed);
            }
        }

        // Called from within the PlaySoundTriggerList signal
        public void PlayTimelineSoundTriggerWithIndex(int index)
        {
            // Out of range indices only log a warning, so a timeline with a stale index keeps
            // running without sound.
            if(index < 0 || index >= timelineSoundTriggers.Length)
            {
                Debug.LogWarning(string.Format("TimelineSoundTriggerController: The index '{0}' passed to PlayTimelineSoundTriggerWithIndex was invalid", index));
                return;
            }
            timelineSoundTriggers[index].Play();
        }

        // Called from the StopTimelineAudio signal
        public void StopAllSound()
        {
            // Stops each trigger by its own playback transform rather than cutting one shared
            // source.
            foreach(TimelineSoundTrigger timelineSoundTrigger in timelineSoundTriggers)
            {
                timelineSoundTrigger.Stop();
            }
        }
    }
}
