using Onboarding;
using UnityEngine;

/* 
    Action to jump to a state
*/
public class OBS_GoToState : OBS_BaseClass
{
    /// <summary>
    /// State jumped to; its name is also kept as text.
    /// </summary>
    public GameObject goState;
    [HideInInspector]
    public string stateNameAsString = "";

    public override string Describe()
    {
        return "Go to state -> " + NameFromGO(goState);
    }
}
