/*
 * Event with no payload that only the master client may send. Converting it moves the state
 * machine to a new PVPMapVoteState and returns no action.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventTeamSelectStartMapVote : SerializableEvent {
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        public SerializableEventTeamSelectStartMapVote() : base(Type.TeamSelectStartMapVote, -1) { }

        public override BoardgameAction CreateBoardgameAction() {
            gameContext.gameStateMachine.GoToState(new PVPMapVoteState());
            return null;
        }
    }
}
