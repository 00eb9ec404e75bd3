/*
 * Adds PVP round rules. Before an end-of-round response it requests an arena limit, and after the
 * response it ends the game once the round limit is met.
 */
using Boardgame.LevelLoading;
using Boardgame.PVP;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class EndRoundEventHander : CustomEventHandler
    {
        private readonly PieceAndTurnController pieceAndTurnController;
        private readonly GameStateMachine gameStateMachine;
        
        public EndRoundEventHander(PieceAndTurnController pieceAndTurnController, GameStateMachine gameStateMachine)
        {
            this.pieceAndTurnController = pieceAndTurnController;
            this.gameStateMachine = gameStateMachine;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                eventQueue.SendEventRequest(new SerializableEventLimitArena());                       // Limit the arena
            }
            
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            // The game ends when the current round reaches or passes the configured count. With
            // NumberOfRounds 10, rounds 10 and later end the game and round 9 does nothing. Other
            // modes never end here.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP && pieceAndTurnController.CurrentRound >= PVPGameConfiguration.Instance.NumberOfRounds)
            {
                PVPHelpers.EndGameAfterRoundLimitIsReached(eventQueue, GameHub.GameState, gameStateMachine.RoomSession.PvpSession);
            }
        }
    }
}
