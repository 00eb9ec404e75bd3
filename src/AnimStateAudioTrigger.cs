/*
 * Plays a MasterAudio sound at the animator's transform when an animation state is entered, or
 * once the state's normalized time reaches the configured delay, and can fade that sound out on
 * exit. OnStateEnter arms a one-shot flag and converts the delay into normalized time.
 * OnStateUpdate plays the sound at most once per entry and then clears the flag.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AnimStateAudioTrigger : StateMachineBehaviour
{
    [Tooltip("How many seconds to delay the audio trigger after the animation has started, a delay of 0 means directly as it starts")]
    public float triggerDelay;
    public string audioEventName;
    public bool stopAudioOnExit;
    
    private bool shouldTrigger;

    private float triggerAtNormalizedTime;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        shouldTrigger = true;
        
        // Seconds become a fraction of one clip length: a 0.5 s delay on a 2 s state gives 0.25.
        triggerAtNormalizedTime = triggerDelay / stateInfo.length;

        // if we have no delay directly play the audio
        if (Mathf.Approximately(triggerAtNormalizedTime, 0))
        {
            shouldTrigger = false;
            MasterAudio.PlaySound3DAtTransform(audioEventName, animator.transform);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (shouldTrigger && stateInfo.normalizedTime >= triggerAtNormalizedTime)
        {
            MasterAudio.PlaySound3DAtTransform(audioEventName, animator.transform);
            shouldTrigger = false;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stopAudioOnExit)
            MasterAudio.FadeOutAllOfSound(audioEventName, 0.3f);
    }
}
