/*
 * Goal kinds with explicit values 1 to 15; no member is 0, so default(GoalType) matches no named
 * goal.
 */
namespace Onboarding
{
    public enum GoalType
    {
        PickUpPiece = 1,
        HoldBothGripButtons = 2,
        TurnTowardsPlayAreaVR = 3,
        TurnTowardsPlayAreaNonVR = 4,
        ShowCardHand = 5,
        GrabCard = 6,
		GetKey = 7,
		AllEnemiesDead = 8,
		HoldOneGripButton = 9,
		MovedSelfVR = 10,
		ScaledSelfVR = 11,
        MovedSelfNonVR = 12,
        ScaledSelfNonVR = 13,
        ThrowDice = 14,
        OpenCardHandNonVRGamepad = 15
    }
}
