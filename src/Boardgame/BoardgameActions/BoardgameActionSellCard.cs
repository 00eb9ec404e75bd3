/*
 * Sells a card from a piece. The ability is consumed and cost is added to the seller's gold. A
 * trash card-play event is tracked when the seller is one of the local player's pieces (matched by
 * networkID) or the game is a skirmish.
 */
using Boardgame.Data;
using UnityEngine;
using System.Linq;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionSellCard : BoardgameAction {
        public BoardgameActionSellCard(GameContext gameContext, DataKeys.AbilityKey card, int cost, int sellerPieceID) {
            var piece = gameContext.pieceAndTurnController.GetPiece(sellerPieceID);
            piece.TryConsumeAbility(card);
            piece.AddGold(cost);

            if (gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Any((p) => p.networkID == sellerPieceID) || GameHub.GameModeSkirmish) {
                MotherTracker.TrackCardPlay(card, piece.boardPieceId, piece, MotherTracker.CardAction.Trash, MotherTracker.Context.None, cost);
            }
        }
    }
}
