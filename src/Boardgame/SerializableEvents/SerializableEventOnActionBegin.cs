/*
 * Event with no payload of its own; for its piece it creates a BoardgameActionOnActionBegin, and
 * unlike most events it does not pass RandomSeed.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventOnActionBegin : SerializableEvent {
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public SerializableEventOnActionBegin() : base(Type.OnActionBegin, -1) {
        }

        public SerializableEventOnActionBegin(int pieceId) : base(Type.OnActionBegin, pieceId) {
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionOnActionBegin(gameContext, pieceId);
        }
    }
}
