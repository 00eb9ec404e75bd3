/*
 * Wraps one sound trigger for timeline playback, played at and stopped on the serialized
 * transform. Play passes the seed from SetRandomSeed, which is 0 until set, together with the
 * follow flag. Outside play mode, Play and Stop only log a warning.
 */
using System;
using UnityEngine;

namespace Boardgame.Sound
{
    [Serializable]
    public class TimelineSoundTrigger
    {
        [SerializeField]
        private Transform playbackTransform;
        [SerializeField]
        private bool shouldFollowTransform;
        [SerializeField]
        private SoundTriggerCollection soundTrigger;

        int randomSeed;

        public void SetRandomSeed(int randomSeed)
        {
            this.randomSeed = randomSeed;
        }

        public void Play()
        {
            if (!Application.isPlaying)
            {
                Debug.LogWarning("TimelineSoundTrigger: Playback only works in runtime. Skipping playback.");
                return;
            }
            soundTrigger.Play(playbackTransform, randomSeed, shouldFollowTransform);
        }

        public void Stop()
        {
            if (!Application.isPlaying)
            {
                Debug.LogWarning("TimelineSoundTrigger: Cannot stop the sound in editor mode.");
                return;
            }
            soundTrigger.Stop(playbackTransform);
        }
    }
}
