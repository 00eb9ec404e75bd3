/*
 * Connects a piece's Grabbable to the turn logic. On grab it decides whether the hand takes the
 * real miniature or a ghost copy, and builds an ActionSelect while the piece is held. On release
 * it turns the hovered tile into move, interact, pickup, revive, melee or PVP placement events
 * sent through the SerializableEventQueue, and falls back to a snap-to-tile event when the drop is
 * not permitted. OnAssembled must run first, because it wires the Grabbable callbacks and sets
 * networkId and gameContext, which the other members read. A grab only records state and sends a
 * network check; ResolveGrabbedStatus later replays that state to finish the decision.
 */
using System;
using System.Collections.Generic;
using Boardgame.SerializableEvents;
using Boardgame.BoardEntities;
using Boardgame;
using Boardgame.Data;
using Boardgame.Networking;
using DataKeys;
using Fidelity.UnityMisc;
using Prototyping;
using Boardgame.BoardPiece;
using Boardgame.Ui;
using UnityEngine;
using Boardgame.Haptic;

namespace Boardgame.BoardPiece {
public abstract class BaseGrabbableMiniature : MonoBehaviour, IBoardPieceComponent    {

        private Grabbable grabbable;
        protected int networkId;
        /// <summary>
        /// Set when a permitted grab starts and cleared once a drop is accepted. A release while it
        /// is null falls back to snapping.
        /// </summary>
        protected ActionSelect     actionSelect;
        private HandId handId;
        /// <summary>
        /// Every filter must return true for the piece and target tile, otherwise the drop is
        /// refused and the piece snaps back.
        /// </summary>
        private List<Func<Piece, IntPoint2D, bool>> moveFilters;
        /// <summary>
        /// Last grab state seen by OnGrabStatusChanged; ResolveGrabbedStatus replays it.
        /// </summary>
        private bool grabbedStatus;
        protected GameContext      gameContext;
        private IPs5Manager ps5Manager;
        /// <summary>
        /// Static, so one mode is shared by every miniature; it selects which rules IsAllowedToMove
        /// and the release handling apply.
        /// </summary>
        public static GrabMode     grabMode = GrabMode.DefaultPieceGrabbing;
        /// <summary>
        /// HUD clone shown during PVP starting-phase grabs; it is created once, reused on later
        /// grabs and hidden on release.
        /// </summary>
        private GameObject pieceHud;

        /// <summary>
        /// Wired to Grabbable.OnGrabMove in OnAssembled; implementations track the hover tile
        /// during a drag.
        /// </summary>
        protected abstract void OnGrabMoved(Grabbable who, HandId handId, Vector3 pos, Quaternion rot, ref bool moveHandled);
        protected abstract void ResetHoverTile();

        private void Awake()
        {
            // The list is created here, so adding or removing filters before Awake hits a null
            // list.
            moveFilters = new List<Func<Piece, IntPoint2D, bool>>(2);
            // ps5Manager is fetched only under this flag, and every adaptive-trigger call below
            // checks the same flag.
            if (MotherbrainGlobalVars.IsRunningOnPresto)
            {
                ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
            }
        }

        /// <summary>
        /// Adds a filter that filters out potential moves that are allowed in this context.
        /// </summary>
        /// <param name="moveFilter">The move filter to add. Cannot be null.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="moveFilter"/> is null.</exception>
        public void AddMoveFilter(Func<Piece, IntPoint2D, bool> moveFilter) {
            if (moveFilter == null) {
                throw new ArgumentNullException(nameof(moveFilter));
            }

            this.moveFilters.Add(moveFilter);
        }

        /// <summary>
        /// Removes a matching move filter.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="moveFilter"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown when <paramref name="moveFilter"/> matched no previously added filters.</exception>
        public void RemoveMoveFilter(Func<Piece, IntPoint2D, bool> moveFilter) {
            if (moveFilter == null) {
                throw new ArgumentNullException(nameof(moveFilter));
            }

            bool removedAny = false;
            // Remove deletes one match per call, so the loop strips every copy. A filter added
            // twice is removed on two passes before Remove returns false.
            while (this.moveFilters.Remove(moveFilter)) {
                removedAny = true;
            }

            if (!removedAny) {
                throw new InvalidOperationException("The supplied moveFilter was never added to the list.");
            }
        }

        /// <summary>
        /// Looked up again on every access by networkId; it is null once the controller no longer
        /// knows the piece, which the handlers check before acting.
        /// </summary>
        public Piece MyPiece {
            get {
                gameContext.pieceAndTurnController.TryGetPiece(this.networkId, out var piece);
                return piece;
            }
        }

        ///Called when we assemble a chess piece gameobject.
        public void OnAssembled(BoardPieceContext context)
        {
            this.grabbable = context.grabbable;
            this.grabbable.grabbableMiniature = this;
            this.networkId = context.pieceId;
            this.grabbable.OnLocalTouchStatusChanged += this.OnLocalTouchStatusChanged;
            this.grabbable.OnGrabStatusChanged += this.OnGrabStatusChanged;
            this.grabbable.OnGrabMove += this.OnGrabMoved;
            // The Grabbable asks this delegate which object a hand actually takes: this piece when
            // it may move, otherwise a ghost.
            this.grabbable.OverrideObjectToGrab = this.DecideWhatObjectToGrab;
            this.gameContext = context.gameContext;
            // Checks the assembled object for a piece collider and asks for an exception if none
            // is found.
            PieceColliderUtils.AssertHasPieceCollider(gameObject, throwIfMissing: true);
        }

        /// <summary>
        /// These forward to the Grabbable. IsGrabbable reflects only DisableGrabbing, not the
        /// isGrabbable flag set by SetIsGrabbable.
        /// </summary>
        public bool IsTouchingLeft => this.grabbable.IsTouchingLeft();
        public bool IsTouchingRight => this.grabbable.IsTouchingRight();
        public bool IsGrabbing => this.grabbable.IsGrabbing;
        public bool IsGrabbable => !this.grabbable.DisableGrabbing;

        private void OnLocalTouchStatusChanged(Grabbable who, HandId handId, bool isLocalTouched)
        {
            if (this.grabbable.IsDestroyed)
            {
                return;
            }
            Piece piece = MyPiece;
            if (piece == null)
            {
                return;
            }

            // Triggers switch on at any touch, but switch off only when no piece is touched by
            // that hand and this one is not held, so moving from one piece to a neighbour keeps
            // the feedback on.
            if (MotherbrainGlobalVars.IsRunningOnPresto)
            {
                if (isLocalTouched)
                {
                    ps5Manager.UseAdaptiveTriggers(handId.HandType, isLocalTouched, HapticId.PieceFeedback, AdaptiveTriggerType.PiecePickup);
                }
                else if (!AnyPieceTouchedByHand(handId.HandType) && !grabbable.IsGrabbing)
                {
                    ps5Manager.UseAdaptiveTriggers(handId.HandType, isLocalTouched, HapticId.PieceFeedback, AdaptiveTriggerType.PiecePickup);
                }
            }

            // On the local turn, with the local player's own piece, highlights are left alone.
            if (this.gameContext.pieceAndTurnController.IsMyTurn() && this.gameContext.pieceAndTurnController.PieceBelongsToMe(piece.networkID)) {
                return;
            }

            // Highlights clear only once the hand has left and the piece is not held.
            if (!isLocalTouched && !this.grabbable.IsGrabbing) {
                TileHighlightController.TileHighLight.Clear();
            }
        }

        /// <summary>
        /// Scans every piece known to the controller and stops at the first one that reports this
        /// hand touching it.
        /// </summary>
        private bool AnyPieceTouchedByHand(HandType handType)
        {
            foreach (var piece in this.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (piece.IsTouching(handType))
                {
                    return true;
                }
            }
            return false;
        }

        public void SetIsGrabbable(bool grabbable)
        {
            this.grabbable.isGrabbable = grabbable;
        }

        /// <summary>
        /// Before disabling, releases the ghost whose original network id matches this piece,
        /// searching the ghost ids of every player slot.
        /// </summary>
        public void DisableGrabbing()
        {
            int maxPlayerSlots = PlayerHub.MaxSlot;
            for (int playerSlot = 0; playerSlot < maxPlayerSlots; ++playerSlot)
            {
                foreach (int networkID in NetworkIDController.GetGhostPieceIDsForSlot(playerSlot))
                {
                    Grabbable.grabbables.TryGetValue(networkID, out Grabbable ghostGrabbable);
                    if (ghostGrabbable != null && ghostGrabbable.ghost.GetOriginalNetworkId() == MyPiece.networkID)
                    {
                        ghostGrabbable.ghost.Release();
                        // Setting the slot counter to the limit and breaking leaves both loops, so
                        // at most one ghost is released.
                        playerSlot = maxPlayerSlots;
                        break;
                    }
                }
            }
            this.grabbable.DisableGrabbing = true;
        }

        public void EnableGrabbing()
        {
            this.grabbable.DisableGrabbing = false;
        }

        /// <summary>
        /// Example: during another piece's turn IsAllowedToMove is false, so a ghost is created on
        /// each grab request and the hand takes the ghost instead of the miniature.
        /// </summary>
        private Grabbable DecideWhatObjectToGrab()
        {
            if (this.IsAllowedToMove())
            {
                return this.grabbable;
            }
            var ghostGo = GrabbableGhost.CreateGrabbableGhost(gameObject, this.networkId, this.gameContext.pieceAndTurnController, this.gameContext.statusEffectMaterialRegistry, gameContext.boardModel);
            
            return ghostGo.GetGrabbable();
        }

        /// <summary>
        /// Checks run in order. NPC interaction blocks everything, and so does the no-grab PVP
        /// phase. The grabbing PVP phase allows only pieces of the local team, and player pieces
        /// only if they are owned locally. Otherwise the piece must be the current, locally owned
        /// piece, with no move awaiting confirmation.
        /// </summary>
        protected bool IsAllowedToMove() {
            if (this.gameContext.pieceAndTurnController.TurnQueueInteractingWithNPCs) {
                return false;
            }
            if (grabMode == GrabMode.PVPStartingPhaseNoGrabbing) {
                return false;
            }
            if (grabMode == GrabMode.PVPStartingPhaseGrabbing) {
                var team = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
                if (this.MyPiece.IsPlayer() && !this.gameContext.pieceAndTurnController.PieceBelongsToMe(this.MyPiece.networkID)) {
                    return false;
                }

                // Example: in this phase a non-player piece of the local team returns true even
                // when it is not the current piece.
                return team == this.MyPiece.Team;
            }
            if (!this.IsMyTurnAndMyPiece(this.networkId)) {
                return false;
            }
            if (this.gameContext.cancelMoveController.WaitingForConfirmation) {
                return false;
            }
            return true;
        }

        private bool IsMyTurnAndMyPiece(int networkID) {
            return this.gameContext.pieceAndTurnController.IsCurrentPiece(networkID) && this.gameContext.pieceAndTurnController.PieceBelongsToMe(networkID);
        }

        public void CreateRemoteGhost(int ghostID)
        {
            GrabbableGhost.CreateRemote(ghostID, gameObject, this.networkId, this.gameContext.pieceAndTurnController, this.gameContext.statusEffectMaterialRegistry, gameContext.boardModel);
        }
        
        /// <summary>
        /// Records the hand and grab state. A refused grab, or a release without a selection, snaps
        /// back at once, and a release is resolved immediately. A grab only sends the
        /// awaiting-action check, and the final resolution is left to ResolveGrabbedStatus.
        /// </summary>
        private void OnGrabStatusChanged(Grabbable who, HandId handId, bool status)
        {
            this.handId = handId;
            if (MyPiece == null)
            {
                return;
            }

            this.grabbedStatus = status;

            if (!this.IsAllowedToMove() || (!status && this.actionSelect == null))
            {
                this.EventSnapToTile();
                return;
            }

            if (!status)
            {
                // Passes false for awaitingPlayerAction, so a release resolves without waiting on
                // the network check.
                this.ResolveOnGrabStatusChanged(status, false);


                if (GameHub.GetGameMode == GameHub.GameMode.PVP && this.pieceHud != null)
                {
                    this.pieceHud.SetActive(false);
                }
            }
            else
            {
                // The check goes out on the serialize view for the local slot and the grabbing
                // hand.
                var photonGrabbedSerializeView = PhotonGrabbedController.Instance
                    .GetPhotonGrabbedSerializeView(PlayerHub.MyPlayerSlot, handId);
                photonGrabbedSerializeView.SendCheckIfAwaitingPlayerAction(this.networkId);

                if (GameHub.GetGameMode == GameHub.GameMode.PVP && grabMode == GrabMode.PVPStartingPhaseGrabbing)
                {
                    if (this.pieceHud == null)
                    {
                        var pieceHudInstantiator = Find.ComponentInChildren<GrabbedPieceHudInstantiator>(this, MyPiece.GameObject);
                        pieceHud = pieceHudInstantiator.CloneCurrentHudState();
                    }
                    // The HUD is parented to the piece, and the piece is turned toward the active
                    // camera, so both face the viewer. SnapToTileTween flattens this tilt again on
                    // drop.
                    this.pieceHud.transform.SetParent(transform);
                    this.pieceHud.SetActive(true);
                    var activeCamera = RG.ActiveCamera;
                    if (activeCamera != null)
                    {
                        this.transform.forward = activeCamera.transform.position - transform.position;
                    }

                    pieceHud.transform.forward = this.transform.forward;
                }
            }
        }

        /// <summary>
        /// On grab it builds the ActionSelect; on release it reads the hovered tile and sends the
        /// outcome events, or a snap-back. A true awaitingPlayerAction always snaps back.
        /// </summary>
        private void ResolveOnGrabStatusChanged(bool grabbing, bool awaitingPlayerAction)
        {
            if (!this.IsAllowedToMove() || (!grabbing && this.actionSelect == null) || awaitingPlayerAction) {
                this.EventSnapToTile();
                return;
            }

            // Clears the subclass's hover tile before a new selection is built or a drop is
            // resolved.
            this.ResetHoverTile();

            if (grabbing)
            {
                if (grabMode == GrabMode.PVPStartingPhaseGrabbing)
                {
                    // The PVP starting phase uses a separate factory that also takes the level
                    // manager.
                    this.actionSelect = ActionSelect.CreateForPVPStartingPhase(MyPiece, this.gameContext.pieceAndTurnController, this.gameContext.levelManager, gameContext.boardModel);
                }
                else
                {
                    this.actionSelect = new ActionSelect(MyPiece, this.gameContext.pieceAndTurnController, gameContext.boardModel);
                }
            }
            else
            {
                // Outlines are cleared before the try block, so every release path below starts
                // without them.
                this.actionSelect.ClearOutline(ActionSelect.OutlineType.HighlightedPieces | ActionSelect.OutlineType.Healthbars);
                var tile = this.actionSelect.CurrentHoverTile;
                var tileV3 = this.actionSelect.CurrentMoveTo;
                // Any exception while resolving the drop is logged and turned into a snap-back, so
                // the piece is not left where the hand dropped it.
                try {
                    // Move filters are consulted only once the hover tile is valid.
                    if (!this.actionSelect.CurrentHoverTileIsValid || !IsMoveAllowedByMoveFilters(this.moveFilters, this.MyPiece, tile))
                    {
                        TileHighlightController.PlayerPieceTurnHighlight.ClearMarkers();
                        this.EventSnapToTile();
                        return;
                    }

                    var piece = this.gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);

                    // Dropping a piece on its own tile is not a move; markers are cleared and the
                    // piece snaps back.
                    if (this.actionSelect.CurrentHoverTile == this.actionSelect.CurrentPiecePosition) {
                        TileHighlightController.PlayerPieceTurnHighlight.ClearMarkers();
                        this.EventSnapToTile();
                        return;
                    }

                    TileHighlightController.PlayerPieceTurnHighlight.Clear();
                    // From here on the selection counts as consumed; the later snap-backs
                    // (occupied tile during placement, an interactable already used) also leave it
                    // null.
                    this.actionSelect = null;

                    // Interactables that a piece may stand on are checked first, ahead of the
                    // empty-tile case.
                    if (piece != null && piece.IsInteractable() && piece.GetInteractable().pieceCanStandOnTopOfMe) {
                        SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateInteract(this.networkId, tile, tileV3));
                        return;
                    }
                    
                    // On an empty tile: PVP placement in the starting phase; otherwise an
                    // unconfirmed move when an attackable target is in range from the destination,
                    // else a plain move.
                    if (piece == null) {
                        if (grabMode == GrabMode.PVPStartingPhaseGrabbing) {
                            SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEventPlacePVPUnit(this.networkId, tileV3));
                        } else if (this.gameContext.cancelMoveController.HasAttackableTargetInRange(this.MyPiece, gameContext.boardModel, tileV3)) {
                            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateMoveUncomfirmed(this.networkId, tileV3, false));
                        } else {
                            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateMove(this.networkId, tileV3, false));
                        }

                        return;
                    }

                    // Placement never targets an occupied tile.
                    if (grabMode == GrabMode.PVPStartingPhaseGrabbing)
                    {
                        this.EventSnapToTile();
                        return;
                    }

                    if (piece.IsInteractable()) {
                        if (!piece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted)) {
                            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateInteract(this.networkId, tile, tileV3));
                        } else {
                            TileHighlightController.PlayerPieceTurnHighlight.ClearMarkers();
                            this.EventSnapToTile();
                        }
                        return;
                    }

                    // NPCs start their interaction directly from the drop position rather than
                    // through an event request.
                    if (piece.IsNPC()) {
                        if (!piece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted)) {
                            piece.MyNPC.StartInteractionByDroppingPiece(tileV3);
                        } else {
                            TileHighlightController.PlayerPieceTurnHighlight.ClearMarkers();
                            this.EventSnapToTile();
                        }

                        return;
                    }

                    if (piece.IsPickup()) {
                        SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreatePickup(this.networkId, tileV3, false));
                        return;
                    }

                    // Example: a healthy piece dropped on a downed ally sends Revive. Dropped on a
                    // healthy ally that is neither confused nor a bot, it snaps back. Dropped on
                    // an enemy, it sends melee.
                    bool pieceDowned = piece.HasEffectState(EffectStateType.Downed);
                    bool myPieceDowned = this.MyPiece.HasEffectState(EffectStateType.Downed);
                    bool targetIsAlly = piece.Team == this.MyPiece.Team;
                    
                    bool targetIsInjuredPlayer = pieceDowned && !myPieceDowned && targetIsAlly;
                    if (targetIsInjuredPlayer) {
                        SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateUseAbility(this.networkId,
                            AbilityKey.Revive, tile, tileV3));
                        return;
                    }

                    // Allies count as melee targets only when they are confused or are bots.
                    bool canMeleeAttack = !targetIsAlly || piece.IsConfused() || piece.IsBot();

                    if (!myPieceDowned && canMeleeAttack)
                    {
                        // In PVP, a target the dropping team cannot see is not attacked. Instead a
                        // move to that tile is sent, and both stealth states are removed from the
                        // target.
                        if (!GameHub.GetISPVP || VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(piece, this.MyPiece.Team))
                        {
                            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateUseAbility(this.networkId,
                                AbilityKey.PlayerMelee, tile, tileV3));
                        }
                        else
                        {
                            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreateMove(networkId, tileV3, false));
                            SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEventRemoveEffectState(
                                piece.networkID, EffectStateType.Stealthed));
                            SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEventRemoveEffectState(
                                piece.networkID, EffectStateType.PVPStealthed));
                        }
                    }
                    else
                    {
                        this.EventSnapToTile();
                    }
                    
                }
                catch (Exception e) {
                    Debug.LogException(e);
                    this.EventSnapToTile();
                }
            }
        }

        /// <summary>
        /// Stops at the first filter that returns false; an empty list allows every tile.
        /// </summary>
        private static bool IsMoveAllowedByMoveFilters(IReadOnlyList<Func<Piece, IntPoint2D, bool>> moveFilters,
            Piece myPiece, IntPoint2D actionTile)
        {
            int count = moveFilters.Count;
            for (int i = 0; i < count; i++)
            {
                if (!moveFilters[i](myPiece, actionTile))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reruns the resolution with the last recorded grab state plus the supplied
        /// awaitingPlayerAction flag.
        /// </summary>
        public void ResolveGrabbedStatus(bool awaitingPlayerAction)
        {
            this.ResolveOnGrabStatusChanged(this.grabbedStatus, awaitingPlayerAction);
        }
        private void EventSnapToTile()
        {
            // Snapping is requested as a queued event, not done here; SnapToTileTween performs the
            // motion.
            this.gameContext.serializableEventQueue.SendEventRequest(new SerializableEventSnapToTile(this.networkId));
        }

        /// <summary>
        /// Targets the pending confirmation tile while a move awaits confirmation, otherwise the
        /// piece's grid tile, tweened over 0.4 s with a bounce ease. Tilt is removed by zeroing
        /// forward.y and normalising: forward (0, 0.6, 0.8) becomes (0, 0, 1).
        /// </summary>
        public LTDescr SnapToTileTween() {
            var destPos = new Vector3();
            var cancelMoveController = this.gameContext.cancelMoveController;
            if (cancelMoveController.WaitingForConfirmation) {
                destPos = cancelMoveController.TargetPosition.GetWorldCenter(this.gameContext.boardModel);
            } else {
                destPos = MyPiece.gridPos.GetWorldCenter(this.gameContext.boardModel);
            }

            var tween  = LeanTween.moveLocal(gameObject, destPos, 0.4f).setEase(LeanTweenType.easeOutBounce);
            
            Transform t = transform;
            var fwd = t.forward;
            fwd.y = 0;
            t.forward = fwd.normalized;
            MotherbrainAudio.OnPieceDropped(this.MyPiece, -1);
            return tween;
        }

        /// <summary>
        /// Returns only the LeanTween id, which identifies the started tween.
        /// </summary>
        public int SnapToTile() => this.SnapToTileTween().id;

        /// <summary>
        /// Default follows the turn rules; the two PVP starting-phase modes either forbid grabbing
        /// or allow placing units of the local team.
        /// </summary>
        public enum GrabMode
        {
            DefaultPieceGrabbing,
            PVPStartingPhaseNoGrabbing,
            PVPStartingPhaseGrabbing,
        }
    }
}
