/*
 * Heals the player's active piece on entry. It sets the DownedCounter stat base to 0, then queues
 * a HealingPotion ability request whose source and target are both the piece's gridPos.min tile.
 */
using Boardgame;
using Boardgame.SerializableEvents;
using DataKeys;

namespace Onboarding.States
{
	public class HealPlayerPiece : OnboardingStateNode
	{
		public override string Describe()
		{
			return "Will automatically apply a potion of healing to the player!";
		}

		public override void Enter(OnboardingFSM fsm)
		{
			var piece = fsm.gameContext.pieceAndTurnController.GetActivePieceForPlayer( PlayerHub.MyPlayerID );
			piece.effectSink.TrySetStatBaseValue( Boardgame.BoardEntities.Stats.Type.DownedCounter, 0f);
			fsm.gameContext.serializableEventQueue.SendEventRequest(SerializableEvent.CreateUseAbility(piece.networkID, AbilityKey.HealingPotion, piece.gridPos.min, piece.gridPos.min));
		}
	}
}
