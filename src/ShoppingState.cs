/*
 * The game state for the shop between levels. Enter keeps a reference to the state machine, starts
 * the state's audio, stores the floor index and scene name, allows card trashing, updates server
 * properties and sets the active save. Each frame, Update waits until the local player owns pieces
 * and then opens the shop and locks piece interaction once, guarded by shopShowing. After that it
 * ticks the event queue, camera, card hand and hand menu. Exit undoes the shop and card
 * restrictions. Network callbacks send disconnects and player leaves through the serializable
 * event queue.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.BoardPiece;
using Boardgame.NonVR.Ui;
using Boardgame.SerializableEvents;
using Boardgame.Networking;
using Photon.Realtime;
using UnityEngine;

public class ShoppingState : GameState
{
    /// <summary>
    /// Set in Enter and used by the private helpers and the network callbacks, so those must not
    /// run before Enter.
    /// </summary>
    private GameStateMachine gsm;
    /// <summary>
    /// Makes the shop open only once per entry; Enter resets it to false.
    /// </summary>
    private bool shopShowing;
    public override GameStates GameStateID => GameStates.ShoppingState;

    public override bool AllowedTransitionTo(GameState toState)
    {
        return true;
    }

    public override void Enter(GameStateMachine gsm)
    {
        this.gsm = gsm;

        // Listeners hear about the new state before any shop setup runs.
        gsm.onEnterGameState?.Invoke(GameStateID);

        shopShowing = false;

        UpdateAudio();

        // Clears the join origin, so later states do not see a state left over from a join.
        gsm.joinedFromState = GameStates.NotSpecified;

        gsm.currentFloorIndex = gsm.levelManager.CurrentFloorIndex();
        gsm.currentSceneName = gsm.levelManager.GetCurrentLevelObject().levelDefinition.sceneName;
        // The tracker gets the same floor index cached on the state machine a line above.
        MotherTracker.motherTrackerData.floorIndex = gsm.currentFloorIndex;
        
        // Enter passes true for the second argument and Exit passes false; the first argument is
        // true in both.
        gsm.cardHandController.SetEnableTrashingCards(true, true);

        gsm.UpdateServerProperties();

        // The active save is tied to this room's achievements object, so RoomSession must already
        // be set before this state is entered.
        Boardgame.SaveGameManager.instance.SetActiveSave(gsm.RoomSession.DemeoAchievements);
    }

    private void UpdateAudio()
    {
        // Stays -1 for a single player. With more players it becomes a numeric sum; for example, 3
        // players, room code 1000 and level 2 give 3 + 1000 + 2 = 1005.
        var seed = -1;
        var numberOfPlayers = PlayerHub.GetNumberOfPlayers();
        var currentLevelIndex = gsm.levelManager.GetLevelSequence().CurrentLevelIndex;
        
        if (numberOfPlayers > 1)
        {
            seed = numberOfPlayers + PlayerHub.GetCurrentRoomCode() + currentLevelIndex;
        }
        
        Boardgame.MotherbrainAudio.SetCurrentAdventureConfig(GameHub.GameType);
        Boardgame.MotherbrainAudio.UpdateCurrentState(currentLevelIndex);
        Boardgame.MotherbrainAudio.PlayOnStateEnterSound(gsm.cardShopController.GetMerchantVOTransform(), seed);
        Boardgame.MotherbrainAudio.PlayOnStateEnterMusicAndAmbience(seed);
    }

    public override void Update(GameStateMachine gsm)
    {
        // Waits until the local player owns at least one piece, and opens the shop only once per
        // entry.
        if (gsm.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Count > 0 && !shopShowing)
        {
            var isRunningOnNonVrPlatform = MotherbrainGlobalVars.IsRunningOnNonVRPlatform;
            // On non-VR while character selection is still showing, the return also skips every
            // tick below for that frame, so the queue, card hand and hand menu do not advance.
            if (isRunningOnNonVrPlatform && GlobalCanvasSystem.CurrentState == NonVrCanvasState.CharacterSelection)
            {
                return;
            }
            
            ShowShop();
            DisablePieceInteraction();
            
            shopShowing = true;
        }

        // These ticks run every frame once past the check above, whether or not the shop is
        // showing yet.
        gsm.serializableEventQueue.Tick();

        // The camera move and scale control is ticked only on VR platforms.
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            gsm.cameraMoveAndScaleControl.Tick();
        }
        gsm.cardHandController.Tick();
        gsm.handMenuController.Tick();
        // Runs every frame, so a turn indicator shown by another system is hidden again straight
        // away while in the shop.
        GameUI.HideAndResetHandTurnIndicator();
    }

    /// <summary>
    /// Opens the shop, then lets cards be sold at the shop's sell transform. HideShop undoes both.
    /// </summary>
    private void ShowShop()
    {
        gsm.cardShopController.ShowShop(gsm);

        var playingCardPosition = gsm.cardShopController.GetCardSellTransform();
        gsm.cardHandController.EnableSellingCards(playingCardPosition);
    }

    private void HideShop()
    {
        gsm.cardShopController.HideShop();
        gsm.cardHandController.DisableSellingCards();
    }

    /// <summary>
    /// Goes through the list from GetPlayerPieces() with no player argument. Both components are
    /// optional: a piece without a grabbable or a turn indicator is skipped for that step only.
    /// </summary>
    private void DisablePieceInteraction()
    {
        var playerPieces = gsm.pieceAndTurnController.GetPlayerPieces();
        for (int i = 0; i < playerPieces.Count; i++)
        {
            if (playerPieces[i].GameObject.TryGetComponent(out BaseGrabbableMiniature playerPieceGrabbable))
            {
                playerPieceGrabbable.DisableGrabbing();
            }

            if (playerPieces[i].GameObject.TryGetComponent(out TurnIndicator turnIndicator))
            {
                turnIndicator.DisableTurnIndication();
            }
        }

        gsm.tileHighlightController.DisablePieceTileHighlights();
        gsm.cardHandController.DisablePlayingCards();
    }

    /// <summary>
    /// Marks the event queue as waiting for recovery after a host change and resets the shop's
    /// ready button back to its exit mode.
    /// </summary>
    public override void OnMasterClientChanged(NetworkPlayer newMasterClient)
    {
        gsm.serializableEventQueue.masterClientAwaitingRecovery = true;
        gsm.cardShopController.ResetOnReadyButtonToExit();
    }

    /// <summary>
    /// Uses the gsm passed in for its own calls, but HideShop uses the field set in Enter. The two
    /// are expected to be the same machine.
    /// </summary>
    public override void Exit(GameStateMachine gsm)
    { 
        gsm.handMenuController.HideHandMenu();
        HideShop();
        gsm.tileHighlightController.EnableTileHighlights();
        gsm.cardHandController.EnablePlayingCards();
        gsm.cardHandController.HideCardHandAndCardInHand();
        // Matches the Enter call but with the second argument false, turning off what Enter turned
        // on.
        gsm.cardHandController.SetEnableTrashingCards(true, false);
    }

    public override void OnOtherPlayerLeftGame(PlayerId playerID, int playerSlot)
    {
        Prototyping.RG.Log("Connection", $"Other player {playerID} with slot {playerSlot} left the game");
        // Tags the disconnect with the shop state so the queued event knows where the player left
        // from.
        var boardgameEvent = SerializableEvent.CreateOnOtherPlayerDisconnect(BoardgameActionOnOtherPlayerDisconnect.DisconnectState.ShopState, playerID);
        gsm.serializableEventQueue.SendEventRequest(boardgameEvent);
    }

    public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID, int playerSlot)
    {
        gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
        // A player joining also resets the ready button, as a host change does.
        gsm.cardShopController.ResetOnReadyButtonToExit();
    }

    public override void OnDisconnected(DisconnectCause disconnectCause)
    {
        // Records the end of game with the counts of dead and current player pieces before the
        // local player is disconnected into the reconnect context.
        MotherTracker.TrackEndOfGame(gsm.pieceAndTurnController.GetDeadPlayerPieces().Count, gsm.pieceAndTurnController.GetPlayerPieces().Count, MotherTracker.EndOfGameContext.Disconnect, disconnectCause);
        SerializableEventQueue.DisconnectLocalPlayer(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.ReconnectState);
    }

    /// <summary>
    /// Unlike states that keep the default, the shop lets the timescale drop to zero.
    /// </summary>
    public override bool AllowSetTimescaleToZero => true;
}
