/*
 * Handles the end-of-action event. Before the response it queues a fog update when AIDirector2 is
 * enabled. After the response, in PVP mode, it runs the end-turn game-over check with the turn
 * controller, the queue and the game state.
 */
using Boardgame.AIDirector;
using Boardgame.PVP;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class EndActionEventHandler : CustomEventHandler
    {
        private readonly PieceAndTurnController pieceAndTurnController;

        public EndActionEventHandler(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            // With the director disabled, no fog event is sent.
            if (!AIDirector2.IsEnabled)
            {
                return;
            }

            eventQueue.SendResponseEvent(new SerializableEventUpdateFog());
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                PVPHelpers.GameOverCheckEndTurn(pieceAndTurnController, eventQueue, GameHub.GameState);
            }

            
        }
    }
}
