/*
 * Onboarding goal step. It picks one GoalTypes condition and names the state object to go to on
 * success and the objects to go to on failure. Describe lists the goal and the names of those
 * targets.
 */
using Onboarding;
using UnityEngine;

public class OBS_Goal : OBS_BaseClass
{
    /// <summary>
    /// The explicit values start at 1, so a serialized 0 matches no named goal, and renumbering an
    /// entry would change what existing assets mean.
    /// </summary>
    public enum GoalTypes
    {
        PickUpPiece = 1,
        HoldBothGripButtons = 2,
        TurnTowardsPlayArea = 3,
        ShowCardHand = 4,
        GrabCard = 5,
        GetKey = 6,
        AllEnemiesDead = 7,
        HoldOneGripButton = 8,
        MovedSelf = 9,
        ScaledSelf = 10
    }

    public GoalTypes goal;
    public GameObject goOnSuccess;
    public GameObject[] goOnFail;

    [HideInInspector]
    public string stringGoOnSuccess;
    [HideInInspector]
    public string[] stringGoOnFail;

    public override string Describe()
    {
        return "GOAL -> " + goal + "\ngoOnSuccess: " + NameFromGO(goOnSuccess) + "\ngoOnFail: " + NameFromGOArray(goOnFail);
    }
}
