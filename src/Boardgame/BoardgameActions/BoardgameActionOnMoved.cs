/*
 * Queues one sequence that updates the given piece's board position to the destination tile and
 * passes along the supplied random seed.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionOnMoved : BoardgameAction
    {
        public BoardgameActionOnMoved(GameContext gameContext, int randomSeed, int pieceId, IntPoint2D to)
        {
            AddSequence(new UpdatePiecePositionSequence(pieceId, to, randomSeed, gameContext));
        }
    }
}
