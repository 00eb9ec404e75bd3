/*
 * After a concede event resolves in a PVP game, checks which teams still have pieces not owned by
 * the conceding player. If Team.One or Team.Two has none left, it requests a PVP game-over that
 * names the winner. Outside PVP it logs an error and stops, and a conceding player with no pieces
 * changes nothing.
 */
using System.Linq;
using Boardgame.BoardEntities;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class ConcedeEventHandler : CustomEventHandler
    {
        private readonly PieceAndTurnController pieceAndTurnController;

        public ConcedeEventHandler(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if(GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                Prototyping.RG.LogError("Condede event received in non PVP game. This should not happen!");
                return;
            }
            SerializableEventConcede evt = (SerializableEventConcede)serializableEvent;
            var playerId = evt.playerID;
            if (!pieceAndTurnController.PlayerHasPieces(evt.playerID))
            {
                return;
            }
            var allPlayerPieces = pieceAndTurnController.GetPlayerPieces(playerId);
            bool playerOneAlive = false;
            bool playerTwoAlive = false;
            foreach (var piece in pieceAndTurnController.GetPlayerPieces())
            {
                // The conceder's own pieces are skipped so they cannot keep their team alive;
                // teams other than One and Two are ignored.
                if(!allPlayerPieces.Contains(piece))
                {
                    if(piece.Team == Team.One)
                    {
                        playerOneAlive = true;
                    } else if (piece.Team == Team.Two)
                    {
                        playerTwoAlive = true;
                    }
                }
            }
            if(!playerOneAlive || !playerTwoAlive)
            {
                // If a Team.Two player concedes and no other Team.Two pieces remain, One wins. If
                // neither team has pieces left, the check below makes Two the winner. If both
                // teams still have pieces, no event is sent.
                var winner = Team.One;
                if (!playerOneAlive)
                {
                    winner = Team.Two;
                }
                // Sent with ranOutOfRounds false because the game ended by concession rather than by
                // running out of rounds.
                eventQueue.SendEventRequest(new SerializableEventPVPGameOver(winner, ranOutOfRounds: false));
            }
        }
    }
}
