/*
 * After another player's disconnect event resolves, and only in PVP, hands the disconnected
 * player's id, the event queue and GameHub.GameState to PVPHelpers for its game-over check; in
 * other modes it does nothing further.
 */
using Boardgame.BoardEntities;
using Boardgame.PVP;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class OnOtherPlayerDisconnectEventHandler : CustomEventHandler
    {
        private readonly PieceAndTurnController pieceAndTurnController;

        public OnOtherPlayerDisconnectEventHandler(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
        }

        public OnOtherPlayerDisconnectEventHandler()
        {
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {

        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            // The cast runs before the mode check, so a different event type throws here in any
            // mode.
            var evt = (SerializableEventOnOtherPlayerDisconnect)serializableEvent;

            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                PVPHelpers.GameOverCheckOnOtherPlayerDisconnect(evt.DisconnectedPlayerId, eventQueue, GameHub.GameState);
            }
        }
    }
}
