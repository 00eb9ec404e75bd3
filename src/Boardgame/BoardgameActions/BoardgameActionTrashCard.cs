/*
 * Removes a card from the trashing piece and reports the card's energy and the number of player
 * pieces to CardPowder. The trash is tracked only if the consume succeeded.
 */
using Boardgame.BoardEntities;


namespace Boardgame.BoardgameActions
{
    public class BoardgameActionTrashCard : BoardgameAction
    {
        public BoardgameActionTrashCard(GameContext gameContext, DataKeys.AbilityKey card, int trasherPieceID)
        {
            Piece trasher = gameContext.pieceAndTurnController.GetPiece(trasherPieceID, PieceAndTurnController.SearchPiece.All);
            
            bool trashedCard = trasher.TryConsumeAbility(card); // Card will be removed from trasher.
            // The powder update runs whether or not TryConsumeAbility returned true; only the
            // tracking call depends on it.
            gameContext.pieceAndTurnController.CardPowder.OnTrashedCard(
                gameContext.playerDataController.GetCardConfigByAbilityKey(card).CardEnergy,
                gameContext.pieceAndTurnController.GetNumberOfPlayerPieces());

            if (trashedCard)
                MotherTracker.TrackCardPlay(card, trasher.boardPieceId, trasher, MotherTracker.CardAction.Trash, MotherTracker.Context.None, 0);
        }
    }
}
