/*
 * Drives the game's top-level flow as a state machine that holds one current GameState and
 * forwards ticks, pause events and network callbacks to it. Public entry points such as
 * CreateGame, JoinGame, MatchMaking and EndGame first store their parameters and callbacks in
 * fields, then call GoToState, so those values are already in place when the new state runs its
 * Enter. GoToState runs the old state's Exit, then any queued post-exit actions, and only then
 * checks whether the transition is allowed. The room session is created when a room is joined and
 * reset when the local player leaves, either at once or after the next state exit. On PlayStation
 * 5 the class also starts and ends platform activities and tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame;
using Boardgame.Cards;
using Boardgame.Networking;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using Fidelity.Localization;
using Fidelity.Singleton;
using Photon.Pun;
using Photon.Realtime;
using Prototyping;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameStateMachine
{
    /// <summary>
    /// Slot count used to initialise PlayerHub and to build the per-slot account keys, so slots run
    /// from 0 to 3.
    /// </summary>
    public const int MAX_PLAYERS = 4;
    public const string LOG_TAG = "Connection";

    /// <summary>
    /// Short keys for the Photon custom room properties. The same keys are written by both
    /// UpdateServerProperties and GetPhotonRoomOptions.
    /// </summary>
    public const string ROOM_FLOOR_INDEX = "fi";
    public const string ROOM_GAME_TYPE = "at";
    public const string ROOM_GAME_STATE = "st";
    public const string ROOM_IS_MATCHMADE = "mm";

    /// <summary>
    /// Prefix for the per-slot account id room properties; GetUserAccountHashKey appends the slot
    /// number to it.
    /// </summary>
    public const string ROOM_USER_ACCOUNT_ID = "user";

    // Keys used for saving booleans in Unity PlayerPrefs
    public const string PREF_ID_FIRSTGAME = "FirstGamePlayed";

    /// <summary>
    /// Null only until the constructor's first GoToState. After that it is always set, which Tick
    /// and the callback forwarders depend on.
    /// </summary>
    private GameState currentState;

    /// <summary>
    /// gets called when entering a new gamestate. It returns the GamestateId of the new state.
    /// </summary>
    public Action<GameStates> onEnterGameState;
    /// <summary>
    /// Set by CreateGame, CreateOfflineGame and MatchMaking. Each call overwrites the callbacks of
    /// the previous call.
    /// </summary>
    public Action<string> onCreateGameSuccess;
    public Action<string> onJoinedRoomSuccess;
    public Action<short> onJoinedRoomFailure;
    public Action onCreateGameFailure;
    public Action onLoadEndScreenComplete;
    /// <summary>
    /// One-shot flag read by UpdateRoomVisibilityAfterLoad, which clears it after the first state
    /// change that checks it.
    /// </summary>
    public bool setRoomVisibleAfterNewGame;

    public string joinRoomCode;
    public CreateGameMode createGameMode;
    public bool createdGameFromSave = false;
    public LevelSequence levelSequence;
    public bool gameWasWon = false;

    public bool doAutoReconnect = true;
    public GameStates joinedFromState = GameStates.NotSpecified;
    public bool disconnectedInStartNewGame = false;
    public int currentFloorIndex;

    #region RoomSession
    public RoomSession RoomSession { get; private set; }
    #endregion

    #region Network and Gameflow Systems
    public SerializableEventQueue serializableEventQueue;
    public CameraMoveAndScaleControl cameraMoveAndScaleControl;
    public ICardHandController cardHandController;
    public Boardgame.Ui.IHudController hudController;
    public HandMenuController handMenuController;
    public VoiceSettings voiceSettings;
    public PieceAndTurnController pieceAndTurnController;
    public AvatarController avatars;
    public Boardgame.LevelLoading.LevelManager levelManager;
    public Lobby lobby;
    public PostGameControllerBase postGameController;
    public Boardgame.PlayerData.PlayerDataController playerDataController;
    public CardShopController cardShopController;
    public PVPShopController pvpShopController;
    public Boardgame.Rendering.IFFRController ffrController;
    public Boardgame.Rendering.CameraFadeController cameraFadeController;
    public TileHighlightController tileHighlightController;
    public Boardgame.Networking.INetworkController networkController;
    public ReconnectMenu reconnectMenu;
    public Boardgame.Networking.ReconnectController reconnectController;
    public Boardgame.UserAdjustableSettings.UserSettingsController userSettingsController;
    public Boardgame.Social.PlayWithFriendsController playWithFriendsController;
    public PVPPostGameController pvpPostGameController;
    public PVPTimerController pvpTimerController;
    public PVPTimerController pvpPlaceUnitsTimerController;
    public PVPTimerController turnTimerController;
    public Boardgame.SerializableEvents.DiceRollingController diceRollingController;
    public BaseCancelMoveController cancelMoveController;
    public ConnectionStringProvider connectionStringProvider;
    public Boardgame.Networking.UserBlockingController userBlocking;
    public RoomSessionFactory RoomSessionFactory;
    public MatchmakingControllerFactory matchmakingControllerFactory;
    public Boardgame.Ui.IUIPresenter pvpTutorialSelectionPresenter;
    #endregion

    #region States
    /// <summary>
    /// These states are created once and reused on every visit. By contrast, JoiningGameState, the
    /// matchmaking states and some team-select and PVP states are created new on each transition.
    /// </summary>
    public GameState menuState = new MenuState();
    public GameState creatingGameState = new CreatingGameState();
    public GameState playingState = new PlayingState();
    public GameState postGameState = new PostGameState();
    public GameState loadBrainTestState = new LoadBrainTestState();
    public GameState shoppingState = new ShoppingState();
    public GameState reconnectState = new ReconnectState();
    public GameState teamSelectState = new TeamSelectState();
    public GameState pvpShoppingState = new PVPShoppingState();
    public GameState pvpPostGameState = new PvpPostGameState();
    #endregion

    #region Transition Paramters
    public bool goBackToMenuState = false;

    private const string reconnectingMsgLocalizationKey = "Ui/reconnectMenu/reconnectingText";
    private const string unableToConnectMsgLocalizationKey = "Ui/errors/unableToConnect";
    private const string disconnectedMsgLocalizationKey = "Ui/errors/disconnected";
    #endregion

    #region Pre Create Parameters
    public LevelSequence.GameType matchMakingGameType = LevelSequence.GameType.Invalid;
    public bool matchMakeAnyGame;
    #endregion

    #region Saved Room List
    /// <summary>
    /// Emptied here whenever the client connects to the server or enters a lobby, so stale rooms
    /// from an earlier connection are dropped.
    /// </summary>
    public Dictionary<string, RoomInfo> cachedRoomList = new Dictionary<string, RoomInfo>();
    #endregion

    #region Debugging
    public string currentSceneName = "";
    public bool debugOfflineMode;
    #endregion

    #region Former SinglePlayer Class
    public int singlePlayerPieces;
    public CharacterSelectData singlePlayerHeroMain;
    public CharacterSelectData singlePlayerHero2;
    public CharacterSelectData singlePlayerHero3;
    public CharacterSelectData singlePlayerHero4;

    private int debug4pmode;
    #endregion

    /// <summary>
    /// Actions queued to run right after the current state's Exit on the next GoToState. The list
    /// is cleared after each run.
    /// </summary>
    private List<System.Action> postExitStateActions = new List<System.Action>();

    /// <summary>
    /// Reads Photon directly, whereas the instance methods ask networkController.IsMasterClient.
    /// </summary>
    public static bool IsMasterClient => PhotonNetwork.IsMasterClient;

    /// <summary>
    /// Builds the per-slot room property key, for example slot 2 gives "user2".
    /// </summary>
    public static string GetUserAccountHashKey(int slot)
    {        
        return ROOM_USER_ACCOUNT_ID + slot.ToString();
    }

    /// <summary>
    /// PlayerHub is sized before the first state is entered. Because currentState is still null,
    /// the initial state skips the Exit and transition check.
    /// </summary>
    public GameStateMachine(GameState initialState)
    {
        PlayerHub.Init(MAX_PLAYERS);

        GoToState(initialState);
    }

    /// <summary>
    /// Called once per frame by the owner. All per-frame state logic lives in the current state's
    /// Update.
    /// </summary>
    public void Tick()
    {
        currentState.Update(this);
    }

    /// <summary>
    /// Pausing is passed to the current state. Unpausing does not reach the state; it only runs the
    /// connection check in OnGameUnPaused.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            this.OnGamePaused();
        }
        else
        {
            this.OnGameUnPaused();
        }
    }

    private void OnGamePaused()
    {
        currentState.OnGamePaused();
    }

    private void OnGameUnPaused()
    {
        // A connection dropped while paused is reported as a ClientTimeout disconnect through the
        // normal disconnect path. Offline skirmish games are exempt because they have no
        // connection.
        if (!networkController.Connected && !GameHub.GameModeSkirmish)
        {
            OnLocalPlayerDisconnected(DisconnectCause.ClientTimeout);
        }
    }

    private void TriggerHostMigrationIfMasterClient()
    {
        // Migration is attempted only when this client is master and at least one other player is
        // present to take over.
        if (networkController.PlayerList.Count > 1 
            && networkController.IsMasterClient)
        {
            networkController.TryTriggerHostMigration();
        }
    }

    #region State Transition, Update
    /// <summary>
    /// Must be paired with RemoveNetworkCallbacks. C# events allow the same handler to be added
    /// more than once, so calling this twice would run each handler twice per event.
    /// </summary>
    public void AddNetworkCallbacks()
    {
        networkController.ConnectedToServer += OnConnectedToNetworkServer;
        networkController.LobbyEntered += OnLobbyEntered;
        networkController.JoinedRoom += OnRoomJoined;
        networkController.CreateRoomFailed += OnCreateRoomFailed;
        networkController.Disconnected += OnLocalPlayerDisconnected;
        networkController.JoinRoomFailed += OnJoinRoomFailed;
        networkController.MasterClientChanged += OnMasterClientChanged;
        networkController.OtherPlayerDisconnected += OnOtherPlayerDisconnected;
        networkController.RandomJoinFailed += OnRandomJoinFailed;
        networkController.LocalPlayerLeftRoom += OnLocalPlayerLeftRoom;
        networkController.ReceivedRoomListUpdate += OnRoomListUpdated;
        networkController.OtherPlayerJoined += OnOtherPlayerJoined;
    }

    public void RemoveNetworkCallbacks()
    {
        networkController.ConnectedToServer -= OnConnectedToNetworkServer;
        networkController.LobbyEntered -= OnLobbyEntered;
        networkController.JoinedRoom -= OnRoomJoined;
        networkController.CreateRoomFailed -= OnCreateRoomFailed;
        networkController.Disconnected -= OnLocalPlayerDisconnected;
        networkController.JoinRoomFailed -= OnJoinRoomFailed;
        networkController.MasterClientChanged -= OnMasterClientChanged;
        networkController.OtherPlayerDisconnected -= OnOtherPlayerDisconnected;
        networkController.RandomJoinFailed -= OnRandomJoinFailed;
        networkController.LocalPlayerLeftRoom -= OnLocalPlayerLeftRoom;
        networkController.ReceivedRoomListUpdate -= OnRoomListUpdated;
        networkController.OtherPlayerJoined -= OnOtherPlayerJoined;
    }

    /// <summary>
    /// The old state's Exit and the queued post-exit actions run before AllowedTransitionTo is
    /// checked. If the transition is rejected, the exception is thrown after the old state has
    /// already exited.
    /// </summary>
    public void GoToState(GameState newState)
    {
        if (currentState != null)
        {
            currentState.Exit(this);
            ExecutePostExitActions();

            if (!currentState.AllowedTransitionTo(newState))
            {
                throw new Exception($"Transition from {currentState} to {newState} is not allowed!");
            }
        }

        // Both the previous and the new state name are recorded as crash-report metadata before
        // Enter runs. A crash inside Enter is therefore tagged with the new state.
        DemeoCrashReporter.SetMetaData("PreviousGameState", currentState != null ? currentState.ToString() : "None");
        currentState = newState;
        DemeoCrashReporter.SetMetaData("GameState", currentState.ToString());
        RG.Log($"Gamestate: enter state {currentState.ToString()}");
        currentState.Enter(this);
        
        // shopping state is special compared to others, because it needs to end task at enter state instead of exit
        if(newState is ShoppingState)
            EndPS5Task(true);
    }
    
    /// <summary>
    /// Runs the queued actions in the order they were added, such as the delayed ResetRoomSession
    /// from OnLocalPlayerLeftRoom. Clearing afterwards keeps an action from running on a later
    /// transition.
    /// </summary>
    private void ExecutePostExitActions()
    {
        foreach (var queuedAction in postExitStateActions)
        {
            queuedAction();   
        }
        
        postExitStateActions.Clear();
    }

    /// <summary>
    /// Maps a GameStates id to a state object. Any id not listed, including PlayingState itself,
    /// falls through to playingState.
    /// </summary>
    public void GoToMatchState(GameStates newState)
    {
        GameState state = newState switch
        {
            GameStates.PostGameState => postGameState,
            GameStates.ShoppingState => shoppingState,
            GameStates.TeamSelect => teamSelectState,
            GameStates.PVPShoppingState => pvpShoppingState,
            GameStates.PVPPostGameState => pvpPostGameState,
            GameStates.TeamSelectMatchmakingState => new TeamSelectMatchmakingState(),
            GameStates.TeamSelectGetReadyState => new TeamSelectGetReadyState(),
            GameStates.PVPMapVoteState => new PVPMapVoteState(),
            _ => playingState
        };

        GoToState(state);
    }
    #endregion

    #region Noworking-UI-code
    /// <summary>
    /// Only a connected master client publishes room properties. Other clients return at once.
    /// </summary>
    public void UpdateServerProperties()
    {
        if (networkController.Connected == false)
            return;
        if (networkController.IsMasterClient == false)
            return;

        var roomInfo = new Hashtable()
            {
                { ROOM_FLOOR_INDEX, GameHub.CurrentFloorIndex },
                { ROOM_GAME_TYPE, GameHub.GameType },
                { ROOM_GAME_STATE, GetCurrentGameState() }
            };
        // Writes an entry for every slot from 0 to 3. An empty slot gets an empty string, so a
        // slot that was vacated overwrites the account id left from before.
        for (int i = 0; i < MAX_PLAYERS; i++)
        {
            string accountId = "";
            if (PlayerHub.SlotHasPlayer(i))
            {
                var player = PlayerHub.GetPlayerFromSlot(i);
                accountId = PlayerHub.GetAccountIDForPlayer(player);
            }
            
            roomInfo.Add(GetUserAccountHashKey(i), accountId);
        }

        PhotonNetwork.CurrentRoom.SetCustomProperties(roomInfo);
    }

    private string GetLocalizedString(string key)
    {
        return Locale.Instance.GetString(key);
    }

    public void GoBackToLobby()
    {
        GoToState(menuState);
    }

    /// <summary>
    /// Unless loading from a save, the save slot is reset to -1. The game mode follows the level
    /// sequence: PVP for PVP sequences, Multiplayer otherwise.
    /// </summary>
    public void CreateGame(LevelSequence levelSequence, Action<string> onSuccess, Action onFail, CreateGameMode mode, bool createFromSave = false)
    {
        if (createFromSave == false)
        {
            Boardgame.SaveGameManager.instance.currentSlot = -1;
        }

        this.levelSequence = levelSequence;
        this.onCreateGameSuccess = onSuccess;
        this.onCreateGameFailure = onFail;
        this.createGameMode = mode;
        networkController.IsOfflineMode = false;
        if (levelSequence.IsPVPGameType)
        {
            GameHub.SetGameMode(GameHub.GameMode.PVP);
        }
        else
        {
            GameHub.SetGameMode(GameHub.GameMode.Multiplayer);
        }
        GameHub.SetControlType(levelSequence.controlType);
        MotherTracker.startType = MotherTracker.StartType.HostGame;

        this.createdGameFromSave = createFromSave;
        // The activity starts after entering creatingGameState. Online games always use the
        // activity id keyed by GameType.Invalid (see StartPS5Activity).
        GoToState(creatingGameState);
        StartPS5Activity();
    }

    /// <summary>
    /// The current connection is dropped and offline mode is set before creatingGameState is
    /// entered. A null levelSequence leaves the control type unchanged. The create mode is always
    /// Private here.
    /// </summary>
    public void CreateOfflineGame(LevelSequence levelSequence, Action<string> onSuccess, Action onFail, bool createFromSave = false)
    {
        if (createFromSave == false)
        {
            Boardgame.SaveGameManager.instance.currentSlot = -1;
        }

        MotherTracker.startType = MotherTracker.StartType.Skirmish;
        this.levelSequence = levelSequence;
        this.onCreateGameSuccess = onSuccess;
        this.onCreateGameFailure = onFail;
        this.createGameMode = CreateGameMode.Private;
        this.createdGameFromSave = createFromSave;

        networkController.Disconnect();
        networkController.IsOfflineMode = true;

        if (levelSequence != null)
        {
            GameHub.SetControlType(levelSequence.controlType);    
        }
        GameHub.SetGameMode(GameHub.GameMode.Skirmish);
        cancelMoveController.Reset();
        this.GoToState(creatingGameState);
        StartPS5Activity();
    }

    /// <summary>
    /// Clears onCreateGameFailure so that a failure callback left over from an earlier create
    /// cannot fire for this join. Failures are reported through onJoinedRoomFailure instead.
    /// </summary>
    public void JoinGame(LevelSequence levelSequence, string code, Action<string> onSuccess, Action<short> onFail)
    {
        Boardgame.SaveGameManager.instance.currentSlot = -1;
        this.levelSequence = levelSequence;
        this.joinRoomCode = code;
        this.onJoinedRoomSuccess = onSuccess;
        this.onJoinedRoomFailure = onFail;
        this.onCreateGameFailure = null;
        networkController.IsOfflineMode = false;
        GameHub.SetGameMode(GameHub.GameMode.Multiplayer);
        MotherTracker.startType = MotherTracker.StartType.JoinGame;
        this.createdGameFromSave = false;
        cancelMoveController.Reset();
        GoToState(new JoiningGameState());
        StartPS5Activity();
    }

    /// <summary>
    /// A PVP game type goes to PVPQuickPlayState and any other type goes to MatchMakingState. Each
    /// of them gets a new controller from the factory on every call.
    /// </summary>
    public void MatchMaking(LevelSequence.GameType gameType, bool matchMakeAnyGame, LevelSequence levelSequence, Action<string> onSuccess, Action onFail)
    {
        Boardgame.SaveGameManager.instance.currentSlot = -1;
        this.levelSequence = levelSequence;
        this.matchMakeAnyGame = matchMakeAnyGame;
        this.onCreateGameSuccess = onSuccess;
        this.onCreateGameFailure = onFail;
        this.createGameMode = CreateGameMode.Public;
        this.matchMakingGameType = gameType;
        var isPvp = gameType == LevelSequence.GameType.PVP;
        GameHub.SetGameMode(isPvp ? GameHub.GameMode.PVP : GameHub.GameMode.Multiplayer);
        MotherTracker.startType = MotherTracker.StartType.QuickPlay;
        this.createdGameFromSave = false;
        cancelMoveController.Reset();

        MatchmakingController matchmakingController = matchmakingControllerFactory.Create();
        GameState state = isPvp ? new PVPQuickPlayState(matchmakingController) : new MatchMakingState(matchmakingController);
        GoToState(state);
        StartPS5Activity();
    }

    /// <summary>
    /// Room visibility is updated after the state change, so the room is made public only once the
    /// new state has been entered.
    /// </summary>
    public void GoToShoppingState()
    {
        GoToState(shoppingState);
        UpdateRoomVisibilityAfterLoad();
    }

    public void GoToPVPShoppingState()
    {
        GoToState(pvpShoppingState);
        UpdateRoomVisibilityAfterLoad();
    }

    public void GoToReconnectState()
    {
        GoToState(reconnectState);
    }

    public void GoToMenuState()
    {
        GoToState(menuState);
    }

    public void GoToTeamSelectState()
    {
        GoToState(teamSelectState);
        UpdateRoomVisibilityAfterLoad();
    }

    public void GoToPlayingState()
    {
        GoToState(playingState);
        UpdateRoomVisibilityAfterLoad();
    }

    public void GoToPVPPostGameState()
    {
        GoToState(pvpPostGameState);
    }

    /// <summary>
    /// The flag is cleared even when the client is not connected. In that case the room is not made
    /// visible later.
    /// </summary>
    private void UpdateRoomVisibilityAfterLoad()
    {
        if (setRoomVisibleAfterNewGame)
        {
            if (networkController.Connected)
            {
                networkController.SetRoomVisibile(true);
            }

            setRoomVisibleAfterNewGame = false;
        }
    }

    /// <summary>
    /// gameWasWon is stored before entering postGameState, and EndPS5Activity later reads it to
    /// choose between "completed" and "abandoned".
    /// </summary>
    public void EndGame(bool gameWasWon, Action onEndGameScreenLoaded)
    {
        this.onLoadEndScreenComplete = onEndGameScreenLoaded;
        this.gameWasWon = gameWasWon;
        GoToState(postGameState);
        EndPS5Task(gameWasWon);
    }

    /// <summary>
    /// By default the active save is deleted. The disconnect is then raised with the MenuState
    /// context, and the platform activity is ended afterwards.
    /// </summary>
    public void LeaveRoom(bool deleteActiveSave = true)
    {
        if (deleteActiveSave)
        {
            Boardgame.SaveGameManager.instance.DeleteActiveSave();
        }
        
        SerializableEventQueue.DisconnectLocalPlayer(Boardgame.BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
        EndPS5Activity();
    }

    /// <summary>
    /// Returns false before any state exists; otherwise the current state decides.
    /// </summary>
    public bool AllowedToSetTimescaleToZero
    {
        get
        {
            if (currentState == null) return false;
            return currentState.AllowSetTimescaleToZero;
        }
    }

    public void SetDebugOfflineMode()
    {
        RG.Log(LOG_TAG, "SetOfflineMode()");
        debugOfflineMode = true;
        networkController.IsOfflineMode = true;
    }

    public string GetLocalizedReconnectingMsg()
    {
        return GetLocalizedString(reconnectingMsgLocalizationKey);
    }

    public string GetLocalizedUnableToConnectMsg()
    {
        return GetLocalizedString(unableToConnectMsgLocalizationKey);
    }

    public string GetLocalizedDisconnectedMsg()
    {
        return GetLocalizedString(disconnectedMsgLocalizationKey);
    }
    #endregion

    #region OFFLINE PLAY-CODE

    /// <summary>
    /// Sets up the camera, voice chat and avatars for the local player's slot. All three receive
    /// the same slot number.
    /// </summary>
    public void SetupGameSystems(PlayerId myPlayerId, int myPlayerSlot)
    {
        cameraMoveAndScaleControl.OnConnectedWithSlot(myPlayerId, myPlayerSlot);
        voiceSettings.JoinVoiceChat(myPlayerSlot);
        avatars.SetupAvatarsForNewPlayer(myPlayerId, myPlayerSlot);
    }

    /// <summary>
    /// Stores how many debug pieces to place and starts polling on every tick until turns begin.
    /// </summary>
    public void PrepareSinglePlayer(int numberOfPieces)
    {
        debug4pmode = numberOfPieces;
        DebugListenForGameStarted(true);
    }

    private void DebugListenForGameStarted(bool check)
    {
        if (check)
        {
            RG.OnTickListener += DebugAddPiecesTick;
        }
        else
        {
            RG.OnTickListener -= DebugAddPiecesTick;
        }
    }

    /// <summary>
    /// Runs on every tick but does nothing until turns have started. It unsubscribes on that first
    /// tick, even when it returns early, so it places pieces at most once.
    /// </summary>
    private void DebugAddPiecesTick()
    {
        if (pieceAndTurnController.TurnsHasStarted)
        {
            DebugListenForGameStarted(false);

            // Only the master client places the pieces, and only when PrepareSinglePlayer asked
            // for at least one.
            if (networkController.IsMasterClient == false || debug4pmode < 1)
            {
                return;
            }

            Fidelity.UnityMisc.Find.ComponentOrCreate<LocalMultiplayerCardHandler>(UnityEngine.GameObject.Find("/GameLogic")).Init(pieceAndTurnController);
            var levelEntries = levelManager.currentLevelSceneReferences.levelEntry;

            int numberOfPlayers = debug4pmode;
            int slot = 1;
            CharacterSelectData[] heroes = new[] {
                singlePlayerHero2,
                singlePlayerHero3, singlePlayerHero4
            };
            var random = Rnd.NetworkUnsafeRandom();
            // Each piece uses the hero at the same index, or a random hero if none is set. Pieces
            // go to the entry tiles for slots 1, 2 and so on, and all are placed for the local
            // player. For example, a count of 2 places heroes[0] at slot 1 and heroes[1] at slot
            // 2.
            for (int i = 0; i < numberOfPlayers; i++)
            {
                DataKeys.BoardPieceId boardPieceId = heroes[i].IsBoardPieceSet
                    ? heroes[i].BoardPieceId
                    : MotherbrainGlobalVars.GetRandomHeroBoardPieceId(random);
                Boardgame.Data.IntPoint2D pos = levelEntries.SetCurrentPlayerSlot(slot++).Tile;
                pieceAndTurnController.RequestPlacePlayerPiece(PlayerHub.MyPlayerID, boardPieceId,
                    pos);
            }
            // Resets the count so a later tick or a repeat call does not place the pieces again
            // without a new PrepareSinglePlayer.
            debug4pmode = 0;
        }
    }
    #endregion

    #region Debug functions
    /// <summary>
    /// Toggles the global MasterAudio mute based on its current mixer state.
    /// </summary>
    private void ToggleMute()
    {
        if (MasterAudio.MixerMuted)
        {
            MasterAudio.UnmuteEverything();
        }
        else
        {
            MasterAudio.MuteEverything();
        }
    }

    /// <summary>
    /// Debug keys are ignored while a text field has focus and on non-VR platforms.
    /// </summary>
    private void UpdateDebugTools()
    {
        if (RG.HasModalTextInput)
        {
            return;
        }
        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            return;
        if (Input.GetButtonUp("Debug_ToggleVRMode") && !BaseARController.shared.IsAREnabled())
        {
            RG.SetVrMode(!RG.VrMode);
        }
        if (Input.GetButtonUp("ToggleMute"))
        {
            ToggleMute();
        }
        if (Input.GetKeyDown(KeyCode.J) && MotherbrainGlobalVars.isUsingTrailerCamera == false)
        {
            // The J key simulates a network drop: it disconnects from Photon and then reports a
            // ClientTimeout through the same path as a real disconnect.
            PhotonNetwork.Disconnect();
            OnLocalPlayerDisconnected(DisconnectCause.ClientTimeout);
        }
        if (Input.GetKeyDown(KeyCode.G) && !MotherbrainGlobalVars.isUsingTrailerCamera)
        {
            TriggerHostMigrationIfMasterClient();
        }
        // The H key moves each of the local player's pieces to tile (15, 14), updating both the
        // grid position and the transform.
        if (Input.GetKeyUp(KeyCode.H) && !MotherbrainGlobalVars.isUsingTrailerCamera)
        {
            foreach (var piece in pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID))
            {
                piece.gridPos = piece.gridPos.GetMoveTo(new Boardgame.Data.IntPoint2D(15, 14));
                piece.GameObject.transform.position = RoomSession.BoardModel.GetLocalPosForTile(new Boardgame.Data.IntPoint2D(15, 14));
            }
        }
    }
    #endregion

    #region Callbacks and DebugCallbacks

    public void OnLocalPlayerJoinedGame(PlayerId myPlayerID, int myPlayerSlot, GameStates activeGameState)
    {
        currentState.OnLocalPlayerJoinedGame(myPlayerID, myPlayerSlot, activeGameState);
    }

    public void OnOtherPlayerJoinedGame(PlayerId otherPlayerID, int otherPlayerSlot)
    {
        currentState.OnOtherPlayerJoinedGame(otherPlayerID, otherPlayerSlot);
    }

    /// <summary>
    /// The state handles the leave first. The room session is then reset either at once or, if the
    /// state asks for a delay, after the next state's Exit via the post-exit queue.
    /// </summary>
    private void OnLocalPlayerLeftRoom()
    {
        currentState.OnLocalPlayerLeftRoom();
        
        if (currentState.DelayRoomSessionResetOnLeave())
        {
            QuePostStateExitAction(ResetRoomSession);
        }
        else
        {
            ResetRoomSession();
        }
    }

    private void QuePostStateExitAction(System.Action action)
    {
        postExitStateActions.Add(action);
    }

    private void OnRandomJoinFailed(short returnCode, string message)
    {
        currentState.OnJoinRoomFailed(returnCode, message);
    }

    /// <summary>
    /// The slot is looked up before the state is notified. Avatar ownership is then refreshed.
    /// Non-master clients also record the player's id in the event queue's
    /// disconnectedPlayerPieces.
    /// </summary>
    private void OnOtherPlayerDisconnected(NetworkPlayer disconnectedPlayer)
    {
        var disconnectedPlayerID = disconnectedPlayer.ID;
        var playerSlot = PlayerHub.GetSlotForPlayer(disconnectedPlayerID);
        currentState.OnOtherPlayerLeftGame(disconnectedPlayerID, playerSlot);
        
        if (avatars != null)
        {
            avatars.UpdateOwnershipAfterHostMigration();
        }

        if (!networkController.IsMasterClient)
        {
            serializableEventQueue.disconnectedPlayerPieces.Add(disconnectedPlayer.ID);
        }
    }

    /// <summary>
    /// Notifies only the state. Unlike OnOtherPlayerDisconnected, it does not refresh avatar
    /// ownership or record the player in the event queue.
    /// </summary>
    public void OnOtherPlayerDisconnectedFallback(PlayerId networkPlayerID)
    {
        var playerSlot = PlayerHub.GetSlotForPlayer(networkPlayerID);
        currentState.OnOtherPlayerLeftGame(networkPlayerID, playerSlot);
    }

    private void OnOtherPlayerJoined(NetworkPlayer joinedPlayer)
    {
        if (avatars != null)
        {
            avatars.UpdateOwnershipAfterHostMigration(); 
        }
    }
    
    /// <summary>
    /// Tags crash reports as having seen a master change. OnRoomJoined sets the tag back to
    /// "false".
    /// </summary>
    private void OnMasterClientChanged(NetworkPlayer newmasterclient)
    {
        Debug.Log(
            $"Master client switched. New master client is {newmasterclient.ID}. Im MasterClient now: {networkController.IsMasterClient}");
        DemeoCrashReporter.SetMetaData("MasterClientChanged", "true");
        currentState.OnMasterClientChanged(newmasterclient);
    }

    private void OnJoinRoomFailed(short returnCode, string message)
    {
        currentState.OnJoinRoomFailed(returnCode, message);
    }

    /// <summary>
    /// The disconnect cause is tracked before the state handles it, so it is recorded even if the
    /// state changes state in response.
    /// </summary>
    private void OnLocalPlayerDisconnected(DisconnectCause cause)
    {
        MotherTracker.TrackPhotonNetworkDisconnect(cause);
        currentState.OnDisconnected(cause);
    }

    private void OnRoomListUpdated(List<RoomInfo> rooms)
    {
        currentState.OnRoomListUpdated(rooms);
    }

    private void OnCreateRoomFailed(short returnCode, string message)
    {
        currentState.OnCreateRoomFailed(returnCode, message);
    }

    /// <summary>
    /// A new room session is created before the state's OnJoinedRoom runs, so the state can use it.
    /// SetNewRoomSession logs an exception if an earlier session was never reset.
    /// </summary>
    private void OnRoomJoined()
    {
        DemeoCrashReporter.SetMetaData("MasterClientChanged", "false");
        SetNewRoomSession(RoomSessionFactory.CreateRoomSession());
        currentState.OnJoinedRoom();
    }

    /// <summary>
    /// Both this handler and OnLobbyEntered clear the room cache and call the same state handler,
    /// so a state may receive OnConnectedAndJoinedLobby twice during one connection.
    /// </summary>
    private void OnConnectedToNetworkServer()
    {
        RG.Log("ON CONNECTED TO MASTER");
        cachedRoomList.Clear();
        currentState.OnConnectedAndJoinedLobby();
    }

    private void OnLobbyEntered()
    {
        cachedRoomList.Clear();
        currentState.OnConnectedAndJoinedLobby();
    }
    #endregion

    /// <summary>
    /// Returns NotSpecified before any state exists. UpdateServerProperties publishes this value in
    /// the room properties.
    /// </summary>
    public GameStates GetCurrentGameState()
    {
        return currentState == null ? GameStates.NotSpecified : currentState.GameStateID;
    }

    public void UpdateRoomCodeSigns()
    {
        // Uses the current Photon room's name as the code shown on the lobby signs, so it needs
        // the client to be in a room.
        lobby.SetRoomCodeSigns(PhotonNetwork.CurrentRoom.Name);
    }

    #region PS5 Activity API
    /// <summary>
    /// Does nothing off PlayStation 5. The activity id defaults to the GameType.Invalid entry and
    /// uses the level sequence's game type only for offline games that have a sequence.
    /// </summary>
    private void StartPS5Activity()
    {
        if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
        {
            var ps5Manager = Boardgame.Networking.Ps5ManagerFactory.GetOrCreatePs5Manager();
            string activityId = ps5Manager.GameTypeToActivityID[LevelSequence.GameType.Invalid];
            if (networkController.IsOfflineMode && levelSequence != null)
            {
                activityId = ps5Manager.GameTypeToActivityID[levelSequence.gameType];
            }

            RG.StartCoroutine(ps5Manager.ActivityStart(activityId));
        }
    }

    private void EndPS5Activity()
    {
        if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
        {
            var ps5Manager = Boardgame.Networking.Ps5ManagerFactory.GetOrCreatePs5Manager();
            string activityId = ps5Manager.GameTypeToActivityID[LevelSequence.GameType.Invalid];
            if (networkController.IsOfflineMode && levelSequence != null)
            {
                activityId = ps5Manager.GameTypeToActivityID[levelSequence.gameType];
            }

            // The result is "completed" only when the game was won; any other ending counts as
            // "abandoned".
            string result = "abandoned";
            if (gameWasWon)
            {
                result = "completed";
            }

            // During onboarding, if the onboarding state machine is in its "exit" state, the
            // tutorial is counted as completed and stored in PlayerPrefs. Its activity is then
            // marked unavailable, and the method returns before the general end call.
            if (levelManager.IsOnboarding)
            {
                if (levelManager.onboardingManager.GetFsmState() == "exit")
                {
                    result = "completed";
                    // store in playerprefs that scene was completed and not replay tutorial
                    PlayerPrefs.SetInt("TutorialCompleted", 1);
                    RG.StartCoroutine(ps5Manager.ActivityEnd(activityId, result));
                    // make tutorial unavailable
                    string[] unavailableActivities = { activityId };
                    RG.StartCoroutine(ps5Manager.MakeActivitiesUnavailable(unavailableActivities));

                    return;
                }
                else
                {
                    RG.StartCoroutine(ps5Manager.ActivityEnd(activityId, result));
                }
            }
            else
            {
                RG.StartCoroutine(ps5Manager.ActivityEnd(activityId, result));
            }
        }
    }

    /// <summary>
    /// Builds the task id by joining the prefix for the current game type with the string for the
    /// current floor. Both dictionary lookups need their key to exist, or they throw. The task is
    /// reported as "completed" or "failed".
    /// </summary>
    private void EndPS5Task(bool completed)
    {
        if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
        {
            var ps5Manager = Boardgame.Networking.Ps5ManagerFactory.GetOrCreatePs5Manager();

            string taskPrefix =
                ps5Manager.GameTypeToTaskPrefix[levelManager.GetCurrentGameType()];
            string taskFloor = ps5Manager.FloorIndexToTaskFloor[levelManager.CurrentFloorIndex()];
            string taskId = taskPrefix + taskFloor;

            string result = "failed";
            if (completed)
            {
                result = "completed";
            }

            RG.StartCoroutine(ps5Manager.ActivityEnd(taskId, result));
        }
    }

    #endregion

    /// <summary>
    /// Builds the options for a new Photon room. The floor, game type and state properties, plus
    /// one empty account entry per slot, are also exposed to the lobby, making seven lobby keys in
    /// total.
    /// </summary>
    public static RoomOptions GetPhotonRoomOptions(GameStates gameStateId, LevelSequence.GameType gameType, int floorIndex, bool isVisible, bool isMatchmadeRoom = false)
    {
        var roomOptions = new RoomOptions
        {
            IsVisible = isVisible,
            MaxPlayers = NetworkRoomUtils.GetNumberOfAllowedPlayers(gameType, isMatchmadeRoom),
            CustomRoomProperties = new Hashtable()
                {
                    { ROOM_FLOOR_INDEX, floorIndex },
                    { ROOM_GAME_TYPE, gameType},
                    { ROOM_GAME_STATE, gameStateId }
                },
            CleanupCacheOnLeave = false
        };

        var customLobbyProperties = new List<string>()
        {
            ROOM_FLOOR_INDEX,
            ROOM_GAME_TYPE,
            ROOM_GAME_STATE,
        };

        for (int i = 0; i < MAX_PLAYERS; i++)
        {
            roomOptions.CustomRoomProperties.Add(GetUserAccountHashKey(i), "");
            customLobbyProperties.Add(GetUserAccountHashKey(i));
        }
        
        roomOptions.CustomRoomPropertiesForLobby = customLobbyProperties.ToArray();

        // The matchmade marker is added as a room property but is not in the lobby list, so
        // clients browsing the lobby cannot see it.
        if (isMatchmadeRoom)
        {
            roomOptions.CustomRoomProperties.Add(ROOM_IS_MATCHMADE,true);
        }

        return roomOptions;
    }

    /// <summary>
    /// If a session is already set, this logs an exception but still replaces it without disposing
    /// of the old one.
    /// </summary>
    public void SetNewRoomSession(RoomSession newRoomSession)
    {
        if (RoomSession != null)
        {
            Debug.LogException(new Exception("Trying to set a new game session while one is already in progress."));
        }
        
        RoomSession = newRoomSession;
    }
    
    /// <summary>
    /// Logs an exception when there is no session, but still resets the factory. Otherwise it
    /// disposes of the session, resets the factory and clears the reference, which lets
    /// SetNewRoomSession accept a new one.
    /// </summary>
    public void ResetRoomSession()
    {
        if (RoomSession == null)
        {
            Debug.LogException(new Exception("Trying to reset the game session when there is none."));
        }
        
        if (RoomSession != null)
        {
            RoomSession.Dispose();
        }

        RoomSessionFactory.ResetRoomSession();
        RoomSession = null;
    }

    public bool HasRoomSession()
    {
        return RoomSession != null;
    }
}
