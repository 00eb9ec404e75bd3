/*
 * Turns on card trashing in the card hand controller on entry, passing true and false to
 * SetEnableTrashingCards.
 */
namespace Onboarding.States
{
	public class EnableTrashingCards : OnboardingStateNode
	{
		public override string Describe()
		{
			return "Enable trashing cards";
		}

		public override void Enter(OnboardingFSM fsm)
		{
			fsm.gameContext.cardHandController.SetEnableTrashingCards( true, false );
		}
	}
}
