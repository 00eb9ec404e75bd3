/*
 * Drives quick-play PVP matchmaking as a chain of callbacks. Entering forces online mode, clears
 * any join code, and starts a room-list search. That search hands over to external matchmaking,
 * which in turn leads to creating a public room. Once a room is joined, the master client prepares
 * a fresh game while other clients register joined-room events. OnLocalPlayerJoinedGame then sets
 * up game systems and hands over to the match state. The matchmaking controller comes in through
 * the constructor and is disposed on Exit.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardgameActions;
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using ExternalMatchmaking;
using Photon.Pun;
using Photon.Realtime;
using Prototyping;

public class PVPQuickPlayState : GameState {
  private GameStateMachine gsm;
  private MatchmakingController matchmaking;

  public PVPQuickPlayState(MatchmakingController matchmakingController) {
    matchmaking = matchmakingController;
  }

  public override bool AllowedTransitionTo(GameState toState) {
    return true;
  }

  public override void Enter(GameStateMachine gsm) {
    this.gsm = gsm;
    gsm.networkController.IsOfflineMode = false;
    gsm.joinRoomCode = "";
    StartMatchmaking();
  }

  private void StartMatchmaking() {
    // Only the default branch exists, so every platform takes the room-list path.
    switch (MotherbrainGlobalVars.SelectedPlatform) {
      default: {
        StartRoomListMatchmaking();
        break;
      }
    }
  }

  private void StartRoomListMatchmaking() {
    // Only PVP rooms whose game state is TeamSelect are eligible, and the results are shuffled.
    LobbyMatchmakingController.Configuration lobbyConfig =
        new LobbyMatchmakingController.Configuration {
          matchMakingGameType = GameType.PVP,
          matchMakeAnyGame = false,
          shuffleResults = true,
          allowedGameStates =
              new List<GameStates>() { GameStates.TeamSelect },
        };

    // StartExternalMatchmaking is passed as the callback that continues the chain after the
    // room-list step.
    matchmaking.StartRoomListMatchmaking(
        lobbyConfig, StartExternalMatchmaking);
  }

  private void StartExternalMatchmaking() {
    RoomOptions roomOptions = GameStateMachine.GetPhotonRoomOptions(
        GameStates.TeamSelectMatchmakingState, GameType.PVP, GameHub.CurrentFloorIndex, false, true);
    MatchmakingController.ExternalMatchmakingConfig
        externalMatchmakingConfig =
            new MatchmakingController.ExternalMatchmakingConfig {
              matchType = MatchType.PVPCasual,
              autoJoinOnSuccess = true,
              roomOptions = roomOptions,
              debugForceFailure = true,
            };

    // onSuccess is null and autoJoinOnSuccess is set in the config; CreateRoom is the remaining
    // callback in the chain.
    matchmaking.StartExternalMatchmaking(
        externalMatchmakingConfig,
        onSuccess: null,
        CreateRoom);
  }

  private void CreateRoom() {
    // Matchmaking is cleared before handing over to creatingGameState with a public game mode.
    matchmaking.Clear();
    gsm.createGameMode = CreateGameMode.Public;
    gsm.GoToState(gsm.creatingGameState);
  }

  public override void Exit(GameStateMachine gsm) {
    matchmaking.Dispose();
  }

  public override void Update(GameStateMachine gsm) {
    gsm.cameraMoveAndScaleControl.Tick();
    gsm.serializableEventQueue.Tick();

    // Checked every frame; when the flag is set, this state answers by hiding the lobby menu and
    // leaving the room.
    if (gsm.goBackToMenuState) {
      gsm.lobby.HideMenu();
      gsm.LeaveRoom();
    }
  }

  public override void OnDisconnected(DisconnectCause cause) {
    // Fails any pending join callback (with code 0) and create callback, and unblocks the event
    // queue, before disconnecting back to the menu.
    gsm.onJoinedRoomFailure?.Invoke((short)0);
    gsm.onCreateGameFailure?.Invoke();
    SerializableEventQueue.GetInstance().awaitingPlayerAction = false;
    SerializableEventQueue.GetInstance().PauseExecution = false;
    SerializableEventQueue.DisconnectLocalPlayer(
        BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
  }

  public override void OnJoinedRoom() {
    if (gsm.networkController.IsMasterClient) {
      GameStateMachineHelpers.PrepareGameStateMachineForNewGame(gsm);
    } else {
      matchmaking.AddJoinedRoomEvents();
    }
  }

  public override void OnLocalPlayerJoinedGame(PlayerId myPlayerId,
                                               int myPlayerSlot,
                                               GameStates activeGameState) {
    gsm.lobby.HideMenu();
    gsm.cameraFadeController.FadeIn(0.4f);
    // The lobby is hidden and the fade started even when the connection has dropped; only the room
    // setup below is skipped.
    if (!PhotonNetwork.IsConnected) {
      return;
    }

    gsm.SetupGameSystems(myPlayerId, myPlayerSlot);

    gsm.lobby.SetRoomCodeSigns(PhotonNetwork.CurrentRoom.Name);

    // Stored so ReconnectState can later put this room name into joinRoomCode and rejoin it.
    gsm.reconnectController.myLastKnownRoomCode =
        PhotonNetwork.CurrentRoom.Name;

    gsm.onJoinedRoomSuccess?.Invoke(PhotonNetwork.CurrentRoom.Name);
    // Later states read this value: PVPShoppingState treats PVPShoppingState here as joining
    // mid-shop and opens the shop at once.
    gsm.joinedFromState = activeGameState;

    gsm.voiceSettings.MuteAllIfVoiceChatIsRestricted();
    gsm.GoToMatchState(activeGameState);
  }
}
