/*
 * Passes the matchmaking outcome to the room session's team-select controller. Cancelled takes
 * priority over failed. Only when neither flag is set is a success result built with the room
 * code.
 */
#pragma warning disable IDE0044, IDE0051
// Auto-added by mark_nullable.py
#nullable enable
namespace Boardgame.BoardgameActions
{
    public class BoardgameActionTeamSelectMatchmakingComplete : BoardgameAction
    {
        public BoardgameActionTeamSelectMatchmakingComplete(GameContext gameContext, bool wasCancelled, bool failed, string roomCode)
        {
            if (wasCancelled)
            {
                gameContext.gameStateMachine.RoomSession.TeamSelectController.OnMatchmakingCancelled();
                return;
            }
            else if (failed)
            {
                gameContext.gameStateMachine.RoomSession.TeamSelectController.OnMatchmakingFailed();
                return;
            }
            else
            {
                // success is always true here because both failure cases returned earlier.
                gameContext.gameStateMachine.RoomSession.TeamSelectController.OnMatchmakingSuccess(
                    new MatchmakingController.ExternalMatchmakingResult 
                    { 
                        success = true, 
                        roomCode = roomCode
                    }
                );
            }
        }
    }
}
