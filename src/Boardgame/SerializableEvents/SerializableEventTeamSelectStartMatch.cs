/*
 * Event with no payload that only the master client may send. Converting it moves the state
 * machine to a new TeamSelectGetReadyState and returns no action.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventTeamSelectStartMatch : SerializableEvent {
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        public SerializableEventTeamSelectStartMatch() : base(Type.TeamSelectStartMatch, -1) { }

        public override BoardgameAction CreateBoardgameAction() {
            gameContext.gameStateMachine.GoToState(new TeamSelectGetReadyState());
            return null;
        }
    }
}
