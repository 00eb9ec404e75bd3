/*
 * After moving to the next level, requests a fog update so the new level's fog gets refreshed.
 */
namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class GoToNextLevelEventHandler : CustomEventHandler
    {
        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            //Force enviro spawning and fog.
            eventQueue.SendEventRequest(new SerializableEventUpdateFog());
        }
    }
}
