/*
 * Runs two kinds of matchmaking on top of a LobbyMatchmakingController and a JoinRoomController,
 * which it creates and owns. The room-list path connects to the lobby, waits for the first room
 * code update, then tries the queued codes in turn. The external path runs an
 * ActiveMatchmakingRequest against the IExternalMatchmaking service and can join the returned
 * room. Both paths run as coroutines stored in one field. Clear runs on disconnect, on joining a
 * room and on Dispose; it stops the coroutine, cancels any pending external request and resets the
 * join controller and the update flag.
 */
using Boardgame;
using Boardgame.Networking;
using ExternalMatchmaking;
using ExternalMatchmaking.Request;
using System;
using System.Collections;
using UnityEngine;
using Photon.Realtime;

public class MatchmakingController : IDisposable
{
    public class ExternalMatchmakingConfig
    {
        public MatchType matchType;
        public bool autoJoinOnSuccess;
        public RoomOptions roomOptions;
        public bool debugForceFailure;
    }

    public class ExternalMatchmakingResult
    {
        public bool success;
        public string roomCode;
    }

    private INetworkController networkController;
    private LobbyMatchmakingController lobbyMatchmakingController;
    private IExternalMatchmaking externalMatchmaking;
    private JoinRoomController joinRoomController;

    private Coroutine activeCoroutine;

    /// <summary>
    /// Set by OnRoomCodesUpdated and reset only by Clear, so once it is true a later room-list run
    /// does not wait for a fresh update.
    /// </summary>
    private bool matchmakingRoomsUpdated;

    private ActiveMatchmakingRequest activeMatchmakingRequest;

    public LobbyMatchmakingController LobbyMatchmakingController => lobbyMatchmakingController;
    public JoinRoomController JoinRoomController => joinRoomController;

    public MatchmakingController(SerializableEventQueue serializableEventQueue, INetworkController networkController, ConnectionStringProvider connectionStringProvider, Boardgame.PlayerData.PlayerDataController playerDataController, UserBlockingController userBlocking, Boardgame.Networking.ReconnectController reconnectController, VoiceSettings voiceSettings, AvatarController avatarController, IExternalMatchmaking externalMatchmaking)
    {
        this.networkController = networkController;
        this.externalMatchmaking = externalMatchmaking;

        lobbyMatchmakingController = new LobbyMatchmakingController(networkController, userBlocking, reconnectController, connectionStringProvider);
        joinRoomController = new JoinRoomController(lobbyMatchmakingController, networkController, serializableEventQueue, playerDataController, userBlocking, voiceSettings, avatarController);

        // Subscribed after the two child controllers are built, because the lobby controller must
        // exist before its OnRoomCodesUpdated event can be hooked.
        AddCallbacks();
    }

    public void Dispose()
    {
        // The children are disposed first, which unhooks their network events, before this
        // controller clears its state and removes its own handlers.
        lobbyMatchmakingController.Dispose();
        joinRoomController.Dispose();

        Clear();

        RemoveCallbacks();
    }

    private void AddCallbacks()
    {
        lobbyMatchmakingController.OnRoomCodesUpdated += OnMatchmakingRoomCodesUpdated;
        networkController.Disconnected += OnDisconnected;
        networkController.JoinedRoom += OnJoinedRoom;
    }

    private void RemoveCallbacks()
    {
        lobbyMatchmakingController.OnRoomCodesUpdated -= OnMatchmakingRoomCodesUpdated;
        networkController.Disconnected -= OnDisconnected;
        networkController.JoinedRoom -= OnJoinedRoom;
    }

    private void OnDisconnected(DisconnectCause cause)
    {
        Clear();
    }

    public void StartRoomListMatchmaking(LobbyMatchmakingController.Configuration matchmakingConfig, Action onFail)
    {
        // Overwrites activeCoroutine, so Clear stops only the coroutine stored last.
        this.activeCoroutine = Prototyping.RG.StartCoroutine(TryRoomListMatchmaking(matchmakingConfig, onFail));
    }

    private IEnumerator TryRoomListMatchmaking(LobbyMatchmakingController.Configuration matchmakingConfig, Action onFail)
    {
        lobbyMatchmakingController.SetConfiguration(matchmakingConfig);
        lobbyMatchmakingController.ConnectToLobby();

        while (!matchmakingRoomsUpdated)
        {
            yield return null;
        }

        bool waitingForMatchmaking = true;

        // No success callback is passed. A successful join raises JoinedRoom, OnJoinedRoom calls
        // Clear, and that stops this coroutine. So onFail below is reached only after every queued
        // code has failed, or when none was queued.
        joinRoomController.TryJoinAnyMatchmakingRoom(null, () => waitingForMatchmaking = false);

        while (waitingForMatchmaking)
        {
            yield return null;
        }

        onFail?.Invoke();
    }

    private void OnMatchmakingRoomCodesUpdated()
    {
        matchmakingRoomsUpdated = true;
    }

    public void StartExternalMatchmaking(ExternalMatchmakingConfig externalMatchmakingConfig, Action<ExternalMatchmakingResult> onSuccess, Action onFail)
    {
        activeCoroutine = Prototyping.RG.StartCoroutine(TryExternalMatchmaking(externalMatchmakingConfig, onSuccess, onFail));
    }

    private IEnumerator TryExternalMatchmaking(ExternalMatchmakingConfig externalMatchmakingConfig, Action<ExternalMatchmakingResult> onSuccess, Action onFail)
    {
        if (externalMatchmakingConfig.debugForceFailure)
        {
            onFail?.Invoke();
            yield break;
        }

        bool finished = false;

        activeMatchmakingRequest = new ActiveMatchmakingRequest();

        // Either a found match or an ended request stops the wait; which one happened is read from
        // HasMatch afterwards.
        activeMatchmakingRequest.OnMatchFound = (_, _) => { finished = true; };
        activeMatchmakingRequest.OnRequestEnded = () => { finished = true; };

        activeMatchmakingRequest.StartSearch(new MatchmakingRequest(externalMatchmaking, externalMatchmakingConfig.matchType));

        yield return new WaitUntil(() => finished);

        if (activeMatchmakingRequest.HasMatch)
        {
            onSuccess?.Invoke(new ExternalMatchmakingResult()
            {
                success = true,
                roomCode = activeMatchmakingRequest.Match.roomCode,
            });

            // onSuccess has already run at this point, so if the join-or-create then fails, onFail
            // runs as well; the join error's code and message are dropped.
            if (externalMatchmakingConfig.autoJoinOnSuccess)
            {
                joinRoomController.TryJoinOrCreateRoom(activeMatchmakingRequest.Match.roomCode, externalMatchmakingConfig.roomOptions, null, (_, _) => onFail?.Invoke());
            }
        }
        else
        {
            onFail?.Invoke();
        }

        activeMatchmakingRequest = null;
    }

    private void ClearExternalMatchmaking()
    {
        if (activeMatchmakingRequest != null)
        {
            // Cancels a search still in progress when Clear runs, for example on disconnect, and
            // drops the reference.
            activeMatchmakingRequest.Cancel();
            activeMatchmakingRequest = null;
        }
    }

    public void OnJoinedRoom()
    {
        Clear();
    }

    public void Clear()
    {
        ClearCoroutine();
        ClearExternalMatchmaking();

        joinRoomController.Clear();

        matchmakingRoomsUpdated = false;
    }

    private void ClearCoroutine()
    {
        Prototyping.RG.StopCoroutineAndNullify(ref activeCoroutine);
    }

    public void AddJoinedRoomEvents()
    {
        joinRoomController.AddJoinedRoomEvents();
    }
}
