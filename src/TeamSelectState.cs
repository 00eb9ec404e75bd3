/*
 * The starting PvP team selection state. On entry it shows the initial view, updates server
 * properties and reparents the hand menu. It then resets GameHub and sends the update through the
 * event queue, clears the PvP session's players, joins the default voice room in PvP mode and, on
 * the master client, reopens the room. Each frame it ticks the queue and camera, and it hides the
 * view on exit or when the local player leaves the room.
 */
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;
using Photon.Realtime;

public class TeamSelectState : GameState
{
    private GameStateMachine gsm;
    public override bool AllowedTransitionTo(GameState toState)
    {
        return true;
    }

    public override GameStates GameStateID => GameStates.TeamSelect;

    public override void Enter(GameStateMachine gsm)
    {
        // Both calls here use the gsm parameter, because the field is assigned only afterwards.
        gsm.RoomSession.TeamSelectController.ShowInitialView();
        gsm.UpdateServerProperties();

        this.gsm = gsm;
        gsm.handMenuController.Reparent();

        GameHub.Reset();
        // GameHub is reset locally first, and the update is then sent as a queued event request.
        gsm.serializableEventQueue.SendEventRequest(new SerializableEventUpdateGameHub());

        // Clears the players here; TeamSelectMatchmakingState and TeamSelectGetReadyState register
        // them again from PlayerHub.
        gsm.RoomSession.PvpSession.ClearPlayers();

        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            gsm.voiceSettings.GoToDefaultChatRoom();

        // Reopens the room that TeamSelectMatchmakingState closed; only the master client changes
        // it.
        if (gsm.networkController.IsMasterClient)
            gsm.networkController.SetRoomOpen(true);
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
        // The session may already be null after the local player leaves, so it is null-checked.
        gsm.RoomSession?.TeamSelectController.Hide();
    }

    public override string ToString()
    {
        return "TeamSelectState";
    }

    public override void OnOtherPlayerLeftGame(PlayerId playerID, int playerSlot)
    {
        Prototyping.RG.Log("Connection", $"Other player {playerID} with slot {playerSlot} left the game");
        var boardgameEvent = SerializableEvent.CreateOnOtherPlayerDisconnect(BoardgameActionOnOtherPlayerDisconnect.DisconnectState.TeamSelect, playerID);
        gsm.serializableEventQueue.SendEventRequest(boardgameEvent);
    }

    public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID, int playerSlot)
    {
        gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
        // Resets the shop's ready button to exit, as ShoppingState does when a player joins.
        gsm.cardShopController.ResetOnReadyButtonToExit();
    }

    public override void OnDisconnected(DisconnectCause disconnectCause)
    {
        // Records the end of game with the dead and current player piece counts, then disconnects
        // into the reconnect context.
        MotherTracker.TrackEndOfGame(gsm.pieceAndTurnController.GetDeadPlayerPieces().Count, gsm.pieceAndTurnController.GetPlayerPieces().Count,MotherTracker.EndOfGameContext.Disconnect, disconnectCause);
        SerializableEventQueue.DisconnectLocalPlayer(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.ReconnectState);
    }
}
