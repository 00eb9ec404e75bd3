/*
 * Master-client-only event, allowed out of turn, that starts a fog update action carrying the
 * event's RandomSeed; it has no payload of its own.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventUpdateFog : SerializableEvent
    {
        public SerializableEventUpdateFog() : base(Type.UpdateFog)
        {
        }

        public override bool IsAllowedOutOfTurn
        {
            get { return true; }
        }
    
        public override bool OnlyAllowedToBeSentByMasterClient
        {
            get { return true; }
        }

        public override BoardgameAction CreateBoardgameAction()
        {
            return new BoardgameActionUpdateFog(gameContext, RandomSeed);
        }
    }
}
