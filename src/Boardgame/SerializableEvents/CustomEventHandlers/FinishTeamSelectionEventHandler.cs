/*
 * When team selection finishes, and before that event's own response, queues a request to go to
 * the PVP session's selected level through CreateGoToCustomLevelIndex, passing -1 as its first
 * argument.
 */
namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class FinishTeamSelectionEventHandler : CustomEventHandler
    {
        private readonly GameContext gameContext;

        public FinishTeamSelectionEventHandler(GameContext gameContext)
        {
            this.gameContext = gameContext;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            eventQueue.SendEventRequest(
                SerializableEvent.CreateGoToCustomLevelIndex(-1, gameContext.gameStateMachine.RoomSession.PvpSession.selectedLevel)
            );
        }
    }
}
