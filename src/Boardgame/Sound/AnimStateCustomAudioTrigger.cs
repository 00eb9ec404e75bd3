/*
 * Animator state behaviour that raises a custom sound event for soundTriggerKey on the animated
 * object's transform, a set number of seconds into a state. OnStateEnter turns the delay into
 * normalized time and fires at once when that value is about zero. Otherwise OnStateUpdate fires a
 * single time when the state's normalized time reaches the threshold.
 */
using UnityEngine;

namespace Boardgame.Sound
{
    public class AnimStateCustomAudioTrigger : StateMachineBehaviour
    {
        [Tooltip("How many seconds to delay the audio trigger after the animation has started, a delay of 0 means directly as it starts")]
        public float triggerDelay = 0f;

        public CustomSoundTriggers.SoundTriggerKey soundTriggerKey;

        private bool shouldTrigger;
        private float triggerAtNormalizedTime;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            shouldTrigger = true;
            // note: the default animator "looping-speed" is the animation length
            // triggerDelay divided with the length equals the normalizedTime
            triggerAtNormalizedTime = triggerDelay / stateInfo.length;

            // Example: a triggerDelay of 0.5 on a 2-second state gives 0.25, so the sound plays a
            // quarter of the way through the first loop.
            if (Mathf.Approximately(triggerAtNormalizedTime, 0f))
            {
                shouldTrigger = false;
                MotherbrainAudio.OnCustomSoundEvent(soundTriggerKey, animator.transform);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // shouldTrigger limits the event to one per state entry, even though normalizedTime
            // keeps growing past 1 on looping states.
            if (shouldTrigger && stateInfo.normalizedTime >= triggerAtNormalizedTime)
            {
                MotherbrainAudio.OnCustomSoundEvent(soundTriggerKey, animator.transform);
                shouldTrigger = false;
            }
        }
    }
}
