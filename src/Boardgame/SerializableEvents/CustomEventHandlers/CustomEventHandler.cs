/*
 * Base for per-event hooks that run before and after an event's response; both hooks do nothing by
 * default.
 */
namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public  abstract class CustomEventHandler
    {
        public virtual void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent) { }
        public virtual void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent) { }
    }
}
