/*
 * Lets test code read and change game state on every connected client through Photon RPCs and
 * collect the answers. Each Request or Assert call goes through a static wrapper to the single
 * live instance, which records a TestingRequest in activeRequests and broadcasts an RPC with its
 * request id. Every client runs the matching handler on its own copy of the game and replies with
 * one float to OnRequestResponse, which feeds the request until it completes, while Update expires
 * requests that time out. SendCommand instead routes a game event to the client that owns the
 * piece, and Init also registers a few debug console commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;
using Boardgame.Testing.Impl;
using Fidelity.UnityMisc;
using Photon.Pun;
using Photon.Realtime;
using Prototyping.Logging;
using UnityEngine;
using DataKeys;
using Random = UnityEngine.Random;

namespace Boardgame.Testing
{
    public class TestingComponent : StartupBehaviour
    {
        /// <summary>
        /// Set while an assert waits for replies so gameIsProcessingActions reports busy; cleared
        /// inside the reply callback.
        /// </summary>
        private static bool gameIsProcessingAssert;

        /// <summary>
        /// True while the event queue is processing, an assert is pending or a dice roll is
        /// awaited; false when there is no instance or no queue yet, as before Init.
        /// </summary>
        public static bool gameIsProcessingActions {
            get {
                if (instance == null || instance.serializableEventQueue == null) {
                    return false;
                }

                return instance.serializableEventQueue.queueIsProcessing ||
                       gameIsProcessingAssert || instance.serializableEventQueue.IsAwaitingDiceRoll;
            }
        }

        //testing variables/holders
        private static TestingComponent instance;

        /// <summary>
        /// Requests still awaiting replies; entries leave on completion in OnRequestResponse or on
        /// timeout in Update, and ClearRequestQueue drops them all without calling their callbacks.
        /// </summary>
        private readonly List<TestingRequest> activeRequests = new List<TestingRequest>();

        private PhotonView pv;
        
        private SerializableEventQueue serializableEventQueue;

        private LevelManager levelManager;
        
        /// <summary>
        /// These static entry points all dereference instance, so they can only be used between
        /// InternalSetup and OnDestroy.
        /// </summary>
        public static void SendCommand(SerializableEvent command)
        {
            instance.DoSendCommand(command);
        }

        public static void ClearRequestQueue()
        {
            instance.activeRequests.Clear();
        }

        public static void RequestStat(int pieceId, Stats.Type stat, RequestCallback callback)
        {
            instance.DoRequestStat(pieceId, stat, callback);
        }

        public static void RequestSetStat(int pieceId, Stats.Type stat, float value, RequestCallback callback)
        {
            instance.DoRequestSetStat(pieceId, stat, value, callback);
        }

        public static void RequestSetPosition(int pieceId, int x, int y, RequestCallback callback)
        {
            instance.DoRequestSetPosition(pieceId, x, y, callback);
        }

        public static void RequestEnableBloodhound(int pieceId, bool enableBloodhound, bool forceAwake, RequestCallback callback)
        {
            instance.DoRequestEnableBloodhound(pieceId, enableBloodhound, forceAwake, callback);
        }

        public static void RequestSetStatusEffect(int pieceId, EffectStateType statusEffect, int duration, RequestCallback callback)
        {
            instance.DoRequestSetStatusEffect(pieceId, statusEffect, duration, callback);
        }
        
        public static void RequestRemoveStatusEffect(int pieceId, EffectStateType statusEffect, RequestCallback callback)
        {
            instance.DoRequestRemoveStatusEffect(pieceId, statusEffect, callback);
        }

        public static void RequestHasEffect(int pieceId, EffectStateType effectState, RequestCallback callback)
        {
            instance.DoRequestHasEffect(pieceId, effectState, callback);
        }

        public static void RequestHasTeam(int pieceId, Team team, RequestCallback callback)
        {
            instance.DoRequestHasTeam(pieceId, team, callback);
        }

        /// <summary>
        /// Checks one client's stat value; returning false marks that client as a mismatch, and
        /// errorMsg can carry text that ends up in the result message.
        /// </summary>
        public delegate bool AssertStatDelegate(float stat, int playerId, ref string errorMsg);

        public delegate void AssertStatResultDelegate(bool success, string statusMsg);

        public delegate void PiecePositionCallback(Data.IntPoint2D pos, bool success);

        /// <summary>
        /// Blocks new actions, asks every client for the stat, then runs assert on each client's
        /// value through Eval; the callback receives Eval's overall result and a message naming the
        /// stat, the piece, the assert text and any errors.
        /// </summary>
        public static void AssertStat(int pieceId, Stats.Type stat, AssertStatDelegate assert,
            AssertStatResultDelegate callback)
        {
            // Don't allow any new actions to be processed.
            gameIsProcessingAssert = true;

            RequestStat(pieceId, stat, r => {
                // Allow actions again.
                gameIsProcessingAssert = false;
                var errors = "";
                var assertString = "";
                var result = r.Eval(result => {
                    if (!assert(result.value, result.playerId, ref assertString)) {
                        Debug.Log("Mismatch on stat " + stat + " from player " + result.playerId);
                        return false;
                    }
                    return true;
                }, ref errors);
                var msg = "Assert Stat " + stat + " on Piece '" + TryGetPieceName(pieceId) + "'\n" + assertString + "\n" + errors;
                callback(result, msg);
            });
        }

        /// <summary>
        /// Uses the piece's GameObject name when the lookup over all pieces finds it, otherwise the
        /// bare id.
        /// </summary>
        static string TryGetPieceName(int pieceId)
        {
            if (BrainTest.gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.All)) {
                return piece.GameObject.name;
            }
            return pieceId.ToString();
        }

        /// <summary>
        /// Collects each client's report of the piece's minimum grid cell; when all reports match,
        /// the callback gets that position and true, otherwise IntPoint2D.Invalid and false.
        /// </summary>
        public static void AssertPiecePosition(int pieceId, PiecePositionCallback callback)
        {
            gameIsProcessingAssert = true;
            instance.DoRequestPiecePosition(pieceId, results => {
                    gameIsProcessingAssert = false;
                    var allEqual = results.AllEqual();
                    var pos = allEqual ? results.results[0].position : Data.IntPoint2D.Invalid;
                    callback(pos, allEqual);
                }
            );
        } 

        /// <summary>
        /// Sends ConnectToTest with the room name to the first numClients players in PlayerList
        /// other than the local one; with 4 players and numClients 2, the two earliest non-local
        /// players are asked and the last is skipped. When fewer than numClients others exist, it
        /// throws BrainTestException after the RPCs to those present were already sent.
        /// </summary>
        public static void RequestTestClientsConnectToTest(int numClients, string roomName) {
            int count = 0;
            for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++) {
                if (IsItMe(PhotonNetwork.PlayerList[i])) {
                    continue;
                }
                else if (count >= numClients) {
                    break;
                }
                else {
                    count++;
                    instance.pv.RPC("ConnectToTest", PhotonNetwork.PlayerList[i], roomName);
                }
            }

            if (count != numClients) {
                throw new BrainTestException("Could not get clients to connect to us!");
            }
        }
        
        private static bool IsItMe(Photon.Realtime.Player p) {
            return p.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber;
        }

        /// <summary>
        /// Asks the player whose actor number equals playerId to disconnect from Photon on its own
        /// side.
        /// </summary>
        public static void RequestClientDisconnectFromTest(PlayerId playerId) {
            instance.pv.RPC(nameof(DisconnectFromTest), FindPhotonPlayer(playerId));
        }
        
        [PunRPC]
        void DisconnectFromTest() {
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// Returns null when no player has that actor number.
        /// </summary>
        static Photon.Realtime.Player FindPhotonPlayer(PlayerId playerId) {
            for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++) {
                if (PhotonNetwork.PlayerList[i].ActorNumber == playerId.Value) {
                    return PhotonNetwork.PlayerList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Registers this as the single instance; a later component set up this way replaces an
        /// earlier one.
        /// </summary>
        public override void InternalSetup() {
            instance = this;
        }

        void OnDestroy() {
            instance = null;
        }

        /// <summary>
        /// Caches the context's view, level manager and event queue and publishes the context
        /// through BrainTest.gameContext, which the RPC handlers read, then registers the console
        /// commands.
        /// </summary>
        public override void Init()
        {
            pv = gameContext.photonView;
            levelManager = gameContext.levelManager;
            serializableEventQueue = gameContext.serializableEventQueue;
            BrainTest.gameContext = gameContext;
            RegisterTestCommands();
        }

        /// <summary>
        /// Expires at most one timed-out request per frame, removing it from the list before
        /// ExecuteTimeOut runs; several timeouts drain over successive frames.
        /// </summary>
        void Update() {
            if (activeRequests.Count > 0) {
                TestingRequest timedOutRequest = null;
                for (int i = 0; i < activeRequests.Count; i++) {
                    if (activeRequests[i].HasTimedOut()) {
                        timedOutRequest = activeRequests[i];
                        break;
                    }
                }

                if (timedOutRequest != null) {
                    activeRequests.Remove(timedOutRequest);
                    timedOutRequest.ExecuteTimeOut(true);
                }
            }
        }

        /// <summary>
        /// Routes an event to the client controlling its piece: the local queue takes it when the
        /// piece belongs to this player, or when no owner is known and this is the master client;
        /// otherwise the event is serialized and sent to the owner, whose SendCommandRPC routes it
        /// again.
        /// </summary>
        void DoSendCommand(SerializableEvent action) {
            int pieceId = action.pieceId;
            var localPlayer = new PlayerId(PhotonNetwork.LocalPlayer.ActorNumber);
            bool playerFoundOk = gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceId, out var playerId); 
        
            // We can pass the play to ourselves if it's our piece, or if the piece cannot be found.
            if ((playerFoundOk && localPlayer == playerId) || (!playerFoundOk && PhotonNetwork.IsMasterClient))
            {
                serializableEventQueue.SendEventRequest(action);
            }
            else
            {
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream)) {
                    action.Serialize(writer);
                    pv.RPC(nameof(SendCommandRPC), FindPhotonPlayer(playerId), stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Rebuilds the event from its bytes and passes it back through SendCommand, so it is
        /// queued here when this client owns the piece.
        /// </summary>
        [PunRPC]
        public void SendCommandRPC(byte[] stream) {
            using (var reader = new BinaryReader(new MemoryStream(stream))) {
                var cmd = SerializableEvent.Deserialize(reader);
                TestingComponent.SendCommand(cmd);
            }
        }

        /// <summary>
        /// Pattern shared by the Do methods: register a request first, then broadcast to all
        /// clients, this one included, with its id.
        /// </summary>
        void DoRequestStat(int pieceId, Stats.Type stat, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestStatRPC), RpcTarget.All, request.requestId, pieceId, stat);
        }

        /// <summary>
        /// Replies only to the sender; health reads as 0 for a dead piece instead of being taken
        /// from the piece, and other stats come from GetStat.
        /// </summary>
        [PunRPC]
        void RequestStatRPC(int requestId, int pieceId, Stats.Type stat, PhotonMessageInfo pmi) {
            if (stat == Stats.Type.Health) {
                float health = 0f;
                if (!gameContext.pieceAndTurnController.GetPieceIsDead(pieceId)) {
                    health = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).GetHealth();
                }
                pv.RPC(nameof(OnRequestResponse), FindPhotonPlayer(new PlayerId(pmi.Sender.ActorNumber)), requestId, health);
            }
            else {
                var value = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).GetStat(stat, 0);
                pv.RPC(nameof(OnRequestResponse), FindPhotonPlayer(new PlayerId(pmi.Sender.ActorNumber)), requestId, value);    
            }
        }
        
        void DoRequestHasEffect(int pieceId, EffectStateType effectState, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestHasEffectRPC), RpcTarget.All, request.requestId, pieceId, effectState);
        }

        [PunRPC]
        void RequestHasEffectRPC(int requestId, int pieceId, EffectStateType effectState, PhotonMessageInfo pmi) {
            var piece = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            var hasIt = piece.HasEffectState(effectState) ? 1 : 0;
            var duration = piece.effectSink.GetEffectStateDurationTurnsLeft(effectState);
            pv.RPC(nameof(OnRequestResponse), FindPhotonPlayer(new PlayerId(pmi.Sender.ActorNumber)), requestId, Result.SetTwoValues(hasIt, duration));    
        }

        void DoRequestHasTeam(int pieceId, Team team, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestHasTeamRPC), RpcTarget.All, request.requestId, pieceId, team);
        }

        /// <summary>
        /// Answers 1 when the piece is on the given team, else 0, packed with a second value of 0.
        /// </summary>
        [PunRPC]
        void RequestHasTeamRPC(int requestId, int pieceId, Team team, PhotonMessageInfo pmi) {
            var piece = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            pv.RPC(nameof(OnRequestResponse), FindPhotonPlayer(new PlayerId(pmi.Sender.ActorNumber)), requestId, Result.SetTwoValues(piece.Team == team ? 1 : 0, 0));    
        }

        void DoRequestSetStat(int pieceId, Stats.Type stat, float value, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestSetStatRPC), RpcTarget.All, request.requestId, pieceId, stat, value);
        }

        /// <summary>
        /// Replies 1 when TrySetStatScaled succeeded, else 0; the reply is broadcast, and a client
        /// with no matching request id simply drops it.
        /// </summary>
        [PunRPC]
        void RequestSetStatRPC(int requestId, int pieceId, Stats.Type stat, float value) {
            bool success = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).effectSink.TrySetStatScaled(stat, value);
            pv.RPC(nameof(OnRequestResponse), RpcTarget.All, requestId, success ? 1f : 0f);
        }

        void DoRequestSetPosition(int pieceId, int x, int y, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestSetPositionRPC), RpcTarget.All, request.requestId, pieceId, x, y);
        }
        
        /// <summary>
        /// Moves the piece on this client in three places: the transform's local position taken
        /// from the board model, the piece's own gridPos and the controller's position record; the
        /// reply is always 1.
        /// </summary>
        [PunRPC]
        void RequestSetPositionRPC(int requestId, int pieceId, int x, int y) {
            var piece = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            var newPos = new Data.IntPoint2D(x, y);
            var newLocalPosition = BrainTest.gameContext.boardModel.GetLocalPosForTile(newPos);
            piece.GameObject.transform.localPosition = newLocalPosition;
            piece.gridPos = piece.gridPos.GetMoveTo(newPos);
            BrainTest.gameContext.pieceAndTurnController.SetPiecePosition(pieceId, newPos);
            pv.RPC(nameof(OnRequestResponse), RpcTarget.All, requestId, 1f);
        }

        void DoRequestEnableBloodhound(int pieceId, bool enableBloodhound, bool forceAwake, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestEnableBloodhoundRPC), RpcTarget.All, request.requestId, pieceId, enableBloodhound, forceAwake);
        }
        
        /// <summary>
        /// The two flags apply independently; with both false the reply is still 1.
        /// </summary>
        [PunRPC]
        void RequestEnableBloodhoundRPC(int requestId, int pieceId, bool enableBloodhound, bool forceAwake) {
            var piece = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            if (enableBloodhound) {
                piece.pieceAI.memory.EnableBloodhound();
            }

            if (forceAwake) {
                piece.pieceAI.memory.WakeUp();
            }

            pv.RPC(nameof(OnRequestResponse), RpcTarget.All, requestId, 1f);
        }

        void DoRequestSetStatusEffect(int pieceId, EffectStateType statusEffect, int duration, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestSetStatusEffectRPC), RpcTarget.All, request.requestId, pieceId, statusEffect, duration);
        }
        
        [PunRPC]
        void RequestSetStatusEffectRPC(int requestId, int pieceId, EffectStateType statusEffect, int duration) {
            var piece = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            // A duration of -999 is the removal signal from DoRequestRemoveStatusEffect: the reply
            // is 1 when the effect was present and is now disabled, else 0.
            if (duration == -999) {
                // Remove, needs to be hacked because we need to be able to remove no existing effects.
                if (piece.HasEffectState(statusEffect)) {
                    piece.DisableEffectState(statusEffect);
                    pv.RPC(nameof(OnRequestResponse), RpcTarget.All, requestId, 1f);
                }
                else {
                    pv.RPC(nameof(OnRequestResponse), RpcTarget.All, requestId, 0f);
                }
            }
            else {
                // Any other duration first enables the effect with -1; only a duration of 0 or
                // more then overrides it, e.g. 3 sets a duration of 3, while -1 keeps what
                // EnableEffectState gave.
                piece.EnableEffectState(statusEffect, -1);
                if (duration > -1) {
                    piece.effectSink.SetStatusEffectDuration(statusEffect, duration);
                }
                pv.RPC(nameof(OnRequestResponse), RpcTarget.All, requestId, 1f);
            }
        }
        
        /// <summary>
        /// Reuses the set handler with -999 as duration, so the reply tells whether the effect
        /// existed.
        /// </summary>
        void DoRequestRemoveStatusEffect(int pieceId, EffectStateType statusEffect, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestSetStatusEffectRPC), RpcTarget.All, 
                request.requestId, pieceId, statusEffect, -999);
        }

        void DoRequestPiecePosition(int pieceId, RequestCallback callback) {
            var request = new TestingRequest(callback);
            activeRequests.Add(request);
            pv.RPC(nameof(RequestPiecePositionRPC), RpcTarget.All, request.requestId, pieceId);
        }
        
        /// <summary>
        /// Reports the minimum corner of the piece's grid area, packed into one float by
        /// Result.SetValueAsPosition.
        /// </summary>
        [PunRPC]
        void RequestPiecePositionRPC(int requestId, int pieceId) {
            var p = BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            var min = p.gridPos.min;
            var packedPosition = Result.SetValueAsPosition(min.x, min.y);
            pv.RPC(nameof(OnRequestResponse), RpcTarget.All, requestId, packedPosition);    
        }

        /// <summary>
        /// Ignores ids with no pending request, such as late replies after a timeout or broadcast
        /// replies on clients that did not ask; each reply is recorded under the sender's actor
        /// number, and the request leaves the list once Completed returns true.
        /// </summary>
        [PunRPC]
        void OnRequestResponse(int requestId, float val, PhotonMessageInfo pmi) {
            var request = activeRequests.Find(r => r.requestId == requestId);
            if (request != null) {
                request.OnResult(pmi.Sender.ActorNumber, val);
                if (request.Completed()) {
                    activeRequests.Remove(request);
                }
            }
        }

        /// <summary>
        /// testGetHealth and testSick take a piece id argument; the other commands take none.
        /// </summary>
        void RegisterTestCommands() {
            InputConsole.AddCommand("testMoveRnd", MoveRandomly, "Move current piece to a random location");
            InputConsole.AddCommand("testEndTurn", EndTurn, "End turn for current piece");
            InputConsole.AddCommand("testGetHealth", GetHealth, "Get stat health from all clients for a specific piece");
            InputConsole.AddCommand("testAllPieceIds", TestLogAllPieces, "Log all piece ids on the board");
            InputConsole.AddCommand("testSick", TestIsSick, "Test if a random pice is sick");
        }

        void MoveRandomly() {
        }

        /// <summary>
        /// Goes through SendCommand so the end of turn reaches the client owning the current piece.
        /// </summary>
        void EndTurn() {
            TestingComponent.SendCommand(SerializableEvent.CreateEndTurn(BrainTest.gameContext.pieceAndTurnController.CurrentPieceId));
        }

        /// <summary>
        /// Builds one line listing each piece as networkID(name).
        /// </summary>
        void TestLogAllPieces() {
            var pieces = BrainTest.gameContext.pieceAndTurnController.GetPieces(p => true);
            string logMsg = "All piece ids: ";
            for (int i = 0; i < pieces.Length; i++) {
                logMsg += pieces[i].networkID.ToString() + "(" + pieces[i].GameObject.name + "), ";
            }
            Debug.Log(logMsg);
        }

        /// <summary>
        /// A pieceId of 0 or less picks a random piece from all pieces; a positive id is looked up
        /// directly.
        /// </summary>
        Piece GetPieceOrRandom(int pieceId) {
            if (pieceId <= 0) {
                var pieces = BrainTest.gameContext.pieceAndTurnController.GetPieces(Piece => true);
                return pieces[Random.Range(0, pieces.Length)];
            } else {
                return BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            }
        }

        /// <summary>
        /// Asks all clients for the piece's health and logs their combined result when the request
        /// completes.
        /// </summary>
        void GetHealth(int pieceId) {
            var piece = GetPieceOrRandom(pieceId);
            var dbgLabel = "All clients get health for piece " + piece.networkID + ", name: " + piece.GameObject.name;
            Debug.Log(dbgLabel);
            RequestStat(piece.networkID, Stats.Type.Health, result => {
                Debug.Log("DONE: " + dbgLabel + "\n" + result.ToString());
            });
        }

        /// <summary>
        /// Same flow as GetHealth, but asks every client whether the piece has the Diseased effect.
        /// </summary>
        void TestIsSick(int pieceId) {
            var piece = GetPieceOrRandom(pieceId);
            var dbgLabel = "Is piece " + piece.networkID + "/" + piece.GameObject.name + " SICK??";
            Debug.Log(dbgLabel);
            RequestHasEffect(piece.networkID, EffectStateType.Diseased, result => {
                Debug.Log("DONE: " + dbgLabel + "\n" + result.ToString());
            });
        }
    }
}
