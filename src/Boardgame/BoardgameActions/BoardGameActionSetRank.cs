/*
 * Stores a player's rank in PlayerHub, then refreshes the rank and name shown for that player's
 * avatar slot.
 */
using Boardgame.Data;
using static Prototyping.RG;

namespace Boardgame.BoardgameActions {
	public class BoardgameActionSetRank : BoardgameAction {
		public BoardgameActionSetRank(GameContext gameContext, PlayerId playerId, int rank, int randomSeed) 
		{
			PlayerHub.SetRankForPlayer(playerId, rank);
			int slot = PlayerHub.GetSlotForPlayer(playerId);
			
			gameContext.avatarController.SetRankAndNameForPlayerSlot(slot);
		}
	}
}
