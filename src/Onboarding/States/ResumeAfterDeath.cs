/*
 * Closes the tutorial text box on entry, then calls the FSM's ShutdownCallback if one is set.
 */
namespace Onboarding.States
{
	public class ResumeAfterDeath : OnboardingStateNode
	{
		public override string Describe()
		{
			return "If we are in the PieceDied state, use this to resume regular tutorial from where we left off";
		}

		public override void Enter(OnboardingFSM fsm)
		{
			fsm.tutorialGUIController.CloseTextBox();
			fsm.ShutdownCallback?.Invoke();
		}
	}
}
