/*
 * Builds a board game action from a serializable event.
 */
using Boardgame.SerializableEvents;

namespace Boardgame.BoardgameActions
{
    public interface IBoardGameActionFactory
    {
        BoardgameAction CreateBoardGameAction(SerializableEvent serializableEvent);
    }
}
