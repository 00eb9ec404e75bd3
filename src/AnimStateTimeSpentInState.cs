/*
 * Adds the seconds spent in an animation state into a named float animator parameter, and can zero
 * it on enter and on exit.
 */
using UnityEngine;
public class AnimStateTimeSpentInState : StateMachineBehaviour
{
    public string floatParameterName;
    private int parameterHash;

    [Tooltip("Should the delay reset when entering this animation state")]
    public bool resetOnEnter = true;
    public bool resetOnExit = true;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The hash is rebuilt on every enter, and OnStateUpdate relies on it. The name must
        // therefore be set before the state is first entered.
        parameterHash = Animator.StringToHash(floatParameterName);
        
        if (resetOnEnter)
            animator.SetFloat(parameterHash, 0);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat(parameterHash, animator.GetFloat(parameterHash) + Time.deltaTime);
    }
    
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (resetOnExit)
            animator.SetFloat(parameterHash, 0);
    }
}
