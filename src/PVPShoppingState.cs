/*
 * Runs the PVP shopping phase that comes before play. Enter disables piece grabbing and picks one-
 * or two-hero controls. It also decides whether the local player is a spectator or late joiner,
 * copies floor and scene into the state machine, registers players with the PVP session and
 * subscribes to turn-queue additions. Each frame, Update ticks the shop, timers, hands and HUD.
 * Once the local player holds every expected piece, Update opens the shop after a two-second
 * coroutine delay. Exit restores default grabbing, card play and turn indication, unsubscribes,
 * and swaps the PVP timer for the turn timer.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.BoardPiece;
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Photon.Realtime;
using Prototyping;
using UnityEngine;

public class PVPShoppingState : GameState {
  private GameStateMachine gsm;
  /// <summary>
  /// True when the player entered mid-shop or has no team; such players see the shop at once, and
  /// ShouldShowShop never opens it for them.
  /// </summary>
  private bool joinedAsSpectator;
  /// <summary>
  /// Non-null while a delayed show is pending; ShowShopCoroutine rechecks it after waiting, so
  /// setting it to null cancels the show.
  /// </summary>
  private Coroutine showShopCoroutine;

  public override bool AllowedTransitionTo(GameState toState) {
    return true;
  }

  public override GameStates GameStateID {
    get { return GameStates.PVPShoppingState; }
  }

  public override void Enter(GameStateMachine gsm) {
    this.gsm = gsm;
    gsm.onEnterGameState?.Invoke(GameStateID);
    BaseGrabbableMiniature.grabMode =
        BaseGrabbableMiniature.GrabMode.PVPStartingPhaseNoGrabbing;
    UpdateAudio();
    // Fewer than two expected pieces gives one-hero control; two or more gives two-hero control.
    GameHub.SetControlType(GetExpectedNumberOfPiecesForLocalPlayer() < 2 ? ControlType.OneHero : ControlType.TwoHeroes);
    // A joinedFromState of PVPShoppingState means the room was already shopping when this client
    // joined.
    joinedAsSpectator =
        gsm.joinedFromState == GameStates.PVPShoppingState ||
        PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID) ==
        Boardgame.BoardEntities.Team.None;

    // Reset only after joinedAsSpectator has read it, so the mid-shop flag applies to this entry
    // alone.
    gsm.joinedFromState = GameStates.NotSpecified;
    gsm.currentFloorIndex = gsm.levelManager.CurrentFloorIndex();
    gsm.currentSceneName =
        gsm.levelManager.GetCurrentLevelObject().levelDefinition.sceneName;

    MotherTracker.motherTrackerData.floorIndex = gsm.currentFloorIndex;
    gsm.cardHandController.SetEnableTrashingCards(false, false);
    gsm.UpdateServerProperties();

    Boardgame.BoardEntities.Team team =
        PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
    gsm.avatars.MoveAvatarToTeamPosition(team, PlayerHub.MyPlayerSlot);

    AddConnectedPlayersToPVPSession();

    gsm.pvpShopController.Reset();

    // Removed again in Exit; without that, the handler would stay attached and every re-entry
    // would add another copy.
    PieceAndTurnController.OnMyPieceAddedToTurnQueue +=
        OnMyPieceAddedToTurnQueue;

    // Late joiners and teamless players skip the delayed coroutine and get the shop straight away.
    if (joinedAsSpectator) {
      ShowShop();
    }

    GameUI.ShowTeamChatInfo(true);
    GameUI.ChangeTeamChatText(false);
    GameUI.ActivateAvatarHUDTeamChatIcon(
        false, PlayerHub.GetSlotForPlayer(PlayerHub.MyPlayerID));

    // Team chat icons start off for every slot, and only the local player's avatar hands are
    // shown.
    foreach (PlayerHub.PlayerData player in PlayerHub.Players) {
      GameUI.ActivateAvatarTeamChatIcon(false, player.Slot);
      gsm.avatars.ShowHands(player.Slot,
                            player.PlayerId == PlayerHub.MyPlayerID);
    }

    gsm.RoomSession.PlayerAIBehaviourController?.OnEnterGame();
  }

  private void EnableTeamChat(bool enable) {
    SerializableEvent teamChatActionEvent =
        SerializableEvent.CreateEnablePVPTeamChat(
            enable, PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID));
    gsm.serializableEventQueue.SendEventRequest(teamChatActionEvent);
  }

  private void AddConnectedPlayersToPVPSession() {
    gsm.RoomSession.PvpSession.AddAllPlayersFromPlayerHub();
  }

  /// <summary>
  /// Clears the local ready mark when one of my pieces joins the turn queue; because ShouldShowShop
  /// needs no ready mark, this can let the shop reopen if it is hidden.
  /// </summary>
  private void OnMyPieceAddedToTurnQueue() {
    gsm.pvpShopController.UnsetLocalReady();
  }

  [Conditional("UNITY_EDITOR")]
  private void DebugShowLeftHand() { }

  [Conditional("UNITY_EDITOR")]
  private void DebugHideLeftHand() { }

  private void UpdateAudio() {
    // Solo play keeps the seed at -1. With more players it is the sum of player count, room code
    // and level index: 2 players, code 500 and level 3 give 505. Clients that share those values
    // therefore get the same seed.
    int seed = -1;
    int numPlayers = PlayerHub.GetNumberOfPlayers();
    int currentLevelIndex =
        gsm.levelManager.GetLevelSequence().CurrentLevelIndex;
    if (numPlayers > 1) {
      seed = numPlayers + PlayerHub.GetCurrentRoomCode() +
             currentLevelIndex;
    }

    MotherbrainAudio.SetCurrentAdventureConfig(GameHub.GameType);
    MotherbrainAudio.UpdateCurrentState(currentLevelIndex);
    MotherbrainAudio.PlayOnStateEnterMusicAndAmbience(seed);
  }

  private IEnumerator ShowShopCoroutine() {
    yield return new WaitForSeconds(2.0f);
    // Exit sets the field to null, so a coroutine that outlives the state stops here without
    // opening the shop.
    if (showShopCoroutine == null) {
      yield break;
    }
    // Opening the shop also turns off turn indicators, tile highlights and card playing; Exit
    // turns them back on.
    ShowShop();
    DisableTurnIndicator();
    gsm.tileHighlightController.DisablePieceTileHighlights();
    gsm.cardHandController.DisablePlayingCards();
    // Cleared only after the shop is open; from then on the IsShopVisible check in ShouldShowShop
    // keeps Update from starting another delay.
    showShopCoroutine = null;
  }

  public override void Update(GameStateMachine gsm) {
    // The null check keeps at most one delayed show running at a time.
    if (ShouldShowShop() && showShopCoroutine == null) {
      showShopCoroutine =
          RG.StartCoroutine(ShowShopCoroutine());
    }

    // Pressing Y requests the opposite of the current team-chat state through the event queue,
    // rather than toggling it locally.
    if (RG.Input.GetButton(Button.Y, ButtonPhase.Began)) {
      EnableTeamChat(!gsm.voiceSettings.IsPlayerInTeamChat());
    }

    gsm.serializableEventQueue.Tick();
    // The camera move-and-scale control is only ticked on VR.
    if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
      gsm.cameraMoveAndScaleControl.Tick();
    }

    gsm.cardHandController.Tick();
    gsm.handMenuController.Tick();
    GameUI.HideAndResetHandTurnIndicator();
    gsm.hudController?.Tick();
    gsm.pvpTimerController.Tick();
    gsm.pvpPlaceUnitsTimerController.Tick();
    gsm.pvpShopController.Tick();
    gsm.RoomSession.PlayerAIBehaviourController?.Tick();
  }

  private bool ShouldShowShop() {
    int expectedPieces =
        GetExpectedNumberOfPiecesForLocalPlayer();
    // Needs at least the expected piece count (1 of 2 pieces keeps the shop closed), a hidden
    // shop, no local ready mark and a non-spectator player.
    return gsm.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID)
               .Count >= expectedPieces &&
           !gsm.pvpShopController.IsShopVisible &&
           !gsm.pvpShopController.IsLocallyMarkedAsReady &&
           !joinedAsSpectator;
  }

  private int GetExpectedNumberOfPiecesForLocalPlayer() {
    return PlayerHub.GetExpectedNumberOfPiecesPerPlayerPVP(
        PlayerHub.MyPlayerID);
  }

  private void ShowShop() {
    gsm.pvpShopController.ShowShop();
    Transform cardSellTransform =
        gsm.pvpShopController.GetCardSellTransform();
    // Card selling is tied to the shop's sell transform each time the shop opens.
    gsm.cardHandController.EnableSellingCards(cardSellTransform);
  }

  private void HideShop() {
    gsm.pvpShopController.HideShop();
  }

  private void DisableTurnIndicator() {
    var myPieces = gsm.pieceAndTurnController.GetPlayerPieces();
    for (int i = 0; i < myPieces.Count; i++) {
      if (myPieces[i].GameObject.TryGetComponent(
              out TurnIndicator turnIndicator)) {
        turnIndicator.DisableTurnIndication();
      }
    }
  }

  private void EnableTurnIndication() {
    var myPieces = gsm.pieceAndTurnController.GetPlayerPieces();
    for (int i = 0; i < myPieces.Count; i++) {
      if (myPieces[i].GameObject.TryGetComponent(
              out TurnIndicator turnIndicator)) {
        turnIndicator.EnableTurnIndication();
      }
    }
  }

  public override void OnMasterClientChanged(
      NetworkPlayer newMasterClient) {
    // If the master client moves to the shop state during the drafting phase
    // we need to allow any other clients to send any serialized events that
    // are pending.
    gsm.serializableEventQueue.masterClientAwaitingRecovery = true;

    // The ready button is returned to its exit behaviour here, and again when another player
    // joins.
    gsm.cardShopController.ResetOnReadyButtonToExit();
  }

  public override void Exit(GameStateMachine gsm) {
    // Cancels any pending delayed show; see ShowShopCoroutine.
    showShopCoroutine = null;
    BaseGrabbableMiniature.grabMode =
        BaseGrabbableMiniature.GrabMode.DefaultPieceGrabbing;
    gsm.handMenuController.HideHandMenu();
    HideShop();
    gsm.tileHighlightController.EnableTileHighlights();
    gsm.cardHandController.EnablePlayingCards();
    gsm.cardHandController.HideCardHandAndCardInHand();
    gsm.cardHandController.SetEnableTrashingCards(false, false);

    gsm.tileHighlightController.DisablePVPStartPositionHighlights();

    EnableTurnIndication();

    // On non-VR platforms, every piece the local player does not own is made ungrabbable.
    if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
      var pieces = gsm.pieceAndTurnController.Pieces(
          PieceAndTurnController
              .SearchPiece.All,
          false);
      foreach (var piece in pieces) {
        if (piece.GameObject.TryGetComponent(
                out BaseGrabbableMiniature baseGrabbableMiniature) &&
            !gsm.pieceAndTurnController.PieceBelongsToMe(piece.networkID)) {
          baseGrabbableMiniature.SetIsGrabbable(false);
        }
      }
    }

    PieceAndTurnController.OnMyPieceAddedToTurnQueue -=
        OnMyPieceAddedToTurnQueue;
    // The shop timer stops and the regular turn timer starts with the configured PVP turn
    // duration.
    gsm.pvpTimerController.StopTimer(true, false);
    gsm.turnTimerController.StartTimer(PVPGameConfiguration.Instance.TurnDuration);
  }

  public override void OnOtherPlayerLeftGame(PlayerId playerID,
                                             int playerSlot) {
    RG.Log("Connection",
           $"Other player {playerID} with slot {playerSlot} left the game");
    // Sent as a networked event tagged with the ShopState phase.
    SerializableEvent playerDisconnectedEvent =
        SerializableEvent.CreateOnOtherPlayerDisconnect(
            BoardgameActionOnOtherPlayerDisconnect.DisconnectState.ShopState,
            playerID);
    gsm.serializableEventQueue.SendEventRequest(playerDisconnectedEvent);
  }

  public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID,
                                               int playerSlot) {
    gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
    gsm.cardShopController.ResetOnReadyButtonToExit();
  }

  public override void OnDisconnected(DisconnectCause disconnectCause) {
    // Records end-of-game tracking with the dead-piece and player-piece counts and the cause,
    // before handing off to the reconnect context.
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

  public override bool AllowSetTimescaleToZero => true;
}
