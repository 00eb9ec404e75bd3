// Stand-in for the studio lounge framework (networking over Photon PUN): plain working replacement over the Photon stand-in.
using System;
using Bowser.Core;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bowser
{
    public enum NetworkErrorCode { None, FailedToConnect, FailedToCreateRoom, FailedToJoinRoom, RoomIsFull, Disconnected }

    public enum NetworkInterestGroup : byte { Default = 0, PaintingRoomPaint = 1 }

    public class BowserRoom
    {
        public string photonRoomName;
        public string publicRoomNumber;
        public string privateRoomCode;
        public bool IsPrivate => !string.IsNullOrEmpty(privateRoomCode);
        public override string ToString() => IsPrivate ? privateRoomCode : publicRoomNumber;
    }

    public class RoomDisplayInfo
    {
        public string roomNumber;
        public int playerCount;
        public int maxPlayers;
    }

    /// <summary>Connection and room events of the lounge, raised from the Photon stand-in's callbacks.</summary>
    public class NetworkManager : INetworkPlayerLeaveListener, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        public const string OfflineRoomName = "OfflineRoom";
        private readonly IBowserRoomTracking tracking;
        public string Version { get; } = "1";
        public bool IsTransitioning { get; private set; }

        public event Action onLeftRoom;
        public event Action onLostConnection;
        public event Action onJoinedRoom;
        public event Action<NetworkErrorCode> onFailedToJoinRoom;
        public event Action<Player> onPlayerEnteredRoom;
        public event Action<Player> onPlayerLeftRoom;

        public NetworkManager(IBowserRoomTracking tracking) { this.tracking = tracking; }

        public void SetupConnection()
        {
            PhotonNetwork.AddCallbackTarget(this);
            PhotonNetwork.GameVersion = Version;
        }

        public void SetupOfflineRoom()
        {
            IsTransitioning = true;
            PhotonNetwork.OfflineMode = true;
            if (!PhotonNetwork.InRoom) PhotonNetwork.CreateRoom(OfflineRoomName);
        }

        public void Tick() { }

        public void Stop() => PhotonNetwork.RemoveCallbackTarget(this);

        void IConnectionCallbacks.OnConnected() { }
        void IConnectionCallbacks.OnConnectedToMaster() { }
        void IConnectionCallbacks.OnDisconnected(DisconnectCause cause)
        {
            IsTransitioning = false;
            tracking?.TrackLostConnection(cause.ToString());
            onLostConnection?.Invoke();
        }
        void IMatchmakingCallbacks.OnCreatedRoom() { }
        void IMatchmakingCallbacks.OnCreateRoomFailed(short returnCode, string message)
        {
            IsTransitioning = false;
            tracking?.TrackCreateRoomFailed(returnCode, message);
            onFailedToJoinRoom?.Invoke(NetworkErrorCode.FailedToCreateRoom);
        }
        void IMatchmakingCallbacks.OnJoinedRoom() { IsTransitioning = false; onJoinedRoom?.Invoke(); }
        void IMatchmakingCallbacks.OnJoinRoomFailed(short returnCode, string message)
        {
            IsTransitioning = false;
            tracking?.TrackJoinRoomFailed(returnCode, message);
            onFailedToJoinRoom?.Invoke(NetworkErrorCode.FailedToJoinRoom);
        }
        void IMatchmakingCallbacks.OnJoinRandomFailed(short returnCode, string message) => ((IMatchmakingCallbacks)this).OnJoinRoomFailed(returnCode, message);
        void IMatchmakingCallbacks.OnLeftRoom() { tracking?.OnLeftRoom(); onLeftRoom?.Invoke(); }
        void IInRoomCallbacks.OnPlayerEnteredRoom(Player newPlayer) => onPlayerEnteredRoom?.Invoke(newPlayer);
        void IInRoomCallbacks.OnPlayerLeftRoom(Player otherPlayer) => onPlayerLeftRoom?.Invoke(otherPlayer);
        void IInRoomCallbacks.OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        void IInRoomCallbacks.OnMasterClientSwitched(Player newMasterClient) { }
    }

    /// <summary>Passes a PhotonView's serialization on to every registered target.</summary>
    public class PhotonObservableProxy : MonoBehaviour, IPunObservable
    {
        private readonly List<IPunObservable> targets = new List<IPunObservable>();
        private readonly List<KeyValuePair<IBowserPunObservable, Object>> handlerTargets = new List<KeyValuePair<IBowserPunObservable, Object>>();

        public void AddTarget(IPunObservable target) { if (!targets.Contains(target)) targets.Add(target); }
        public void RemoveTarget(IPunObservable target) => targets.Remove(target);
        public void AddHandlerTarget(IBowserPunObservable handler, Object instance) => handlerTargets.Add(new KeyValuePair<IBowserPunObservable, Object>(handler, instance));
        public void RemoveHandlerTarget(IBowserPunObservable handler, Object instance) => handlerTargets.RemoveAll(p => p.Key == handler && p.Value == instance);

        public void Stop()
        {
            targets.Clear();
            handlerTargets.Clear();
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            foreach (var target in targets.ToArray()) target.OnPhotonSerializeView(stream, info);
            foreach (var pair in handlerTargets.ToArray()) pair.Key.OnPhotonSerializeView(stream, info, pair.Value);
        }
    }
}

namespace Bowser.Core
{

    /// <summary>Sends a Rigidbody's motion to the other players and applies what it receives.</summary>
    public class BowserPhotonRigidbodyView : MonoBehaviour, IPunObservable
    {
        public bool forceLocalPhysicsOverriden;
        private Rigidbody body;

        private Rigidbody Body => body != null ? body : body = GetComponent<Rigidbody>();

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (Body == null) return;
            if (stream.IsWriting)
            {
                stream.SendNext(Body.position);
                stream.SendNext(Body.rotation);
                stream.SendNext(Body.velocity);
                stream.SendNext(Body.angularVelocity);
            }
            else
            {
                var position = (Vector3)stream.ReceiveNext();
                var rotation = (Quaternion)stream.ReceiveNext();
                var velocity = (Vector3)stream.ReceiveNext();
                var angular = (Vector3)stream.ReceiveNext();
                if (forceLocalPhysicsOverriden) return;
                Body.position = position;
                Body.rotation = rotation;
                Body.velocity = velocity;
                Body.angularVelocity = angular;
            }
        }
    }

    /// <summary>Sends a Transform's pose to the other players and applies what it receives.</summary>
    public class BowserPhotonTransformView : MonoBehaviour, IPunObservable
    {
        public bool synchronizePosition = true;
        public bool synchronizeRotation = true;

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                if (synchronizePosition) stream.SendNext(transform.localPosition);
                if (synchronizeRotation) stream.SendNext(transform.localRotation);
            }
            else
            {
                if (synchronizePosition) transform.localPosition = (Vector3)stream.ReceiveNext();
                if (synchronizeRotation) transform.localRotation = (Quaternion)stream.ReceiveNext();
            }
        }
    }

    public class NetworkHeartbeatManagerData : MonoBehaviour
    {
        public float heartbeatTimeout = 10f;
    }

    /// <summary>Keeps master-owned views with the current master client.</summary>
    public class NetworkHeartbeatManager : IInRoomCallbacks
    {
        private readonly NetworkHeartbeatManagerData data;
        private readonly NetworkManager networkManager;
        private readonly List<PhotonView> masterOwnedViews = new List<PhotonView>();

        public NetworkHeartbeatManager(NetworkHeartbeatManagerData data, NetworkManager networkManager, Alert alert)
        {
            this.data = data;
            this.networkManager = networkManager;
            PhotonNetwork.AddCallbackTarget(this);
        }

        public void RegisterMasterOwnedPhotonView(PhotonView view)
        {
            if (view == null || masterOwnedViews.Contains(view)) return;
            masterOwnedViews.Add(view);
            if (PhotonNetwork.IsMasterClient && !view.IsMine) view.TransferOwnership(PhotonNetwork.LocalPlayer);
        }

        public void Tick()
        {
            masterOwnedViews.RemoveAll(v => v == null);
            if (!PhotonNetwork.IsMasterClient) return;
            foreach (var view in masterOwnedViews)
                if (!view.IsMine && (view.Owner == null || view.Owner.IsInactive)) view.TransferOwnership(PhotonNetwork.LocalPlayer);
        }

        public void Stop() => PhotonNetwork.RemoveCallbackTarget(this);

        void IInRoomCallbacks.OnPlayerEnteredRoom(Player newPlayer) { }
        void IInRoomCallbacks.OnPlayerLeftRoom(Player otherPlayer) { }
        void IInRoomCallbacks.OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        void IInRoomCallbacks.OnMasterClientSwitched(Player newMasterClient)
        {
            if (!newMasterClient.IsLocal) return;
            foreach (var view in masterOwnedViews)
                if (view != null && !view.IsMine) view.TransferOwnership(newMasterClient);
        }
    }
}

namespace Bowser
{
    public class BowserPhotonPrefabPoolEntry : MonoBehaviour
    {
        public Component primaryComponent;
        public string prefabId;
        public bool inUse;
    }

    public class BowserPhotonPrefabPoolData : MonoBehaviour
    {
        [Serializable]
        public class PoolDefinition
        {
            public BowserPhotonPrefabPoolEntry prefab;
            public int size = 1;
            public int growthCount = 1;
        }

        public PoolDefinition[] pools = new PoolDefinition[0];
    }

    /// <summary>Prefab pool handed to Photon: instances are made ahead, kept inactive when released and reused.</summary>
    public class BowserPhotonPrefabPool : IPunPrefabPool
    {
        private class Pool
        {
            public BowserPhotonPrefabPoolEntry prefab;
            public int growthCount;
            public Action<BowserPhotonPrefabPoolEntry> onNewInstance;
            public readonly Stack<BowserPhotonPrefabPoolEntry> free = new Stack<BowserPhotonPrefabPoolEntry>();
            public readonly List<BowserPhotonPrefabPoolEntry> all = new List<BowserPhotonPrefabPoolEntry>();
        }

        private readonly Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
        private readonly IPunPrefabPool previousPool;

        public BowserPhotonPrefabPool(BowserPhotonPrefabPoolData data)
        {
            previousPool = PhotonNetwork.PrefabPool;
            PhotonNetwork.PrefabPool = this;
            if (data == null) return;
            foreach (var definition in data.pools)
                if (definition?.prefab != null) CreatePool(definition.prefab, definition.size, definition.growthCount, null);
        }

        public void CreatePool(BowserPhotonPrefabPoolEntry prefab, int size, int growthCount, Action<BowserPhotonPrefabPoolEntry> onNewInstance)
        {
            string id = prefab.gameObject.name;
            if (!pools.TryGetValue(id, out var pool)) pools[id] = pool = new Pool { prefab = prefab };
            pool.growthCount = growthCount;
            if (onNewInstance != null)
            {
                pool.onNewInstance += onNewInstance;
                foreach (var existing in pool.all) onNewInstance(existing);
            }
            Grow(pool, size - pool.all.Count);
        }

        private void Grow(Pool pool, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var prefabObject = pool.prefab.gameObject;
                bool wasActive = prefabObject.activeSelf;
                prefabObject.SetActive(false);
                var instance = Object.Instantiate(prefabObject).GetComponent<BowserPhotonPrefabPoolEntry>();
                prefabObject.SetActive(wasActive);
                instance.name = prefabObject.name;
                instance.prefabId = prefabObject.name;
                pool.all.Add(instance);
                pool.free.Push(instance);
                pool.onNewInstance?.Invoke(instance);
            }
        }

        public bool HasInstanceOf(string prefabId) => pools.ContainsKey(prefabId);
        public int NumberOfInstancesLeft(string prefabId) => pools.TryGetValue(prefabId, out var pool) ? pool.free.Count : 0;

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!pools.TryGetValue(prefabId, out var pool))
                return previousPool != null && previousPool != this ? previousPool.Instantiate(prefabId, position, rotation) : null;
            if (pool.free.Count == 0) Grow(pool, pool.growthCount);
            if (pool.free.Count == 0) { Debug.LogWarning($"[BowserPhotonPrefabPool] pool {prefabId} is empty"); return null; }
            var entry = pool.free.Pop();
            entry.inUse = true;
            entry.transform.position = position;
            entry.transform.rotation = rotation;
            foreach (var listener in entry.GetComponents<IBowserPhotonPrefabPoolListener>()) listener.OnPoolInstantiate();
            return entry.gameObject;
        }

        public void Destroy(GameObject gameObject)
        {
            if (gameObject == null) return;
            var entry = gameObject.GetComponent<BowserPhotonPrefabPoolEntry>();
            if (entry == null || entry.prefabId == null || !pools.TryGetValue(entry.prefabId, out var pool)) { Object.Destroy(gameObject); return; }
            if (!entry.inUse) return;
            entry.inUse = false;
            foreach (var listener in entry.GetComponents<IBowserPhotonPrefabPoolListener>()) listener.OnPoolDestroy();
            gameObject.SetActive(false);
            pool.free.Push(entry);
        }

        public void Stop()
        {
            foreach (var pool in pools.Values)
                foreach (var entry in pool.all)
                {
                    if (entry == null) continue;
                    foreach (var listener in entry.GetComponents<IBowserPhotonPrefabPoolListener>()) listener.OnPoolUnload();
                    Object.Destroy(entry.gameObject);
                }
            pools.Clear();
            if (PhotonNetwork.PrefabPool == this) PhotonNetwork.PrefabPool = previousPool ?? new DefaultPool();
        }
    }
}
