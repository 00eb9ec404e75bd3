/*
 * Each time the owning animation state is entered, sets one animator parameter of the chosen type
 * to its inspector value.
 */
using UnityEngine;

public class AnimStateSetOnEnter : StateMachineBehaviour
{
    public enum ParameterType
    {
        Trigger,
        Bool,
        Int,
        Float,
    }

    public ParameterType parameterType;
    public string parameterName;
    public int intValue;
    public float floatValue;
    public bool boolValue;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Only the value field that matches parameterType is used, and the other two are ignored.
        // The default branch is reached only by an enum value outside the four named members, for
        // example one cast from an integer.
        switch (parameterType)
        {
            case ParameterType.Trigger:
                animator.SetTrigger(parameterName);
                break;
            case ParameterType.Bool:
                animator.SetBool(parameterName, boolValue);
                break;
            case ParameterType.Int:
                animator.SetInteger(parameterName, intValue);
                break;
            case ParameterType.Float:
                animator.SetFloat(parameterName, floatValue);
                break;
            default:
                Debug.LogWarning($"[AnimStateSetOnExit] Unrecognized parameter type {parameterType}, cannot trigger enter event!");
                return;
        }
    }
}
