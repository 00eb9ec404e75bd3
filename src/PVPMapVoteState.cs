/*
 * Runs the PVP map vote phase: Enter stores the state machine and shows the room session's map
 * vote controller, and Update ticks the event queue and camera each frame. Exit and the local
 * player leaving both hide it again. Other players' joins go to the avatars and the vote
 * controller, and their departures go out through the serializable event queue.
 */
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Photon.Realtime;
using Prototyping;

public class PVPMapVoteState : GameState {
  public override bool AllowedTransitionTo(GameState toState) {
    return true;
  }

  public override GameStates GameStateID {
    get { return GameStates.PVPMapVoteState; }
  }

  private GameStateMachine gsm;

  public override void Enter(GameStateMachine gsm) {
    this.gsm = gsm;
    gsm.RoomSession.MapVoteController.Show(true);
  }

  public override void Update(GameStateMachine gsm) {
    gsm.serializableEventQueue.Tick();
    gsm.cameraMoveAndScaleControl.Tick();
  }

  public override void Exit(GameStateMachine gsm) {
    ClearState();
  }

  public override void OnLocalPlayerLeftRoom() {
    ClearState();
  }

  /// <summary>
  /// Shared by Exit and OnLocalPlayerLeftRoom; the null-conditional lets it run even when the room
  /// session is already gone.
  /// </summary>
  private void ClearState() {
    gsm.RoomSession?.MapVoteController.Hide();
  }

  public override void OnOtherPlayerLeftGame(PlayerId playerID,
                                             int playerSlot) {
    RG.Log("Connection",
           $"Other player {playerID} with slot {playerSlot} left the game");
    // The departure is not handled here but sent as a serializable event tagged with the MapVote
    // phase.
    SerializableEvent playerDisconnectedEvent =
        SerializableEvent.CreateOnOtherPlayerDisconnect(
            BoardgameActionOnOtherPlayerDisconnect.DisconnectState.MapVote,
            playerID);
    gsm.serializableEventQueue.SendEventRequest(playerDisconnectedEvent);
  }

  public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID,
                                               int playerSlot) {
    gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
    gsm.RoomSession.MapVoteController.OnOtherPlayerJoined(newPlayerID);
  }


  public override void OnDisconnected(DisconnectCause disconnectCause) {
    SerializableEventQueue.DisconnectLocalPlayer(
        BoardgameActionOnLocalPlayerDisconnect.DisconnectContext
            .ReconnectState);
  }
}
