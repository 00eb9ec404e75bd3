/*
 * The PvP ready-check state. On entry it shows the ready check, registers the room's players with
 * the PvP session and, on the master client, hides the room from listing. Each frame it ticks the
 * event queue and camera. Leaving the state, or the local player leaving the room, hides the team
 * select view. When another player joins, the players are registered again and team select is
 * told; leaves and disconnects go through the serializable event queue.
 */
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;
using Photon.Realtime;

public class TeamSelectGetReadyState : GameState
{
    private GameStateMachine gsm;
    public override bool AllowedTransitionTo(GameState toState)
    {
        return true;
    }
    public override GameStates GameStateID => GameStates.TeamSelectGetReadyState;

    public override void Enter(GameStateMachine gsm)
    {
        // Uses the gsm parameter, because the field is assigned only on the next line.
        gsm.RoomSession.TeamSelectController.ShowReadyCheck();
        this.gsm = gsm;
        gsm.RoomSession.PvpSession.AddAllPlayersFromPlayerHub();

        // Only the master client changes room visibility; other clients leave it as it is.
        if (gsm.networkController.IsMasterClient)
            gsm.networkController.SetRoomVisibile(false);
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
        ClearState();
       
    }

    private void ClearState()
    {
        // RoomSession is null-checked because this also runs from OnLocalPlayerLeftRoom, when the
        // session may already be gone.
        gsm.RoomSession?.TeamSelectController.Hide();
    }

    public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID, int playerSlot)
    {
        gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
        // Registers every player from PlayerHub again rather than only the new one, so the PvP
        // session matches the room after the join.
        gsm.RoomSession.PvpSession.AddAllPlayersFromPlayerHub();
        gsm.RoomSession.TeamSelectController.OnOtherPlayerJoined(newPlayerID);

    }

    public override void OnOtherPlayerLeftGame(PlayerId playerID, int playerSlot)
    {
        Prototyping.RG.Log("Connection", $"Other player {playerID} with slot {playerSlot} left the game");
        var boardgameEvent = SerializableEvent.CreateOnOtherPlayerDisconnect(BoardgameActionOnOtherPlayerDisconnect.DisconnectState.TeamSelect, playerID);
        gsm.serializableEventQueue.SendEventRequest(boardgameEvent);
    }

    public override void OnDisconnected(DisconnectCause disconnectCause)
    {
        // Unlike ShoppingState and TeamSelectState, no end-of-game tracking happens before the
        // disconnect here.
        SerializableEventQueue.DisconnectLocalPlayer(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.ReconnectState);
    }
}
