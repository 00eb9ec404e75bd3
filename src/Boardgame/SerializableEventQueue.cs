/*
 * Runs the networked game loop as one ordered event stream shared by every client. Clients
 * serialize requests to the master client, which validates them, wraps them in custom handler
 * hooks, charges action points and broadcasts responses that every client enqueues. Tick dequeues
 * one event at a time and turns it into a BoardgameAction, ticked until done before the next event
 * starts. When its queue is empty, the master generates sync, death, end-turn and enemy-AI
 * requests. Abilities that need dice become a dice spawn and are resent once OnDiceResolved
 * supplies an outcome. Init and SetEventBusses must run before any traffic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardEntities.BoardPieceBehaviourHelper;
using Boardgame.BoardEntities.BoardPieceBehaviourHelpers;
using static Boardgame.BoardEntities.Stats;
using Boardgame.Networking;
using Boardgame.SerializableEvents.CustomEventHandlers;
using Data.GameData;
using JetBrains.Annotations;
using Photon.Pun;
using Prototyping;
using UnityEngine;
using UnityEngine.Assertions;
using Utils;

namespace Boardgame
{
    /// <summary>
    /// This class governs remote gameplay through the use of a serializable event queue
    /// that the master client pushes game events to. Every client then processes the events
    /// so the state across different clients don't diverge.
    ///
    /// Every client (apart from the master client) requests an event to be pushed to the
    /// master client's event queue on certain events (e.g. a player has moved). Those events
    /// are first validated by the master client before being distributed to the other clients
    /// (through SendResponseEvent).
    /// </summary>
    public class SerializableEventQueue : StartupBehaviour, IGameStateSerializable
    {
        /// <summary>
        /// Does nothing; the singleton is published in InternalSetup, and all context references
        /// and handlers are wired in Init.
        /// </summary>
        public SerializableEventQueue()
        {
        }

        /// <summary>
        /// Main work queue of events that arrived as responses, or were put in directly by
        /// recovery, replay or local disconnect. Tick removes at most one per call, and the master
        /// only generates new requests while this queue is empty.
        /// </summary>
        [NotNull]
        private readonly Queue<SerializableEvents.SerializableEvent> serializableEvents = new Queue<SerializableEvents.SerializableEvent>();

        /// <summary>
        /// Network IDs of the pieces found dead in the current PopulateSerializableEvents pass. It
        /// is a reused buffer, cleared at the start of every pass, so a piece is reported at most
        /// once per pass.
        /// </summary>
        [NotNull]
        private readonly List<int> serializableDeadPieces = new List<int>();

        /// <summary>
        /// Pieces that died during a PieceDied event
        /// </summary>
        private readonly List<Piece> deadPieces = new List<Piece>();

        /// <summary>
        /// A dictionary of custom event handlers that override the default EventResponse.
        /// If a type is found in this dictionary, the handlers BeforeResponse method is
        /// called before responding. The AfterResponse method is also called by the handler after
        /// responding.
        /// </summary>
        private readonly Dictionary<SerializableEvents.SerializableEvent.Type, CustomEventHandler> customEventHandlers = new Dictionary<SerializableEvents.SerializableEvent.Type, CustomEventHandler>();

        /// <summary>
        /// Written by InternalSetup and read by the static helpers through GetInstance. Those
        /// helpers dereference it directly, so they require InternalSetup to have run first.
        /// </summary>
        [CanBeNull]
        private static SerializableEventQueue Instance;
        public const string LOG_TAG = "SerializableEventQueue";
        /// <summary>
        /// When true, PopulateEnemyAIEvents returns at once, so a non-player piece's turn gets no
        /// plan and no EndTurn from that path.
        /// </summary>
        public static bool disableEnemyAI = false;

        /// <summary>
        /// Set during validation when a player piece sends an event that blocks user actions; while
        /// it is set, further blocking events are rejected. PopulateSerializableEvents clears it
        /// once no dice roll is pending, and RecoveryRecreateEventQueue and ClearEventQueue also
        /// clear it.
        /// </summary>
        public bool awaitingPlayerAction = false;
        /// <summary>
        /// While true, Tick returns before doing anything. It is set on non-master clients by
        /// OnStartLoadNewLevel and cleared by StartRecovery or by this client's own NewPlayerJoin
        /// response.
        /// </summary>
        public bool clientAwaitingRecovery;

        /// <summary>
        /// Checked by Tick when the queue is empty: if this client is master, it broadcasts
        /// MasterClientSwitched and then Recovery. It is reset to false on every empty-queue tick,
        /// even on a non-master client.
        /// </summary>
        public bool masterClientAwaitingRecovery;
        /// <summary>
        /// While true, HandleEventRespons drops every response except OnLocalPlayerDisconnect,
        /// until this client's own NewPlayerJoin arrives and clears it.
        /// </summary>
        public bool skipEventsUntilNewPlayerJoin;

        public bool debugSwapHeroForPVP = false;

        /// <summary>
        /// Shared log buffer. Every user clears it before appending, so a message assembled across
        /// several calls can be cleared by any log line written in between.
        /// </summary>
        private static StringBuilder stringBuilder = new StringBuilder(500);

        /// <summary>
        /// Copied from the game context in Init; the debug-state and in-action state sync RPCs go
        /// through it.
        /// </summary>
        public PhotonView photonView { get; private set; }
        /// <summary>
        /// Reports whether Tick is busy. It is set when an action is still running or an event was
        /// dequeued this tick, and reset to false at the start of each tick that is not paused or
        /// awaiting recovery.
        /// </summary>
        public bool queueIsProcessing { get; private set; }

        /// <summary>
        /// False when no dice controller was supplied; otherwise mirrors the controller's
        /// pending-roll flag.
        /// </summary>
        public bool IsAwaitingDiceRoll => diceRollingController != null && diceRollingController.WaitingForDiceRoll;

        /// <summary>
        /// Used on server to make sure flow of requests are correct
        /// </summary>
        private readonly Queue<SerializableEvents.SerializableEvent> requestQueue = new Queue<SerializableEvents.SerializableEvent>();

        /// <summary>
        /// PlayerIDs of the disconnected players abandoning his pieces
        /// </summary>
        public List<PlayerId> disconnectedPlayerPieces = new List<PlayerId>();

        /// <summary>
        /// Dice roll controller
        /// </summary>
        [CanBeNull] private SerializableEvents.DiceRollingController diceRollingController;

        /// <summary>
        /// The event continously being ticked until complete
        /// </summary>
        [CanBeNull] private BoardgameActions.BoardgameAction boardgameAction;

        /// <summary>
        /// Last charged-type player action, stored by PayActionPointCost.
        /// PopulateSerializableEvents reads it to decide whether to request EndAction, then clears
        /// it.
        /// </summary>
        [CanBeNull] private SerializableEvents.SerializableEvent mostRecentPlayerAction;

        /// <summary>
        /// The event which caused the current boardgame action.
        /// </summary>
        [CanBeNull] private SerializableEvents.SerializableEvent mostRecentEvent;

        /// <summary>
        /// Payloads received through RecievedGameStateInBoardGameAction, keyed by identifier.
        /// GetGameStateData removes each entry when it is read, so every payload is handed out at
        /// most once.
        /// </summary>
        [NotNull] private Dictionary<int, byte[]> gameStateData = new Dictionary<int, byte[]>();

        /// <summary>
        /// Used find inconsistencies in resulting state in game
        /// </summary>
        [CanBeNull] private IStateConsistencyChecker stateConsistencyChecker;

        /// <summary>
        /// Raised by Tick when a dequeued event produced no action, nothing else is queued, no dice
        /// roll is pending and no NPC interaction is active.
        /// </summary>
        public event Action serializableEventQueueEmptied;

        /// <summary>
        /// Invoked for every deserialized response on non-VR platforms. It runs before the sender
        /// check, so listeners also see responses that are then rejected.
        /// </summary>
        public Action<SerializableEvents.SerializableEvent> HandleEventRequestEvent;

        /// <summary>
        /// Network controller
        /// </summary>
        [CanBeNull] private Networking.INetworkController networkController;
        /// <summary>
        /// Requests go out on this bus, and incoming requests arrive through HandleEventRequest;
        /// both buses are set by SetEventBusses.
        /// </summary>
        [CanBeNull] private Networking.IEventBus requestBus;
        [CanBeNull] private Networking.IEventBus responseBus;
        /// <summary>
        /// Turns each dequeued event into a BoardgameAction. It must be set before Tick processes
        /// an event, because it is used there without a null check.
        /// </summary>
        [CanBeNull] private BoardgameActions.IBoardGameActionFactory boardGameActionFactory;

        /// <summary>
        /// Raised immediately for actions that are done on creation; for other actions it is raised
        /// by a sequence node appended to the end of the action.
        /// </summary>
        public event Action<BoardgameActions.BoardgameAction> BoardgameActionFinished;

        public override void InternalSetup()
        {
            // Runs before Init, so GetInstance already works while other components initialise.
            Instance = this;
        }

        /// <summary>
        /// Copies shared controllers out of the game context, creates the recorder and registers
        /// one custom handler per event type. Dictionary.Add throws on a duplicate key, so Init
        /// must run only once per instance.
        /// </summary>
        public override void Init()
        {
            // Static context, so every event created or deserialized later can reach the same
            // controllers.
            SerializableEvents.SerializableEvent.SetGameContext(gameContext);

            this.photonView = gameContext.photonView;
            this.networkController = gameContext.networkController;
            this.diceRollingController = gameContext.diceRollingController;
            this.stateConsistencyChecker = gameContext.stateConsistencyChecker;

            // SendEventRequest, SendResponseEvent, Tick and GetGameStateData all dereference the
            // recorder, so none of them may run before this point.
            this.recorder = new EventsRecorder(gameContext, this);

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.EndAction,
                new EndActionEventHandler(gameContext.pieceAndTurnController));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.ReadyToExitShop,
                new ReadyToExitShopEventHandler(gameContext.cardShopController, gameContext.pvpShopController, gameContext.pieceAndTurnController));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.Interact,
                new InteractEventHandler(gameContext.pieceAndTurnController));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.SpawnPiece,
                new SpawnPieceEventHandler());

            // Recovery and PieceDied get separate instances of the same handler type.
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.Recovery,
                new TriggerUpdateFogAfter());
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.PieceDied,
                new TriggerUpdateFogAfter());

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.GoToNextLevel,
                new GoToNextLevelEventHandler());

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.EndLevel,
                new EndLevelEventHandler(gameContext.levelManager, gameContext.gameStateMachine, gameContext.avatarController, gameContext.cameraFadeController));

            // StartNewGame and ContinueGame are handled by the same handler type, each with its
            // own instance.
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.StartNewGame,
                new StartNewGameEventHandler(gameContext));
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.ContinueGame,
                new StartNewGameEventHandler(gameContext));
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.StartTurn,
                new StartTurnEventHandler(gameContext));
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.PlayAgain,
                new PlayAgainEventHandler(gameContext.levelSequenceConfiguration, gameContext.postGameController));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.SelectHero,
                new SelectHeroEventHandler(gameContext.networkController, gameContext.pieceAndTurnController));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.PlayEndGameSequence,
                new PlayEndGameSequenceEventHandler());
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.EndGame,
                new EndGameEventHandler());

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.FinishTeamSelection,
                new FinishTeamSelectionEventHandler(gameContext));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.BuyPVPUnit,
                new BuyPVPUnitEventHandler(gameContext.gameDataAPI));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.EndTurn,
                new EndTurnEventHander(gameContext.pieceAndTurnController));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.EndRound,
                new EndRoundEventHander(gameContext.pieceAndTurnController, gameContext.gameStateMachine));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.OnOtherPlayerDisconnect,
                new OnOtherPlayerDisconnectEventHandler(gameContext.pieceAndTurnController));

            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.Concede,
                new ConcedeEventHandler(gameContext.pieceAndTurnController));

            // This handler is registered only in PVP. The method asserts that a GameStartup exists
            // in the scene and then takes its progressionService.
            if (MotherbrainGlobalVars.IsRunningPVP)
            {
                var gameStartup = FindObjectOfType<GameStartup>();
                Assert.IsNotNull(gameStartup, "Game Startup not found!");
                customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.PVPGameOver, new TempPVPGainExperienceEventHandler(gameStartup.progressionService));
            }
        }

        /// <summary>
        /// Registers the Ability handler for one board model. Add throws if an Ability handler is
        /// already present, so ResetHandlers must run before the next board calls this again.
        /// </summary>
        public void InitializeHandlers(BoardModel boardmodel)
        {
            this.customEventHandlers.Add(SerializableEvents.SerializableEvent.Type.Ability,
                new UseAbilityEventHandler(gameContext.gameDataAPI, gameContext.pieceAndTurnController, boardmodel));
        }

        public void ResetHandlers()
        {
            // Remove simply returns false when no Ability handler is registered, so calling this
            // twice is harmless.
            this.customEventHandlers.Remove(SerializableEvents.SerializableEvent.Type.Ability);
        }

        public void SetBoardGameActionFactory(BoardgameActions.IBoardGameActionFactory boardGameActionFactory)
        {
            this.boardGameActionFactory = boardGameActionFactory;
        }

        /// <summary>
        /// Routes incoming requests to HandleEventRequest and incoming responses to
        /// HandleEventRespons. Until this is called, both buses are null and sending throws.
        /// </summary>
        public void SetEventBusses(IEventBus requestBus, IEventBus responseBus)
        {
            this.requestBus = requestBus;
            this.responseBus = responseBus;
            requestBus.SetEventHandle(HandleEventRequest);
            responseBus.SetEventHandle(HandleEventRespons);
        }

        /// <summary>
        /// Only non-master clients pause: Tick stops until StartRecovery or this client's own
        /// NewPlayerJoin response clears the flag. The master keeps running.
        /// </summary>
        public void OnStartLoadNewLevel()
        {
            if (!networkController.IsMasterClient)
            {
                clientAwaitingRecovery = true;
            }
        }

        /// <summary>
        /// Serializes the event and sends it to the master client over the request bus. The master
        /// uses this same path for the syncs, deaths and AI plans it generates, and validation has
        /// separate branches for a master-client sender.
        /// </summary>
        public void SendEventRequest(SerializableEvents.SerializableEvent serializableEvent)
        {
            // During replay the event stream comes from the recording, so new requests are
            // suppressed rather than sent.
            if (recorder.IsReplaying)
            {
                return;
            }

            stringBuilder.Clear();
            stringBuilder.Append(LOG_TAG).Append(" -> Sending RequestEvent: ").Append(serializableEvent);
            RG.Log(stringBuilder.ToString());

            var stream = new System.IO.MemoryStream();
            serializableEvent.Serialize(new BinaryWriter(stream));
            requestBus.SendToMasterClient(stream.ToArray());
        }

        /// <summary>
        /// Entry point for requests arriving on the master. Rejected events become null and are
        /// dropped. Accepted ones are queued and drained at once, so requests are answered in
        /// arrival order.
        /// </summary>
        private void HandleEventRequest(byte[] serializableEventData, NetworkPlayer sender)
        {
            SerializableEvents.SerializableEvent serializableEvent = ValidateSerializableEvent(serializableEventData, sender);
            if (serializableEvent == null)
            {
                return;
            }

            requestQueue.Enqueue(serializableEvent);
            ProcessRequests();
        }

        public void ProcessRequests()
        {
            // Drains in FIFO order. A request queued while draining is picked up by this same
            // loop.
            while (requestQueue.Count > 0)
            {
                RespondToRequest(requestQueue.Dequeue());
            }
        }

        /// <summary>
        /// Answers one validated request in a fixed order: OnActionBegin for a starting action,
        /// then the handler's BeforeResponse, the request itself, then AfterResponse. Handlers
        /// therefore see state from before and after the broadcast.
        /// </summary>
        public void RespondToRequest(SerializableEvents.SerializableEvent request)
        {
            // If action Respond with Action is actionpoints
            if (request.pieceId != -1 && request.IsStartingAction)
            {
                // A pieceId of -1 marks an event with no acting piece, so no OnActionBegin is sent
                // for it.
                SendResponseEvent(SerializableEvents.SerializableEvent.CreateOnActionBegin(request.pieceId));
            }

            // Check if request have custom handler and use that before sending any responses
            CustomEventHandler customEventHandler = null;
            // TryGetValue leaves the handler null when the type has no entry, which skips both
            // hooks below.
            if (customEventHandlers.TryGetValue(request.type, out customEventHandler))
            {
                stringBuilder.Clear();
                stringBuilder.Append("Using CustomEventHandler ").Append(customEventHandler).Append("for event ").Append(request.type);
                RG.Log(stringBuilder.ToString());
            }

            if (customEventHandler != null)
            {
                customEventHandler.BeforeResponse(this, request);
            }

            // Goes through the dice, move and action-point logic in SendResponseEvent, so the
            // request may be turned into a dice spawn instead of being broadcast.
            SendResponseEvent(request);

            if (customEventHandler != null)
            {
                customEventHandler.AfterResponse(this, request);
            }
        }

        /// <summary>
        /// Filters events coming from other clients, who are attempting to perform actions
        /// out of turn.
        /// Returns true if the event should be respond with.
        /// </summary>
        [CanBeNull]
        private SerializableEvents.SerializableEvent ValidateSerializableEvent(byte[] serializableEventData, NetworkPlayer sender)
        {
            // Returns the deserialized event, or null to reject it. The checks run in order and
            // the first failure wins. Only the master may validate, and a sender with an invalid
            // ID is rejected before the data is even deserialized.
            if (!networkController.IsMasterClient)
            {
                RG.LogWarn(LOG_TAG, "Event request received by regular Client!!!");
                return null;
            }
            if(sender.ID == PlayerId.Invalid)
            {
                RG.LogWarn(LOG_TAG, "Invalid message sender. Discaring event.");
                return null;
            }

            var serializableEvent = SerializableEvents.SerializableEvent.Deserialize(new BinaryReader(new MemoryStream(serializableEventData)));

            // Events flagged master-only are rejected from any other sender.
            if (!sender.isMasterClient && serializableEvent.OnlyAllowedToBeSentByMasterClient)
            {
                RG.Log(LOG_TAG, $"Received disallowed SerializableEvent {serializableEvent.type} from client {sender.ID} . Discarding event.");
                return null;
            }
            // This type is rejected on the request path whatever the sender.
            if(serializableEvent.type == SerializableEvents.SerializableEvent.Type.DebugResolveDice)
            {
                Debug.LogError($"Received {serializableEvent.type} but it's not allowed in RELEASE_BUILD builds!!!");
                return null;
            }

            // Out-of-turn events from a regular client are dropped. The same case from the master
            // is only logged and still accepted.
            if (!gameContext.pieceAndTurnController.IsCurrentPiece(serializableEvent.pieceId) && !serializableEvent.IsAllowedOutOfTurn)
            {
                if (!sender.isMasterClient)
                {
                    RG.LogWarn($"Client {sender.ID} sent action {serializableEvent.type} for piece {serializableEvent.pieceId} out of turn (CurrentPiece {gameContext.pieceAndTurnController.CurrentPieceId}). Discarding event.");
                    return null;
                }
                RG.LogWarn($"MasterClient sent action {serializableEvent.type} for piece {serializableEvent.pieceId} out of turn (CurrentPiece {gameContext.pieceAndTurnController.CurrentPieceId})");
            }

            // While a roll is pending, only events flagged as valid during a dice throw get
            // through, so a roll cannot be overtaken by an ordinary action.
            if (diceRollingController.WaitingForDiceRoll && !serializableEvent.ValidWhileWaitingForDiceThrow)
            {
                RG.LogWarn($"Recieved event {serializableEvent.type} for piece {serializableEvent.pieceId} while waiting for dice throw. Discarding event.");
                return null;
            }

            // The result is true whenever some player owns the piece, not only when it is the
            // current player. foundPlayerIdForThisPiece holds that owner.
            var isOwnedByCurrentPlayer = gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(serializableEvent.pieceId, out var foundPlayerIdForThisPiece);
            // A regular client may act for a piece no player owns only with the listed session,
            // lobby and team event types, which do not need an owned piece.
            if (!isOwnedByCurrentPlayer && !sender.isMasterClient && serializableEvent.type != SerializableEvents.SerializableEvent.Type.NewPlayerJoin
                && serializableEvent.type != SerializableEvents.SerializableEvent.Type.SetPlayerCosmetics && serializableEvent.type != SerializableEvents.SerializableEvent.Type.SelectHero
                && serializableEvent.type != SerializableEvents.SerializableEvent.Type.SetRank && serializableEvent.type != SerializableEvents.SerializableEvent.Type.UpdateGameHub
                && serializableEvent.type != SerializableEvents.SerializableEvent.Type.PlacePVPUnit && serializableEvent.type != SerializableEvents.SerializableEvent.Type.SetPlayerTeam
                && serializableEvent.type != SerializableEvents.SerializableEvent.Type.ToggleTeamChat && serializableEvent.type != SerializableEvents.SerializableEvent.Type.Concede && serializableEvent.type != SerializableEvents.SerializableEvent.Type.TeamSelectPlayerReady
                && serializableEvent.type != SerializableEvents.SerializableEvent.Type.MapVotePlayerChoice)
            {
                RG.LogWarn("Event request for AI send by regular Client. Discarding event.");
                return null;
            }
            // A piece owned by a different player than the sender accepts only the listed types;
            // every other type is rejected here.
            if (isOwnedByCurrentPlayer && foundPlayerIdForThisPiece != sender.ID && !sender.isMasterClient)
            {
                switch (serializableEvent.type)
                {
                    case (SerializableEvents.SerializableEvent.Type)3:
                    case (SerializableEvents.SerializableEvent.Type)4:
                    case (SerializableEvents.SerializableEvent.Type)5:
                    case (SerializableEvents.SerializableEvent.Type)6:
                    case (SerializableEvents.SerializableEvent.Type)7:
                    case (SerializableEvents.SerializableEvent.Type)8:
                    case (SerializableEvents.SerializableEvent.Type)10:
                    case (SerializableEvents.SerializableEvent.Type)11:
                    case SerializableEvents.SerializableEvent.Type.OnOtherPlayerDisconnect:
                    case SerializableEvents.SerializableEvent.Type.RearrangeTurnQueue:
                    case SerializableEvents.SerializableEvent.Type.BuyPVPUnit:
                    case (SerializableEvents.SerializableEvent.Type)69:
                    case (SerializableEvents.SerializableEvent.Type)70:
                    case (SerializableEvents.SerializableEvent.Type)71:
                    case SerializableEvents.SerializableEvent.Type.RemoveEffectState:
                        break;
                    default:
                        Debug.LogWarning("Received disallowed SerializableEvent " + serializableEvent.type + " from client " + sender.ID + " IsMasterClient:" + sender.isMasterClient);
                        return null;
                }
            }
            // Per-event validation supplied by the event type itself; failure rejects it.
            if (!serializableEvent.IsValidAction())
            {
                Debug.LogWarning("Received disallowed SerializableEvent " + serializableEvent.type + " from client " + sender.ID + " IsMasterClient:" + sender.isMasterClient);
                return null;
            }

            // Stop user from using checking if piece is alive for certain actions
            if (gameContext.pieceAndTurnController.TryGetPiece(serializableEvent.pieceId, out var piece, search: PieceAndTurnController.SearchPiece.All))
            {
                // Only a player piece with exactly zero action points is stopped here; the actual
                // deduction happens later in PayActionPointCost.
                if (piece.IsPlayer() && serializableEvent.CostActionPoint() && piece.GetActionPoints() == 0)
                {
                    Debug.LogWarning("Piece " + piece.networkID + " doesn't have enough action points left to perform action " + serializableEvent);
                    return null;
                }
                // For blocking player events only. An ability played from a card must still be in
                // the piece's inventory. Only one blocking action may be open at a time: the first
                // sets awaitingPlayerAction, and a second request is rejected until
                // PopulateSerializableEvents clears the flag.
                if (piece.IsPlayer() && serializableEvent.BlockUserActionsUntilComplete)
                {
                    if (serializableEvent.type == SerializableEvents.SerializableEvent.Type.Ability)
                    {
                        var usableAbilityEvent = (SerializableEvents.SerializableEventUseAbility)serializableEvent;
                        if (usableAbilityEvent.playedFromCard && !piece.inventory.HasAbility(usableAbilityEvent.abilityKey))
                        {
                            Debug.LogWarning("Client " + sender.ID + " tried to use ability that did not exist in Inventory " + usableAbilityEvent.abilityKey + ". IsMasterClient:" + sender.isMasterClient);
                            return null;
                        }
                    }
                    if (awaitingPlayerAction)
                    {
                        Debug.LogWarning("Received event while awaitingPlayerAction to complete, SerializableEvent " + serializableEvent.type + " from client " + sender.ID + " IsMasterClient:" + sender.isMasterClient);
                        return null;
                    }
                    awaitingPlayerAction = true;
                }
            }

            return serializableEvent;
        }

        /// <summary>
        /// Charges `amount` action points for the listed action types of player pieces and records
        /// the event as mostRecentPlayerAction. With amount 0 nothing is charged, but the event is
        /// still recorded, so EndAction follows later. Returns false only when the deduction fails;
        /// the event has already been broadcast by then.
        /// </summary>
        private bool PayActionPointCost(SerializableEvents.SerializableEvent serializableEvent, int amount)
        {
            Piece user;
            // A missing piece leaves user null, so the method returns true without charging
            // anything.
            gameContext.pieceAndTurnController.TryGetPiece(serializableEvent.pieceId, out user, search: PieceAndTurnController.SearchPiece.All);
            if (user != null && user.IsPlayer())
            {
                switch (serializableEvent.type)
                {
                    case SerializableEvents.SerializableEvent.Type.Move:
                    case (SerializableEvents.SerializableEvent.Type)1:
                    case (SerializableEvents.SerializableEvent.Type)2:
                    case SerializableEvents.SerializableEvent.Type.NPCStartInteraction:
                    case SerializableEvents.SerializableEvent.Type.Pickup:
                        if (amount > 0 && !user.TryUseActionPoints(amount, gameContext.pieceAndTurnController))
                        {
                            Debug.LogWarning("Piece " + user.networkID + " doesn't have enough action points left to perform action " + serializableEvent);
                            return false;
                        }

                        // An earlier action still recorded is overwritten below, so only the
                        // latest action leads to an EndAction.
                        if (mostRecentPlayerAction != null)
                        {
                            Debug.LogWarning("mostRecentPlayerAction isn't null but rather " + mostRecentPlayerAction + "\nThis might happen when using abilities in quick succession and will result in a unsent EndAction. Is this a problem?");
                        }

                        mostRecentPlayerAction = serializableEvent;
                        break;
                    default:
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Master-only broadcast of a response. It may first divert abilities into a dice roll,
        /// waive the cost of unconfirmed moves, charge action points after sending, tick down
        /// Downed timers on StartTurn and issue minion commands for MagicMissile.
        /// </summary>
        public void SendResponseEvent(SerializableEvents.SerializableEvent serializableEvent)
        {
            // During replay, responses come from the recording, so nothing is sent.
            if (recorder.IsReplaying)
            {
                return;
            }

            if (!networkController.IsMasterClient)
            {
                throw new System.InvalidOperationException("Only MasterClient is allowed to call this method");
            }
            // Abilities that need a roll are replaced by a dice spawn, or by a forced crit, and
            // return before broadcasting. The original ability comes back through OnDiceResolved
            // with DiceResult set and then passes the dice check.
            bool payActionPoints = true;

            // These events does not happen in the boardgameaction - we want to trigger them here
            if (serializableEvent.type == SerializableEvents.SerializableEvent.Type.Ability && TryTriggerDiceRoll(serializableEvent)) { return; }
            // Owned-piece moves that are not confirmed, or that arrive while a confirmation is
            // pending, are still broadcast but are charged 0 action points.
            if (serializableEvent.type == SerializableEvents.SerializableEvent.Type.Move) { if (TryTriggerMoveWithoutInteractionSafeguard(serializableEvent)) { payActionPoints = false; } }

            var stream = new System.IO.MemoryStream();
            serializableEvent.Serialize(new BinaryWriter(stream));
            var bytes = stream.ToArray();

            // The listed types go only to other clients, so the master never enqueues its own
            // copy. Every other type goes to all clients, including the sender, which is how the
            // master's own queue is filled.
            switch (serializableEvent.type)
            {
                case (SerializableEvents.SerializableEvent.Type)6:
                case (SerializableEvents.SerializableEvent.Type)7:
                case (SerializableEvents.SerializableEvent.Type)8:
                case SerializableEvents.SerializableEvent.Type.SyncTileLayers:
                    responseBus.SendToOthers(bytes);
                    break;
                default:
                    responseBus.SendToAll(bytes);
                    break;
            }

            // Example: a confirmed Move that costs action points charges 1. An unconfirmed Move
            // charges 0 but is still recorded as mostRecentPlayerAction.
            var executionCost = payActionPoints && serializableEvent.CostActionPoint() ? 1 : 0;
            PayActionPointCost(serializableEvent, executionCost);
            // The Downed timer ticks on the master when the piece's turn starts; the piece is
            // looked up among all pieces.
            if (serializableEvent.type == SerializableEvents.SerializableEvent.Type.StartTurn)
            {
                Piece piece = gameContext.pieceAndTurnController.GetPiece(serializableEvent.pieceId, PieceAndTurnController.SearchPiece.All);
                if (piece.HasEffectState(DataKeys.EffectStateType.Downed))
                    piece.effectSink.DecreaseDownedTimer();
            }

            // A MagicMissile commands the caster's minion, if it has one. The commands come back
            // as new requests, so they go through validation again before anything moves.
            if(serializableEvent.type == SerializableEvents.SerializableEvent.Type.Ability)
            {
                SerializableEvents.SerializableEventUseAbility usedAbility = (SerializableEvents.SerializableEventUseAbility)serializableEvent;
                if (usedAbility.abilityKey == DataKeys.AbilityKey.MagicMissile)
                {
                    Piece minion = gameContext.pieceAndTurnController.GetMinionForPiece(usedAbility.pieceId);
                    if(minion != null)
                    {
                        List<SerializableEvents.SerializableEvent> actionsGenerated = DoMagicMissileCommand(usedAbility, minion);
                        if(actionsGenerated != null)
                        {
                            foreach(SerializableEvents.SerializableEvent generatedEvent in actionsGenerated)
                            {
                                SendEventRequest(generatedEvent);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Try to command a minion to move towards the targeted tile, attacking the piece standing there if any
        /// </summary>
        private List<SerializableEvents.SerializableEvent> DoMagicMissileCommand(SerializableEvents.SerializableEventUseAbility useAbility, Piece piece)
        {
            // Returns move events, possibly followed by a melee ability, for the minion toward the
            // missile's target tile, or null when nothing should happen. Every non-null result
            // raises the minion's out-of-turn action-point counter by one.
            if (piece.CannotDoActionsThisTurn())
            {
                return null;
            }

            // Overuse is only logged, never refused. Example: with 2 action points per turn and 2
            // already used, it logs "used 3, has 2" and carries on.
            var AP = piece.pieceAI.memory.ActionPointsConsumedOutOfTurn;
            if(AP >= piece.ActionPointsPerTurn)
            {
                Debug.Log($"Minion commanded to overuse action points: used {AP + 1}, has {piece.ActionPointsPerTurn}");
            }

            // The move map is refreshed first, so the path search sees the minion's current
            // surroundings.
            gameContext.boardModel.levelHeatMaps.UpdateMoveMapForPiece(piece);

            // The generator is seeded from the ability event, so the same event always produces
            // the same board query.
            IRnd rnd = global::Utils.Rnd.Factory.Invoke(useAbility.RandomSeed);
            var boardQuery = gameContext.boardModel.CreateBoardQuery(piece.networkID, gameContext.pieceAndTurnController, gameContext.boardModel, rnd);

            Piece pieceAtTarget = gameContext.pieceAndTurnController.FindPieceWithPosition(useAbility.targetTile, PieceAndTurnController.SearchPiece.All);
            // An occupant the minion should not auto-attack cancels the whole command.
            if (pieceAtTarget != null && !MinionHelper.MinionShouldAutoAttackPiece(pieceAtTarget))
            {
                return null;
            }
            //don't force the enemies to collide with breakable objects
            if (pieceAtTarget != null && pieceAtTarget.IsInteractable() && pieceAtTarget.GetInteractable().pieceCanStandOnTopOfMe)
            {
                // An interactable that pieces can stand on is treated as an empty target, so the
                // minion moves onto it instead of stopping next to it to attack.
                pieceAtTarget = null;
            }
            // With a real target, the path only needs to reach a tile next to it, from which the
            // melee attack is made.
            var onlyAdjacentToTarget = pieceAtTarget != null;
            var events = new List<SerializableEvents.SerializableEvent>();
            // MoveTowardsTile appends the move events to `events` and reports where the minion
            // actually ends up in actualLocation.
            var moveResult = global::Boardgame.BoardEntities.AI.Behaviour.MoveTowardsTile(events, boardQuery, piece.gridPos, piece.gridPos.GetMoveTo(useAbility.targetTile), piece.GetMoveRange(), out Data.TileRect actualLocation, gameContext.boardModel, onlyAdjacentToTarget);

            switch (moveResult)
            {
                // No direct path: a route through a portal replaces the events; without a portal
                // the command is dropped and the counter is left unchanged.
                case global::Boardgame.BoardEntities.AI.Behaviour.MoveResult.Invalid:
                    Debug.Log($"Magic Missile commanded minion to move from {piece.gridPos.min} towards {useAbility.targetTile}, but move result was Invalid");
                    var portalMoveEvents = TryFindPortalForMinionMove(boardQuery, gameContext.pieceAndTurnController, gameContext.boardModel, useAbility.targetTile, onlyAdjacentToTarget);
                    if (portalMoveEvents != null)
                    {
                        events = portalMoveEvents;
                    }
                    else
                    {
                        return null;
                    }
                    break;
                // A partial move keeps its events unless a portal route is found. No attack is
                // added in this case, even when a target exists.
                case global::Boardgame.BoardEntities.AI.Behaviour.MoveResult.Partial:
                    Debug.Log($"Magic Missile commanded minion to move from {piece.gridPos.min} towards {useAbility.targetTile}, but they didn't reach the target and got to {actualLocation.min}");
                    var portalMoveEventsBecauseSomethingBlockedSomeTiles = TryFindPortalForMinionMove(boardQuery, gameContext.pieceAndTurnController, gameContext.boardModel, useAbility.targetTile, onlyAdjacentToTarget);
                    if (portalMoveEventsBecauseSomethingBlockedSomeTiles != null)
                    {
                        events = portalMoveEventsBecauseSomethingBlockedSomeTiles;
                    }
                    break;
                case global::Boardgame.BoardEntities.AI.Behaviour.MoveResult.Success:
                    // Only a full move to a target adds an attack, made from actualLocation with
                    // the first usable melee ability. A minion without such an ability does
                    // nothing.
                    if (pieceAtTarget != null)
                    {
                        var abilityKey = global::Boardgame.BoardEntities.AI.Behaviour.TryGetUsableAbilityWithAttribute(piece, BoardEntities.Abilities.Ability.AbilityAttribute.MeleeAttack);
                        if (abilityKey == DataKeys.AbilityKey.Invalid)
                        {
                            Debug.LogWarning("Magic Missile commanded minion to attack, but had no MeleeAttack ability, and so doing nothing");
                            return null;
                        }
                        Debug.Log($"Magic Missile commanded minion to move from {piece.gridPos.min} and attack {useAbility.targetTile}");

                        events.Add(SerializableEvents.SerializableEvent.CreateUseAbility(piece.networkID, abilityKey, useAbility.targetTile, actualLocation.min));
                    }
                    break;
                default:
                    break;
            }

            piece.pieceAI.memory.SetActionPointsConsumedOutOfTurn(AP + 1);
            return events;
        }

        /// <summary>
        /// Builds a path map toward the target, asks the patrol logic for a portal, and moves
        /// toward that portal. Returns null when there is no portal or the move is Invalid; a
        /// partial move toward the portal still counts.
        /// </summary>
        private List<SerializableEvents.SerializableEvent> TryFindPortalForMinionMove(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Data.IntPoint2D targetTile, bool onlyAdjacentToTarget)
        {
            var pathMap = boardModel.levelHeatMaps.UpdatePathMap(boardQuery.piece, targetTile.x, targetTile.y, onlyAdjacentToTarget);
            var portal = PatrolBehaviour.FindPortalToGoThrough(boardQuery, pieceAndTurnController, pathMap, null);
            if (portal == Data.TileRect.Invalid)
            {
                return null;
            }

            var events = new List<SerializableEvents.SerializableEvent>();
            var result = global::Boardgame.BoardEntities.AI.Behaviour.MoveTowardsTile(events, boardQuery, boardQuery.piece.gridPos, portal, boardQuery.piece.GetMoveRange(), out var actualLocation, gameContext.boardModel);

            Debug.Log($"Magic Missile found portal to go through from {boardQuery.piece.gridPos.min} target {targetTile} using portal at {portal} and move result is {result}");

            if (result != global::Boardgame.BoardEntities.AI.Behaviour.MoveResult.Invalid)
            {
                return events;
            }
            return null;
        }

        internal GameStates GetCurrentGameState()
        {
            return gameContext.gameStateMachine.GetCurrentGameState();
        }

        /// <summary>
        /// Makes sure last move is confirmed before starting a new one
        /// </summary>
        private bool TryTriggerMoveWithoutInteractionSafeguard(SerializableEvents.SerializableEvent serializableEvent)
        {
            // Returns true when the move's cost should be waived. Pieces with no owning player and
            // events that are not moves return false and are charged normally.
            PlayerId ownerId;
            var hasPlayer = gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(serializableEvent.pieceId, out ownerId);
            if (!hasPlayer) { return false; }
            if (serializableEvent.type != SerializableEvents.SerializableEvent.Type.Move) { return false; }
            var moveEvent = (SerializableEvents.SerializableEventMove)serializableEvent;
            // Example: isComfirmed false gives true, so no charge. Confirmed while the move
            // controller is still waiting also gives true. Only a confirmed move with nothing
            // pending returns false.
            if (!gameContext.cancelMoveController.WaitingForConfirmation && moveEvent.isComfirmed) { return false; }
            return true;
        }

        /// <summary>
        /// Returns true when it has taken over the ability: either sent a dice spawn or sent a
        /// forced crit. The event is then not broadcast as-is. Abilities of pieces with no owner,
        /// abilities already rolled, abilities needing no dice, and those the roll controller
        /// exempts all return false.
        /// </summary>
        private bool TryTriggerDiceRoll(SerializableEvents.SerializableEvent serializableEvent)
        {
            PlayerId ownerId;
            var hasPlayer = gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(serializableEvent.pieceId, out ownerId);
            if (!hasPlayer) { return false; }
            if (serializableEvent.type != SerializableEvents.SerializableEvent.Type.Ability) { return false; }
            var abilityEvent = (SerializableEvents.SerializableEventUseAbility)serializableEvent;

            // Ability has already been dice rolled
            if (abilityEvent.DiceResult != Dice.Outcome.None) { return false; }
            if (!BoardEntities.Abilities.AbilityFactory.AbilityRequireDiceThrow(abilityEvent.abilityKey)) { return false; }
            if (!DiceRollController.ShouldRollDice(abilityEvent, gameContext)) { return false; }

            // A piece with the Luck effect skips the roll: DiceResult is set to Crit and the event
            // is sent again. The second pass returns false at the DiceResult check and is
            // broadcast.
            var gambler_has_effect = gameContext.pieceAndTurnController.GetPiece(serializableEvent.pieceId, PieceAndTurnController.SearchPiece.All).HasEffectState(DataKeys.EffectStateType.Luck);
            if (gambler_has_effect)
            {
                abilityEvent.DiceResult = Dice.Outcome.Crit;
                SendResponseEvent(abilityEvent);
                return true;
            }

            // A config flag, off by default, asks for the spawned dice to roll themselves.
            bool rollDice = AlmeTo.Config.Bool("Playtesting-EnableAutoRollAllDice", false);
            SendResponseEvent(SerializableEvents.SerializableEvent.CreateSpawnDice(ownerId, abilityEvent, rollDice));
            return true;
        }


        /// <summary>
        /// Hands dice creation for an ability to the dice controller on this client.
        /// </summary>
        public void SpawnDice(PlayerId playerId, SerializableEvents.SerializableEventUseAbility ability, bool autoRoll = false)
        {
            diceRollingController.CreateDiceForAbility(playerId, ability, autoRoll, gameContext);
        }

        public void DebugResolveDice(Dice.Outcome outcome, bool useFakeThrow)
        {
        }

        /// <summary>
        /// Master-only. It stores the outcome in the ability and resends it; because DiceResult is
        /// no longer None, the dice step lets it through. On a Miss, the target tile is first
        /// replaced by a failed tile chosen with a generator seeded from the event's RandomSeed.
        /// </summary>
        public void OnDiceResolved(Dice.Outcome result, SerializableEvents.SerializableEventUseAbility dicedAbility)
        {
            if (!networkController.IsMasterClient)
            {
                return;
            }

            dicedAbility.DiceResult = result;
            if (result == Dice.Outcome.Miss)
            {
                IRnd rnd = global::Utils.Rnd.Factory.Invoke(dicedAbility.RandomSeed);
                var failedTargetTile = CriticalFailController.GetFailedTile(dicedAbility.pieceId, dicedAbility.targetTile, dicedAbility.coordToInteractFrom,
                    dicedAbility.abilityKey, rnd.Value, gameContext.pieceAndTurnController, gameContext.boardModel);
                RG.Log("CritFail", $"Crit fail! Target tile was {dicedAbility.targetTile}, but has now changed to {failedTargetTile}");
                dicedAbility.targetTile = failedTargetTile;
            }
            RG.Log(LOG_TAG, $"Recieved dice result: {result}, re-sending ability {dicedAbility}");
            SendResponseEvent(dicedAbility);
        }

        /// <summary>
        /// Every client's entry point for broadcasts. It drops responses not sent by the master,
        /// resets the queue on this client's own join, and otherwise queues the event and records
        /// it. Exceptions thrown while queuing are reported and logged instead of being propagated.
        /// </summary>
        private void HandleEventRespons(byte[] serializableEventData, NetworkPlayer sender)
        {
            SerializableEvents.SerializableEvent serializableEvent = SerializableEvents.SerializableEvent.Deserialize(new BinaryReader(new MemoryStream(serializableEventData)));
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                HandleEventRequestEvent?.Invoke(serializableEvent);
            }

            if (!sender.isMasterClient)
            {
                Debug.LogError("Event respons received from regular Client: " + serializableEvent);
                return;
            }

            stringBuilder.Clear();
            stringBuilder.Append(LOG_TAG).Append(" <- Received SerializableEvent: ").Append(serializableEvent);
            RG.Log(stringBuilder.ToString());

            try
            {
                if (serializableEvent.type == SerializableEvents.SerializableEvent.Type.NewPlayerJoin)
                {
                    var newPlayerJoin = (SerializableEvents.SerializableEventNewPlayerJoin)serializableEvent;
                    // Joining client: the flags are cleared and the queue is replaced by just this
                    // event, so earlier queued events are discarded. This event is not recorded. A
                    // join for another player falls through to the normal enqueue below.
                    if (newPlayerJoin.joiningPlayerNetworkID == networkController.PlayerID)
                    {
                        this.clientAwaitingRecovery = false;
                        this.skipEventsUntilNewPlayerJoin = false;
                        this.serializableEvents.Clear();
                        this.serializableEvents.Enqueue(newPlayerJoin);
                        return;
                    }
                }
                else if (skipEventsUntilNewPlayerJoin && serializableEvent.type != SerializableEvents.SerializableEvent.Type.OnLocalPlayerDisconnect) //Allow this one so that we can disconnect the client in-game
                {
                    UnityEngine.Debug.LogWarning("Event skipped: " + serializableEvent + ". Does not have full GameState");
                    return;
                }

                LogEventQueue(serializableEvent);

                this.serializableEvents.Enqueue(serializableEvent);

                // Only events that reach the queue are recorded, in queue order.
                if(recorder.IsRecording)
                {
                    recorder.RecordEvent(serializableEvent);
                }
            }
            catch (System.Exception ex)
            {
                MotherTracker.TrackErrorOccurred(ex.Message, ex.StackTrace, "HandleEventResponse", serializableEvent.ToString());
                RG.Log(LOG_TAG, ex.ToString());
            }
        }

        private void LogEventQueue(SerializableEvents.SerializableEvent eventToAdd = null)
        {
        }

        public string DebugRunningBoardgameAction()
        {
            if (boardgameAction != null)
            {
                return boardgameAction.DebugSequence("");
            }
            return "no boardgameAction";
        }

        /// <summary>
        /// Only the dice controller's state is written as part of this object's game state.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Serialize(diceRollingController);
        }

        /// <summary>
        /// Must mirror SerializeTo: reads the dice controller's state back from the same position
        /// in the stream.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader)
        {
            diceRollingController.DeserializeFrom(reader);
        }

        /// <summary>
        /// Client-only start of a state sync from the master. It lets Tick run again, but sets
        /// awaitingPlayerAction until RecoveryRecreateEventQueue clears it, then restores pieces
        /// and turn state from the given bytes.
        /// </summary>
        public void StartRecovery(int newPlayerId, byte[] gameState)
        {
            RG.Log("SerEv", "------------- START RECOVERY -----------");
            if (networkController.IsMasterClient)
            {
                throw new Exception("Mustn't be master client!");
            }
            const string tag = LOG_TAG;
            RG.Log(tag, "Entering recovery; preparing for sync from MasterClient by clearing state. Processing of events paused until game state synced and RecoveryState.End received.");
            this.clientAwaitingRecovery = false;

            this.awaitingPlayerAction = true;

            gameContext.pieceAndTurnController.RecoverGameState(gameState);
        }

        /// <summary>
        /// Replaces the queue with the supplied events in their order and drops the running action
        /// and the recorded player action. BoardgameActionFinished is not raised for the dropped
        /// action.
        /// </summary>
        public void RecoveryRecreateEventQueue(SerializableEvents.SerializableEvent[] events)
        {
            this.serializableEvents.Clear();
            this.boardgameAction = null;
            this.mostRecentPlayerAction = null;
            
            for (int i = 0; i < events.Length; ++i)
            {
                this.serializableEvents.Enqueue(events[i]);
            }
            this.awaitingPlayerAction = false;
        }

        /// <summary>
        /// Enqueues directly, bypassing validation, the response bus and recording.
        /// </summary>
        public void QueueARecordedEvent(SerializableEvents.SerializableEvent serializableEvent)
        {
            serializableEvents.Enqueue(serializableEvent);
        }

        /// <summary>
        /// If there are no pending events, then this method is used to determine what event is the most
        /// appropriate to enqueue based on the game's current state. This method is also responsible for
        /// ending the current turn once the current player has ran out of action points.
        /// </summary>
        private void PopulateSerializableEvents()
        {
            // Master-only, and only when the queue is empty, so new requests are generated only
            // after everything received has been handled.
            if (!networkController.IsMasterClient || serializableEvents.Count > 0)
            {
                return;
            }

            if (gameContext.pieceAndTurnController.CurrentPieceId == -1)
            {
                // Level hasn't started yet!
                return;
            }

            //Remove piece that are dead from AI
            serializableDeadPieces.Clear();
            // Pairs with serializableDeadPieces: the Piece objects feed the panic calculation and
            // the IDs feed the PieceDied event.
            deadPieces.Clear();
            int currentPieceId = gameContext.pieceAndTurnController.CurrentPieceId;
            Piece currentPiece = gameContext.pieceAndTurnController.GetPiece(currentPieceId, PieceAndTurnController.SearchPiece.All);
            bool currentPieceIsDead = false;
            // Every piece first gets its pending stat, cooldown, inventory and AI-memory syncs
            // sent as requests. Only pieces of a type that can die are then checked for death.
            foreach (Piece piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
            {
                SyncStats(piece);
                SyncSpellCooldowns(piece);
                SyncInventory(piece);

                SyncEnemyMemory(piece);

                if (piece.HasAnyOf(StatusEffectsConfig.pieceTypesThatCanDie))
                {
                    if (piece.IsDead())
                    {
                        serializableDeadPieces.Add(piece.networkID);
                        deadPieces.Add(piece);
                        if (piece.networkID == currentPieceId)
                        {
                            currentPieceIsDead = true;
                        }
                    }
                }
            }

            // Any death ends this pass after one PieceDied for all of them, a panic check and, if
            // the current piece died, an EndTurn. Example: the current enemy and a hero both dead
            // gives PieceDied with both IDs, then EndTurn for the enemy.
            if (serializableDeadPieces.Count > 0)
            {
                SendEventRequest(SerializableEvents.SerializableEvent.CreatePieceDied(serializableDeadPieces, true, true));
                InjectPanicedPiecesRun(currentPiece, deadPieces);

                if (currentPieceIsDead)
                {
                    SendEventRequest(SerializableEvents.SerializableEvent.CreateEndTurn(currentPieceId));
                }
                return;
            }
            else
            {
                // The flag stays set while a roll is pending, so an ability waiting for its dice
                // keeps blocking other blocking actions.
                if (!IsAwaitingDiceRoll)
                {
                    awaitingPlayerAction = false;
                }
                SyncPlayerCardPowder();

                // Finish enemy turn
                var currentPieceIsPlayer = currentPiece.IsPlayer();
                var cannotDoActionsThisTurn = currentPiece.CannotDoActionsThisTurn();
                // Closes the last charged player action: the listed types always get EndAction,
                // and an NPC interaction gets one only if it cost action points. The record is
                // then cleared.
                if (currentPieceIsPlayer && mostRecentPlayerAction != null)
                {
                    switch (mostRecentPlayerAction.type)
                    {
                        case SerializableEvents.SerializableEvent.Type.Move:
                        case (SerializableEvents.SerializableEvent.Type)1:
                        case (SerializableEvents.SerializableEvent.Type)2:
                        case SerializableEvents.SerializableEvent.Type.Pickup:
                            SendEventRequest(SerializableEvents.SerializableEvent.CreateEndAction(currentPiece.networkID));
                            break;
                        case SerializableEvents.SerializableEvent.Type.NPCStartInteraction:
                            if (mostRecentPlayerAction.CostActionPoint())
                            {
                                SendEventRequest(SerializableEvents.SerializableEvent.CreateEndAction(currentPiece.networkID));
                            }
                            break;
                    }

                    this.mostRecentPlayerAction = null;
                }

                // With no action points, or unable to act, and no NPC interaction in the turn
                // queue, the turn ends. An incapacitated player gets PlayerMissTurn first.
                // Example: a hero at 0 points gets EndTurn only.
                if ((currentPiece.GetActionPoints() <= 0 || cannotDoActionsThisTurn) && !gameContext.pieceAndTurnController.TurnQueueInteractingWithNPCs)
                {
                    if (currentPieceIsPlayer && cannotDoActionsThisTurn)
                    {
                        SendEventRequest(SerializableEvents.SerializableEvent.CreatePlayerMissTurn(currentPiece.networkID));
                    }

                    RG.Log(LOG_TAG, "currentPiece out of action points so pushing EndTurn");
                    SendEventRequest(SerializableEvents.SerializableEvent.CreateEndTurn(currentPiece.networkID));
                    return;
                }
                if (serializableEvents.Count > 0)
                {
                    // Allow for events to be triggered from the GUI
                    return;
                }
            }

            // Player pieces wait for input from the GUI; only non-player pieces go on to the AI.
            if (currentPiece.IsPlayer())
            {
                // Only populate events for non-player pieces
                return;
            }

            // The GUI will never trigger EndPlayerTurn, so we're good
            awaitingPlayerAction = false;

            LogEventQueue();

            PopulateEnemyAIEvents(currentPiece);
        }

        /// <summary>
        /// The sync flag is cleared before the request is sent. The number of cards is the floor of
        /// the unsynced energy divided by the energy needed per card, e.g. 250 energy at 100 per
        /// card gives 2 cards.
        /// </summary>
        private void SyncPlayerCardPowder()
        {
            if (gameContext.pieceAndTurnController.CardPowder.NeedsSync)
            {
                gameContext.pieceAndTurnController.CardPowder.ClearNeedSync();

                var totalUnsendEnergy = gameContext.pieceAndTurnController.CardPowder.GetTotalUnsyncedValue();
                var nrCardsGain = Mathf.FloorToInt(totalUnsendEnergy / AIDirectorConfig.CardEnergy_EnergyRequiredToGetNewCard);
                SendEventRequest(SerializableEvents.SerializableEvent.CreateConvertCardPowder(totalUnsendEnergy, nrCardsGain));
            }
        }

        private void SyncInventory(Piece piece)
        {
            if (piece.inventory.needSync)
            {
                // The flag is cleared before the request is sent, so one inventory change produces
                // exactly one sync.
                piece.inventory.ClearNeedSync();
                SendEventRequest(SerializableEvents.SerializableEvent.CreateSyncInventory(piece.networkID, piece.inventory));
            }
        }

        private void SyncSpellCooldowns(Piece piece)
        {
            if (piece.effectSink.HasCooldownsToSync())
            {
                var cooldownsToSync = piece.effectSink.CooldownsToSync();

                // Sends one SyncCooldown request per key/value pair, for the first `length`
                // entries of the parallel arrays.
                for (int i = 0; i < cooldownsToSync.length; ++i)
                {
                    SendEventRequest(SerializableEvents.SerializableEvent.CreateSyncCooldown(piece.networkID, cooldownsToSync.keys[i], cooldownsToSync.values[i]));
                }
            }
        }

        private void SyncStats(Piece piece)
        {
            // Null means no stat needs syncing. Otherwise one SyncPiece request is sent per stat,
            // carrying its base value and current modifier.
            Stat[] stats = piece.GetStatsInNeedOfSync();

            if (stats != null)
            {
                for (int i = 0, count = stats.Length; i < count; i++)
                {
                    SendEventRequest(SerializableEvents.SerializableEvent.CreateSyncPiece(piece.networkID, stats[i].Type, stats[i].BaseValue, stats[i].CurrentModifier));
                }
            }
        }

        /// <summary>
        /// Turns the current non-player piece's plan into requests. A piece with no AI, or an empty
        /// plan, only gets EndTurn. Planned events are sent in order, with the plan's own EndTurn
        /// held back. The method then either spends one action point to plan again on a later pass,
        /// or ends the turn.
        /// </summary>
        private void PopulateEnemyAIEvents(Piece currentPiece)
        {
            if (disableEnemyAI)
            {
                return;
            }

            if (currentPiece.pieceAI == null)
            {
                var gameObject = currentPiece.GameObject;
                if (gameObject == null)
                {
                    Debug.LogError("Piece " + currentPiece.networkID + " is missing a PieceAI. All we can do is end turn!!!");

                }
                else
                {
                    Debug.LogError("Piece " + currentPiece.networkID + "(" + gameObject.name + ") doesn't have a PieceAI. All we can do is end turn!!!");
                }
                SendEventRequest(SerializableEvents.SerializableEvent.CreateEndTurn(currentPiece.networkID));
                return;
            }
            // The plan is built from this client's current board state, pieces and level.
            var requestedEvents = currentPiece.pieceAI.CreatePlan(currentPiece, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.levelManager);
            int actionsLeft = currentPiece.GetActionPoints();

            stringBuilder.Clear();
            stringBuilder.Append(LOG_TAG).Append("ACTION POINTS for ").Append(currentPiece.GameObject.name).Append(" is ").Append(actionsLeft);
            RG.Log(stringBuilder.ToString());

            if (requestedEvents == null || requestedEvents.Length == 0)
            {
                RG.Log(LOG_TAG, "PlanNextSerializableEvent returned an empty set of actions so pushing EndTurn");
                SendEventRequest(SerializableEvents.SerializableEvent.CreateEndTurn(currentPiece.networkID));
                return;
            }

            stringBuilder.Clear();
            stringBuilder.Append("## Planned actions for piece ").Append(currentPiece.networkID).Append(":\n");
            for (int i = 0, count = requestedEvents.Length; i < count; i++)
            {
                stringBuilder.AppendLine(requestedEvents[i].ToString());
            }

            var requestedEndTurn = false;
            for (int i = 0, count = requestedEvents.Length; i < count; i++)
            {
                if (requestedEvents[i].type == SerializableEvents.SerializableEvent.Type.EndTurn)
                {
                    // Don't execute EndTurn event until server confirms that the actions can be performed
                    // as the state might change due to server side logic (e.g. trap components being activated)
                    requestedEndTurn = true;
                }
                else
                {
                    SendEventRequest(requestedEvents[i]);
                }
            }

            // Game is evaluated server side and EndTurn will be sent from there if appropriate.
            // Client will only send EndTurn if it's sure EndTurn is called which is if piece has an extra actionpoint
            // to spend
            if (!requestedEndTurn && currentPiece.GetActionPoints() > 1)
            {
                // Give piece an new ACTION POINT to perform another set of actions
                currentPiece.effectSink.TrySubtractActionPoints(1);
                SendEventRequest(SerializableEvents.SerializableEvent.CreateSyncPiece(currentPiece.networkID, BoardEntities.Stats.Type.ActionPoints, currentPiece.GetActionPoints(), 1f));
                SendEventRequest(SerializableEvents.SerializableEvent.CreateOnActionBegin(currentPiece.networkID));

                stringBuilder.Append("SUBTRACT ONE ACTION POINT AND GO AGAIN!");
            }
            else
            {
                SendEventRequest(SerializableEvents.SerializableEvent.CreateEndTurn(currentPiece.networkID));

                stringBuilder.Append("END TURN FOR PIECE!");
            }


            RG.Log(LOG_TAG, stringBuilder.ToString());
        }

        /// <summary>
        /// Player pieces are skipped. A memory flagged for sync is sent, and only then is its flag
        /// cleared.
        /// </summary>
        private void SyncEnemyMemory(Piece piece)
        {
            if (piece.IsPlayer()) { return; }
            if (piece.pieceAI != null && piece.pieceAI.memory.NeedsSync)
            {
                SendEventRequest(SerializableEvents.SerializableEvent.CreateSyncPieceMemory(piece.networkID, piece.pieceAI.memory));
                piece.pieceAI.memory.ClearNeedsSync();
            }
        }

        /// <summary>
        /// Gathers, across all pieces killed in this pass, the pieces that should panic into one
        /// container, and sends at most one StartPanicOnPieces request, tied to the current piece.
        /// </summary>
        private void InjectPanicedPiecesRun(Piece currentPiece, List<Piece> deadPieces)
        {
            if (!networkController.IsMasterClient)
            {
                return;
            }

            var panicPieces = new SerializableEvents.SerializableEventStartPanicOnPieces.PanicingPiecesContainer();
            for (int i = 0; i < deadPieces.Count; ++i)
            {
                PanicHelper.GetPiecesWithPanicFromKill(deadPieces[i], ref panicPieces, gameContext.pieceAndTurnController, gameContext.boardModel);
            }

            if (!panicPieces.Empty)
            {
                SendEventRequest(new SerializableEvents.SerializableEventStartPanicOnPieces(currentPiece, panicPieces));
            }
        }

        /// <summary>
        /// While true, Tick returns at once: no running action is ticked and nothing is dequeued or
        /// generated.
        /// </summary>
        private bool pauseExecution;

        public bool PauseExecution
        {
            get { return pauseExecution; }
            set { pauseExecution = value; }
        }

        /// <summary>
        /// MasterClient handles request events and puts new serializable events on it's work queue.
        /// Non-masterclients are only allowed to act on serializable events pushed by the master client.
        /// </summary>
        public void Tick()
        {
            // Crash-report metadata is refreshed on every tick, even when paused.
            DemeoCrashReporter.SetMetaData("IsMasterClient", networkController.IsMasterClient ? "true" : "false");
            DemeoCrashReporter.SetMetaData("NumPlayers", PlayerHub.GetNumberOfPlayers().ToString() ?? "");
            DemeoCrashReporter.SetMetaData("NumHeroes", PlayerHub.GetNumHeroes().ToString() ?? "");

            // queueIsProcessing is not reset on this early return, so it keeps its last value
            // while paused or awaiting recovery.
            if (this.clientAwaitingRecovery || this.pauseExecution)
            {
                return;
            }
            this.queueIsProcessing = false;

            var boardgameActionStillRunning = false;

            // At most one action runs at a time. While it is unfinished, the tick ends here and no
            // new event is dequeued.
            if (boardgameAction != null)
            {
                boardgameAction.Tick();

                if (!boardgameAction.IsDone())
                {
                    queueIsProcessing = true;
                    return;
                }
                else
                {
                    boardgameAction = null;
                    // Despite its name, this flag means an action finished during this tick. It is
                    // used below to refresh the NPC buttons once the queue is empty.
                    boardgameActionStillRunning = true;
                    if(networkController.IsMasterClient)
                    {
                        //At the end of all actions and behaviours do a sync of the game state
                        if (mostRecentEvent?.type == SerializableEvents.SerializableEvent.Type.EndRound)
                        {
                            SendResponseEvent(SerializableEvents.SerializableEvent.CreateSyncTileLayers());
                        }
                    }
                }
            }

            if (!recorder.IsReplaying)
            {
                // Generation runs before dequeuing, so when the queue was empty the master adds
                // its follow-up requests in the same tick.
                PopulateSerializableEvents();
            }

            if (serializableEvents.Count > 0)
            {
                queueIsProcessing = true;
                // Exactly one event is taken per tick, and it stays in mostRecentEvent for the
                // EndRound check once its action completes.
                mostRecentEvent = serializableEvents.Dequeue();
                RG.Log("SerEv", mostRecentEvent.ToString());

                if (gameContext.gameStateMachine.RoomSession != null)
                {
                    gameContext.gameStateMachine.RoomSession.DemeoAchievements.OnEventHandled(mostRecentEvent);
                }

                try
                {
                    if (mostRecentEvent.type == SerializableEvents.SerializableEvent.Type.DebugResolveDice)
                    {
                        var resolveDiceEvent = (SerializableEvents.SerializableEventResolveDice)mostRecentEvent;
                        // Resolved directly by the dice controller without creating a
                        // BoardgameAction.
                        diceRollingController.DebugResolveDice(resolveDiceEvent.outcome, resolveDiceEvent.useFakeThrow);
                    }
                    else
                    {
                        if (mostRecentEvent.type == SerializableEvents.SerializableEvent.Type.EndAction)
                        {
                            // A state-consistency check point is taken at each EndAction, before
                            // the EndAction itself is run.
                            stateConsistencyChecker?.OnActionEnded(gameContext.pieceAndTurnController);
                        }

                        // Not actually needed to test if dead - or this will break bomb behaviour
                        if (!gameContext.pieceAndTurnController.GetPieceIsDead(mostRecentEvent.pieceId) || recorder.IsReplaying)
                        {
                            // Reached only when the event's piece is alive or a replay is running.
                            // Events for dead pieces are otherwise dropped without creating an
                            // action.
                            RG.Log(LOG_TAG, "Create boardgameaction from event -> " + mostRecentEvent);
                            // The factory may return null for events that need no action; that
                            // case is handled below.
                            boardgameAction = boardGameActionFactory.CreateBoardGameAction(mostRecentEvent);
                            RG.Log(LOG_TAG, "Start boardgameAction -> " + boardgameAction + " from event " + mostRecentEvent);

                            if (boardgameAction != null)
                            {
                                if (boardgameAction.IsDone())
                                {
                                    BoardgameActionFinished?.Invoke(boardgameAction);
                                }
                                else
                                {
                                    // The lambda reads the field when it runs, at the end of the
                                    // sequence, while the field still holds this action. It is
                                    // added before Start so it runs last.
                                    boardgameAction.AddSequence(new Boardgame.Sequence.LambdaSequenceNode(() => BoardgameActionFinished?.Invoke(boardgameAction)));
                                    boardgameAction.Start();
                                }
                            }
                            else if (serializableEvents.Count == 0 && !diceRollingController.WaitingForDiceRoll && !gameContext.npcController.InteractionActive)
                            {
                                // No action was created and nothing else is pending, so the NPC
                                // buttons are refreshed and listeners are told the queue is empty.
                                gameContext.npcController.RefreshNPCInteractionButtons();
                                serializableEventQueueEmptied?.Invoke();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The event has already been dequeued and is not retried. The exception is
                    // rethrown with the event text attached.
                    throw new System.AggregateException(string.Format("Exception when processing: {0}. {1}", mostRecentEvent, ex.Message), ex);
                }
            }
            else
            {
                // Recovery after a master switch is sent only once the queue has drained, with
                // MasterClientSwitched first and then Recovery.
                if (masterClientAwaitingRecovery && gameContext.networkController.IsMasterClient)
                {
                    SendResponseEvent(SerializableEvents.SerializableEvent.CreateMasterClientSwitched());
                    SendResponseEvent(SerializableEvents.SerializableEvent.CreateRecovery());
                }
                masterClientAwaitingRecovery = false;

                // Disconnect fallbacks are also deferred until the queue is empty, and the list is
                // replaced so each player is handled once.
                if (gameContext.networkController.IsMasterClient && disconnectedPlayerPieces.Count > 0)
                {
                    // Give master client time to recover state before base disconnected sequence with npc and end turn if needed
                    for (int i = 0; i < disconnectedPlayerPieces.Count; ++i)
                    {
                        gameContext.gameStateMachine.OnOtherPlayerDisconnectedFallback(disconnectedPlayerPieces[i]);
                    }
                    disconnectedPlayerPieces = new List<PlayerId>();
                }

                if (boardgameActionStillRunning && !diceRollingController.WaitingForDiceRoll && !gameContext.npcController.InteractionActive)
                {
                    gameContext.npcController.RefreshNPCInteractionButtons();
                }
            }
        }

        public void SendDebugStateData(string stateHash, int playerId, int round, int pieceId, int turn, int action, byte[] fullState, string log)
        {
            // Sent to the master only. The log text travels as UTF-8 bytes and is decoded again in
            // ReceivedStateData.
            photonView.RPC("ReceivedStateData", RpcTarget.MasterClient, stateHash, playerId, round, pieceId, turn, action, fullState, Encoding.UTF8.GetBytes(log));
        }

        [PunRPC]
        private void ReceivedStateData(string stateHash, int playerId, int round, int pieceId, int turn, int action, byte[] fullState, byte[] log)
        {
            stateConsistencyChecker?.ReceivedStateData(stateHash, playerId, round, pieceId, turn, action, fullState, Encoding.UTF8.GetString(log));
        }

        public void SynchronizeGameStateInBoardGameAction(int networkIdentifier, byte[] data)
        {
            // Sent to all clients. The payload lands in gameStateData under this identifier and
            // waits until GetGameStateData reads it.
            photonView.RPC("RecievedGameStateInBoardGameAction", RpcTarget.All, networkIdentifier, data);
        }

        /// <summary>
        /// During replay it returns the next recorded payload and ignores the identifier. Otherwise
        /// it returns the payload once and removes it, or null if it has not arrived yet, so
        /// callers must keep asking.
        /// </summary>
        public byte[] GetGameStateData(int networkIdentifier)
        {
            if (recorder.IsReplaying)
            {
                return recorder.RetrieveActionDataSync();
            }
            else if (gameStateData.ContainsKey(networkIdentifier))
            {
                var d = gameStateData[networkIdentifier];
                gameStateData.Remove(networkIdentifier);
                return d;
            }
            else
            {
                return null;
            }
        }

        [PunRPC]
        private void RecievedGameStateInBoardGameAction(int networkIdentifier, byte[] data)
        {
            // Every received payload is recorded in arrival order, which is the order replay hands
            // them back.
            if(recorder.IsRecording)
            {
                recorder.RecordAnActionDataSync(data);
            }

            // A newer payload for the same identifier replaces an unread older one, and the
            // replacement is logged as an error.
            if (gameStateData.ContainsKey(networkIdentifier))
            {
                gameStateData.Remove(networkIdentifier);
                RG.LogError("Canceling received state: " + networkIdentifier);
            }
            gameStateData.Add(networkIdentifier, data);
        }

        public string DebugState()
        {
            // Builds a readable dump of the queued events in order, the running action, and the
            // recovery and dice flags.
            var eventDebugString = $"serializableEvents.Count ({serializableEvents.Count})\n";
            int index = 0;
            foreach (var ev in serializableEvents)
            {
                eventDebugString += $"   [{index}] {ev.ToString()}\n";
                index++;
            }

            var boardgameEvent = boardgameAction == null ? "null" : boardgameAction.ToString();

            eventDebugString += "running boardgame action: " + boardgameEvent + "\n";
            eventDebugString += $"Level is loading, client is waiting for recovery to start: {clientAwaitingRecovery}\n";
            eventDebugString += $"Awaiting diceroll: {IsAwaitingDiceRoll}\n";
            return eventDebugString;
        }

        [NotNull]
        public static SerializableEventQueue GetInstance()
        {
            // Returns whatever InternalSetup last stored.
            return Instance;
        }

        /// <summary>
        /// Drops every pending response and request and leaves only the local-disconnect event, so
        /// it runs next. A running action is left running.
        /// </summary>
        public static void DisconnectLocalPlayer(BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext context)
        {
            GetInstance().serializableEvents.Clear();
            GetInstance().requestQueue.Clear();
            GetInstance().serializableEvents.Enqueue(SerializableEvents.SerializableEvent.CreateOnLocalPlayerDisconnect(context));
        }

        /// <summary>
        /// Resets the queues, payloads, disconnect list, current action, event markers and
        /// awaitingPlayerAction. The recovery and pause flags, the handlers and the dice state are
        /// left untouched.
        /// </summary>
        public static void ClearEventQueue()
        {
            GetInstance().disconnectedPlayerPieces = new List<PlayerId>();
            GetInstance().gameStateData = new Dictionary<int, byte[]>();
            GetInstance().serializableEvents.Clear();
            GetInstance().requestQueue.Clear();
            GetInstance().boardgameAction = null;
            GetInstance().mostRecentEvent = null;
            GetInstance().mostRecentPlayerAction = null;
            GetInstance().awaitingPlayerAction = false;
        }

        #region Event queue

        public bool HasEventType(SerializableEvents.SerializableEvent.Type type)
        {
            if (serializableEvents.Count == 0) { return false; }
            // Scans the whole queue without removing anything.
            return serializableEvents.Any(serEv => serEv.type == type);
        }

        public SerializableEvents.SerializableEvent PeekQueue()
        {
            if (serializableEvents.Count == 0) { return null; }
            // Null on an empty queue instead of the exception Queue.Peek throws.
            return serializableEvents.Peek();
        }
        #endregion

        #region Recording
        /// <summary>
        /// Created in Init; replay and recording checks throughout the class read it.
        /// </summary>
        private EventsRecorder recorder;

        public EventsRecorder Recorder
        {
            get { return recorder; }
        }
        #endregion
    }
}
