/*
 * After a spawn response with AIDirector2 enabled, queues a fog update only when the event is a
 * SerializableEventSpawnPiece whose ShouldUpdateFogOfWar returns true; other event types never
 * trigger one.
 */
using Boardgame.AIDirector;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class SpawnPieceEventHandler : CustomEventHandler
    {
        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (!AIDirector2.IsEnabled)
            {
                // With the director off, no fog work is done at all.
                return;
            }
            
            var shouldUpdateFogOfWar = false;
            if (serializableEvent is SerializableEventSpawnPiece eventSpawnPiece)
            {
                shouldUpdateFogOfWar = eventSpawnPiece.ShouldUpdateFogOfWar();
            }
            if (shouldUpdateFogOfWar)
            {
                eventQueue.SendResponseEvent(new SerializableEventUpdateFog());   
            }
        }
    }
}
