/*
 * Runs the pre-match lobby for PVP play: picking a team, picking a level, adding bots, and moving
 * through matchmaking and a ready check before a match starts. Button presses on the view come in
 * as callbacks, and most of them are sent as serializable event requests instead of changing state
 * directly. Other code calls back into the public methods (SetPlayerAsReady, EndReadyCheck,
 * OnMatchmakingSuccess and so on) as those events arrive. Coroutines handle the ready countdown,
 * timeouts for disconnected players, and the move into a matchmade room. After each change,
 * RefreshAllVisuals recomputes every button state from the current flags, PlayerHub and the
 * session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.LevelLoading;
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using ExternalMatchmaking;
using Photon.Realtime;
using Prototyping;
using TMPro;
using UnityEngine;

public class TeamSelectController
{

  /// <summary>
  /// The level list is filled and the first level is shown inside separate try blocks, so a failure
  /// in either is logged and the constructor still reaches the callback wiring below.
  /// </summary>
  public TeamSelectController( TeamSelectViewBase teamSelectViewBase, SerializableEventQueue serializableEventQueue,
                             INetworkController networkController,    PVPSession        pvpSession,
                             LevelManager levelManager, LevelSequenceConfiguration levelConf,   PlayerAIController playerAIController )
  {
    view                       = teamSelectViewBase;
    this.serializableEventQueue     = serializableEventQueue;
    this.networkController     = networkController;
    this.pvpSession            = pvpSession;
    this.levelManager          = levelManager;
    this.levelConf  = levelConf;
    this.playerAIController    = playerAIController;

    // Holds only the enabled level definitions, in configuration order; currentLevelIndex and
    // pvpSession.selectedLevel are indexes into this list.
    validLevels = new List<LevelDefinition>();

    try
    {
      FillValidLevels( levelConf );
    }
    catch ( Exception e )
    {
      Debug.LogException( e );
    }

    // Starts the session at index 0, the same level that InitializeLevelSelection shows.
    pvpSession.selectedLevel = currentLevelIndex;

    try
    {
      InitializeLevelSelection();
    }
    catch ( Exception e )
    {
      Debug.LogException( e );
    }

    // The callbacks must be assigned before view.Init, because the view copies them onto its
    // buttons there.
    view.exitCallback = ExitGame;
    view.startGameCallback = OnStartClicked;
    // The debug button calls StartGame directly and skips the start-match event that the normal
    // start button sends.
    view.debugStartGameCallback = StartGame;
    view.onTeamButtonClicked = OnTeamButtonClicked;
    view.onLevelSelectButtonClicked = OnLevelSelectButtonClicked;
    view.addPlayerAiClicked = OnAddBotClicked;
    view.removePlayerAiClicked = OnRemoveBotClicked;

    view.toggleRoomPublicCallback = OnToggleRoomPublicClicked;
    view.matchmakingCallback = OnStartMatchmakingClicked;
    view.readyCallback = OnReadyClicked;

    view.Init( PVPGameConfiguration.Instance.PlayerAiConfig );

  }

  /// <summary>
  /// If CanAddAI refuses the team, no bot is added, but the view is still refreshed.
  /// </summary>
  private void OnAddBotClicked( Team team, PlayerAiConfig config )
  {
    if ( playerAIController.CanAddAI( team ) )
    {
      playerAIController.AddPlayerAI(team, config );
    }
    RefreshAllVisuals();
  }

  private void OnRemoveBotClicked( PlayerId playerId )
  {
    playerAIController.RemovePlayerAI( playerId );
    RefreshAllVisuals();
  }

  /// <summary>
  /// A disconnected player whose entry is older than this many seconds counts as timed out when
  /// DisconnectedPlayersCheckCoroutine next runs.
  /// </summary>
  private const float DISCONNECT_TIMEOUT_DURATION_SECONDS = 30f;

  /// <summary>
  /// False until a result arrives; it stays false when the result is null or reports no success.
  /// </summary>
  public bool MatchmakingSuccess => matchmakingResult?.success ?? false;

  /// <summary>
  /// Shows the first enabled level. With no enabled levels, validLevels[0] throws, and the
  /// constructor logs the exception.
  /// </summary>
  private void InitializeLevelSelection()
  {
    var teamSelectView = view.GetComponent<TeamSelectView>();

    if ( teamSelectView != null )
    {
      levelName = teamSelectView.levelName;
      // Keeps only the text after the last slash of the scene path, so "Folder/MapA" becomes
      // "MapA".
      string firstLevelName = validLevels[0].sceneName.Split("/").Last();
      levelName.SetText( firstLevelName );

      // The preview sprite is matched by name, so "MapA" looks for a sprite named "MapA_Preview";
      // if none matches, the previous image stays.
      foreach ( var sprite in teamSelectView.levelSprites )
      {
        if ( sprite.name == firstLevelName + "_Preview" )
        {
          teamSelectView.levelImage.sprite = sprite;
          break;
        }
      }
    }
    else
    {
      Debug.Log("TeamSelectView was null");
    }
  }

  private void FillValidLevels( LevelSequenceConfiguration levelConf )
  {
    foreach ( LevelDefinition levelDefinition in levelConf.levelDefinitionsList )
    {
      if ( levelDefinition.isEnabled )
        validLevels.Add(levelDefinition);
    }
  }

  /// <summary>
  /// Moves through the enabled levels and wraps at both ends. With 3 levels, index 0 plus delta -1
  /// becomes 2, and index 2 plus delta +1 becomes 0. Only a delta of ±1 is sure to land in range.
  /// </summary>
  private void OnLevelSelectButtonClicked( int delta )
  {
    int count = validLevels.Count;
    int index = currentLevelIndex;
    index += delta;

    if ( index < 0)
    {
      index = count - 1;
    }

    if ( index >= count )
    {
      index = 0;
    }

    currentLevelIndex = index;

    string pvpLevelName = validLevels[ currentLevelIndex ].sceneName.Split("/").Last();

    var teamSelectView = view.GetComponent<TeamSelectView>();

    teamSelectView.levelName.SetText( pvpLevelName );
    // Keeps the session's selection in step with the local index that StartGame sends.
    pvpSession.selectedLevel = currentLevelIndex;

    foreach ( var sprite in teamSelectView.levelSprites )
    {
      if ( sprite.name == pvpLevelName + "_Preview")
      {
        teamSelectView.levelImage.sprite = sprite;
        break;
      }
    }
  }

  /// <summary>
  /// Asks for the local player's team change as an event; the actual team moves only when that
  /// event is processed.
  /// </summary>
  private void OnTeamButtonClicked( Team team )
  {
    var playerToMove = PlayerHub.MyPlayerID;
    serializableEventQueue.SendEventRequest( new SerializableEventSetPlayerTeam( playerToMove, team ) );
  }

  private void ExitGame()
  {
    //swap scenes to main menu
    SerializableEventQueue.DisconnectLocalPlayer( BoardgameActionOnLocalPlayerDisconnect.DisconnectContext
                                                                                        .MenuState );
  }

  /// <summary>
  /// Reads the current visibility and sets the opposite, then refreshes so the toggle label flips.
  /// </summary>
  private void OnToggleRoomPublicClicked()
  {
    //Invert room visibility setting
    var roomIsPublic = networkController.GetRoomVisibile();
    networkController.SetRoomVisibile( !roomIsPublic );

    RefreshAllVisuals();
  }

  private void OnStartMatchmakingClicked()
  {
    serializableEventQueue.SendEventRequest( new SerializableEventStartTeamSelectMatchmaking() );
  }

  private void OnReadyClicked()
  {
    // Readiness is tracked by account ID instead of PlayerId, which lets a player who rejoins be
    // matched to their earlier entries.
    serializableEventQueue.SendEventRequest(new SerializableEventTeamSelectPlayerReady(PlayerHub.GetAccountIDForPlayer(PlayerHub.MyPlayerID)));
  }

  private void OnStartClicked()
  {
    serializableEventQueue.SendEventRequest(new SerializableEventTeamSelectStartMatch());
  }

  private void StartMapVote()
  {
    serializableEventQueue.SendEventRequest(new SerializableEventTeamSelectStartMapVote());
  }

  /// <summary>
  /// hasRequestedToStartGame makes repeated calls do nothing until UpdateState or Hide clears it,
  /// so the finish-selection and kick events go out only once.
  /// </summary>
  private void StartGame()
  {
    if ( hasRequestedToStartGame )
      return;

    hasRequestedToStartGame = true;

    serializableEventQueue.SendEventRequest( new SerializableEventFinishTeamSelection( currentLevelIndex ) );

    // Players left on Team.None (spectators) are kicked as the match starts.
    KickPlayersWithNoTeamChosen();

    view.StartGame();
  }

  private void KickPlayersWithNoTeamChosen()
  {
    var noTeamPlayers = PlayerHub.GetPlayersInTeam(Team.None);
    foreach ( var playerId in noTeamPlayers )
    {
      serializableEventQueue.SendEventRequest(new SerializableEventKickPlayer(playerId, KickPlayerMode.NoTeamChosen));
    }
  }

  private void ChangePlayerTeam( PlayerId playerId, Team newTeam )
  {
    serializableEventQueue.SendEventRequest( new SerializableEventSetPlayerTeam( playerId, newTeam ) );
  }

  /// <summary>
  /// Shows the plain lobby, with both matchmaking and ready-check modes off.
  /// </summary>
  public void ShowInitialView()
  {
    Show(false, false );
  }

  /// <summary>
  /// Matchmaking results and the disconnect list are reset only on entering matchmaking; calling
  /// this again while already matchmaking keeps them.
  /// </summary>
  public void ShowMatchmaking()
  {
    if ( !IsMatchmaking )
    {
      matchmakingFailed    = false;
      matchmakingCancelled = false;
      matchmakingResult    = null;
      disconnectedPlayers.Clear();
    }

    Show(true, false);
  }

  /// <summary>
  /// The countdown and disconnect list are reset only on entering the ready check, so a repeat call
  /// does not restart them.
  /// </summary>
  public void ShowReadyCheck()
  {
    if ( !IsReadyCheck )
    {
      readyCountdownRemaining = null;
      disconnectedPlayers.Clear();
    }

    Show(false, true);
  }

  /// <summary>
  /// The mode flags are set before UpdateState, because every Update* method reads them.
  /// </summary>
  private void Show( bool isMatchmaking, bool isReadyCheck )
  {
    IsMatchmaking = isMatchmaking;
    IsReadyCheck = isReadyCheck;
    view.Show();

    UpdateState();

    //Update player teams, in case a new player joined since the last time we were active
    foreach ( PlayerHub.PlayerData playerData in PlayerHub.Players )
    {
      // Sends each player's current team again as an event request.
      ChangePlayerTeam( playerData.PlayerId, playerData.Team );
    }
  }

  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  private void DebugStartLevelFromEditor()
  {
  }

  /// <summary>
  /// Stops the join coroutine, disposes the matchmaking controller and stops both timers, so
  /// nothing keeps running while the view is hidden.
  /// </summary>
  public void Hide()
  {
	ClearMatchmaking();
	StopDisconnectedPlayersCheck();
    StopEndReadyCheck();
    hasRequestedToStartGame = false;
    view.Hide();
  }

  // Updates for any changes that happen while we are in the active state
  public void UpdateState()
  {
    //reset this if we come back to team select
    hasRequestedToStartGame = false;

    RefreshAllVisuals();
  }

  /// <summary>
  /// Every button is recomputed from the current state each time, so callers only need to change
  /// state and then call this.
  /// </summary>
  private void RefreshAllVisuals()
  {
    //team buttons
    view.UpdateTeamButtons( GetPlayersAndTeams() );

    UpdateStartButton();
    UpdateReadyButton();
    UpdateTeamSelectButtons();
    UpdateAiButtons();
    UpdateToggleRoomPublicButtons();
    UpdateMatchmakingButtons();
    UpdateWaitingForHostDisplay();
    UpdateTeamWinsDisplay();

    UpdateDebugStartButton();
    UpdateDebugStatusText();
  }

  private void UpdateStartButton()
  {
    if ( CanControlRoom )
    {
      // The start button appears only when at least two teams have players; otherwise the
      // teams-not-filled notice is shown.
      bool atLeastOnePlayerOnEachTeam = TwoTeamsHavePlayers();
      view.SetStartButtonActive( atLeastOnePlayerOnEachTeam );
      view.SetTeamsNotFilledDisplayActive( !atLeastOnePlayerOnEachTeam );
    }
    else
    {
      view.SetStartButtonActive( false );
      view.SetTeamsNotFilledDisplayActive( false );
    }
  }

  private void UpdateReadyButton()
  {
    var visible = IsReadyCheck;
    var enabled = !IsLocalPlayerReady;
    view.SetReadyButtonState( visible, enabled );
  }

  private void UpdateTeamSelectButtons()
  {
    // In a matchmade room, team picking is allowed even while matchmaking or after readying;
    // otherwise it needs a non-ranked room, no matchmaking and a local player who is not ready.
    var canJoinTeamsNormally = (!IsRankedMatch && !IsMatchmaking && !IsLocalPlayerReady);
    var canJoinTeamsForMatchmadeRoom = IsMatchmadeRoom;
    var canSelectTeam = canJoinTeamsNormally || canJoinTeamsForMatchmadeRoom;
    view.SetSpectatorButtonActive( canSelectTeam );
    if ( canSelectTeam )
    {
      // Each team button is hidden once that team holds MaxPlayersPerTeam players.
      view.SetPickTeamButtonActive( Team.One, HasAvailableSlotInTeam( Team.One ) );
      view.SetPickTeamButtonActive( Team.Two, HasAvailableSlotInTeam( Team.Two ) );
    }
    else
    {
      view.SetPickTeamButtonActive( Team.One, false );
      view.SetPickTeamButtonActive( Team.Two, false );
    }
  }

  /// <summary>
  /// Bots can be added only by a room controller, only when the view has bot configs, and only to
  /// teams with a free slot.
  /// </summary>
  private void UpdateAiButtons()
  {
    if ( CanControlRoom && view.HasAnyPlayerAiConfigs )
    {
      view.SetAddAiButtonActive( Team.One, HasAvailableSlotInTeam( Team.One ) );
      view.SetAddAiButtonActive( Team.Two, HasAvailableSlotInTeam( Team.Two ) );
    }
    else
    {
      view.SetAddAiButtonActive( Team.One, false );
      view.SetAddAiButtonActive( Team.Two, false );
    }
  }

  private void UpdateToggleRoomPublicButtons()
  {
    if ( CanControlRoom )
    {
      var roomPublic = networkController.GetRoomVisibile();
      // The view gets the action the button performs, which is the opposite of the current
      // visibility, so a public room shows "make private".
      var setPublic = !roomPublic;

      view.SetTogglePublicButtonsState( true, setPublic );
    }
    else
    {
      view.SetTogglePublicButtonsState( false, true );
    }
  }

  private void UpdateMatchmakingButtons()
  {
    // Shown only to the master client, in a non-matchmade room, outside the ready check and
    // matchmaking.
    var         showButton       = IsMasterClient && !IsMatchmadeRoom && !IsReadyCheck && !IsMatchmaking;
    // Enabled only with no bots, and then either in a ranked game or with fewer players than two
    // full teams. With MaxPlayersPerTeam 3, that means under 6 players.
    var         canStart         = !MatchContainsBot && (IsRankedMatch || PlayerHub.GetNumberOfPlayers() < PVPGameConfiguration.Instance.MaxPlayersPerTeam * 2);

    view.SetMatchmakingButtonState( showButton, canStart );
  }

  private void UpdateWaitingForHostDisplay()
  {
    // Non-master clients see the waiting notice, except during the ready check, where they act for
    // themselves.
    view.SetWaitingForHostDisplayActive( !IsMasterClient && !IsReadyCheck );
  }

  private void UpdateTeamWinsDisplay()
  {
    view.UpdateTeamWins( pvpSession.GetTeamWins( Team.One ), pvpSession.GetTeamWins( Team.Two ) );
  }

  private void UpdateDebugStartButton()
  {
  }

  private void UpdateDebugStatusText()
  {
  }

  /// <summary>
  /// Builds one row per PlayerHub player for the view, marking the local player and the master
  /// client.
  /// </summary>
  private List<TeamSelectViewBase.PlayerAndTeam> GetPlayersAndTeams()
  {
    List<TeamSelectViewBase.PlayerAndTeam> playersAndTeams = new List<TeamSelectViewBase.PlayerAndTeam>();
    foreach ( PlayerHub.PlayerData playerData in PlayerHub.Players )
    {
      playersAndTeams.Add( new TeamSelectViewBase.PlayerAndTeam
                           {
                             name = playerData.FilteredNickName,
                             team = playerData.Team,
                             isMe = PlayerHub.MyPlayerID == playerData.PlayerId,
                             isMasterClient = PlayerHub.IsMasterClient( playerData.PlayerId )
                           } );
    }

    return playersAndTeams;
  }

  public static bool AnyTeamHavePlayers()
  {
    // Counts the teams in TeamData.ALL_TEAMS that have at least one player.
    return TeamData.ALL_TEAMS.Count( GetTeamHasPlayers ) >= 1;
  }

  public static bool TwoTeamsHavePlayers()
  {
    return TeamData.ALL_TEAMS.Count( GetTeamHasPlayers ) >= 2;
  }

  public static bool GetTeamHasPlayers( Team team )
  {
    return (PlayerHub.GetPlayersInTeam( team )).Length != 0;
  }

  /// <summary>
  /// True when at least one player is on Team.None.
  /// </summary>
  public static bool PlayersAreInSpectate()
  {
    int numPlayersInSpectatorTeam = 0;
    foreach ( PlayerHub.PlayerData data in PlayerHub.Players )
    {
      if ( data.Team == Team.None )
        numPlayersInSpectatorTeam++;
    }

    return numPlayersInSpectatorTeam > 0;
  }

  /// <summary>
  /// A team has room while its player count is below MaxPlayersPerTeam. With a limit of 3 and 3
  /// players, this returns false.
  /// </summary>
  private bool HasAvailableSlotInTeam( Team team )
  {
    return (PlayerHub.GetPlayersInTeam( team )).Length < PVPGameConfiguration.Instance.MaxPlayersPerTeam;
  }

  //Doesn't count bots, because they dont need to be ready
  //Should also be filled if we are waiting for matchmade players to join
  //Because in this case we are waiting for other players, but not showing join indicators for them
  private int GetNumberOfExpectedPlayers()
  {
    // With PlayerCount 4 and 1 active bot, a normal room expects 3 ready players and a matchmade
    // room expects 4.
    if ( IsMatchmadeRoom )
      return pvpSession.PlayerCount;
    else
      return pvpSession.PlayerCount - playerAIController.ActiveAIPlayers.Count;
  }

  /// <summary>
  /// An account ID already in the list changes nothing. The list lives on pvpSession, so readiness
  /// is kept across Hide and Show.
  /// </summary>
  public void SetPlayerAsReady( string accountID )
  {
    //Alert our host someone is ready
    if ( !playersReadyToStart.Contains( accountID ) )
    {
      playersReadyToStart.Add( accountID );

      RefreshAllVisuals();

      // Only the master client checks whether everyone is ready; it then broadcasts the completion
      // event, which makes every client count down.
      if ( IsMasterClient && (playersReadyToStart.Count) >= GetNumberOfExpectedPlayers() )
      {
        //Tell other players the we have all players ready and they should start the countdown too
        const float readyCheckCountdown = 3f;
        serializableEventQueue.SendEventRequest( new SerializableEventTeamSelectReadyCheckComplete( readyCheckCountdown ) );
      }
    }
  }

  /// <summary>
  /// Starts the countdown only if none is running, so repeated completion events do not stack
  /// coroutines.
  /// </summary>
  public void EndReadyCheck( float countdown )
  {
    if ( endReadyCheckCoroutine == null )
      endReadyCheckCoroutine = Prototyping.RG.StartCoroutine( EndReadyCheckCoroutine( countdown ) );
  }

  /// <summary>
  /// Ticks readyCountdownRemaining down once per frame on unscaled real time. For countdown 3, the
  /// value goes from 3 toward 0 and the loop stops once more than 3 seconds have passed.
  /// </summary>
  private IEnumerator EndReadyCheckCoroutine( float countdown )
  {
    // With one player or fewer in the room, the countdown is skipped and the game moves on at
    // once.
    if ( networkController.PlayerList.Count > 1 )
    {
      var startTime = Time.realtimeSinceStartup;
      var currentTime = startTime;

      while ( currentTime - startTime <= countdown )
      {
        readyCountdownRemaining = countdown - (currentTime - startTime);
        RefreshAllVisuals();

        yield return null;
        currentTime = Time.realtimeSinceStartup;
      }
    }

    readyCountdownRemaining = null;

    // Only the master client moves the game on: a ranked game starts right away, and any other
    // game goes to the map vote.
    if ( IsMasterClient )
    {
      if ( IsRankedMatch )
        StartGame();
      else
        StartMapVote();
    }
  }

  private void StopEndReadyCheck()
  {
    RG.StopCoroutineAndNullify( ref endReadyCheckCoroutine );
  }

  /// <summary>
  /// Only the first disconnect for an account stops the countdown, drops the account's ready entry
  /// and records the time. A repeat keeps the original time, so the 30 second timeout is not pushed
  /// back.
  /// </summary>
  public void OnOtherPlayerDisconnected( PlayerId playerID, string accountID )
  {
    //Important that we do this first before updating the player ready list, because we dont want to start the end ready check
    bool containsAccountID = disconnectedPlayers.Any( p => p.Item1 == accountID );
    if ( !containsAccountID )
    {
      StopEndReadyCheck();

      playersReadyToStart.RemoveAll( p => p == accountID );
      disconnectedPlayers.Add(new ValueTuple<string, float>(accountID, Time.realtimeSinceStartup));

      StartDisconnectedPlayersCheck();
    }

    UpdateState();
  }

  /// <summary>
  /// Rejoining removes the account's disconnect entries. Once none remain, the timeout check stops.
  /// </summary>
  public void OnOtherPlayerJoined( PlayerId playerID  )
  {
    var accountID = PlayerHub.GetAccountIDForPlayer( playerID );

    disconnectedPlayers.RemoveAll( p => p.Item1 == accountID );
    if ( !disconnectedPlayers.Any() )
    {
      StopDisconnectedPlayersCheck();
    }

    UpdateState();
  }

  /// <summary>
  /// Only starts the check when none is running, so several disconnects share one coroutine.
  /// </summary>
  private void StartDisconnectedPlayersCheck()
  {
    if ( disconnectedPlayersCoroutine == null )
      disconnectedPlayersCoroutine = Prototyping.RG.StartCoroutine( DisconnectedPlayersCheckCoroutine() );
  }

  /// <summary>
  /// Runs until stopped, checking about once per second in scaled game time. It reports every entry
  /// older than DISCONNECT_TIMEOUT_DURATION_SECONDS, and keeps reporting them on later passes while
  /// they stay in the list.
  /// </summary>
  private IEnumerator DisconnectedPlayersCheckCoroutine()
  {
    while ( true )
    {
      var currentTime = Time.realtimeSinceStartup;
      for ( int i = 0; i < disconnectedPlayers.Count; i++ )
      {
        var disconnectTime = disconnectedPlayers[i].Item2;
        if ( currentTime - disconnectTime > DISCONNECT_TIMEOUT_DURATION_SECONDS )
        {
          DisconnectedPlayerTimedOut( disconnectedPlayers[i].Item1 );
        }
      }

      yield return new WaitForSeconds(1f);
    }
  }

  private void StopDisconnectedPlayersCheck()
  {
    RG.StopCoroutineAndNullify( ref disconnectedPlayersCoroutine );
  }

  private void DisconnectedPlayerTimedOut( string playerID )
  {
    RG.Log( $"{GetType()}: disconnected player timed out, id: {playerID}" );

    if ( IsReadyCheck ) //In some situations it's easier to just return to the lobby
      SerializableEventQueue.DisconnectLocalPlayer( BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState );
  }

  /// <summary>
  /// Every client stores the controller so ClearMatchmaking can dispose it. Only the master client
  /// starts the external search and broadcasts its outcome as an event.
  /// </summary>
  public void StartMatchmaking( MatchmakingController matchmakingController )
  {
    this.matchmakingController = matchmakingController;

    if ( IsMasterClient )
    {
      // Auto-join is off because joining is done later, after the success event arrives, by
      // MoveToMatchmadeRoom.
      var config = new MatchmakingController.ExternalMatchmakingConfig
                   {
                     matchType         = IsRankedMatch ? MatchType.PVPRanked : MatchType.PVPCasual,
                     autoJoinOnSuccess = false,
                   };

      matchmakingController.StartExternalMatchmaking( config,
                                                      result =>
                                                      {
                                                        serializableEventQueue.SendEventRequest( SerializableEventTeamSelectMatchmakingComplete.FromSuccess( result.roomCode ) );
                                                      },
                                                      () =>
                                                      {
                                                        serializableEventQueue.SendEventRequest( SerializableEventTeamSelectMatchmakingComplete.FromFailure() );
                                                      } );
    }
  }

  /// <summary>
  /// Only the master client sends a cancel, and only while matchmaking has not succeeded.
  /// </summary>
  public void CancelMatchmaking()
  {
    if ( IsMasterClient && !MatchmakingSuccess )
    {
      serializableEventQueue.SendEventRequest( SerializableEventTeamSelectMatchmakingComplete.FromCancelled() );
    }
  }

  /// <summary>
  /// Stops the join coroutine before disposing the controller, because that coroutine uses
  /// matchmakingController.
  /// </summary>
  private void ClearMatchmaking()
  {
    RG.StopCoroutineAndNullify( ref joinMatchmadeRoomCoroutine );

    matchmakingController?.Dispose();
    matchmakingController = null;
  }

  /// <summary>
  /// Records the failure, refreshes the view and tells any subscriber to go back to the team-select
  /// state.
  /// </summary>
  public void OnMatchmakingFailed()
  {
    matchmakingFailed = true;
    RefreshAllVisuals();

    OnShouldReturnToTeamSelectState?.Invoke();
  }

  public void OnMatchmakingCancelled()
  {
    matchmakingCancelled = true;
    RefreshAllVisuals();

    OnShouldReturnToTeamSelectState?.Invoke();
  }

  /// <summary>
  /// Raised after matchmaking fails or is cancelled.
  /// </summary>
  public Action OnShouldReturnToTeamSelectState;

  /// <summary>
  /// Stores the result first, because MoveToMatchmadeRoom reads its roomCode.
  /// </summary>
  public void OnMatchmakingSuccess( MatchmakingController.ExternalMatchmakingResult result )
  {
    matchmakingResult = result;

    joinMatchmadeRoomCoroutine = RG.StartCoroutine( MoveToMatchmadeRoom() );
  }

  /// <summary>
  /// Waits one real-time second, leaves the current room, then tries to join or create the
  /// matchmade room. If the first try fails, it retries up to 3 more times (4 in all) and then
  /// raises OnMatchmakingJoinRoomFailed.
  /// </summary>
  private IEnumerator MoveToMatchmadeRoom()
  {
    //Give a moment so that all clients can move to this state
    yield return new WaitForSecondsRealtime( 1f );

    // The callback sets this flag, and the loop below waits for it frame by frame, so the join
    // starts only after the leave has finished.
    var leaveComplete = false;
    matchmakingController.JoinRoomController.LeaveRoomAndWaitForReady( () => leaveComplete = true );

    while ( !leaveComplete )
      yield return null;

    const int RETRY_ATTEMPTS = 3;
    var joinSuccessful = false;
    var joinAttempts = 0;

    while ( !joinSuccessful )
    {
      var failed = false;
      var success = false;

      var options = GameStateMachine.GetPhotonRoomOptions(GameStates.TeamSelectMatchmakingState, GameHub.GameType,
                                                          GameHub.CurrentFloorIndex,             false, true);

      // Each attempt builds new room options and waits until one of the two callbacks sets its
      // flag.
      matchmakingController.JoinRoomController.TryJoinOrCreateRoom( matchmakingResult.roomCode,
                                                                   options,
                                                                   () => success = true,
                                                                   ( _, _ ) => failed = true );

      while ( !failed && !success )
        yield return null;

      if ( success )
        yield break;

      if ( failed )
      {
        // Counting goes 1, 2, 3 on the first three failures; the fourth failure makes 4, which is
        // more than RETRY_ATTEMPTS and ends the loop.
        if ( ++joinAttempts > RETRY_ATTEMPTS )
          break;
      }
    }

    OnMatchmakingJoinRoomFailed?.Invoke();
  }

  /// <summary>
  /// Raised once every join attempt to the matchmade room has failed.
  /// </summary>
  public Action OnMatchmakingJoinRoomFailed;

  #region Quad State/Properties

  private TeamSelectViewBase             view;
  private SerializableEventQueue         serializableEventQueue;
  private readonly INetworkController    networkController;
  private readonly PVPSession            pvpSession;
  private readonly LevelManager          levelManager;
  private LevelSequenceConfiguration     levelConf;

  private bool      hasRequestedToStartGame = false;
  private int       currentLevelIndex = 0;
  private readonly PlayerAIController playerAIController;
  private List<LevelDefinition> validLevels;
  private TextMeshPro           levelName;

  /// <summary>
  /// Backed by the session list instead of a field, so readiness outlives this controller's show
  /// and hide cycles.
  /// </summary>
  private List<string> playersReadyToStart => pvpSession.teamSelectPlayersReady;

  /// <summary>
  /// Each entry holds an account ID and the Time.realtimeSinceStartup value at its disconnect.
  /// </summary>
  private List<( string, float )> disconnectedPlayers = new List<( string, float )>();

  /// <summary>
  /// Null when no ready countdown is running; otherwise the seconds left.
  /// </summary>
  private float?   readyCountdownRemaining = null;
  private Coroutine disconnectedPlayersCoroutine = null;
  private Coroutine endReadyCheckCoroutine = null;

  private MatchmakingController                   matchmakingController;
  private bool                                    matchmakingFailed = false;
  private bool                                    matchmakingCancelled = false;
  private MatchmakingController.ExternalMatchmakingResult matchmakingResult = null;

  private Coroutine joinMatchmadeRoomCoroutine = null;

  #endregion

  #region Computed State/Properties

  //Checking ranked because as player joins, they are automatically joined into a team,
  // but it is important we know that no one has yet joined a team
  private bool IsRankedMatch => GameHub.GameType == GameType.PVPRanked;

  private bool IsMasterClient => networkController.IsMasterClient;

  /// <summary>
  /// Room settings such as start, bots and visibility are open only to the master client of a
  /// normal lobby, outside ranked, matchmade, matchmaking and ready-check states.
  /// </summary>
  private bool CanControlRoom => IsMasterClient && !IsRankedMatch && !IsMatchmadeRoom && !IsMatchmaking && !IsReadyCheck;

  /// <summary>
  /// Set only through Show, which always sets both flags together.
  /// </summary>
  private bool IsMatchmaking { get; set; }
  private bool IsReadyCheck  { get; set; }

  private bool         IsLocalPlayerReady            => playersReadyToStart.Contains( PlayerHub.GetAccountIDForPlayer( PlayerHub.MyPlayerID ) );
  private bool         IsMatchmadeRoom               => GameHub.IsMatchmadeRoom;

  private bool MatchContainsBot => playerAIController.ActiveAIPlayers.Any();

  #endregion
}
