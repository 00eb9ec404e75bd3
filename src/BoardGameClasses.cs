using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;
using System.Linq;
using Boardgame.BoardEntities;
using System.Reflection;
using TMPro;
using Boardgame;
using Boardgame.Networking;
using Random = UnityEngine.Random;
using Photon.Pun;
using Photon.Realtime;
using Boardgame.LevelLoading;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Prototyping;
using Boardgame.AIDirector;
using Boardgame.SerializableEvents;

public class DebugMarkerCube : MonoBehaviour
{
    public static GameObject GetDebugCube(Vector3 pos, bool useWorldCoordinates, float scale, Color color, Transform parent = null)
    {
        return null;
    }
}

#region DebugTools
#if DEVELOPMENT_BUILD || UNITY_EDITOR

public class DebugPVP : MonoBehaviour
{
    [SerializeField] TextMeshPro playerIDText;
    [SerializeField] TextMeshPro isMasterClientText;
    [SerializeField] TextMeshPro isConnectedText;
    [SerializeField] TextMeshPro inLobbyText;
    [SerializeField] TextMeshPro inRoomText;
    [SerializeField] TextMeshPro isOfflineModeText;
    [SerializeField] TextMeshPro playerListText;
    [SerializeField] TextMeshPro roomText;
    [SerializeField] TextMeshPro lobbyText;
    [SerializeField] TextMeshPro joinInfoText;
    [SerializeField] TextMeshPro joinPrivateRoomErrorText;

    public GameContext gameContext;

    void Update()
    {
        this.playerIDText.text = "Player ID: " + this.gameContext.networkController.PlayerID;
        this.isMasterClientText.text = "Is master client: " + this.gameContext.networkController.IsMasterClient;
        this.isConnectedText.text = "Is connected: " + this.gameContext.networkController.Connected;
        this.inLobbyText.text = "In lobby: " + PhotonNetwork.InLobby;
        this.inRoomText.text = "In room: " + PhotonNetwork.InRoom;
        this.isOfflineModeText.text = "Is offline mode: " + this.gameContext.networkController.IsOfflineMode;

        var playerList = PhotonNetwork.PlayerList;
        this.playerListText.text = "Players: ";
        foreach(var player in playerList)
        {
            this.playerListText.text += player.ActorNumber + " ";
        }

        this.roomText.text = "Current room: " + PhotonNetwork.CurrentRoom;
        this.lobbyText.text = "Current lobby: " + PhotonNetwork.CurrentLobby;

        if (!this.gameContext.networkController.Connected)
        {
            this.joinInfoText.text = "Not connected ";
        }
        else if(PhotonNetwork.CurrentRoom != null && this.gameContext.networkController.IsMasterClient)
        {
            this.joinInfoText.text = "Wating for more players to join your room ";
        }
        else
        {
            this.joinInfoText.text = "";
        }
    }
}


public class DebugPVPConsole : MonoBehaviour
{
    bool show;
    bool spawnPVPPiece;
    public static bool skipHeroTurn;
    public static bool spectatorFOW;
    bool increaseTimeScale;
    bool concede;

    private enum SubMenu
    {
        None,
        Levels
    }

    GameContext gameContext;
    private string[] levelSceneNames = new string[0];
    public MotherbrainInputConsole inputConsole;
    int buttonWidth = 135;
    int buttonHeight = 25;
    int groupStartX =0;
    int groupStartY = 90;
    int maxSubMenuButtonRows = 15;
    SubMenu showSubMenuButtons;

    private void Update()
    {
        if (gameContext.levelSequenceConfiguration != null
            && levelSceneNames.Length == 0)
        {
            levelSceneNames = gameContext.levelSequenceConfiguration
                .levelDefinitionsList
                .Select(levelDef => levelDef.sceneName)
                .OrderBy(str => str)
                .ToArray();
        }
    }

    void Start()
    {
        Destroy(this); // THIS FEATURE IS OBSOLETE
        var gameStartup = FindObjectOfType<GameStartup>();
        var gameContext = (GameContext)typeof(GameStartup).GetField("gameContext", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gameStartup);
        this.gameContext = gameContext;
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 30, 100, 100));
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        show = GUILayout.Toggle(show, "PVP Console");
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        if (show)
        {
            GUILayout.BeginArea(new Rect(100, 30, 600, 600));
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            spawnPVPPiece = GUILayout.Button("Spawn Opponent");
            GUILayout.FlexibleSpace();
            GUILayout.FlexibleSpace();
            increaseTimeScale = GUILayout.Toggle(increaseTimeScale, "Increase TimeScale");
            GUILayout.FlexibleSpace();
            GUILayout.FlexibleSpace();
            skipHeroTurn = GUILayout.Toggle(skipHeroTurn, "Skip Hero Turn");
            GUILayout.FlexibleSpace();
            GUILayout.FlexibleSpace();
            spectatorFOW = GUILayout.Toggle(spectatorFOW, "Spectator FOW");
            GUILayout.FlexibleSpace();
            GUILayout.FlexibleSpace();
            concede = GUILayout.Button("Concede");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();

            Time.timeScale = increaseTimeScale ? 5f : 1f;

            if (spawnPVPPiece)
            {
                this.inputConsole.AddPiecePVP();
            }

            if (concede)
            {
                var deathEvent = SerializableEvent.CreateConcede(PlayerHub.MyPlayerID);
                this.gameContext.serializableEventQueue.SendEventRequest(deathEvent);
            }


            if (GUI.Button(new Rect((buttonWidth + 5) * 5, 0, buttonWidth, buttonHeight), "Levels"))
            {
                showSubMenuButtons = showSubMenuButtons == SubMenu.Levels ? SubMenu.None : SubMenu.Levels;
            }

            if (showSubMenuButtons == SubMenu.Levels)
            {
                MakeButtonList(levelSceneNames, levelSceneName =>
                {
                    gameContext.gameStateMachine.singlePlayerPieces = 0;
                    var cfg = new LevelSequence(
                        new[]
                        {
                            "TeamSelectFloor",
                            levelSceneName
                        },
                        LevelSequence.GameType.PVP,
                        GameConfigType.PVP,
                        LevelSequence.ControlType.OneHero,
                        -1);
                    gameContext.gameStateMachine.CreateGame(cfg, null, null, CreateGameMode.Public, false);
                });
            }
        }
    }

    void MakeButtonList<T>(IReadOnlyList<T> list, Action<T> callback)
    {
        int index = 0;
        int x = 0;

        for (int i = 0; i < list.Count; i++)
        {
            var entry = list[i];
            var label = entry.ToString();

            if (GUI.Button(new Rect(groupStartX + x * (buttonWidth), groupStartY + index * buttonHeight, buttonWidth, buttonHeight), label))
            {
                callback(entry);
            }

            index++;
            if (index >= maxSubMenuButtonRows)
            {
                index = 0;
                x++;
            }
        }
    }
}


public class DebugSaveLoad : MonoBehaviour
{
    [SerializeField] ClickableButton saveLoadButton;
    [SerializeField] ClickableButton loadLoadButton;

    private void Start()
    {
    }
}

// Disable all debug console stuff etc,
public class DebugTag : MonoBehaviour
{
    private void Awake()
    {
        if (!MotherbrainGlobalVars.IsDebugToolsAllowed)
        {
            gameObject.SetActive(false);
        }
    }
}

public class DebugTriggerParticles : MonoBehaviour
{
    public ParticleSystem[] particleSystems;
}


public class DebugValuesDisplay : MonoBehaviour
{
    bool show;

    GameContext gameContext;

    void Start()
    {
        Destroy(this); // THIS FEATURE IS OBSOLETE
        var gameStartup = FindObjectOfType<GameStartup>();
        var gameContext = (GameContext)typeof(GameStartup).GetField("gameContext", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gameStartup);
        this.gameContext = gameContext;
    }

    void OnGUI()
    {
        show = GUILayout.Toggle(show, "Show debug value.");

        if (!Application.isPlaying || !show)
        {
            return;
        }

        try
        {
            var pieceAndTurnController = gameContext.pieceAndTurnController;
            if (pieceAndTurnController != null)
            {
                GUILayout.Label("--PieceAndTurnController--");
                GUILayout.Label(pieceAndTurnController.DebugTurnQueue());
                GUILayout.Label("Turnqueue Index: " + pieceAndTurnController.GetCurrentIndexFromTurnQueue());
                GUILayout.Label("Current Turn: " + pieceAndTurnController.CurrentTurn);
                GUILayout.Label("Current Piece: " + pieceAndTurnController.CurrentPieceId);
                GUILayout.Label("Current Round: " + pieceAndTurnController.CurrentRound);
                GUILayout.Label("GameIsRunning: " + pieceAndTurnController.GameIsRunning);
            }


            var levelManager = gameContext.levelManager;
            if (levelManager != null)
            {
                GUILayout.Label("--LevelManager--");
                GUILayout.Label("CurrentlyLoadedScene: " + levelManager.currentlyLoadedScene);
                var hasLevelSequence = levelManager.GetLevelSequence() != null;
                GUILayout.Label("HasLevelSequence: " + hasLevelSequence);
                if (hasLevelSequence)
                {
                    GUILayout.Label("IsPlayingALevel: " + levelManager.IsPlayingALevel());
                    GUILayout.Label("CurrentlyFloorIndex: " + levelManager.CurrentFloorIndex());
                }
            }

            var networkController = gameContext.networkController;
            if (networkController != null)
            {
                GUILayout.Label("--NetworkController--");
                GUILayout.Label("Is MasterClient: " + networkController.IsMasterClient);
                GUILayout.Label("My PlayerID: " + networkController.PlayerID);
            }

            var reconnectController = gameContext.reconnectController;
            if (reconnectController != null)
            {
                GUILayout.Label("--ReconnectController--");
                foreach (var kvp in PlayerHub.Players)
                {
                    if(reconnectController.TryGetDisconnectedPlayer(kvp.AccountId, out var dp))
                    {
                        foreach(var boardPiece in dp.disconnectedPieces)
                        {
                            GUILayout.Label("Disconnected: " + kvp.AccountId + " : " + boardPiece.boardPieceId);
                        }
                    }

                    if (reconnectController.PlayerIsBanned(kvp.AccountId, out var bannedBy))
                    {
                        GUILayout.Label("Banned: " + kvp.AccountId+ " by "+bannedBy);
                    }
                }
            }

            GUILayout.Label("--PlayerHub--");
            foreach (var kvp in PlayerHub.Players)
            {
                var accId = PlayerHub.GetAccountIDForPlayer(kvp.PlayerId);
                var nickName = PlayerHub.GetUnfilteredPlayerNickName(kvp.PlayerId);
                GUILayout.Label(string.Format("[{0}] AccID: {1}  PlayerID: {2} Nickname: {3}", kvp.Slot, accId, kvp.PlayerId, nickName));
            }

            GUILayout.Label("--GameHub--");
            var gameState = GameHub.GameState;
            var gameType = GameHub.GameType;
            var currentFloorIndex = GameHub.CurrentFloorIndex;

            GUILayout.Label(String.Format("Current GameState: {0}", gameState));
            GUILayout.Label(String.Format("Current GameType: {0}", gameType));
            GUILayout.Label(String.Format("Current FloorIndex: {0}", currentFloorIndex));
            GUILayout.Label(String.Format("Total game time (Seconds): {0}", GameHub.GetGameDurationInSeconds()));
            GUILayout.Label(String.Format("Total Joined players: {0}", GameHub.GetJoinedPlayers()));
            GUILayout.Label(String.Format("Total Disconnected players: {0}", GameHub.GetDisconnectedPlayers()));
            GUILayout.Label(String.Format("Game ID: {0}", GameHub.GameID));
            GUILayout.Label(String.Format("Previous Total Turn Number: {0}", GameHub.GetPreviousTotalTurnNumber()));
            GUILayout.Label(String.Format("GameMode: {0}", GameHub.GetGameMode));
        }
        catch
        {
        }
    }
}
#endif
#endregion

public class DrawLines : MonoBehaviour
{
    private int lastLen = -1;
    public Color col = Color.red;

    private Transform[] nodes;

    private void OnDrawGizmos()
    {
        if (this.nodes == null || lastLen != this.transform.childCount)
        {
            // Create a nodes array for each child of the Line renderer

            this.nodes = new Transform[this.transform.childCount];
            this.lastLen = this.transform.childCount;

            for (int i = 0; i < this.nodes.Length; i++)
            {
                this.nodes[i] = this.transform.GetChild(i);
            }
        }

        if (lastLen < 2)
            return;

        for (int i = 0; i < this.nodes.Length-1; i++)
        {
            Vector3 lastPos = this.nodes[i].position;
            Vector3 pos = this.nodes[i+1].position;

            Gizmos.color = col;
            Gizmos.DrawLine(lastPos, pos);
        }
    }
}

public class EditorDebugDrawing : MonoBehaviour
{
    public struct ELine
    {
        public Color color;
        public Vector3 p0;
        public Vector3 p1;
    }

    public struct EText
    {
        public string text;
        public Color color;
        public Vector3 position;
    }

    List<EText> texts = new List<EText>();
    List<ELine> lines = new List<ELine>();

    public void Clear()
    {
        texts.Clear();
        lines.Clear();
    }

    public void AddLine(Vector3 from, Vector3 to, Color col)
    {
        var line = new ELine()
        {
            color = col,
            p0 = from,
            p1 = to
        };

        this.lines.Add(line);
    }

    public void AddText(string text, Vector3 pos, Color col)
    {
        var textInstance = new EText()
        {
            text = text,
            position = pos,
            color = col
        };

        this.texts.Add(textInstance);
    }

    private void OnDrawGizmos()
    {
    }
}

public class EventsRecorder
{
    enum RecorderStatus
    {
        Inactive,
        Recording,
        Replaying
    }

    public bool IsRecording => status == RecorderStatus.Recording;
    public bool IsReplaying => status == RecorderStatus.Replaying;
    public bool IsTurnedOff => status == RecorderStatus.Inactive;
    public bool HasRecordingData => (eventsHistoryQueue != null) && (eventsHistoryQueue.Count > 0);

    RecorderStatus status;
    List<Boardgame.SerializableEvents.SerializableEvent> eventsHistoryQueue = new List<Boardgame.SerializableEvents.SerializableEvent>();
    List<byte[]> recordedActionDataSyncHistory = new List<byte[]>();

    byte[] recordedGameState;
    byte[] recordedPlayerHubState;
    byte[] recordedGameHubState;
    int recordedNetworkIdentifier;
    string recordedLevelName;

    byte[] recentGameState;
    byte[] recentPlayerHubState;
    byte[] recentGameHubState;
    int recentnetworkIdentifier;
    string recentLevelName;

    const string fileName = "recordedPlaySession.dem";

    GameContext gameContext;
    Boardgame.SerializableEventQueue eventQueue;

    int currentStep;
    int currentDataSyncStep;

    public EventsRecorder(GameContext gameContext, SerializableEventQueue serializableEventQueue)
    {
        eventQueue = serializableEventQueue;
        this.gameContext = gameContext;
    }

    public void StartRecording()
    {
        eventsHistoryQueue.Clear();
        recordedActionDataSyncHistory.Clear();

        recordedGameState = gameContext.pieceAndTurnController.SerializeGameState();
        recordedNetworkIdentifier = NetworkIDController.getLocalNetworkIdentifier();
        recordedLevelName = gameContext.levelManager.currentlyLoadedScene;

        this.status = RecorderStatus.Recording;
        this.recordedGameHubState = GameHub.Serialize();
        this.recordedPlayerHubState = PlayerHub.Serialize();
    }

    public void StopRecording()
    {
        status = RecorderStatus.Inactive;
    }

    // Start the replay of recorded data
    public void StartReplaying()
    {
        if (status != RecorderStatus.Replaying)
        {
            status = RecorderStatus.Replaying;
            recentGameState = gameContext.pieceAndTurnController.SerializeGameState();
            this.recentGameHubState = GameHub.Serialize();
            this.recentPlayerHubState = PlayerHub.Serialize();
            recentnetworkIdentifier = NetworkIDController.getLocalNetworkIdentifier();
            recentLevelName = gameContext.levelManager.currentlyLoadedScene;
            AIDirector2.IsEnabled = false;
        }

        currentStep = 0;
        currentDataSyncStep = 0;

        RG.StartCoroutine(ReloadSceneWithRecoveryData(recordedGameState, recordedLevelName, () =>
        {
            GameHub.Deserialize(this.recordedGameHubState);
            PlayerHub.Deserialize(this.recordedPlayerHubState);
            eventQueue.RecoveryRecreateEventQueue(eventsHistoryQueue.ToArray());
            NetworkIDController.overrideLocalNetworkIdentifier(recordedNetworkIdentifier);
        }));
    }

    // Advance one step of the recorded queue
    public void ReplayOneEvent()
    {
        if (status != RecorderStatus.Replaying)
        {
            status = RecorderStatus.Replaying;
            recentGameState = gameContext.pieceAndTurnController.SerializeGameState();
            recentGameHubState = GameHub.Serialize();
            recentPlayerHubState = PlayerHub.Serialize();
            recentnetworkIdentifier = NetworkIDController.getLocalNetworkIdentifier();
            recentLevelName = gameContext.levelManager.currentlyLoadedScene;
            AIDirector2.IsEnabled = false;

            currentStep = 0;
            currentDataSyncStep = 0;

            RG.StartCoroutine(ReloadSceneWithRecoveryData(recordedGameState, recordedLevelName, () =>
            {
                GameHub.Deserialize(this.recordedGameHubState);
                PlayerHub.Deserialize(this.recordedPlayerHubState);
                var firstEvent = new Boardgame.SerializableEvents.SerializableEvent[] { eventsHistoryQueue[0] };
                currentStep = 1;
                eventQueue.RecoveryRecreateEventQueue(firstEvent);
                NetworkIDController.overrideLocalNetworkIdentifier(recordedNetworkIdentifier);
            }));
            return;
        }

        if (currentStep < eventsHistoryQueue.Count)
        {
            eventQueue.QueueARecordedEvent(eventsHistoryQueue[currentStep++]);
        }
    }

    // Resume the game from the point before the recording
    public void Resume()
    {
        if (status != RecorderStatus.Replaying) return;

        status = RecorderStatus.Inactive;

        RG.StartCoroutine(ReloadSceneWithRecoveryData(recentGameState, recentLevelName, () =>
        {
            GameHub.Deserialize(this.recentGameHubState);
            PlayerHub.Deserialize(this.recentPlayerHubState);
            AIDirector2.IsEnabled = true;
            NetworkIDController.overrideLocalNetworkIdentifier(recentnetworkIdentifier);
        }));
    }

    // Save the recorded data to persistent storage in a file
    public void SaveRecording()
    {
        using FileStream fileStream = File.Open(Application.persistentDataPath + fileName, FileMode.OpenOrCreate);
        using BinaryWriter binaryWriter = new BinaryWriter(fileStream);
        binaryWriter.Write(recordedNetworkIdentifier);
        binaryWriter.Write(recordedLevelName);

        binaryWriter.Write(recordedGameState.Length);
        binaryWriter.Write(recordedGameState);

        binaryWriter.Write(recordedPlayerHubState.Length);
        binaryWriter.Write(recordedPlayerHubState);

        binaryWriter.Write(recordedGameHubState.Length);
        binaryWriter.Write(recordedGameHubState);

        var dataSyncCount = recordedActionDataSyncHistory.Count;
        binaryWriter.Write(dataSyncCount);
        for (int i = 0; i < dataSyncCount; i++)
        {
            binaryWriter.Write(recordedActionDataSyncHistory[i].Length);
            binaryWriter.Write(recordedActionDataSyncHistory[i]);
        }

        var count = eventsHistoryQueue.Count;
        binaryWriter.Write(count);
        for (int i = 0; i < count; i++)
        {
            eventsHistoryQueue[i].Serialize(binaryWriter);
        }
    }

    // Load the recorded data from persistent storage
    public void LoadRecording()
    {
        if (!File.Exists(Application.persistentDataPath + fileName)) return;
        using FileStream fileStream = File.Open(Application.persistentDataPath + fileName, FileMode.Open);
        using BinaryReader binaryReader = new BinaryReader(fileStream);
        recordedNetworkIdentifier = binaryReader.ReadInt32();
        recordedLevelName = binaryReader.ReadString();

        int lengthGameHistory = binaryReader.ReadInt32();
        recordedGameState = binaryReader.ReadBytes(lengthGameHistory);

        int lengthPlayerHubHistory = binaryReader.ReadInt32();
        recordedPlayerHubState = binaryReader.ReadBytes(lengthPlayerHubHistory);

        int lenghtGameHubHistory = binaryReader.ReadInt32();
        recordedGameHubState = binaryReader.ReadBytes(lenghtGameHubHistory);

        int dataSyncCount = binaryReader.ReadInt32();
        recordedActionDataSyncHistory.Clear();
        for (int i = 0; i < dataSyncCount; i++)
        {
            int len = binaryReader.ReadInt32();
            recordedActionDataSyncHistory.Add(binaryReader.ReadBytes(len));
        }

        int count = binaryReader.ReadInt32();
        eventsHistoryQueue.Clear();
        for (int i = 0; i < count; i++)
        {
            eventsHistoryQueue.Add(Boardgame.SerializableEvents.SerializableEvent.Deserialize(binaryReader));
        }
    }

    public IEnumerator ReloadSceneWithRecoveryData(byte[] recoveryData, string levelToReload, Action postReloadAction)
    {
        string sceneToUnload = gameContext.levelManager.lastKnownLevelToLoad;

        gameContext.cardHandController.CancelCardGrab();
        gameContext.boardModel.ClearData();
        gameContext.tileHighlightController.ClearAllHighlights();
        gameContext.player.OnLevelUnloaded();
        gameContext.pieceAndTurnController.OnLevelUnloaded();

        // We only need to unload the currently running map scene
        AsyncOperation asyncOp = null;

        try
        {
            MotherbrainSceneUtil.UnloadScene(sceneToUnload);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }

        while (asyncOp != null && !asyncOp.isDone)
        {
            yield return null;
        }
        yield return RG.StartCoroutine(gameContext.levelManager.LoadSceneAsync(levelToReload));
        gameContext.levelManager.currentlyLoadedScene = levelToReload;

        yield return null;

        LightProbes.Tetrahedralize();
        yield return null;

        gameContext.shaderWarmup.WarmupShaders(MotherbrainSceneUtil.GetLoadedScenesCombination());

        var tileSet = gameContext.levelRegistry.GetGridByLevelName(levelToReload).CreateTileSet();
        gameContext.boardModel.SetData(tileSet);

        var levelSceneReferences = gameContext.levelManager.SetupSceneReferences(levelToReload);

        gameContext.pieceAndTurnController.RecoverGameState(recoveryData);

        if (levelSceneReferences.levelEntry == null)
        {
            levelSceneReferences.SetupLevelEntries(gameContext.boardModel);
        }

        gameContext.gameStateMachine.RoomSession.FogOfWar.UpdateVisibility(tileSet, gameContext.pieceAndTurnController,
            gameContext.boardModel);
        gameContext.boardModel.UpdateTileEffectsVisibility();

        postReloadAction?.Invoke();
    }

    public void RecordEvent(Boardgame.SerializableEvents.SerializableEvent serializableEvent)
    {
        eventsHistoryQueue.Add(serializableEvent);
    }

    public void RecordAnActionDataSync(byte[] receivedData)
    {
        this.recordedActionDataSyncHistory.Add(receivedData);
    }

    public byte[] RetrieveActionDataSync()
    {
        return this.recordedActionDataSyncHistory[currentDataSyncStep++];
    }
}
public class TestClassMember
{
    int jossan = 200;
    int majsan = 201;
}

public class TestClass
{
    public TestClass()
	{
        this.arne = new Dictionary<int, bool>()
        {
            {10, true},
            {11, false },
            {20, true }
        };

        this.janne = new List<float>()
        {
            12.5f,12.6f,12.7f
        };

        this.tcm = new TestClassMember();
    }

    Dictionary<int, bool> arne;
    List<float> janne;
    TestClassMember tcm;
    TestClassMemberStruct tcms;
}
