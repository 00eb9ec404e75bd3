/*
 * After each ready-to-exit-shop response, checks whether enough pieces have readied up to end the
 * shop phase, and if so requests an end-level event. The rule depends on the game mode. Skirmish
 * compares one count with the shop controller's piece total, PVP does nothing here, and every
 * other mode requires each seated player to have readied all of their pieces.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.LevelLoading;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class ReadyToExitShopEventHandler : CustomEventHandler
    {
        private CardShopController cardShopController;
        private PieceAndTurnController pieceAndTurnController;
        private PVPShopController pvpShopController;
        
        public ReadyToExitShopEventHandler(CardShopController cardShopController, PVPShopController pvpShopController, PieceAndTurnController pieceAndTurnController )
        {
            this.cardShopController = cardShopController;
            this.pieceAndTurnController = pieceAndTurnController;
            this.pvpShopController = pvpShopController;
        }
        
        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            var serializableEventReadyToExitShop = (SerializableEventReadyToExitShop) serializableEvent;
            switch (GameHub.GetGameMode)
            {
                case GameHub.GameMode.Skirmish:
                    // The local player's count plus one for this event must reach SkirmishPieces.
                    // For example, 2 stored and 3 pieces gives 3 >= 3, which ends the level.
                    if (serializableEventReadyToExitShop.playersReadyToExitCount.GetValueOrDefault(PlayerHub.MyPlayerID) + 1 >= cardShopController.SkirmishPieces)
                    {
                        eventQueue.SendEventRequest(new SerializableEventEndLevel());
                    }
                    break;
                case GameHub.GameMode.PVP:
                    break;
                default:
                    
                    // Starts true, so when no slot holds a player the level ends at once.
                    bool playerReady = true;
                    for (int i = 0; i < PlayerHub.MaxSlot; i++)
                    {
                        if (PlayerHub.SlotHasPlayer(i))
                        {
                            PlayerId playerId = PlayerHub.GetPlayerFromSlot(i);
                            int playerPieceCount = pieceAndTurnController.GetPlayerPieces(playerId).Count;
                            var readyCount =
                                serializableEventReadyToExitShop.playersReadyToExitCount.GetValueOrDefault(playerId, 0);
                            
                            
                            // The sender's count gets one extra for this event. For example, a
                            // sender with 2 pieces and 1 stored reaches 2 and passes.
                            if (serializableEventReadyToExitShop.senderPlayerId == playerId)
                            {
                                readyCount += 1;
                            }

                            // One player falling short stops the scan, and the level end is not
                            // requested.
                            if (readyCount < playerPieceCount)
                            {
                                playerReady = false;
                                break;
                            }
                        }
                    }

                    if (playerReady)
                    {
                        // Every player has readied up, so end the shop phase
                        eventQueue.SendEventRequest(new SerializableEventEndLevel());
                    }
                    break;
            }
        }
    }
}
