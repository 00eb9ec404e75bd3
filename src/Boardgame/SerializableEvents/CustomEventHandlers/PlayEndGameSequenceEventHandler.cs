/*
 * Two handlers that do nothing while brain tests run. The first requests the end of the level
 * after the end-game-sequence event resolves, and the second requests a game hub update before the
 * end-game event's response.
 */
namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class PlayEndGameSequenceEventHandler : CustomEventHandler
    {
        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests)
            {
                return;
            }

            eventQueue.SendEventRequest(new SerializableEventEndLevel());
        }
    }

    public class EndGameEventHandler : CustomEventHandler
    {
        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests)
            {
                return;
            }

            eventQueue.SendEventRequest(new SerializableEventUpdateGameHub());
        }
    }
}
