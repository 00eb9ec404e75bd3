/*
 * After an end-of-turn response in PVP mode, runs the game-over check with the turn controller,
 * the event queue and the current game state; other modes do nothing.
 */
using Boardgame.PVP;
using Boardgame.SerializableEvents.CustomEventHandlers;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class EndTurnEventHander : CustomEventHandler
    {
        private readonly PieceAndTurnController pieceAndTurnController;

        public EndTurnEventHander(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            // This is the same PVP check that EndActionEventHandler runs after an action.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                PVPHelpers.GameOverCheckEndTurn(pieceAndTurnController, eventQueue, GameHub.GameState);
            }
        }
    }
}
