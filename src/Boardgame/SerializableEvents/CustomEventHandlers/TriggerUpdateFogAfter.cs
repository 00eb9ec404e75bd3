/*
 * Generic hook for any event type: after its response, queues a fog update whenever AIDirector2 is
 * enabled.
 */
using Boardgame.AIDirector;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class TriggerUpdateFogAfter : CustomEventHandler
    {
        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (!AIDirector2.IsEnabled)
            {
                return;
            }

            eventQueue.SendResponseEvent(new SerializableEventUpdateFog());
        }
    }
}
