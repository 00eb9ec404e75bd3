/*
 * Component notified with the piece context when a board piece is assembled.
 */
using Boardgame.BoardEntities;

namespace Boardgame.BoardPiece
{
    public interface IBoardPieceComponent
    {
        void OnAssembled(BoardPieceContext context);
    }
}
