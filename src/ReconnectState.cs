/*
 * Shows the reconnect menu after a disconnect and tries to reach the last known room. Enter wires
 * the menu's reconnect and leave callbacks, then either reconnects at once when auto-reconnect is
 * requested or waits for a click. A successful connection to the lobby triggers
 * OnConnectedAndJoinedLobby, which copies the stored room code into joinRoomCode and moves to a
 * new JoiningGameState. A failed attempt ends in OnDisconnected, which re-enables the retry
 * button, and leaving returns to the menu state.
 */
using Boardgame;
using Boardgame.NonVR;
using Boardgame.Rendering;
using Boardgame.SerializableEvents;
using ExternalMatchmaking;
using Photon.Realtime;
using Prototyping;
using UnityEngine;

public class ReconnectState : GameState {
  private GameStateMachine gsm;
  private ReconnectMenu reconnectMenu;

  public override GameStates GameStateID { get; } =
    GameStates.ReconnectState;

  public override bool AllowedTransitionTo(GameState toState) {
    // Only joining a room or returning to the menu may follow this state.
    return toState is JoiningGameState || toState is MenuState;
  }

  public override void Enter(GameStateMachine gsm) {
    this.gsm = gsm;
    gsm.onEnterGameState?.Invoke(GameStateID);

    if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
      NonVrInput.Instance.GameplayContext.SetCurrentContext(GameplayContextType.None);
    }

    reconnectMenu = gsm.reconnectMenu;
    reconnectMenu.Show();
    reconnectMenu.GetReconnectClickCallback = OnClickReconnect;
    reconnectMenu.GetLeaveGameClickCallback = OnClickLeaveGame;

    if (gsm.doAutoReconnect) {
      // The flag is consumed here, so the automatic attempt happens on this entry only; the button
      // stays hidden while it runs.
      gsm.doAutoReconnect = false;
      reconnectMenu.GetReconnectButton.SetActive(false);
      RG.Log("Will attempt auto-reconnect to game...");
      MotherTracker.startType = MotherTracker.StartType.Reconnect;
      TryReconnect();
    } else {
      gsm.cameraFadeController.FadeIn(0.2f);
      reconnectMenu.GetReconnectButton.SetActive(true);
      reconnectMenu.StatusText = gsm.GetLocalizedDisconnectedMsg();
      MotherTracker.startType = MotherTracker.StartType.Reconnect;
      EnableButtonClicks(true);
    }

    // Clear drops the disconnected players and ban lists but keeps myLastKnownRoomCode, which
    // ReconnectToRoom reads later.
    gsm.reconnectController.Clear();
  }

  private void OnClickReconnect() {
    // The button stays disabled until OnDisconnected re-enables it after a failed attempt.
    EnableButtonClicks(false);
    TryReconnect();
  }

  private void OnClickLeaveGame() {
    RG.Log("Unable to reconnect to Photon. Back To Main Menu..");
    reconnectMenu.StatusText =
      gsm.GetLocalizedUnableToConnectMsg();
    reconnectMenu.GetReconnectButton.SetActive(false);
    EnableButtonClicks(true);

    // Fades in only if the screen is still faded out.
    if (gsm.cameraFadeController.State ==
        CameraFadeController.FadeState.FadedOut) {
      gsm.cameraFadeController.FadeIn(0.2f);
    }

    reconnectMenu.Hide();
    gsm.GoToState(gsm.menuState);
  }

  private void OnClickLeaveGameAfterReconnect() {
    // Once the room join has started, leaving only raises the flag that states such as
    // PVPQuickPlayState check in Update.
    gsm.goBackToMenuState = true;
  }

  private void EnableButtonClicks(bool enabled) {
    reconnectMenu.SetDisabledStateOnReconnectButton(!enabled);
  }

  public void TryReconnect() {
    RG.Log("Reconnecting to game..");
    reconnectMenu.StatusText = gsm.GetLocalizedReconnectingMsg();
    // This only connects; joining the room waits for OnConnectedAndJoinedLobby.
    gsm.networkController.Connect(gsm.connectionStringProvider
                                    .GetConnectionString());
  }

  public override void Update(GameStateMachine gsm) {
    gsm.cameraMoveAndScaleControl.Tick();
  }

  public override void OnConnectedAndJoinedLobby() {
    RG.Log(
      "Successfully reconnected to Photon. Trying to join room " +
      gsm.reconnectController.myLastKnownRoomCode);
    ReconnectToRoom();
  }

  private void ReconnectToRoom() {
    // Uses the room name that PVPQuickPlayState stored when the local player joined the game.
    gsm.joinRoomCode = gsm.reconnectController.myLastKnownRoomCode;
    reconnectMenu.GetLeaveGameClickCallback =
        OnClickLeaveGameAfterReconnect;
    gsm.GoToState(new JoiningGameState());
  }

  public override void OnDisconnected(DisconnectCause cause) {
    RG.Log("Unable to reconnect to Photon. Promting to try again..");
    reconnectMenu.StatusText =
        gsm.GetLocalizedUnableToConnectMsg();
    reconnectMenu.GetReconnectButton.SetActive(true);
    // The reconnect button is reactivated and reselected so that a retry is one press away.
    reconnectMenu.TryReselectReconnectButton();
    EnableButtonClicks(true);

    if (gsm.cameraFadeController.State ==
        CameraFadeController.FadeState.FadedOut) {
      gsm.cameraFadeController.FadeIn(0.2f);
    }
  }
}
