/*
 * Runs the end of a non-PVP game. On a play-again rejoin, Enter only reshows the post-game UI.
 * Otherwise it records the local player's character classes, unloads the level, shows results once
 * unloading finishes, and plays the win or fail sound. Either way it sends the saved rank through
 * the event queue and updates server properties. Player departures and master changes refresh the
 * play-again button, and Exit hides the UI, saves player data asynchronously and resets the hub.
 */
using System;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Photon.Realtime;
using Prototyping;

public class PostGameState : GameState {
  public override GameStates GameStateID => GameStates.PostGameState;

  public override bool AllowSetTimescaleToZero => true;

  public override bool AllowedTransitionTo(GameState toState) {
    return true;
  }

  private GameStateMachine gsm;

  public override void Enter(GameStateMachine gsm) {
    this.gsm = gsm;
    gsm.onEnterGameState?.Invoke(GameStateID);

    gsm.postGameController.ClearPodiums();

    // if now came from self (in case of online play again),
    // only enable the post game ui.
    if (gsm.joinedFromState == GameStates.PostGameState) {
      // The rejoin path shows the summary with won set to false, floor 0 and the basement scene,
      // without unloading anything.
      gsm.currentSceneName = "BasementFloor";
      gsm.postGameController.PrepareAndShowPostGameUI(false, 0,
          "BasementFloor");
    } else {
      // add characters to playercardpool
      foreach (Piece piece in gsm.pieceAndTurnController
                 .GetPlayerPieces(PlayerHub.MyPlayerID)) {
        // The board id of each of my pieces is added before the level goes away.
        gsm.postGameController.AddCurrentCharacterClass(
            piece.boardPieceId);
      }

      // The callback reads currentFloorIndex and currentSceneName when unloading finishes, so the
      // finished level's name reaches OnLevelUnloaded before being overwritten with BasementFloor.
      gsm.levelManager.UnloadLevel(gsm.levelManager.GetCurrentLevel(),
                                   () => {
                                     OnLevelUnloaded(
                                         gsm.currentFloorIndex,
                                         gsm.currentSceneName);
                                     gsm.currentSceneName
                                         = "BasementFloor";
                                   });

      // EndSequence is called right after the unload is requested, without waiting for the
      // callback.
      gsm.levelManager.GetLevelSequence().EndSequence();

      if (gsm.gameWasWon) {
        MotherbrainAudio.GameWin();
      } else {
        MotherbrainAudio.GameFailed();
      }
    }

    GameUI.HideAndResetHandTurnIndicator();
    // Cleared so that a later entry is not mistaken for a play-again rejoin.
    gsm.joinedFromState = GameStates.NotSpecified;

    // Every entry, rejoin or not, announces this player's saved rank over the event queue.
    gsm.serializableEventQueue.SendEventRequest(
        new SerializableEventSetRank(
            gsm.networkController.PlayerID,
            gsm.playerDataController.GetSavedRank()));
    gsm.UpdateServerProperties();
  }

  public override void Update(GameStateMachine gsm) {
    gsm.serializableEventQueue.Tick();
    if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
      gsm.cameraMoveAndScaleControl.Tick();
    }
  }

  private void OnLevelUnloaded(int floorIndex,
                               string sceneName) {
    gsm.postGameController.PrepareAndShowPostGameUI(
        gsm.gameWasWon, floorIndex,
        sceneName);
    // Fires once the results UI has been prepared from the unloaded level's data.
    gsm.onLoadEndScreenComplete.Invoke();
  }

  public override void OnOtherPlayerLeftGame(PlayerId playerID,
                                             int playerSlot) {
    RG.Log("Connection",
           $"Other player {playerID} with slot {playerSlot} left the game");
    // Because players have left, room is elligible for play again
    gsm.postGameController.SetPlayAgainButton(
        gsm.networkController.IsMasterClient);
    SerializableEvent playerDisconnectedEvent =
        SerializableEvent.CreateOnOtherPlayerDisconnect(
            BoardgameActionOnOtherPlayerDisconnect.DisconnectState
                .PostGameState, playerID);
    gsm.serializableEventQueue.SendEventRequest(playerDisconnectedEvent);
  }

  public override void OnMasterClientChanged(
      NetworkPlayer newMasterClient) {
    // Passes whether this client is now master, so the play-again button follows a host change.
    gsm.postGameController.SetPlayAgainButton(
        gsm.networkController.IsMasterClient);
  }

  /// <summary>
  /// Empty override: pausing does nothing in this state.
  /// </summary>
  public override void OnGamePaused() { }

  public override void Exit(GameStateMachine gsm) {
    gsm.handMenuController.HideHandMenu();
    gsm.postGameController.HidePostGameUI();
    // The save runs with callbacks that only log; the progress collector and hub are reset right
    // after the call, without waiting for them.
    gsm.playerDataController.SavePlayerDataToStorage(() => {
      RG.Log("Player data saved successfully.");
    }, () => {
      RG.Log("Player data save failed.");
    });
    gsm.playerDataController.ResetPlayerProgressCollector();
    GameHub.Reset();
  }

  public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID,
                                               int playerSlot) {
    gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
  }


  public override void OnDisconnected(DisconnectCause disconnectCause) {
    MotherTracker.TrackEndOfGame(gsm.pieceAndTurnController
                                     .GetDeadPlayerPieces()
                                     .Count, gsm.pieceAndTurnController
                                     .GetPlayerPieces().Count,
                                 MotherTracker
                                     .EndOfGameContext.Disconnect,
                                 disconnectCause);
    SerializableEventQueue.DisconnectLocalPlayer(
        BoardgameActionOnLocalPlayerDisconnect.DisconnectContext
            .ReconnectState);
  }
}
