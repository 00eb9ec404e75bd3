/*
 * Holds two steps shared by the game states. PrepareGameStateMachineForNewGame runs after the room
 * is joined: it registers the local player in the player hub, sets up the game systems and queues
 * the start events. GoBackToMainMenu decides, after a connection loss, between returning to the
 * menu and disconnecting the local player toward reconnect.
 */
using Boardgame;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Fidelity.Localization;
using Photon.Pun;

public static class GameStateMachineHelpers
{
    public static void PrepareGameStateMachineForNewGame(GameStateMachine gsm)
    {
        PlayerId myPlayerID = gsm.networkController.PlayerID;
        string accountID = gsm.playerDataController.GetAccountID();
        // The slot assigned here is passed to SetupGameSystems below, so the player must be
        // registered before the systems are set up.
        int slotIndex = PlayerHub.AssignSlotToPlayer(myPlayerID, accountID);
        gsm.UpdateServerProperties();
        MotherbrainPlatform playerPlatform = gsm.playerDataController.GetPlayerPlatform();
        PlayerHub.SetPlayerBackendId(myPlayerID, gsm.playerDataController.GetPlayerBackendId());
        PlayerHub.SetPlayerPlatform(myPlayerID, playerPlatform);
        if (gsm.debugOfflineMode)
        {
            PlayerHub.SetPlayerNickName(myPlayerID, "offline");
        }
        else
        {
            string playerNickName = gsm.playerDataController.GetPlayerNickName();
            PlayerHub.SetPlayerNickName(myPlayerID, playerNickName);
        }

        gsm.SetupGameSystems(myPlayerID, slotIndex);
        gsm.lobby.HideMenu();
        gsm.UpdateRoomCodeSigns();
        gsm.reconnectController.myLastKnownRoomCode = PhotonNetwork.CurrentRoom.Name;
        gsm.reconnectController.SetBannedPlayers(accountID, gsm.userBlocking.GetPlayerBlockedUsers);
        // Events run at once on this path, while JoiningGameState sets the flag to true before
        // sending its join request.
        gsm.serializableEventQueue.skipEventsUntilNewPlayerJoin = false;
        if (gsm.levelSequence != null)
        {
            // Start events are queued only when a level sequence is set. A game created from a
            // save queues the continue event and marks the tracker start type as a load.
            if (!gsm.createdGameFromSave)
            {
                gsm.serializableEventQueue.SendEventRequest(new SerializableEventStartNewGame(gsm.levelSequence));
            }
            else
            {
                MotherTracker.startType = MotherTracker.StartType.LoadFromSave;
                gsm.serializableEventQueue.SendEventRequest(new SerializableEventContinueSavedGame(gsm.levelSequence));
            }

            gsm.serializableEventQueue.SendEventRequest(new SerializableEventSetPlayerCosmetics(gsm.networkController.PlayerID, gsm.playerDataController.GetPlayerCosmetics(), DataKeys.CosmeticType.MaskCosmetic));
            gsm.serializableEventQueue.SendEventRequest(new SerializableEventSetRank(gsm.networkController.PlayerID, gsm.playerDataController.GetSavedRank()));
        }

        gsm.onCreateGameSuccess?.Invoke(PhotonNetwork.CurrentRoom.Name);
        // Public games only set this flag on the machine; room visibility is not changed here.
        if (gsm.createGameMode == CreateGameMode.Public)
        {
            gsm.setRoomVisibleAfterNewGame = true;
        }
    }

    public static void GoBackToMainMenu(GameStateMachine gsm, bool canGoBackToMenu)
    {
        // Goes to the menu when the caller still allowed it or no disconnect happened during
        // new-game start. Both failure callbacks fire once and are then cleared, so they cannot
        // fire again. Otherwise the local player is disconnected with the reconnect-state context.
        if (canGoBackToMenu || !gsm.disconnectedInStartNewGame)
        {
            gsm.onCreateGameFailure?.Invoke();
            gsm.onJoinedRoomFailure?.Invoke(0);
            gsm.onCreateGameFailure = null;
            gsm.onJoinedRoomFailure = null;
            gsm.GoToState(gsm.menuState);
        }
        else
        {
            SerializableEventQueue.DisconnectLocalPlayer(Boardgame.BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.ReconnectState);
        }
    }
}
