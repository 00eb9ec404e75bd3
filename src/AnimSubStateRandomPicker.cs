/*
 * When a sub-state machine is entered, picks a curve-weighted random index and writes it to an
 * integer parameter.
 */
using UnityEngine;

public class AnimSubStateRandomPicker : StateMachineBehaviour
{ 
    public string intParameter; 
    [Tooltip("Number of options, note that the actual parameter will be set to values between 0 and (count - 1), so it will never be equal to count!")]
    public int count;
    public AnimationCurve pickCurve;

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        // For example, with count 4, a curve value of 0.6 gives floor(2.4) = 2. A curve value of
        // 1.0 gives 4, which the next line clamps to 3.
        var randomPick = Mathf.FloorToInt(Mathf.Clamp01(pickCurve.Evaluate(Random.Range(0.0f, 1.0f))) * count);
        randomPick = Mathf.Clamp(randomPick, 0, count-1);

        animator.SetInteger(intParameter, randomPick);
    }
}
