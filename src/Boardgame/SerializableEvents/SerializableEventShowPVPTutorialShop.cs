/*
 * Event that any client may send out of turn. Converting it moves the game state machine straight
 * to the PVP shopping state and returns no action. The second constructor lets a caller choose the
 * event type and piece id.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventShowPVPTutorialShop : SerializableEvent {
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;

        public SerializableEventShowPVPTutorialShop() : base(Type.ShowPVPTutorialShop, -1) { }
        public SerializableEventShowPVPTutorialShop(Type type, int pieceId) : base(type, pieceId) {}
        public override BoardgameAction CreateBoardgameAction() {
           gameContext.gameStateMachine.GoToPVPShoppingState();
           return null;
        }
    }
}
