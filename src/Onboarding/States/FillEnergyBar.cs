/*
 * Fills the energy bar of the card powder owned by the piece-and-turn controller on entry.
 */
using Boardgame;

namespace Onboarding.States
{
	public class FillEnergyBar : OnboardingStateNode
	{
		public override string Describe()
		{
			return "Fill Players Energy!";
		}

		public override void Enter(OnboardingFSM fsm)
		{
			fsm.gameContext.pieceAndTurnController.CardPowder.FillEnergyBar();
		}
	}
}
