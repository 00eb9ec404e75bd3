/*
 * Shows the PVP results screen: Enter clears the shared podiums and shows the PVP post-game
 * controller, and Update ticks events and, on VR, the camera. Exit hides the screen and resets the
 * hub. When another player leaves, the departure goes out as a PostGameState disconnect event, and
 * the play-again button is shown according to whether this client is master.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Photon.Realtime;
using Prototyping;

public class PvpPostGameState : GameState {
  public override GameStates GameStateID =>
      GameStates.PVPPostGameState;

  public override bool AllowSetTimescaleToZero => true;

  public override bool AllowedTransitionTo(GameState toState) {
    return true;
  }

  private GameStateMachine gsm;

  public override void Enter(GameStateMachine gsm) {
    this.gsm = gsm;
    gsm.onEnterGameState?.Invoke(GameStateID);
    // The podiums belong to the non-PVP post-game controller and are cleared before the PVP screen
    // appears.
    gsm.postGameController.ClearPodiums();
    gsm.pvpPostGameController.Show();
  }

  public override void Update(GameStateMachine gsm) {
    gsm.serializableEventQueue.Tick();
    if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
      gsm.cameraMoveAndScaleControl.Tick();
    }
  }

  public override void OnOtherPlayerLeftGame(PlayerId playerID,
                                             int playerSlot) {
    RG.Log("Connection",
           $"Other player {playerID} with slot {playerSlot} left the game");
    SerializableEvent playerDisconnectedEvent =
        SerializableEvent.CreateOnOtherPlayerDisconnect(
            BoardgameActionOnOtherPlayerDisconnect.DisconnectState
                .PostGameState, playerID);
    gsm.serializableEventQueue.SendEventRequest(playerDisconnectedEvent);

    // Because players have left, room is elligible for play again
    gsm.pvpPostGameController.ShowPlayAgainButton(
        gsm.networkController.IsMasterClient);
  }

  public override void Exit(GameStateMachine gsm) {
    gsm.handMenuController.HideHandMenu();
    gsm.pvpPostGameController.Hide();
    GameHub.Reset();
  }

  public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID,
                                               int playerSlot) {
    gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
  }
}
