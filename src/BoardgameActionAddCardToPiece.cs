/*
 * Queues the adding of an ability card to a piece. It queues nothing when the piece is dead and
 * the card is NoAbilitiesLeft. Otherwise it queues an optional delay node of SHOW_NEW_CARD_DELAY
 * and then a node that adds the card to the inventory. The card play is tracked only when that add
 * succeeds.
 */
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.Sequence;
using DataKeys;
using Boardgame.BoardEntities;

public class BoardgameActionAddCardToPiece : BoardgameAction
{
    private const float SHOW_NEW_CARD_DELAY = 1.25f;

    public BoardgameActionAddCardToPiece(GameContext gameContext, AbilityKey card, int pieceId, int randomSeed, bool isReplenishable, MotherTracker.Context cardSource, bool delayAnimation)
    {
        Piece targetPiece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
        if (targetPiece.IsDead() && card == AbilityKey.NoAbilitiesLeft)
        {
            return;
        }

        if (delayAnimation)
        {
            AddSequence(new WaitSequenceNode(SHOW_NEW_CARD_DELAY));
        }

        AddSequence(new LambdaSequenceNode(() =>
        {
            if (targetPiece.TryAddAbilityToInventory(card, true, isReplenishable, cardSource))
            {
                MotherTracker.TrackCardPlay(card, targetPiece.boardPieceId, targetPiece, MotherTracker.CardAction.Pick, cardSource, 0, default);
            }
        }));
    }
}
