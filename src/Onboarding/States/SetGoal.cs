
/*
 * Makes the configured goal the FSM's current goal and calls its Enter on entry. Validation and
 * platform support are both taken from that goal.
 */
namespace Onboarding.States
{
    public class SetGoal : OnboardingStateNode
    {
        public Goal goalToSet;

        public override void Enter(OnboardingFSM fsm)
        {
            fsm.currentGoal = null;
            fsm.currentGoal = goalToSet;
            // The goal's Enter runs only after it is stored on the FSM.
            fsm.currentGoal.Enter( fsm );
        }

        public override string Describe()
        {
            return "Set goal -> " + goalToSet.Describe();
        }

        public override bool Validate(OnboardingFSM fsm, string fromState, Platform platform, out string errorDescr)
        {
            // An out parameter must be assigned before any return, so it starts empty.
            errorDescr = "";
            if( goalToSet == null )
            {
                errorDescr = "SetGoal-step goal == null";
                return false;
            }
            // With a goal present, the result and error text come wholly from the goal's own
            // Validate.
            return goalToSet.Validate( fsm, fromState, platform, out errorDescr );
        }

        public override bool StepSupportsPlatform( Platform p )
        {
            // Unlike Validate, this does not check goalToSet for null.
            return goalToSet.StepSupportsPlatform( p );
        }
    }
}
