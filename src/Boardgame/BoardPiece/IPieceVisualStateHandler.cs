/*
 * Receives piece visual state updates and syncs to a given state.
 */
namespace Boardgame.BoardPiece
{
    public interface IPieceVisualStateHandler
    {
        void OnStateUpdated(PieceVisualState pieceVisualState);
        void Sync(PieceVisualState pieceVisualState);
    }
}
