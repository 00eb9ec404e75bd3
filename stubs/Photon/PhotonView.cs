// Stand-in for Photon PUN 2 (Photon.Pun) views, RPCs and callbacks: RPCs run on this client's components and, online, go
// through the room server to the other clients' views of the same id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Photon.Realtime;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        private readonly int timeInt;
        public readonly Player Sender;
        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player player, int timestamp, PhotonView view)
        {
            Sender = player;
            timeInt = timestamp;
            photonView = view;
        }

        public int SentServerTimestamp => timeInt;
        public double SentServerTime => (uint)timeInt / 1000.0;

        public override string ToString() => $"[PhotonMessageInfo: Sender='{Sender}' Senttime={SentServerTime}]";
    }

    /// <summary>The values one OnPhotonSerializeView call writes or reads, in order.</summary>
    public class PhotonStream
    {
        private readonly List<object> data;
        private int readIndex;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }

        public bool IsWriting { get; private set; }
        public bool IsReading => !IsWriting;

        public void SendNext(object obj)
        {
            if (!IsWriting) { Debug.LogError("PhotonStream.SendNext() called on a reading stream."); return; }
            data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting) { Debug.LogError("PhotonStream.ReceiveNext() called on a writing stream."); return null; }
            return readIndex < data.Count ? data[readIndex++] : null;
        }

        /// <summary>Writes the value when writing; when reading, replaces it with the next value in the stream.</summary>
        public void Serialize<T>(ref T value)
        {
            if (IsWriting) data.Add(value);
            else if (readIndex < data.Count) value = (T)data[readIndex++];
        }

        internal object[] ToArray() => data.ToArray();
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPhotonViewCallback { }

    public interface IOnPhotonViewOwnerChange : IPhotonViewCallback
    {
        void OnOwnerChange(Player newOwner, Player previousOwner);
    }

    /// <summary>A networked object: its id, owner and controller; RPC(...) calls the [PunRPC] methods of its GameObject's components on the targeted clients.</summary>
    public class PhotonView : MonoBehaviour
    {
        internal sealed class BufferedRpc
        {
            public int ViewId;
            public string MethodName;
            public object[] Parameters;
            public Player Sender;
            public int Timestamp;
        }

        private static readonly Dictionary<Type, Dictionary<string, List<MethodInfo>>> rpcMethodsByType = new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();

        private int viewId;
        private int ownerActorNr;
        private int controllerActorNr;
        private int creatorActorNr;
        private readonly List<IPhotonViewCallback> viewCallbacks = new List<IPhotonViewCallback>();

        public byte Group;
        public List<Component> ObservedComponents = new List<Component>();
        public object[] InstantiationData { get; private set; }
        internal bool IsInstantiated { get; private set; }

        public int ViewID
        {
            get => viewId;
            set
            {
                if (value == viewId) return;
                PhotonNetwork.Unregister(this);
                viewId = value;
                PhotonNetwork.Register(this);
            }
        }

        public int CreatorActorNr => creatorActorNr;
        public bool IsRoomView => creatorActorNr == 0;

        public int OwnerActorNr
        {
            get => ownerActorNr;
            set => SetOwner(value, controllerActorNr);
        }

        /// <summary>The explicitly set controller, else the owner, else (for a room view) the master client.</summary>
        public int ControllerActorNr
        {
            get => controllerActorNr != 0 ? controllerActorNr : ownerActorNr != 0 ? ownerActorNr : PhotonNetwork.CurrentRoom?.MasterClientId ?? 0;
            set => controllerActorNr = value;
        }

        public Player Owner => ownerActorNr == 0 ? null : PhotonNetwork.CurrentRoom?.GetPlayer(ownerActorNr);
        public Player Controller => PhotonNetwork.CurrentRoom?.GetPlayer(ControllerActorNr);
        public bool IsOwnerActive => Owner != null && !Owner.IsInactive;

        public bool IsMine
        {
            get
            {
                int controller = ControllerActorNr;
                if (controller == 0) return PhotonNetwork.IsMasterClient;
                return controller == PhotonNetwork.LocalPlayer.ActorNumber;
            }
        }

        protected virtual void Awake()
        {
            if (viewId == 0 && !IsInstantiated) ViewID = PhotonNetwork.AllocateSceneViewID();
        }

        protected virtual void OnDestroy() => PhotonNetwork.Unregister(this);

        public static PhotonView Find(int viewID) => PhotonNetwork.Find(viewID);

        internal void SetCreator(int actorNumber, object[] instantiationData, byte group)
        {
            creatorActorNr = ownerActorNr = actorNumber;
            controllerActorNr = 0;
            InstantiationData = instantiationData;
            Group = group;
            IsInstantiated = true;
        }

        public void TransferOwnership(Player newOwner) => TransferOwnership(newOwner?.ActorNumber ?? 0);

        public void TransferOwnership(int newOwnerId)
        {
            SetOwner(newOwnerId, 0);
            PhotonNetwork.SendInRoom(new JObject { ["op"] = "owner", ["to"] = "others", ["view"] = viewId, ["owner"] = newOwnerId });
        }

        /// <summary>The request is granted (the views' ownership option is not kept here): the local player takes the view over, on every client.</summary>
        public void RequestOwnership()
        {
            if (PhotonNetwork.CurrentRoom == null) return;
            TransferOwnership(PhotonNetwork.LocalPlayer.ActorNumber);
        }

        internal void SetOwnerFromServer(int newOwner) => SetOwner(newOwner, 0);

        private void SetOwner(int newOwner, int newController)
        {
            int previous = ownerActorNr;
            ownerActorNr = newOwner;
            controllerActorNr = newController;
            if (previous == newOwner) return;
            var room = PhotonNetwork.CurrentRoom;
            Player newPlayer = room?.GetPlayer(newOwner), previousPlayer = room?.GetPlayer(previous);
            foreach (var callback in viewCallbacks.OfType<IOnPhotonViewOwnerChange>().ToArray())
            {
                try { callback.OnOwnerChange(newPlayer, previousPlayer); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public void AddCallbackTarget(IPhotonViewCallback obj)
        {
            if (obj != null && !viewCallbacks.Contains(obj)) viewCallbacks.Add(obj);
        }

        public void RemoveCallbackTarget(IPhotonViewCallback obj) => viewCallbacks.Remove(obj);

        /// <summary>Hands the stream to each observed component that is IPunObservable, in order; false when there is none.</summary>
        internal bool Serialize(PhotonStream stream, PhotonMessageInfo info)
        {
            var observed = ObservedComponents.Where(c => c != null).OfType<IPunObservable>().ToArray();
            foreach (var component in observed) component.OnPhotonSerializeView(stream, info);
            return observed.Length > 0;
        }

        /// <summary>
        /// Runs the RPC where the targets include this client: at once for All / MasterClient, on a later frame via the server;
        /// online the others get it through the room server, which keeps buffered calls for later joiners (offline the room keeps them).
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            var room = PhotonNetwork.CurrentRoom;
            if (room == null) Debug.LogWarning($"RPC \"{methodName}\" sent outside a room: it runs on this client only, if at all.");
            var sender = PhotonNetwork.LocalPlayer;
            int timestamp = PhotonNetwork.ServerTimestamp;
            bool buffered = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered || target == RpcTarget.AllBufferedViaServer;
            bool viaServer = target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer;
            string to = viaServer ? "all" : target == RpcTarget.MasterClient ? (PhotonNetwork.IsMasterClient ? null : "master") : "others";
            if (to != null && Send(methodName, to, buffered, parameters)) viaServer = false;
            else if (room != null && buffered) room.BufferedRpcs.Add(new BufferedRpc { ViewId = viewId, MethodName = methodName, Parameters = parameters, Sender = sender, Timestamp = timestamp });
            switch (target)
            {
                case RpcTarget.All:
                case RpcTarget.AllBuffered:
                    Execute(methodName, parameters, sender, timestamp);
                    break;
                case RpcTarget.AllViaServer:
                case RpcTarget.AllBufferedViaServer:
                    if (viaServer) PhotonNetwork.Deliver(() => { if (this != null) Execute(methodName, parameters, sender, timestamp); });
                    break;
                case RpcTarget.MasterClient:
                    if (PhotonNetwork.IsMasterClient) Execute(methodName, parameters, sender, timestamp);
                    break;
            }
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (targetPlayer == null) { Debug.LogError($"RPC \"{methodName}\" has no target player."); return; }
            if (targetPlayer.IsLocal) Execute(methodName, parameters, PhotonNetwork.LocalPlayer, PhotonNetwork.ServerTimestamp);
            else Send(methodName, targetPlayer.ActorNumber.ToString(), false, parameters);
        }

        private bool Send(string methodName, string to, bool buffered, object[] parameters) =>
            PhotonNetwork.SendInRoom(new JObject { ["op"] = "rpc", ["to"] = to, ["cache"] = buffered, ["view"] = viewId, ["method"] = methodName, ["params"] = Wire.EncodeAll(parameters) });

        /// <summary>Calls every [PunRPC] method of that name on this GameObject's components whose parameters fit (with an optional trailing PhotonMessageInfo).</summary>
        internal void Execute(string methodName, object[] parameters, Player sender, int timestamp)
        {
            parameters = parameters ?? new object[0];
            var info = new PhotonMessageInfo(sender, timestamp, this);
            bool found = false;
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null) continue;
                if (!RpcMethods(behaviour.GetType()).TryGetValue(methodName, out var methods)) continue;
                foreach (var method in methods)
                {
                    var arguments = Arguments(method.GetParameters(), parameters, info);
                    if (arguments == null) continue;
                    found = true;
                    // As Photon's client does, what the method throws reaches the caller: the game's code of a local RPC, the dispatch of a received one.
                    method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                    break;
                }
            }
            if (!found) Debug.LogError($"PhotonView with ID {viewId} has no [PunRPC] method \"{methodName}\" that takes {parameters.Length} argument(s) on '{name}'.");
        }

        private static object[] Arguments(ParameterInfo[] declared, object[] parameters, PhotonMessageInfo info)
        {
            bool withInfo = declared.Length == parameters.Length + 1 && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (declared.Length != parameters.Length && !withInfo) return null;
            var arguments = new object[declared.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var type = declared[i].ParameterType;
                var value = parameters[i];
                // Photon sends an enum as its underlying integer, which fits an enum parameter of that integer type.
                if (type.IsEnum && value != null && value.GetType() == Enum.GetUnderlyingType(type)) value = Enum.ToObject(type, value);
                if (value == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(value)) return null;
                arguments[i] = value;
            }
            if (withInfo) arguments[declared.Length - 1] = info;
            return arguments;
        }

        private static Dictionary<string, List<MethodInfo>> RpcMethods(Type type)
        {
            if (rpcMethodsByType.TryGetValue(type, out var methods)) return methods;
            methods = new Dictionary<string, List<MethodInfo>>();
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!method.IsDefined(typeof(PunRPC), true)) continue;
                    if (!methods.TryGetValue(method.Name, out var list)) methods[method.Name] = list = new List<MethodInfo>();
                    if (!list.Any(m => m.GetBaseDefinition() == method.GetBaseDefinition())) list.Add(method);
                }
            }
            rpcMethodsByType[type] = methods;
            return methods;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    /// <summary>A behaviour with every connection, matchmaking, room and lobby callback as an empty virtual method; registered while enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        /// <summary>
        /// PUN's MonoBehaviourPunCallbacks also has further empty callbacks, such as
        /// OnPlayerPropertiesUpdate and OnFriendListUpdate, that this class does not declare.
        /// </summary>
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }

    /// <summary>Synchronises the transform of a rigidbody object; with no other players here, nothing is sent.</summary>
    public class PhotonRigidbodyView : MonoBehaviourPun, IPunObservable
    {
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(transform.position);
                stream.SendNext(transform.rotation);
            }
            else
            {
                // Reading puts the received position and rotation straight onto the transform, and
                // writing sends the transform's values. PUN's PhotonRigidbodyView instead sends
                // the Rigidbody's position and rotation, can also sync its velocity and angular
                // velocity, and moves a remote body toward the received values in FixedUpdate.
                transform.position = (Vector3)stream.ReceiveNext();
                transform.rotation = (Quaternion)stream.ReceiveNext();
            }
        }
    }
}

namespace Photon.Pun
{
    // PUN's small comparison helpers: true when two values differ by no more than the given precision.
    public static class PunExtensions
    {
        public static bool AlmostEquals(this Vector3 target, Vector3 second, float sqrMagnitudePrecision) =>
            (target - second).sqrMagnitude < sqrMagnitudePrecision;

        public static bool AlmostEquals(this float target, float second, float floatDiff) =>
            Mathf.Abs(target - second) < floatDiff;
    }
}
