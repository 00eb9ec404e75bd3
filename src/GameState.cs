using System.Collections.Generic;
using Boardgame.Networking;
using Photon.Realtime;

/// <summary>
/// Base for states in GameStateMachine. Each network callback is a no-op unless overridden, so a
/// state handles only the events it needs.
/// </summary>
public abstract class GameState {
    public abstract bool AllowedTransitionTo(GameState toState);

    public virtual void Enter(GameStateMachine gsm) { }
    public virtual void Update(GameStateMachine gsm) { }
    public virtual void Exit(GameStateMachine gsm) { }

	/// <summary>
	/// Override this if the state needs to do something special when the game is paused
	/// </summary>
	public virtual void OnGamePaused() { }
	// Override this to let the state set Time.timeScale to 0 when pausing from this state
	public virtual bool AllowSetTimescaleToZero => false;
	
	public virtual GameStates GameStateID => GameStates.NotSpecified;

    // Override these to deal with networking events
    public virtual void OnConnectedAndJoinedLobby() { }
    public virtual void OnJoinedRoom() { }
    public virtual void OnJoinRoomFailed(short returnCode, string message) { }
    public virtual void OnLocalPlayerJoinedGame(PlayerId myPlayerId, int myPlayerSlot, GameStates activeGameState) { }
    public virtual void OnLocalPlayerLeftRoom() { }
    public virtual void OnOtherPlayerJoinedGame(PlayerId newPlayerID, int playerSlot) { }
    public virtual void OnOtherPlayerLeftGame(PlayerId playerID, int playerSlot) { }
    public virtual void OnDisconnected(DisconnectCause cause) { }
    public virtual void OnCreateRoomFailed(short returnCode, string message) { }
    public virtual void OnMasterClientChanged(NetworkPlayer newMasterClient) { }
    public virtual void OnRoomListUpdated(List<RoomInfo> rooms) { }

    /// <summary>
    /// Defaults to true. A state overrides it to reset the room session right away on leave.
    /// </summary>
    public virtual bool DelayRoomSessionResetOnLeave() { return true; }

    public override string ToString() {
        return GetType().Name;
    }
}
