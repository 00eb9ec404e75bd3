/*
 * Before a hero selection is answered, gives the event a new network id and a team based on the
 * game mode; in debug swap mode it instead puts the hero on the team opposite the local player's
 * active piece. After the selection resolves, it queues a request to set the player's board piece
 * to that hero, then a fog update.
 */
using Boardgame.BoardEntities;
using Boardgame.Networking;
using System;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class SelectHeroEventHandler : CustomEventHandler
    {
        private readonly INetworkController networkController;
        private readonly PieceAndTurnController pieceAndTurnController;

        public SelectHeroEventHandler(INetworkController networkController, PieceAndTurnController pieceAndTurnController)
        {
            this.networkController = networkController;
            this.pieceAndTurnController = pieceAndTurnController;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            SerializableEventSelectHero selectHeroEvent = (SerializableEventSelectHero)serializableEvent;
            selectHeroEvent.photonId = networkController.AllocateNetworkID();
            // GetHeroTeam throws in any mode other than Multiplayer, Skirmish and PVP, so such an
            // event fails before the swap check.
            selectHeroEvent.team = GetHeroTeam(selectHeroEvent.playerId);

            // The swap flag is cleared even when no active piece is found, so it affects one
            // selection only, and the mode-based team then stands.
            if (eventQueue.debugSwapHeroForPVP)
            {
                // Get the HOST hero and post the new hero as opposing it
                var hostPiece = pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
                if (hostPiece != null)
                {
                    selectHeroEvent.team = TeamData.GetOtherTeam(hostPiece.Team);
                }
                eventQueue.debugSwapHeroForPVP = false;
            }
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            SerializableEventSelectHero selectHeroEvent = (SerializableEventSelectHero)serializableEvent;
            // The two requests are queued in this order.
            eventQueue.SendEventRequest(SerializableEvent.CreateSetPlayerBoardPiece(selectHeroEvent.playerId, selectHeroEvent.hero));
            eventQueue.SendEventRequest(new SerializableEventUpdateFog());
        }

        /// <summary>
        /// Multiplayer and Skirmish put every hero on team one; PVP uses the player's own team.
        /// </summary>
        private Team GetHeroTeam(PlayerId playerID)
        {
            GameHub.GameMode gameMode = GameHub.GetGameMode;

            switch (gameMode)
            {
                case GameHub.GameMode.Multiplayer:
                case GameHub.GameMode.Skirmish:
                    return Team.One;

                case GameHub.GameMode.PVP:
                    return PlayerHub.GetPlayerTeam(playerID);

                default:
                    throw new Exception($"Cannot assign a hero team for player {playerID} in gamemode {gameMode}");
            }
        }
    }
}
