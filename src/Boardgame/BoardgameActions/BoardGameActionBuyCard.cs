/*
 * Buys a shop card for a piece. The buyer is looked up among all pieces, and the purchase is
 * dropped if its gold is below the cost. Only a successful inventory add deducts gold, records the
 * floor and slot, and tracks the pick.
 */
using Boardgame.BoardEntities;
using DataKeys;

namespace Boardgame.BoardgameActions {

	public class BoardgameActionBuyCard : BoardgameAction {
		public BoardgameActionBuyCard(GameContext gameContext, AbilityKey card, int cost, int buyerPieceId, int cardSlotIndex) {
			Piece buyer = gameContext.pieceAndTurnController.GetPiece(buyerPieceId, PieceAndTurnController.SearchPiece.All);
			if (buyer != null)
			{
				// Equal gold and cost is enough: 5 gold buys a 5-cost card.
				if (buyer.GetGoldAmount() < cost)
				{
					return;
				}
				bool abilityAdded = buyer.TryAddAbilityToInventory(card, false, false, MotherTracker.Context.Shop);
				// Gold is spent only when the inventory takes the card.
				if (abilityAdded)
				{
					buyer.AddGold(-cost);
					buyer.AddPurchasedCardIndex(GameHub.CurrentFloorIndex, cardSlotIndex);
					MotherTracker.TrackCardPlay(card, buyer.boardPieceId, buyer, MotherTracker.CardAction.Pick, MotherTracker.Context.Shop, -cost);
				}
			}
		}
	}
}
