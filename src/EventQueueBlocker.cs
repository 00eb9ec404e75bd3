/// <summary>
/// Blocks PVP timer expiry while the wrapped serializable event queue reports that it is
/// processing.
/// </summary>
public class EventQueueBlocker : IExpireBlocker
{
    Boardgame.SerializableEventQueue serializableEventQueue;

    public EventQueueBlocker(Boardgame.SerializableEventQueue serializableEventQueue)
    {
        this.serializableEventQueue = serializableEventQueue;
    }

    public bool IsBlocked => serializableEventQueue.queueIsProcessing;
}
