// Stand-in for the studio lounge framework (Bowser and Bowser.Core: entry, routing, fading, camera, movement, debug menu): plain working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Bowser.Core;
using Object = UnityEngine.Object;

namespace Bowser
{
    public static class BowserLog
    {
        public static void Log(string message, Object context = null) => Debug.Log(message, context);
        public static void LogWarning(string message, Object context = null) => Debug.LogWarning(message, context);
        public static void LogError(string message, Object context = null) => Debug.LogError(message, context);
        public static void Log(string message, object context) => Debug.Log($"{message} ({context})");
        public static void LogWarning(string message, object context) => Debug.LogWarning($"{message} ({context})");
        public static void LogError(string message, object context) => Debug.LogError($"{message} ({context})");
    }

    /// <summary>Lets an action run at most once per interval.</summary>
    public class TimeIntervalLimit
    {
        private readonly float interval;
        private float lastRun = float.NegativeInfinity;

        public TimeIntervalLimit(float interval) { this.interval = interval; }

        public bool CanRun(float time)
        {
            if (time - lastRun < interval) return false;
            lastRun = time;
            return true;
        }

        public float IntervalsPerSecond => interval > 0f ? 1f / interval : float.PositiveInfinity;
    }

    public static class BowserApplication
    {
        public static bool IsQuitting { get; set; }
        public static bool VREnabled => false;
        public static bool IsProduction() => !Debug.isDebugBuild;
        static BowserApplication() { Application.quitting += () => IsQuitting = true; }
    }

    public static class EditorServiceLocator
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        public static void Register<T>(T service) => services[typeof(T)] = service;
        public static void Unregister<T>() => services.Remove(typeof(T));
        public static T Get<T>() => services.TryGetValue(typeof(T), out var service) ? (T)service : default;
    }

    /// <summary>What the host game reads from the lounge when it is back: the payloads the lounge left for it.</summary>
    public interface IExitBowserAPI
    {
        IReadOnlyList<IPayloadFromBowser> GetPayloadsForHostGame();
        void ClearPayloadsForHostGame();
    }

    public interface IBowserNetworkParameters { }
    public interface IBowserPlayerParameters { PlayerParameters GetPlayerParameters(); }

    public class PlayerParameters
    {
        public string playerId;
        public string playerName;
        public int playerRank;
        public int[] avatarCustomization;
    }

    public class DeepLinkData : IPayloadFromBowser
    {
        public string destination;
        public string roomId;
        public string matchId;
        public DeepLinkData(string destination, string roomId, string matchId)
        {
            this.destination = destination;
            this.roomId = roomId;
            this.matchId = matchId;
        }
    }

    /// <summary>Data shared by the host game and the lounge: settings, the room to open, failures and payloads going back.</summary>
    public class BowserIntegration : ScriptableObject, IExitBowserAPI
    {
        public enum RoomRequestType { None, CreatePublic, CreatePrivate, JoinPublic, JoinPrivate, DeepLink }
        public string bowserSceneName = "Bowser";
        private IBowserIntegrationSettings settings;
        private IBowserAPI.FailureReason? failureReason;
        private readonly List<IPayloadFromBowser> payloads = new List<IPayloadFromBowser>();

        public RoomRequestType RequestType { get; private set; }
        public string RequestedRoomName { get; private set; }
        public int RequestedFloor { get; private set; }
        public DeepLinkData RequestedDeepLink { get; private set; }
        public BowserGameProperties GameProperties { get; private set; }

        /// <summary>The host game's settings: the loaded component that implements IBowserIntegrationSettings.</summary>
        public IBowserIntegrationSettings GetSettings()
        {
            if (settings is Object unityObject && unityObject == null) settings = null;
            return settings ??= Object.FindObjectsOfType<MonoBehaviour>().OfType<IBowserIntegrationSettings>().FirstOrDefault();
        }
        public void SetGameProperties(BowserGameProperties properties) => GameProperties = properties;

        public void RequestRoom(RoomRequestType type, string roomName, int floor = 0, DeepLinkData deepLink = null)
        {
            RequestType = type;
            RequestedRoomName = roomName;
            RequestedFloor = floor;
            RequestedDeepLink = deepLink;
        }

        public void SetFailureReason(IBowserAPI.FailureReason reason) => failureReason = reason;
        public bool HasFailureReason() => failureReason.HasValue;
        public IBowserAPI.FailureReason GetFailureReason()
        {
            var reason = failureReason ?? IBowserAPI.FailureReason.None;
            failureReason = null;
            return reason;
        }

        public void SetPayloadToHostGameFromBowser(IPayloadFromBowser payload) => payloads.Add(payload);
        public IReadOnlyList<IPayloadFromBowser> GetPayloadsForHostGame() => payloads;
        public void ClearPayloadsForHostGame() => payloads.Clear();
    }

    public interface IBowserAPI
    {
        enum FailureReason { None, ConnectionLost, FailedToJoinRoom, RoomIsFull, FailedToCreateRoom }
        void Setup(BowserIntegration integration, Core.BowserGameProperties gameProperties, IBowserAPIListener listener);
        void Tick();
        void Stop();
        void CreateAndJoinPublicRoom();
        void CreateAndJoinPrivateRoom(int floor);
        void CreateOrJoinPublicRoom(string roomNumber);
        void JoinPrivateRoom(string roomCode);
        void DeepLinkIntoBowser(DeepLinkData deepLink);
    }

    /// <summary>The host game's door to the lounge: connects, lists rooms and opens the lounge scene for the chosen room.</summary>
    public class BowserAPI : IBowserAPI, IConnectionCallbacks, ILobbyCallbacks
    {
        private BowserIntegration integration;
        private IBowserAPIListener listener;
        private bool ready;
        private bool transitioning;
        private readonly System.Random random = new System.Random();

        public void Setup(BowserIntegration integration, Core.BowserGameProperties gameProperties, IBowserAPIListener listener)
        {
            this.integration = integration;
            this.listener = listener;
            integration.SetGameProperties(gameProperties);
            PhotonNetwork.AddCallbackTarget(this);
            listener.OnConnecting();
            if (PhotonNetwork.IsConnectedAndReady) SetReady();
            else if (!PhotonNetwork.IsConnected) PhotonNetwork.ConnectUsingSettings(PhotonNetwork.PhotonServerSettings.AppSettings);
        }

        public void Tick()
        {
            if (!ready && PhotonNetwork.IsConnectedAndReady) SetReady();
        }

        public void Stop() => PhotonNetwork.RemoveCallbackTarget(this);

        public void CreateAndJoinPublicRoom() => Open(BowserIntegration.RoomRequestType.CreatePublic, random.Next(1000, 10000).ToString());
        public void CreateAndJoinPrivateRoom(int floor) => Open(BowserIntegration.RoomRequestType.CreatePrivate, random.Next(100000, 1000000).ToString(), floor);
        public void CreateOrJoinPublicRoom(string roomNumber) => Open(BowserIntegration.RoomRequestType.JoinPublic, roomNumber);

        public void JoinPrivateRoom(string roomCode)
        {
            if (string.IsNullOrEmpty(roomCode)) { listener?.OnRoomRequestError(IBowserAPI.FailureReason.FailedToJoinRoom); return; }
            Open(BowserIntegration.RoomRequestType.JoinPrivate, roomCode);
        }

        public void DeepLinkIntoBowser(DeepLinkData deepLink) => Open(BowserIntegration.RoomRequestType.DeepLink, deepLink?.roomId, 0, deepLink);

        private void Open(BowserIntegration.RoomRequestType type, string roomName, int floor = 0, DeepLinkData deepLink = null)
        {
            if (transitioning) return;
            transitioning = true;
            integration.RequestRoom(type, roomName, floor, deepLink);
            listener?.OnWillStartTransition();
            SceneManager.LoadScene(integration.bowserSceneName);
        }

        private void SetReady()
        {
            ready = true;
            listener?.OnConnectionReady();
            if (!PhotonNetwork.OfflineMode && !PhotonNetwork.InLobby) PhotonNetwork.JoinLobby();
        }

        void IConnectionCallbacks.OnConnected() { }
        void IConnectionCallbacks.OnConnectedToMaster() { if (!ready) SetReady(); }
        void IConnectionCallbacks.OnDisconnected(DisconnectCause cause)
        {
            ready = false;
            listener?.OnConnectionLost();
        }
        void ILobbyCallbacks.OnJoinedLobby() { }
        void ILobbyCallbacks.OnLeftLobby() { }
        void ILobbyCallbacks.OnRoomListUpdate(List<RoomInfo> roomList)
        {
            listener?.OnRoomListUpdate(roomList.Where(r => !r.RemovedFromList && r.IsVisible)
                .Select(r => new RoomDisplayInfo { roomNumber = r.Name, playerCount = r.PlayerCount, maxPlayers = r.MaxPlayers }).ToList());
        }
    }

    /// <summary>Inside the lounge: opens the Photon room the host asked for and goes back to the host scene on exit.</summary>
    public class BowserRouting : ILogicLifecycle<BowserRouting>
    {
        public const int MaxPlayersPerRoom = 16;
        private readonly NetworkManager networkManager;
        private readonly BowserIntegration integration;
        private Action onJoined;

        public BowserRouting(NetworkManager networkManager, BowserIntegration integration)
        {
            this.networkManager = networkManager;
            this.integration = integration;
        }

        public BowserRouting Start()
        {
            networkManager.onJoinedRoom += OnJoinedRoom;
            networkManager.onFailedToJoinRoom += OnFailed;
            return this;
        }

        public void End()
        {
            networkManager.onJoinedRoom -= OnJoinedRoom;
            networkManager.onFailedToJoinRoom -= OnFailed;
        }

        public void ConnectToNetworkRoomWithCallback(Action onJoinedRoom)
        {
            onJoined = onJoinedRoom;
            if (PhotonNetwork.InRoom) { OnJoinedRoom(); return; }
            var options = new RoomOptions { MaxPlayers = MaxPlayersPerRoom };
            string room = integration.RequestedRoomName;
            bool sent;
            switch (integration.RequestType)
            {
                case BowserIntegration.RoomRequestType.CreatePublic:
                case BowserIntegration.RoomRequestType.CreatePrivate:
                    if (integration.RequestType == BowserIntegration.RoomRequestType.CreatePrivate)
                    {
                        options.IsVisible = false;
                        options.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "code", room } };
                    }
                    sent = PhotonNetwork.CreateRoom(room, options);
                    break;
                case BowserIntegration.RoomRequestType.JoinPublic:
                    sent = PhotonNetwork.JoinOrCreateRoom(room, options, null);
                    break;
                case BowserIntegration.RoomRequestType.JoinPrivate:
                case BowserIntegration.RoomRequestType.DeepLink:
                    sent = !string.IsNullOrEmpty(room) && PhotonNetwork.JoinRoom(room);
                    break;
                default:
                    networkManager.SetupOfflineRoom();
                    sent = true;
                    break;
            }
            if (!sent) OnFailed(NetworkErrorCode.FailedToJoinRoom);
        }

        public void LeaveRoomAndReturnToHost(IBowserRoomTracking.ExitReason exitReason)
        {
            if (PhotonNetwork.InRoom) PhotonNetwork.LeaveRoom();
            integration.RequestRoom(BowserIntegration.RoomRequestType.None, null);
            string returnScene = integration.GameProperties?.returnScene;
            if (!string.IsNullOrEmpty(returnScene)) SceneManager.LoadScene(returnScene);
        }

        /// <summary>The joined room's messages wait (the message queue is paused) until the lounge's scene has started and turns it back on.</summary>
        private void OnJoinedRoom()
        {
            var callback = onJoined;
            onJoined = null;
            if (callback == null) return;
            PhotonNetwork.IsMessageQueueRunning = false;
            callback();
        }

        private void OnFailed(NetworkErrorCode errorCode)
        {
            integration.SetFailureReason(errorCode == NetworkErrorCode.RoomIsFull ? IBowserAPI.FailureReason.RoomIsFull : IBowserAPI.FailureReason.FailedToJoinRoom);
            onJoined = null;
            string returnScene = integration.GameProperties?.returnScene;
            if (!string.IsNullOrEmpty(returnScene)) SceneManager.LoadScene(returnScene);
        }
    }
}

namespace Bowser.Core
{
    public class SceneReference
    {
        public string Name;
    }

    public class SceneSettings : ScriptableObject
    {
        public SceneReference integration = new SceneReference();
    }

    public abstract class BowserGameProperties
    {
        public IBowserPlayerParameters bowserPlayerParameters;
        public IBowserNetworkParameters bowserNetworkParameters;
        public string returnScene;
    }

    public abstract class GameStateData : MonoBehaviour { }

    public interface IGameState
    {
        string GetSceneName();
        void Start(GameStateData baseData);
        void Stop();
        void Tick();
        void FixedTick();
        void LateTick();
        void ExitByDeepLink();
        void Exit(IBowserRoomTracking.ExitReason exitReason);
    }

    public interface IEntrypoint
    {
        IGameState CurrentGameState { get; }
        void ExitBowser(IBowserRoomTracking.ExitReason exitReason);
    }

    public interface IMultiplayerIntegrationListener
    {
        void RequestDeepLinkToHostGame(DeepLinkData deepLinkData);
        void LeaveCurrentOnlineSession();
    }

    public class MultiplayerIntegrationData : MonoBehaviour
    {
        public bool invitesEnabled;
    }

    /// <summary>Platform invites and joins; no platform service is present, so nothing can be invited.</summary>
    public class MultiplayerIntegrationManager
    {
        private readonly MultiplayerIntegrationData data;
        private readonly BowserIntegration integration;
        private readonly IMultiplayerIntegrationListener listener;

        public MultiplayerIntegrationManager(MultiplayerIntegrationData data, BowserIntegration integration, IMultiplayerIntegrationListener listener)
        {
            this.data = data;
            this.integration = integration;
            this.listener = listener;
        }

        public void Setup() { }
        public void Tick() { }
        public void Stop() { }
        public bool CanInvitePlayer() => false;
        public void ShowPlatformInvitePanel() { }
    }

    public class FadeData : MonoBehaviour
    {
        public float defaultFadeTime = 0.5f;
    }

    /// <summary>Screen fade with priorities; keeps its alpha and advances it each frame.</summary>
    public class Fade
    {
        public enum Priority { None, Local, Game, Scene, Bowser }
        private readonly FadeData data;
        private Priority priorityLevel = Priority.None;
        private float target;
        private float speed;
        private Action onDone;
        public float Alpha { get; private set; }

        public Fade(FadeData data)
        {
            this.data = data;
            EngineLoop.BeforeUpdate += Step;
        }

        public void SetPriorityLevel(Priority priority) => priorityLevel = priority;
        public void ClearPriorityLevel() => priorityLevel = Priority.None;
        public void FadeOutImmediately() { Alpha = target = 1f; Finish(); }

        public void FadeOut(Priority priority, Action onFadedOut, float duration = -1f, float delay = 0f) => Start(priority, 1f, onFadedOut, duration);
        public void FadeIn(Priority priority, Action onFadedIn, float duration = -1f, float delay = 0f) => Start(priority, 0f, onFadedIn, duration);

        public void FadeInOut(Priority priority, Action whileFadedOut, Action onFadedIn = null, float duration = -1f, float delay = 0f)
        {
            FadeOut(priority, () =>
            {
                whileFadedOut?.Invoke();
                FadeIn(priority, onFadedIn, duration);
            }, duration);
        }

        private void Start(Priority priority, float to, Action done, float duration)
        {
            if (priority < priorityLevel) return;
            if (duration < 0f) duration = data != null ? data.defaultFadeTime : 0.5f;
            target = to;
            onDone = done;
            speed = duration <= 0f ? float.PositiveInfinity : 1f / duration;
            if (float.IsPositiveInfinity(speed)) { Alpha = to; Finish(); }
        }

        private void Step()
        {
            if (onDone == null && Alpha == target) return;
            Alpha = Mathf.MoveTowards(Alpha, target, speed * Time.deltaTime);
            if (Alpha == target) Finish();
        }

        private void Finish()
        {
            var done = onDone;
            onDone = null;
            done?.Invoke();
        }
    }

    public class CameraManagerData : MonoBehaviour
    {
        public Camera mainCamera;
        public Transform cameraOffset;
        public float sittingHeightOffset = 0.5f;
    }

    public class AlertData : MonoBehaviour { }

    public class Alert
    {
        private readonly AlertData data;
        private readonly Queue<string> messages = new Queue<string>();
        public bool Enabled { get; private set; } = true;

        public Alert(AlertData data, Fade fade, CameraManager cameraManager) { this.data = data; }

        public void ShowMessage(string message) { if (Enabled) messages.Enqueue(message); }
        public void ClearMessageQueue() => messages.Clear();
        public void SetAlertEnabled(bool enabled, bool checkIfAlarmIsPlaying) { Enabled = enabled; if (!enabled) messages.Clear(); }
        public void Tick() { if (messages.Count > 0) Debug.Log("[Alert] " + messages.Dequeue()); }
        public void AddDebugging(string creatorId, DebugMenu debugMenu) => debugMenu.AddButton(creatorId, "Test alert", () => ShowMessage("Test alert"));
    }

    public class LayerSettings : MonoBehaviour
    {
        public LayerMask grabbablesLayerMask;
        public LayerMask teleportBeamLayerMask;
    }

    public class PerformanceManagerData : MonoBehaviour
    {
        public GameObject[] objects;
    }
    public class PerformanceWidget : MonoBehaviour { }

    public class PerformanceManager
    {
        public Platform.BowserPlatformInfo Platform { get; private set; }
        public string CurrentScene { get; private set; }
        public void SetPlatform(Platform.BowserPlatformInfo platform) => Platform = platform;
        public void SetupScene(PerformanceManagerData data, DebugMenu debugMenu, string sceneName) => CurrentScene = sceneName;
        public void StopScene(DebugMenu debugMenu, string sceneName)
        {
            if (CurrentScene == sceneName) CurrentScene = null;
            debugMenu?.ClearDebugElementsFrom(nameof(PerformanceManager));
        }
    }

    public class ProjectSettingsOverrideData : MonoBehaviour
    {
        public float fixedDeltaTime = 1f / 72f;
    }

    /// <summary>Swaps the host game's project settings for the lounge's and puts them back.</summary>
    public class ProjectSettingsOverride
    {
        private readonly ProjectSettingsOverrideData data;
        private float savedFixedDeltaTime;
        private bool overridden;

        public ProjectSettingsOverride(ProjectSettingsOverrideData data) { this.data = data; }

        public void OverrideHostGameProjectSettings()
        {
            if (overridden) return;
            savedFixedDeltaTime = Time.fixedDeltaTime;
            if (data != null) Time.fixedDeltaTime = data.fixedDeltaTime;
            overridden = true;
        }

        public void RestoreHostGameProjectSettings()
        {
            if (!overridden) return;
            Time.fixedDeltaTime = savedFixedDeltaTime;
            overridden = false;
        }
    }

    public class BowserShaderWarmupData : MonoBehaviour { }
    public class BowserShaderWarmup
    {
        public BowserShaderWarmup(BowserShaderWarmupData data) { }
        public void WarmupShaders(string sceneName) { }
    }

    public class LoadingVisualsData : MonoBehaviour
    {
        public GameObject loadingVisualsPrefab;
    }

    public class LoadingVisualsHandler
    {
        private readonly LoadingVisualsData data;
        private GameObject instance;
        public LoadingVisualsHandler(LoadingVisualsData data) { this.data = data; }
        public void CreateLoadingVisuals() { if (instance == null && data != null && data.loadingVisualsPrefab != null) instance = Object.Instantiate(data.loadingVisualsPrefab); }
        public void DestroyLoadingVisuals() { if (instance != null) Object.Destroy(instance); instance = null; }
    }

    public class BowserTrailerManagerData : MonoBehaviour
    {
        public bool trailerMode;
        public bool freeModeCamera;
    }

    public class BowserTrailerManager
    {
        private readonly BowserTrailerManagerData data;
        private readonly Camera camera;
        public BowserTrailerManager(BowserTrailerManagerData data, Camera camera) { this.data = data; this.camera = camera; }
        public void Tick() { }
    }

    public class DebugControllerData : MonoBehaviour { }

    public class DebugController
    {
        public DebugMenu DebugMenu { get; } = new DebugMenu();
        public bool DebuggingEnabled { get; private set; } = true;
        public DebugController(DebugControllerData data, Transform rig) { }
        public void SetDebuggingEnabled(bool enabled) => DebuggingEnabled = enabled;
        public void Tick() { if (DebuggingEnabled) DebugMenu.Tick(); }
    }

}

namespace Bowser
{
    public class CameraManager
    {
        private readonly CameraManagerData data;
        private readonly Fade fade;
        public Camera MainCamera { get; }
        public bool IsStanding { get; private set; } = true;
        public float HeightOffset { get; private set; }
        public event Action onHeightOffsetChanged;

        public CameraManager(CameraManagerData data, Fade fade)
        {
            this.data = data;
            this.fade = fade;
            MainCamera = data != null && data.mainCamera != null ? data.mainCamera : Camera.main;
        }

        public void OnStandingChanged(bool standing)
        {
            IsStanding = standing;
            HeightOffset = standing ? 0f : (data != null ? data.sittingHeightOffset : 0f);
            if (data != null && data.cameraOffset != null)
            {
                var p = data.cameraOffset.localPosition;
                data.cameraOffset.localPosition = new Vector3(p.x, HeightOffset, p.z);
            }
            onHeightOffsetChanged?.Invoke();
        }
    }

    /// <summary>The in-game debug menu: keeps its elements per creator; nothing is drawn.</summary>
    public class DebugMenu
    {
        public class Element
        {
            public string creatorId;
            public string label;
            public string text;
            public Action action;
        }

        private readonly List<Element> elements = new List<Element>();
        private readonly List<Action> tickActions = new List<Action>();
        public bool IsOpen { get; private set; }

        private Element Add(string creatorId, string label, string text = null, Action action = null)
        {
            var element = new Element { creatorId = creatorId, label = label, text = text, action = action };
            elements.Add(element);
            return element;
        }

        public Element AddButton(string creatorId, string label, Action onPressed, string text = null) => Add(creatorId, label, text, onPressed);
        public Element AddSeparator(string creatorId, string label = "---") => Add(creatorId, label);
        public Element AddTextBox(string creatorId, string label, string text = "") => Add(creatorId, label, text);
        public Element AddExpandingTextBox(string creatorId, string label, string text) => Add(creatorId, label, text);
        public Element AddToggle(string creatorId, string label, bool value, Action<bool> onChanged)
        {
            Element element = null;
            element = Add(creatorId, label, value.ToString(), () => { bool v = !bool.Parse(element.text); element.text = v.ToString(); onChanged?.Invoke(v); });
            return element;
        }
        public Element AddDropDown(string creatorId, List<TMPro.TMP_Dropdown.OptionData> options, Action<int> onSelected) => Add(creatorId, string.Join("|", options.Select(o => o.text)), null, () => onSelected?.Invoke(0));
        public void AddTickAction(Action action, string creatorId = null) => tickActions.Add(action);
        public void ClearDebugElementsFrom(string creatorId) => elements.RemoveAll(e => e.creatorId == creatorId);
        public void CloseDebugMenu() => IsOpen = false;
        public void Tick() { foreach (var action in tickActions.ToArray()) action(); }
    }
}
