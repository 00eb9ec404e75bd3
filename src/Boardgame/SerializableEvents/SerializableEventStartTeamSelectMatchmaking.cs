/*
 * Event with no payload that only the master client may send. Converting it switches the state
 * machine to a new TeamSelectMatchmakingState and returns no action.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventStartTeamSelectMatchmaking : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        public SerializableEventStartTeamSelectMatchmaking() : base(Type.StartTeamSelectMatchmaking, -1) { }

        public override BoardgameAction CreateBoardgameAction() {
            gameContext.gameStateMachine.GoToState(new TeamSelectMatchmakingState());
            return null;
        }
    }
}
