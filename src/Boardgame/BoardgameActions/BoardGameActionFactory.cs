/*
 * Turns a serializable event into its board game action by having the event build the action
 * itself.
 */
using Boardgame.SerializableEvents;

namespace Boardgame.BoardgameActions
{
    public class BoardGameActionFactory : IBoardGameActionFactory
    {
        public BoardgameAction CreateBoardGameAction(SerializableEvent serializableEvent)
        {
            return serializableEvent.CreateBoardgameAction();
        }
    }
}
