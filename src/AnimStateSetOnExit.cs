/*
 * When the owning animation state exits, sets one animator parameter of the chosen type, but only
 * if the state had played far enough before it was left.
 */
using UnityEngine;

public class AnimStateSetOnExit : StateMachineBehaviour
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
    [Tooltip("A state can be interupted at any time, how much of the clip should have been played to trigger this on exit?")]
    [Range(0.0f, 1.0f)]
    public float progressRequired;
    
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The integer part of normalizedTime counts completed loops, so a looping state past its
        // first loop always passes. With progressRequired 0.6, an exit at 0.4 sets nothing and an
        // exit at 0.75 sets the parameter. With a value of 0, every exit passes.
        if (stateInfo.normalizedTime >= progressRequired)
        {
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
                    Debug.LogWarning($"[AnimStateSetOnExit] Unrecognized parameter type {parameterType}, cannot trigger exit event!");
                    return;
            }
        }
    }

}
