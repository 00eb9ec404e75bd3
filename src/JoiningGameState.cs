/*
 * Joins an existing room, either by an explicit room code or by codes queued from lobby
 * matchmaking, and falls back to hosting through the creating state when no room can be joined.
 * Enter connects first when needed, and OnConnectedAndJoinedLobby then calls JoinRoom. Once the
 * room is joined, the client queues its join and profile events. OnLocalPlayerJoinedGame then sets
 * up the game systems and moves to the state the room is in. Whether canGoBackToMenu is still true
 * decides if a cancel or disconnect returns straight to the menu or goes through leaving the room
 * or disconnecting the local player. JoinRoom clears the flag when a join is attempted.
 */
using Boardgame;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Photon.Pun;
using Photon.Realtime;

public class JoiningGameState : GameState
{
    private GameStateMachine gsm;

    private bool canGoBackToMenu;

    private bool goingBackToMenuState;

    private bool hostGameAfterMatchMakingFailed;

    private MatchmakingController matchmakingController;

    public override GameStates GameStateID => GameStates.JoiningGameState;

    private LobbyMatchmakingController LobbyMatchmakingController => matchmakingController?.LobbyMatchmakingController;

    /// <summary>
    /// Returns true for the menu, playing, post-game, shopping, creating, reconnect, team-select,
    /// get-ready, PVP shopping, PVP post-game and map-vote states, and false for any other target.
    /// </summary>
    public override bool AllowedTransitionTo(GameState toState)
    {
        if (!(toState is MenuState) && !(toState is PlayingState) && !(toState is PostGameState) && !(toState is ShoppingState) && !(toState is CreatingGameState) && !(toState is ReconnectState) && !(toState is TeamSelectState) && !(toState is TeamSelectGetReadyState) && !(toState is PVPShoppingState) && !(toState is PvpPostGameState))
        {
            return toState is PVPMapVoteState;
        }

        return true;
    }

    public JoiningGameState()
    {
        // Without a controller, LobbyMatchmakingController yields null, so every matchmaking check
        // below reads as no codes.
        matchmakingController = null;
    }

    public JoiningGameState(MatchmakingController matchmakingController)
    {
        // This state disposes the passed controller in Exit.
        this.matchmakingController = matchmakingController;
    }

    public override void Enter(GameStateMachine gsm)
    {
        this.gsm = gsm;
        gsm.onEnterGameState?.Invoke(GameStateID);
        canGoBackToMenu = true;
        goingBackToMenuState = false;
        hostGameAfterMatchMakingFailed = false;
        // Unlike CreatingGameState, offline mode also takes the connect path, so a join always
        // runs online.
        if (gsm.networkController.Connected && !gsm.networkController.IsOfflineMode)
        {
            JoinRoom();
            return;
        }

        gsm.networkController.IsOfflineMode = false;
        gsm.networkController.Connect(gsm.connectionStringProvider.GetConnectionString());
    }

    public override void Update(GameStateMachine gsm)
    {
        gsm.cameraMoveAndScaleControl.Tick();
        gsm.serializableEventQueue.Tick();
        // A cancel before any join attempt goes straight to the menu. After a join attempt has
        // cleared canGoBackToMenu, a back-to-menu request leaves the room instead.
        if (UserHasRequestedToCancel())
        {
            goingBackToMenuState = true;
            gsm.lobby.HideMenu();
            gsm.GoToState(gsm.menuState);
        }
        else if (gsm.goBackToMenuState && !canGoBackToMenu)
        {
            goingBackToMenuState = true;
            gsm.lobby.HideMenu();
            gsm.LeaveRoom(true);
        }
    }

    public override void OnJoinedRoom()
    {
        if (!UserHasRequestedToCancel())
        {
            canGoBackToMenu = false;
            Prototyping.RG.Log($"Sending join game request. My playerID: {gsm.networkController.PlayerID}");
            // Set before the join request is sent; the host path in
            // PrepareGameStateMachineForNewGame sets it to false.
            gsm.serializableEventQueue.skipEventsUntilNewPlayerJoin = true;
            // The join event carries account id, nick name, backend id and platform. Cosmetics,
            // rank, a hub update and blocked users follow in this order.
            gsm.serializableEventQueue.SendEventRequest(new SerializableEventNewPlayerJoin(gsm.networkController.PlayerID, gsm.playerDataController.GetAccountID(), gsm.playerDataController.GetPlayerNickName(), gsm.playerDataController.GetPlayerBackendId(), gsm.playerDataController.GetPlayerPlatform()));
            gsm.serializableEventQueue.SendEventRequest(new SerializableEventSetPlayerCosmetics(gsm.networkController.PlayerID, gsm.playerDataController.GetPlayerCosmetics(), DataKeys.CosmeticType.MaskCosmetic));
            gsm.serializableEventQueue.SendEventRequest(new SerializableEventSetRank(gsm.networkController.PlayerID, gsm.playerDataController.GetSavedRank()));
            gsm.serializableEventQueue.SendEventRequest(new SerializableEventUpdateGameHub());
            gsm.serializableEventQueue.SendEventRequest(new SerializableEventUpdateBlockedUsers(gsm.playerDataController.GetAccountID(), gsm.userBlocking.GetPlayerBlockedUsers));
        }
    }

    public override void OnLocalPlayerJoinedGame(PlayerId myPlayerId, int myPlayerSlot, GameStates activeGameState)
    {
        gsm.lobby.HideMenu();
        gsm.cameraFadeController.FadeIn();
        // Without a connection, only the menu is hidden and the fade runs; the system setup and
        // the state change are skipped.
        if (!PhotonNetwork.IsConnected)
        {
            return;
        }

        gsm.SetupGameSystems(myPlayerId, myPlayerSlot);
        gsm.lobby.SetRoomCodeSigns(PhotonNetwork.CurrentRoom.Name);
        gsm.reconnectController.myLastKnownRoomCode = PhotonNetwork.CurrentRoom.Name;
        gsm.onJoinedRoomSuccess?.Invoke(PhotonNetwork.CurrentRoom.Name);
        gsm.joinedFromState = activeGameState;
        gsm.voiceSettings.MuteAllIfVoiceChatIsRestricted();
        // The room's active state is stored in joinedFromState before the switch, and the machine
        // then enters that same state.
        gsm.GoToMatchState(activeGameState);
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        if (!UserHasRequestedToCancel() && !goingBackToMenuState)
        {
            canGoBackToMenu = false;
            Prototyping.RG.Log("Connection", $"OnPhotonJoinRoomFailed err: '{returnCode}', msg: '{message}'");
            // Join failures cascade. With no explicit code, the next matchmaking code is tried
            // first. For example, with codes A and B queued, a failed join of A joins B. If B also
            // fails and no code is left, the flag set when A was tried sends the client to create
            // a public game.
            if (string.IsNullOrEmpty(gsm.joinRoomCode) && (LobbyMatchmakingController?.HasRoomCode ?? false))
            {
                gsm.createGameMode = CreateGameMode.Public;
                JoinRoom();
                return;
            }

            if (string.IsNullOrEmpty(gsm.joinRoomCode) && hostGameAfterMatchMakingFailed)
            {
                gsm.createGameMode = CreateGameMode.Public;
                gsm.GoToState(gsm.creatingGameState);
                return;
            }

            // The group's room code names no room yet: this member hosts it (CreatingGameState takes the group's code) with the join's control type, as CreateGame sets it.
            if (gsm.playWithFriendsController.CheckState(out string groupRoomCode) && groupRoomCode == gsm.joinRoomCode && returnCode == ErrorCode.GameDoesNotExist)
            {
                gsm.createGameMode = CreateGameMode.Private;
                GameHub.SetControlType(gsm.levelSequence.controlType);
                // Another member may create it first (the create fails, and the state goes back to the menu): the menu then joins
                // that room, as the intent holds until PlayingState.
                MotherbrainGlobalVars.HasAutoStartLoadLevelIntent = true;
                gsm.GoToState(gsm.creatingGameState);
                return;
            }

            // Any other failure, such as a missing explicit code outside the group case, reports
            // the return code, fires the create-failure callback and returns to the menu.
            gsm.cameraFadeController.FadeIn();
            gsm.onJoinedRoomFailure?.Invoke(returnCode);
            gsm.onCreateGameFailure?.Invoke();
            gsm.GoToState(gsm.menuState);
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // Before any join attempt, a disconnect fires and clears both failure callbacks and goes
        // to the menu, unless a cancel is pending. After a join attempt, the callbacks fire
        // without being cleared, the event queue is unpaused, and the local player is disconnected
        // with the menu context.
        if (canGoBackToMenu)
        {
            if (!UserHasRequestedToCancel())
            {
                canGoBackToMenu = false;
                gsm.onCreateGameFailure?.Invoke();
                gsm.onJoinedRoomFailure?.Invoke(0);
                gsm.onCreateGameFailure = null;
                gsm.onJoinedRoomFailure = null;
                gsm.GoToState(gsm.menuState);
            }
        }
        else
        {
            gsm.onJoinedRoomFailure?.Invoke(0);
            gsm.onCreateGameFailure?.Invoke();
            SerializableEventQueue.GetInstance().awaitingPlayerAction = false;
            SerializableEventQueue.GetInstance().PauseExecution = false;
            SerializableEventQueue.DisconnectLocalPlayer(Boardgame.BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
        }
    }

    public override void OnMasterClientChanged(NetworkPlayer newMasterClient)
    {
        // A master-client change ends the join: only the joined-room failure callback fires, the
        // queue is unpaused, and the local player is disconnected with the menu context.
        gsm.onJoinedRoomFailure?.Invoke(0);
        SerializableEventQueue.GetInstance().awaitingPlayerAction = false;
        SerializableEventQueue.GetInstance().PauseExecution = false;
        SerializableEventQueue.DisconnectLocalPlayer(Boardgame.BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
    }

    public override void OnConnectedAndJoinedLobby()
    {
        JoinRoom();
    }

    private void JoinRoom()
    {
        if (!UserHasRequestedToCancel())
        {
            // Cleared before a target is chosen, so later back-to-menu requests go through
            // LeaveRoom in Update and the join-failure handler runs.
            canGoBackToMenu = false;
            // An explicit code takes priority. Otherwise the next matchmaking code is joined, with
            // hosting armed as the fallback. With neither, the client hosts directly.
            if (!string.IsNullOrEmpty(gsm.joinRoomCode))
            {
                PhotonNetwork.JoinRoom(gsm.joinRoomCode);
            }
            else if (LobbyMatchmakingController?.HasRoomCode ?? false)
            {
                hostGameAfterMatchMakingFailed = true;
                PhotonNetwork.JoinRoom(LobbyMatchmakingController.DequeueRoomCode);
            }
            else
            {
                gsm.GoToState(gsm.creatingGameState);
            }
        }
    }

    public override void Exit(GameStateMachine gsm)
    {
        // The controller handed over by MatchMakingState is disposed here even if matchmaking
        // codes remain.
        matchmakingController?.Dispose();
        gsm.lobby.EnableUserInput();
        gsm.reconnectMenu.Hide();
    }

    /// <summary>
    /// True only while a back-to-menu request is pending and no join attempt or callback has
    /// cleared canGoBackToMenu.
    /// </summary>
    private bool UserHasRequestedToCancel()
    {
        if (gsm.goBackToMenuState)
        {
            return canGoBackToMenu;
        }

        return false;
    }
}
