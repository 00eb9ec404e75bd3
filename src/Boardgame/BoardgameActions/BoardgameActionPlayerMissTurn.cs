/*
 * Represents a missed turn as a fixed pause. The only queued step is a wait of waitTime seconds,
 * which is 3.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionPlayerMissTurn : BoardgameAction {
        private Piece piece;
        private const float waitTime = 3f;

        public BoardgameActionPlayerMissTurn(GameContext gameContext, int pieceId, int randomSeed) {
            piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            AddSequence(new WaitSequenceNode(waitTime));
        }
    }
}
