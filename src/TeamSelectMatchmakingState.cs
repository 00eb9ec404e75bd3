/*
 * The PvP matchmaking state. On entry it registers players, shows matchmaking and, on the master
 * client, hides and closes the room. It then subscribes to two team select events and starts
 * matchmaking with a new controller from the factory. When a room is joined, the master prepares
 * the state machine for a new game and other clients add the join-room events. Once the local
 * player has joined, the game systems are set up and the machine moves to TeamSelectGetReadyState.
 * Another player joining or leaving cancels matchmaking, and ClearState unsubscribes both handlers
 * and hides the view.
 */
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class TeamSelectMatchmakingState : GameState
{
    private GameStateMachine gsm;
    public override bool AllowedTransitionTo(GameState toState)
    {
        return true;
    }
    
    public override bool DelayRoomSessionResetOnLeave() => false;

    public override GameStates GameStateID => GameStates.TeamSelectMatchmakingState;

    public override void Enter(GameStateMachine gsm)
    {
        this.gsm = gsm;
        gsm.RoomSession.PvpSession.AddAllPlayersFromPlayerHub();
        gsm.RoomSession.TeamSelectController.ShowMatchmaking();

        // The room is both hidden and closed, so no one can find or enter it during matchmaking;
        // TeamSelectState reopens it.
        if (gsm.networkController.IsMasterClient)
        {
            gsm.networkController.SetRoomVisibile(false);
            gsm.networkController.SetRoomOpen(false);
        }
        
        // The handlers are attached before matchmaking starts, so they are in place for any event
        // it raises. ClearState removes both, so they do not stack up across entries.
        gsm.RoomSession.TeamSelectController.OnShouldReturnToTeamSelectState += OnShouldReturnToTeamSelectState;
        gsm.RoomSession.TeamSelectController.OnMatchmakingJoinRoomFailed += OnMatchmakingJoinRoomFailed;
        // Each entry asks the factory for a new matchmaking controller.
        gsm.RoomSession.TeamSelectController.StartMatchmaking(gsm.matchmakingControllerFactory.Create());

    }

    public override void Update(GameStateMachine gsm)
    {
        gsm.serializableEventQueue.Tick();
        gsm.cameraMoveAndScaleControl.Tick();
    }

    public override void Exit(GameStateMachine gsm)
    {
        ClearState();
    }

    public override void OnLocalPlayerLeftRoom()
    {
        // The null check comes first, so MatchmakingSuccess is never read from a missing session.
        // After a successful match the view and handlers are kept.
        if (gsm.RoomSession == null || !gsm.RoomSession.TeamSelectController.MatchmakingSuccess)
            ClearState();
    }

    private void ClearState()
    {
        // Guards against a session that was already reset, because this can run from
        // OnLocalPlayerLeftRoom.
        if (gsm.RoomSession != null)
        {
            gsm.RoomSession.TeamSelectController.OnShouldReturnToTeamSelectState -= OnShouldReturnToTeamSelectState;
            gsm.RoomSession.TeamSelectController.OnMatchmakingJoinRoomFailed -= OnMatchmakingJoinRoomFailed;
            gsm.RoomSession.TeamSelectController.Hide();
        }
    }

    public override void OnJoinedRoom()
    {
        // Only the master prepares the state machine for a new game; other clients add the
        // join-room events.
        if (gsm.networkController.IsMasterClient)
            GameStateMachineHelpers.PrepareGameStateMachineForNewGame(gsm);
        else
            JoinRoomController.AddJoinedRoomEvents(gsm.networkController, gsm.serializableEventQueue, gsm.playerDataController, gsm.userBlocking);
    }

    public override void OnLocalPlayerJoinedGame(PlayerId myPlayerId, int myPlayerSlot, GameStates activeGameState)
    {
        // Fades the camera in over 0.4 seconds.
        gsm.cameraFadeController.FadeIn(0.4f, false);

        gsm.SetupGameSystems(myPlayerId, myPlayerSlot);
        // Stores the current Photon room name as the last known room code, and the next line
        // passes the same name to the join-success listeners.
        gsm.reconnectController.myLastKnownRoomCode = PhotonNetwork.CurrentRoom.Name;
        gsm.onJoinedRoomSuccess?.Invoke(PhotonNetwork.CurrentRoom.Name);
        gsm.joinedFromState = activeGameState;
        gsm.voiceSettings.MuteAllIfVoiceChatIsRestricted();
        // Joining the room finishes matchmaking, so the machine goes on to the ready check.
        gsm.GoToState(new TeamSelectGetReadyState());
    }

    public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID, int playerSlot)
    {
        gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
        // Another player arriving in this room stops matchmaking, as a player leaving does below.
        gsm.RoomSession.TeamSelectController.CancelMatchmaking();
    }

    public override void OnOtherPlayerLeftGame(PlayerId playerID, int playerSlot)
    {
        Prototyping.RG.Log("Connection", $"Other player {playerID} with slot {playerSlot} left the game");
        var boardgameEvent = SerializableEvent.CreateOnOtherPlayerDisconnect(BoardgameActionOnOtherPlayerDisconnect.DisconnectState.TeamSelect, playerID);
        gsm.serializableEventQueue.SendEventRequest(boardgameEvent);
        gsm.RoomSession.TeamSelectController.CancelMatchmaking();
    }

    public override void OnDisconnected(DisconnectCause disconnectCause)
    {
        SerializableEventQueue.DisconnectLocalPlayer(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.ReconnectState);
    }

    private void OnShouldReturnToTeamSelectState()
    {
        // Team select asked to go back, so control passes to the state machine's own route to the
        // team select state.
        gsm.GoToTeamSelectState();
    }

    private void OnMatchmakingJoinRoomFailed()
    {
        // Reports failure to both the join and the create listeners, passing 0 as the join failure
        // code.
        gsm.onJoinedRoomFailure?.Invoke(0);
        gsm.onCreateGameFailure?.Invoke();
        // Both queue flags are cleared on the queue instance before the local player is
        // disconnected.
        SerializableEventQueue.GetInstance().awaitingPlayerAction = false;
        SerializableEventQueue.GetInstance().PauseExecution = false;
        // Uses the menu context, unlike OnDisconnected, which uses the reconnect context.
        SerializableEventQueue.DisconnectLocalPlayer(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
    }

}
