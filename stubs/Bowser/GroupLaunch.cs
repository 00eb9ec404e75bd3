// Stand-in for the studio lounge framework (Bowser.GroupLaunchParty: forming a party at the table and launching it into a game): plain working replacement over the Photon stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Bowser.Core;
using Photon.Pun;
using UnityEngine;

namespace Bowser.GroupLaunchParty
{
    /// <summary>
    /// Runs a table's party launch as a state machine that only the owner of the table's PhotonView
    /// advances. Choosing a level moves it to AwaitingStart, or straight to a startCountdownTime
    /// countdown when the party has members, and a start request or the countdown's end launches it
    /// with a fresh group id. Other clients reach the owner through RPCs, and the owner seats a
    /// join only after holding it for joinConfirmHoldTime seconds of its own ticks. Non-owners copy
    /// the state, module, countdown, public flag, slots and leader, read in the order written.
    /// Start must run first, since RPCs are dropped while data.groupLaunch is null.
    /// </summary>
    public interface IGroupLaunchListener
    {
        bool ConfirmSelectingLevel(int moduleIndex);
        void OnSelectLevelCallback(int moduleIndex, bool isPartyLeaderLocalPlayer);
        void OnSelectedLevelChangedFromNetwork(bool isPartyLeaderLocalPlayer, int moduleIndex);
        void OnJoinRequestCallback(int tableSlotIndex);
        void OnStartGroupLaunchCallback(int player1, int player2, int player3, int player4, string groupId, int selectedModuleType, bool publicGame);
        void OnNewState(GroupLaunch.GroupLaunchState oldState, GroupLaunch.GroupLaunchState newState);
        void OnGroupLaunchHostSet();
    }

    public interface IGroupLaunchPartyListener
    {
        void OnDisplayJoinVisuals(bool isVisible, int slotIndex);
        void OnLocalPlayerStartJoinIntent(RGXR_Device device);
        void OnLocalPlayerCancelJoinIntent(RGXR_Device device);
        void OnPartySlotChanged(int slotIndex, bool isSlotEmpty, bool canLocalPlayerJoinSlot, int playerActorNumber, int partyLeaderActorNumber);
        void OnPartyStateUpdated(bool isLocalPlayerInParty, bool isLocalPlayerPartyLeader, int newPartySize);
        void OnPlayerJoinRequestProgressUpdated(float joinConfirmTime, int slotIndex);
        void OnPlayerJoinRequestReady(int playerActorNumber, int slotIndex);
    }

    public interface IGroupLaunchUIEvents
    {
        void StartGroupLaunch();
        void CancelGroupLaunch();
        void TogglePublicGameOption();
        void RemovePlayer(int partySlot, bool kicked);
    }

    public interface IGroupLaunchUI
    {
        void SetListener(IGroupLaunchUIEvents groupLaunchUIEventsListener);
        void UpdatePublicGameOption(bool publicGame, bool isPartyLeader);
        void UpdateTimer(float timeInSeconds);
        void OnNewGroupLaunchState(GroupLaunch.GroupLaunchState state, bool isPartyLeader);
        void OnPartySlotChanged(int slotIndex, bool isSlotEmpty, int playerActorNumber, string playerName, int partyLeaderActorNumber, int localPlayerActorNumber, bool isLocalPlayerInParty);
        void OnPartyStateUpdated(bool isLocalPlayerInParty, bool isLocalPlayerPartyLeader);
        void SetSelectedGameTitle(string localizedGameTitle);
    }

    public interface IGroupLaunch
    {
        GroupLaunch.GroupLaunchState GetState();
        void Tick();
        void End();
        void TrySelectingGameLevel(int moduleIndex, int slotIndex);
        void SetSelectedGameTitle(string localizedGameTitle);
        void CancelGroupLaunch();
        void StartJoining(int tableSlotIndex, int actorNumber, RGXR_Device device);
        void StopJoining(int tableSlotIndex, int actorNumber, RGXR_Device device);
        void AddDebugging(string creatorId, DebugMenu debugMenu);
    }

    /// <summary>The table's network object; its RPCs reach the group launch of every client.</summary>
    public class GroupLaunchData : MonoBehaviour
    {
        public PhotonView photonView;
        public PhotonObservableProxy observableProxy;
        public float joinConfirmHoldTime = 1f;
        public int kickListMaxSize = 8;
        public float startCountdownTime = 30f;
        internal GroupLaunch groupLaunch;

        [PunRPC] private void BowserGroupLaunchActionRPC(int action, int argument, bool flag) => groupLaunch?.OnActionRequested((GroupLaunch.Action)action, argument, flag);
        [PunRPC] private void BowserGroupLaunchStartRPC(int player1, int player2, int player3, int player4, string groupId, int module, bool publicGame)
            => groupLaunch?.OnLaunch(player1, player2, player3, player4, groupId, module, publicGame);
        [PunRPC] private void BowserGroupLaunchJoinRPC(int slot, int actorNumber, int device, bool joining) => groupLaunch?.OnJoinRequested(slot, actorNumber, (RGXR_Device)device, joining);
    }

    public static class GroupLaunchStateExtensions
    {
        public static bool IsGameLevelSelected(this GroupLaunch.GroupLaunchState state) => state != GroupLaunch.GroupLaunchState.NoGameLevelSelected;
    }

    /// <summary>The party at the table: slots, leader, join requests held for a while, and kicked players.</summary>
    public class GroupLaunchParty : ILogicLifecycle<GroupLaunchParty>
    {
        public const int EMPTY = -1;
        public const int SLOT_COUNT = 4;

        private class JoinRequest
        {
            public int actorNumber;
            public RGXR_Device device;
            public float elapsed;
        }

        private readonly PlayerManager playerManager;
        private readonly BlockManager blockManager;
        private readonly float joinConfirmHoldTime;
        private readonly int kickListMaxSize;
        private readonly int[] slots = Enumerable.Repeat(EMPTY, SLOT_COUNT).ToArray();
        private readonly Dictionary<int, JoinRequest> requests = new Dictionary<int, JoinRequest>();
        private readonly List<int> kicked = new List<int>();
        private readonly List<IGroupLaunchPartyListener> listeners = new List<IGroupLaunchPartyListener>();
        private int maxSize = SLOT_COUNT;

        public int LeaderActorNumber { get; private set; } = EMPTY;
        public int Size => slots.Count(s => s != EMPTY);
        public bool IsFull => Size >= maxSize;
        public IReadOnlyList<int> Slots => slots;
        public bool IsPartyLeaderLocalPlayer => LeaderActorNumber != EMPTY && LeaderActorNumber == playerManager.LocalPlayerActorNumber;
        public bool IsLocalPlayerInParty => Array.IndexOf(slots, playerManager.LocalPlayerActorNumber) >= 0;
        internal Action onPartyChanged;

        public GroupLaunchParty(PlayerManager playerManager, BlockManager blockManager, float joinConfirmHoldTime, int kickListMaxSize)
        {
            this.playerManager = playerManager;
            this.blockManager = blockManager;
            this.joinConfirmHoldTime = joinConfirmHoldTime;
            this.kickListMaxSize = kickListMaxSize;
        }

        public GroupLaunchParty Start()
        {
            playerManager.OnRemotePlayerLeftRoom += OnPlayerLeft;
            return this;
        }

        public void End()
        {
            playerManager.OnRemotePlayerLeftRoom -= OnPlayerLeft;
            listeners.Clear();
        }

        public void AddListener(IGroupLaunchPartyListener listener)
        {
            listeners.Add(listener);
            NotifyAll();
        }

        public void SetPartyMaxSize(int size)
        {
            int previous = maxSize;
            maxSize = Mathf.Clamp(size, 1, SLOT_COUNT);
            if (maxSize != previous) Debug.Log($"[GroupLaunch] the party holds up to {maxSize}");
            NotifyAll();
        }

        public int GetPartySlotForLocalPlayer() => Array.IndexOf(slots, playerManager.LocalPlayerActorNumber);
        public string GetPlayerNameInPartySlot(int slot) => slot >= 0 && slot < SLOT_COUNT && slots[slot] != EMPTY ? playerManager.GetPlayerName(slots[slot]) : string.Empty;

        private bool IsBlockedWithParty(int actorNumber)
        {
            if (blockManager == null) return false;
            string id = playerManager.GetPlayerId(actorNumber);
            foreach (var member in slots.Where(s => s != EMPTY && s != actorNumber))
            {
                string memberId = playerManager.GetPlayerId(member);
                if (actorNumber == playerManager.LocalPlayerActorNumber && (blockManager.HasLocalPlayerBlockedPlayer(memberId) || blockManager.IsLocalPlayerBlockedByPlayer(memberId))) return true;
                if (member == playerManager.LocalPlayerActorNumber && (blockManager.HasLocalPlayerBlockedPlayer(id) || blockManager.IsLocalPlayerBlockedByPlayer(id))) return true;
            }
            return false;
        }

        public bool CanJoin(int slot, int actorNumber)
            => slot >= 0 && slot < SLOT_COUNT && slots[slot] == EMPTY && !IsFull && Array.IndexOf(slots, actorNumber) < 0 && !kicked.Contains(actorNumber) && !IsBlockedWithParty(actorNumber);

        public void StartJoining(int slot, int actorNumber, RGXR_Device device, bool isAuthority)
        {
            if (actorNumber == playerManager.LocalPlayerActorNumber && CanJoin(slot, actorNumber))
                foreach (var l in listeners.ToArray()) l.OnLocalPlayerStartJoinIntent(device);
            if (!isAuthority || !CanJoin(slot, actorNumber) || requests.ContainsKey(slot)) return;
            requests[slot] = new JoinRequest { actorNumber = actorNumber, device = device };
            foreach (var l in listeners.ToArray()) l.OnDisplayJoinVisuals(true, slot);
        }

        public void StopJoining(int slot, int actorNumber, RGXR_Device device)
        {
            if (actorNumber == playerManager.LocalPlayerActorNumber)
                foreach (var l in listeners.ToArray()) l.OnLocalPlayerCancelJoinIntent(device);
            if (requests.TryGetValue(slot, out var request) && request.actorNumber == actorNumber)
            {
                requests.Remove(slot);
                foreach (var l in listeners.ToArray()) l.OnDisplayJoinVisuals(false, slot);
            }
        }

        /// <summary>Advances held join requests; returns the slots that were joined this frame.</summary>
        public List<int> Tick(float deltaTime)
        {
            var joined = new List<int>();
            foreach (var pair in requests.ToArray())
            {
                var request = pair.Value;
                request.elapsed += deltaTime;
                foreach (var l in listeners.ToArray()) l.OnPlayerJoinRequestProgressUpdated(Mathf.Min(request.elapsed, joinConfirmHoldTime), pair.Key);
                if (request.elapsed < joinConfirmHoldTime) continue;
                requests.Remove(pair.Key);
                foreach (var l in listeners.ToArray()) l.OnPlayerJoinRequestReady(request.actorNumber, pair.Key);
                if (!CanJoin(pair.Key, request.actorNumber)) continue;
                slots[pair.Key] = request.actorNumber;
                if (LeaderActorNumber == EMPTY) LeaderActorNumber = request.actorNumber;
                Debug.Log($"[GroupLaunch] actor {request.actorNumber} joins the party in slot {pair.Key}");
                joined.Add(pair.Key);
                NotifyAll();
            }
            return joined;
        }

        public void RemovePlayer(int slot, bool kick)
        {
            if (slot < 0 || slot >= SLOT_COUNT || slots[slot] == EMPTY) return;
            int actor = slots[slot];
            slots[slot] = EMPTY;
            if (kick)
            {
                kicked.Add(actor);
                while (kicked.Count > kickListMaxSize) kicked.RemoveAt(0);
            }
            if (actor == LeaderActorNumber) LeaderActorNumber = slots.Where(s => s != EMPTY).DefaultIfEmpty(EMPTY).First();
            NotifyAll();
        }

        public void Clear()
        {
            for (int i = 0; i < SLOT_COUNT; i++) slots[i] = EMPTY;
            LeaderActorNumber = EMPTY;
            requests.Clear();
            kicked.Clear();
            NotifyAll();
        }

        internal void ApplyRemote(int[] remoteSlots, int leader)
        {
            if (remoteSlots.SequenceEqual(slots) && leader == LeaderActorNumber) return;
            Array.Copy(remoteSlots, slots, SLOT_COUNT);
            LeaderActorNumber = leader;
            NotifyAll();
        }

        private void OnPlayerLeft(int actorNumber)
        {
            int slot = Array.IndexOf(slots, actorNumber);
            if (slot >= 0) RemovePlayer(slot, false);
            foreach (var pair in requests.Where(p => p.Value.actorNumber == actorNumber).ToArray()) StopJoining(pair.Key, actorNumber, pair.Value.device);
        }

        private void NotifyAll()
        {
            int local = playerManager.LocalPlayerActorNumber;
            for (int i = 0; i < SLOT_COUNT; i++)
                foreach (var l in listeners.ToArray()) l.OnPartySlotChanged(i, slots[i] == EMPTY, CanJoin(i, local), slots[i], LeaderActorNumber);
            foreach (var l in listeners.ToArray()) l.OnPartyStateUpdated(IsLocalPlayerInParty, IsPartyLeaderLocalPlayer, Size);
            onPartyChanged?.Invoke();
        }
    }

    /// <summary>
    /// The table's state machine: no level, level chosen (waiting for a party), counting down, launched.
    /// The table's owner (the room's master until a visitor who is not comes to lead the party and takes it over) decides and holds
    /// the joins its visitors ask for; the other clients follow its serialized state.
    /// </summary>
    public class GroupLaunch : IGroupLaunch, IGroupLaunchUIEvents, IPunObservable, ILogicLifecycle<GroupLaunch>
    {
        public enum GroupLaunchState
        {
            NoGameLevelSelected = 0,
            WaitForLevelSelection = NoGameLevelSelected,
            NotInGroupLaunch = NoGameLevelSelected,
            AwaitingStart = 1,
            ModuleSelectionMade = AwaitingStart,
            Starting = AwaitingStart,
            AwaitingStartCountdown = 2,
            CountDown = AwaitingStartCountdown,
            CountingDown = AwaitingStartCountdown,
            Launched = 3,
        }

        internal enum Action { Start, Cancel, TogglePublic, RemovePlayer }

        public const int NO_MODULE = -1;
        private readonly IGroupLaunchUI ui;
        private readonly GroupLaunchParty party;
        private readonly GroupLaunchData data;
        private readonly PlayerManager playerManager;
        private readonly IGroupLaunchListener listener;
        private GroupLaunchState state = GroupLaunchState.NoGameLevelSelected;
        private int selectedModule = NO_MODULE;
        private float countdown;
        private bool publicGame = true;
        private bool wasOwner, wasLeader;

        public GroupLaunch(IGroupLaunchUI ui, GroupLaunchParty party, GroupLaunchData data, PlayerManager playerManager, BlockManager blockManager, IGroupLaunchListener listener)
        {
            this.ui = ui;
            this.party = party;
            this.data = data;
            this.playerManager = playerManager;
            this.listener = listener;
        }

        private bool IsOwner => data.photonView == null || data.photonView.IsMine || PhotonNetwork.OfflineMode;
        public GroupLaunchState GetState() => state;
        public int SelectedModule => selectedModule;
        public bool PublicGame => publicGame;
        public float Countdown => countdown;

        public GroupLaunch Start()
        {
            data.groupLaunch = this;
            data.observableProxy?.AddTarget(this);
            ui.SetListener(this);
            party.onPartyChanged += OnPartyChanged;
            RefreshUI();
            CheckOwner();
            return this;
        }

        public void End()
        {
            if (data.groupLaunch == this) data.groupLaunch = null;
            data.observableProxy?.RemoveTarget(this);
            party.onPartyChanged -= OnPartyChanged;
            party.End();
        }

        /// <summary>
        /// The launch's host is set when this client takes the table over and when its visitor comes to lead the party (the one who
        /// hosts the game): the leader takes the table's view over, so its choices reach the others through the view's serialization.
        /// </summary>
        private void CheckOwner()
        {
            if (party.IsPartyLeaderLocalPlayer && !IsOwner && PhotonNetwork.InRoom) data.photonView.RequestOwnership();
            bool owner = IsOwner, leader = party.IsPartyLeaderLocalPlayer;
            if (owner && !wasOwner || leader && !wasLeader) listener.OnGroupLaunchHostSet();
            wasOwner = owner;
            wasLeader = leader;
        }

        public void Tick()
        {
            CheckOwner();
            if (!IsOwner) return;
            foreach (int slot in party.Tick(Time.deltaTime)) listener.OnJoinRequestCallback(slot);
            if (state == GroupLaunchState.AwaitingStartCountdown)
            {
                countdown = Mathf.Max(0f, countdown - Time.deltaTime);
                ui.UpdateTimer(countdown);
                if (countdown <= 0f) Launch();
            }
        }

        public void TrySelectingGameLevel(int moduleIndex, int slotIndex)
        {
            if (!IsOwner || state != GroupLaunchState.NoGameLevelSelected || !listener.ConfirmSelectingLevel(moduleIndex)) return;
            selectedModule = moduleIndex;
            listener.OnSelectLevelCallback(moduleIndex, party.IsPartyLeaderLocalPlayer);
            SetState(party.Size > 0 ? GroupLaunchState.AwaitingStartCountdown : GroupLaunchState.AwaitingStart);
        }

        public void SetSelectedGameTitle(string localizedGameTitle) => ui.SetSelectedGameTitle(localizedGameTitle);

        public void CancelGroupLaunch()
        {
            if (!IsOwner) { Request(Action.Cancel); return; }
            selectedModule = NO_MODULE;
            party.Clear();
            SetState(GroupLaunchState.NoGameLevelSelected);
        }

        public void StartJoining(int tableSlotIndex, int actorNumber, RGXR_Device device)
        {
            if (!state.IsGameLevelSelected() || state == GroupLaunchState.Launched) return;
            party.StartJoining(tableSlotIndex, actorNumber, device, IsOwner);
            RequestJoin(tableSlotIndex, actorNumber, device, true);
        }

        public void StopJoining(int tableSlotIndex, int actorNumber, RGXR_Device device)
        {
            party.StopJoining(tableSlotIndex, actorNumber, device);
            RequestJoin(tableSlotIndex, actorNumber, device, false);
        }

        /// <summary>A visitor's own client asks the table's owner to hold (or drop) its join.</summary>
        private void RequestJoin(int slot, int actorNumber, RGXR_Device device, bool joining)
        {
            if (IsOwner || actorNumber != playerManager.LocalPlayerActorNumber || data.photonView == null || !PhotonNetwork.InRoom) return;
            data.photonView.RPC("BowserGroupLaunchJoinRPC", data.photonView.Controller, slot, actorNumber, (int)device, joining);
        }

        internal void OnJoinRequested(int slot, int actorNumber, RGXR_Device device, bool joining)
        {
            if (!IsOwner) return;
            if (joining) StartJoining(slot, actorNumber, device);
            else StopJoining(slot, actorNumber, device);
        }

        void IGroupLaunchUIEvents.StartGroupLaunch() => Request(Action.Start);
        void IGroupLaunchUIEvents.CancelGroupLaunch() => Request(Action.Cancel);
        void IGroupLaunchUIEvents.TogglePublicGameOption() => Request(Action.TogglePublic);
        void IGroupLaunchUIEvents.RemovePlayer(int partySlot, bool kicked) => Request(Action.RemovePlayer, partySlot, kicked);

        private void Request(Action action, int argument = 0, bool flag = false)
        {
            if (IsOwner || data.photonView == null || !PhotonNetwork.InRoom) OnActionRequested(action, argument, flag);
            else data.photonView.RPC("BowserGroupLaunchActionRPC", RpcTarget.All, (int)action, argument, flag);
        }

        internal void OnActionRequested(Action action, int argument, bool flag)
        {
            if (!IsOwner) return;
            switch (action)
            {
                case Action.Start:
                    if (state == GroupLaunchState.AwaitingStartCountdown) Launch();
                    break;
                case Action.Cancel:
                    CancelGroupLaunch();
                    break;
                case Action.TogglePublic:
                    publicGame = !publicGame;
                    RefreshUI();
                    break;
                case Action.RemovePlayer:
                    party.RemovePlayer(argument, flag);
                    break;
            }
        }

        private void OnPartyChanged()
        {
            if (IsOwner)
            {
                if (state == GroupLaunchState.AwaitingStart && party.Size > 0) SetState(GroupLaunchState.AwaitingStartCountdown);
                else if (state == GroupLaunchState.AwaitingStartCountdown && party.Size == 0) SetState(GroupLaunchState.AwaitingStart);
            }
            RefreshUI();
        }

        private void Launch()
        {
            var players = party.Slots.ToArray();
            string groupId = Guid.NewGuid().ToString("N");
            if (data.photonView != null && PhotonNetwork.InRoom)
                data.photonView.RPC("BowserGroupLaunchStartRPC", RpcTarget.All, players[0], players[1], players[2], players[3], groupId, selectedModule, publicGame);
            else OnLaunch(players[0], players[1], players[2], players[3], groupId, selectedModule, publicGame);
        }

        internal void OnLaunch(int p1, int p2, int p3, int p4, string groupId, int module, bool isPublic)
        {
            SetState(GroupLaunchState.Launched);
            listener.OnStartGroupLaunchCallback(p1, p2, p3, p4, groupId, module, isPublic);
            if (IsOwner)
            {
                selectedModule = NO_MODULE;
                party.Clear();
                SetState(GroupLaunchState.NoGameLevelSelected);
            }
        }

        private void SetState(GroupLaunchState newState)
        {
            if (newState == state) return;
            var old = state;
            state = newState;
            if (newState == GroupLaunchState.AwaitingStartCountdown) countdown = data.startCountdownTime;
            listener.OnNewState(old, newState);
            RefreshUI();
        }

        private void RefreshUI()
        {
            bool leader = party.IsPartyLeaderLocalPlayer;
            ui.OnNewGroupLaunchState(state, leader);
            ui.UpdatePublicGameOption(publicGame, leader);
            ui.OnPartyStateUpdated(party.IsLocalPlayerInParty, leader);
            int local = playerManager.LocalPlayerActorNumber;
            for (int i = 0; i < GroupLaunchParty.SLOT_COUNT; i++)
            {
                int actor = party.Slots[i];
                ui.OnPartySlotChanged(i, actor == GroupLaunchParty.EMPTY, actor, party.GetPlayerNameInPartySlot(i), party.LeaderActorNumber, local, party.IsLocalPlayerInParty);
            }
            if (state == GroupLaunchState.AwaitingStartCountdown) ui.UpdateTimer(countdown);
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext((int)state);
                stream.SendNext(selectedModule);
                stream.SendNext(countdown);
                stream.SendNext(publicGame);
                stream.SendNext(party.Slots.ToArray());
                stream.SendNext(party.LeaderActorNumber);
                return;
            }
            var newState = (GroupLaunchState)(int)stream.ReceiveNext();
            int module = (int)stream.ReceiveNext();
            countdown = (float)stream.ReceiveNext();
            bool isPublic = (bool)stream.ReceiveNext();
            var slots = (int[])stream.ReceiveNext();
            int leader = (int)stream.ReceiveNext();
            party.ApplyRemote(slots, leader);
            if (module != selectedModule)
            {
                selectedModule = module;
                listener.OnSelectedLevelChangedFromNetwork(party.IsPartyLeaderLocalPlayer, module);
            }
            if (isPublic != publicGame) { publicGame = isPublic; RefreshUI(); }
            if (newState != GroupLaunchState.Launched) SetState(newState);
            if (state == GroupLaunchState.AwaitingStartCountdown) ui.UpdateTimer(countdown);
        }

        public void AddDebugging(string creatorId, DebugMenu debugMenu)
        {
            debugMenu.AddButton(creatorId, "Group launch: start now", () => Request(Action.Start));
            debugMenu.AddButton(creatorId, "Group launch: cancel", () => Request(Action.Cancel));
            debugMenu.AddButton(creatorId, "Group launch: toggle public", () => Request(Action.TogglePublic));
        }
    }
}
