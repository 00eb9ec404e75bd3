/*
 * Onboarding step that lists the state objects to repeat and a delay before the next one starts;
 * Describe shows both.
 */
using Onboarding;
using UnityEngine;

public class OBS_RepeatState : OBS_BaseClass
{
    public GameObject[] goStates;
    [HideInInspector]
    public string[] stateNamesToRepeat;
    public float delayUntilStartNext;

    public override string Describe()
    {
        return $"repeat states: {NameFromGOArray(goStates)}, with delay: {delayUntilStartNext}";
    }
}
