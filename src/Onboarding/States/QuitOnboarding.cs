/*
 * Leaves onboarding on entry by destroying the FSM and then leaving the game room.
 */
namespace Onboarding.States
{
	public class QuitOnboarding : OnboardingStateNode
	{
		public override string Describe()
		{
			return "Quit and exit onboarding";
		}

		public override void Enter(OnboardingFSM fsm)
		{
			// The game state machine is read before fsm.Destroy() so LeaveRoom is called through a
			// reference taken while the FSM existed.
			var gameStateMachine = fsm.gameContext.gameStateMachine;
			fsm.Destroy();
			gameStateMachine.LeaveRoom( true );
		}
	}
}
