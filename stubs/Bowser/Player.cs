// Stand-in for the studio lounge framework (Bowser.Core players, avatars, grabbing, muting and blocking): plain working replacement; senses no hands.
using System;
using Bowser.Core;
using System.Collections.Generic;
using System.Linq;
using Bowser.Legacy;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bowser
{
    public enum Handedness { Left, Right }

    public static class HandednessUtil
    {
        public static Handedness FromDevice(RGXR_Device device) => RGXRDevices.IsLeft(device) ? Handedness.Left : Handedness.Right;
        public static RGXR_Device ToDevice(Handedness handedness) => handedness == Handedness.Left ? RGXR_Device.LeftController : RGXR_Device.RightController;
    }

    public interface INetworkPlayerLeaveListener { event Action<Player> onPlayerLeftRoom; }
}

namespace Bowser.Core
{
    public class OutOfBoundsData : MonoBehaviour
    {
        public float minimumHeight = -10f;
    }

    public class HandPoseDefinition : ScriptableObject { }

    public class HandPoseList : ScriptableObject
    {
        public List<HandPoseDefinition> handPoses = new List<HandPoseDefinition>();
    }

    public class HandReferences : MonoBehaviour
    {
        public Transform wrist;
        public Transform physicalHand;
        public Grabber grabber;
    }

    public class PlayerData : MonoBehaviour
    {
        public Transform headset;
        public Transform avatarHead;
        public Transform avatarBody;
        public HandReferences leftHandReferences;
        public HandReferences rightHandReferences;
        public BowserAvatarVisualsData visualsData;
        public IBowserAvatarVisuals visualsInstance;
        public Bowser.Voice.VoiceRecorder recorder;
        public AudioSource speakerAudioSource;
        public bool isNetworked;
        public PhotonView photonView => GetComponent<PhotonView>();
        public HandReferences GetHandReferences(Handedness handedness) => handedness == Handedness.Left ? leftHandReferences : rightHandReferences;

        /// <summary>The avatar's hands as its visitor holds them, sent by the visitor's client (LocalPlayer.Tick) to the others.</summary>
        [PunRPC]
        private void BowserAvatarHandsRPC(Vector3 left, Quaternion leftRotation, Vector3 right, Quaternion rightRotation)
        {
            leftHandReferences?.transform.SetPositionAndRotation(left, leftRotation);
            rightHandReferences?.transform.SetPositionAndRotation(right, rightRotation);
        }
    }

    public abstract class BowserAvatarVisualsData : MonoBehaviour
    {
        public PhotonView photonView;
        public GameObject namePlateParent;
        public TMPro.TextMeshPro nameTag;
        public TMPro.TextMeshPro rankTag;
        public Renderer[] avatarRenderers = new Renderer[0];
        public Collider[] avatarColliders = new Collider[0];
    }

    public interface IBowserAvatarVisuals
    {
        void OnAvatarInstantiated();
        void OnAvatarReturnedToPool();
        void Tick();
        void SetHandPose(bool isLeft, HandPoseDefinition handPose);
        void SetBlendHandPose(bool isLeft, HandPoseDefinition handPose, float value);
        void Stop();
    }

    public interface IAvatarVisualsCreator
    {
        IBowserAvatarVisuals CreateVisuals(PlayerData avatar);
    }

    public interface ITalkingPlayerIconDisplay { void SetMutedIconActive(bool muted); void SetTalkingIconActive(bool isTalking); }
    public interface IHideable { void Hide(bool hide); }

    public interface IPlayerManager
    {
        int LocalPlayerActorNumber { get; }
        int PlayerCount { get; }
        string GetPlayerName(int actorNumber);
        string GetPlayerId(int actorNumber);
    }

    /// <summary>The players of the current room, as the Photon stand-in lists them.</summary>
    public class PlayerManager : IPlayerManager
    {
        private readonly NetworkManager networkManager;
        private readonly List<int> fakePlayers = new List<int>();
        public event Action<int> OnRemotePlayerEnterRoom;
        public event Action<int> OnRemotePlayerLeftRoom;

        public PlayerManager(NetworkManager networkManager)
        {
            this.networkManager = networkManager;
            networkManager.onPlayerEnteredRoom += Entered;
            networkManager.onPlayerLeftRoom += Left;
        }

        private void Entered(Player player) => OnRemotePlayerEnterRoom?.Invoke(player.ActorNumber);
        private void Left(Player player) => OnRemotePlayerLeftRoom?.Invoke(player.ActorNumber);

        public int LocalPlayerActorNumber => PhotonNetwork.LocalPlayer.ActorNumber;
        public int PlayerCount => PhotonNetwork.PlayerList.Length + fakePlayers.Count;
        public int MaxPlayerCount => PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.MaxPlayers > 0 ? PhotonNetwork.CurrentRoom.MaxPlayers : BowserRouting.MaxPlayersPerRoom;

        private static Player Find(int actorNumber) => PhotonNetwork.PlayerList.FirstOrDefault(p => p.ActorNumber == actorNumber);
        public string GetPlayerName(int actorNumber) => Find(actorNumber)?.NickName ?? (fakePlayers.Contains(actorNumber) ? $"Fake {actorNumber}" : string.Empty);
        public string GetPlayerId(int actorNumber) => actorNumber.ToString();
        public int GetPlayerRank(int actorNumber) => 0;
        public int[] GetPlayerCustomizations(int actorNumber) => new int[0];

        public int DebugAddNewFakePlayer()
        {
            int actor = 1000 + fakePlayers.Count;
            fakePlayers.Add(actor);
            OnRemotePlayerEnterRoom?.Invoke(actor);
            return actor;
        }

        public bool DebugRemoveLastFakePlayer(out int actorNumber)
        {
            actorNumber = -1;
            if (fakePlayers.Count == 0) return false;
            actorNumber = fakePlayers[fakePlayers.Count - 1];
            fakePlayers.RemoveAt(fakePlayers.Count - 1);
            OnRemotePlayerLeftRoom?.Invoke(actorNumber);
            return true;
        }

        public void Stop()
        {
            networkManager.onPlayerEnteredRoom -= Entered;
            networkManager.onPlayerLeftRoom -= Left;
        }
    }

    public class AvatarHandlerData : MonoBehaviour
    {
        public PlayerData avatarPrefab;
    }

    /// <summary>Keeps the avatars of the room and their visuals.</summary>
    public class AvatarHandler
    {
        private readonly AvatarHandlerData data;
        private readonly IAvatarVisualsCreator visualsCreator;
        private readonly Dictionary<int, PlayerData> avatars = new Dictionary<int, PlayerData>();
        private readonly Dictionary<PlayerData, HashSet<string>> hideReasons = new Dictionary<PlayerData, HashSet<string>>();
        public event Action<PlayerData> OnAvatarReady;
        public event Action<PlayerData> OnAvatarRemoved;

        public AvatarHandler(AvatarHandlerData data, BowserPhotonPrefabPool pool, IAvatarVisualsCreator visualsCreator)
        {
            this.data = data;
            this.visualsCreator = visualsCreator;
            // The avatar prefab is pooled; each instance hears when the network hands it out and takes it back.
            var entry = data != null && data.avatarPrefab != null ? data.avatarPrefab.GetComponent<BowserPhotonPrefabPoolEntry>() : null;
            if (pool != null && entry != null) pool.CreatePool(entry, 1, 1, instance => instance.gameObject.AddComponent<PooledAvatar>().handler = this);
        }

        /// <summary>A pooled avatar handed out (its creator known): its visuals are built; another visitor's joins the room's avatars (LocalPlayer adds its own).</summary>
        private void HandedOut(PlayerData avatar)
        {
            if (avatar.visualsInstance == null && visualsCreator != null) avatar.visualsInstance = visualsCreator.CreateVisuals(avatar);
            var view = avatar.photonView;
            if (view == null || view.CreatorActorNr == PhotonNetwork.LocalPlayer.ActorNumber) return;
            avatar.isNetworked = true;
            AddAvatar(view.CreatorActorNr, avatar);
        }

        private class PooledAvatar : MonoBehaviour, IBowserPhotonPrefabPoolListener
        {
            public AvatarHandler handler;
            // The network activates an instance once its views have their creator.
            private void OnEnable() { if (GetComponent<PlayerData>() is PlayerData avatar) handler.HandedOut(avatar); }
            public void OnPoolInstantiate() { }
            public void OnPoolDestroy()
            {
                var avatar = GetComponent<PlayerData>();
                if (avatar != null && handler.GetAvatar(avatar.photonView.CreatorActorNr) == avatar) handler.RemoveAvatar(avatar.photonView.CreatorActorNr);
            }
            public void OnPoolUnload() { }
        }

        public IReadOnlyList<PlayerData> ActiveAvatars => avatars.Values.ToArray();

        public void AddAvatar(int actorNumber, PlayerData avatar)
        {
            avatars[actorNumber] = avatar;
            Debug.Log($"[AvatarHandler] avatar of actor {actorNumber} ready");
            if (avatar.visualsInstance == null && visualsCreator != null) avatar.visualsInstance = visualsCreator.CreateVisuals(avatar);
            avatar.visualsInstance?.OnAvatarInstantiated();
            OnAvatarReady?.Invoke(avatar);
        }

        public void RemoveAvatar(int actorNumber)
        {
            if (!avatars.TryGetValue(actorNumber, out var avatar)) return;
            avatars.Remove(actorNumber);
            avatar.visualsInstance?.OnAvatarReturnedToPool();
            avatar.visualsInstance?.Stop();
            OnAvatarRemoved?.Invoke(avatar);
        }

        public bool HasAvatar(int actorNumber) => avatars.ContainsKey(actorNumber);
        public PlayerData GetAvatar(int actorNumber) => avatars.TryGetValue(actorNumber, out var avatar) ? avatar : null;
        public PlayerData GetLocalAvatar() => GetAvatar(PhotonNetwork.LocalPlayer.ActorNumber);
        public IBowserAvatarVisuals TryGettingAvatarVisuals(int actorNumber) => GetAvatar(actorNumber)?.visualsInstance;

        public void HideLocally(PlayerData avatar, string reason)
        {
            if (!hideReasons.TryGetValue(avatar, out var reasons)) hideReasons[avatar] = reasons = new HashSet<string>();
            reasons.Add(reason);
            (avatar.visualsInstance as IHideable)?.Hide(true);
        }

        public void ShowLocally(PlayerData avatar, string reason)
        {
            if (hideReasons.TryGetValue(avatar, out var reasons) && reasons.Remove(reason) && reasons.Count == 0)
                (avatar.visualsInstance as IHideable)?.Hide(false);
        }

        public void Tick()
        {
            foreach (var avatar in avatars.Values.ToArray()) avatar.visualsInstance?.Tick();
        }

        public void Stop()
        {
            foreach (var actor in avatars.Keys.ToArray()) RemoveAvatar(actor);
        }
    }

    public class MuteRequestManager
    {
        private readonly Dictionary<int, HashSet<string>> requests = new Dictionary<int, HashSet<string>>();

        public void SetRequest(int actorNumber, string reason, bool muted)
        {
            if (!requests.TryGetValue(actorNumber, out var reasons)) requests[actorNumber] = reasons = new HashSet<string>();
            if (muted) reasons.Add(reason); else reasons.Remove(reason);
        }

        public bool IsMuted(int actorNumber) => requests.TryGetValue(actorNumber, out var reasons) && reasons.Count > 0;
    }

    public class MuteManager
    {
        private readonly AvatarHandler avatarHandler;
        private readonly PlayerManager playerManager;
        private readonly MuteRequestManager requests;
        public event Action<int, bool> OnPlayerMuteChanged;

        public MuteManager(AvatarHandler avatarHandler, PlayerManager playerManager, MuteRequestManager requests)
        {
            this.avatarHandler = avatarHandler;
            this.playerManager = playerManager;
            this.requests = requests;
        }

        public bool IsPlayerMuted(int actorNumber) => requests.IsMuted(actorNumber);

        public void SetPlayerMuted(int actorNumber, bool muted, string reason, bool notify)
        {
            bool before = IsPlayerMuted(actorNumber);
            requests.SetRequest(actorNumber, reason, muted);
            RefreshSpeakerMuteSetting(actorNumber);
            if (notify && before != IsPlayerMuted(actorNumber)) OnPlayerMuteChanged?.Invoke(actorNumber, IsPlayerMuted(actorNumber));
        }

        public void RefreshSpeakerMuteSetting(int actorNumber)
        {
            var avatar = avatarHandler.GetAvatar(actorNumber);
            var speaker = avatar != null ? avatar.speakerAudioSource : null;
            if (speaker != null) speaker.mute = IsPlayerMuted(actorNumber);
        }

        public void Stop() { }
    }

    public class BlockManagerData : MonoBehaviour { }

    /// <summary>Players blocked by the local player and players who blocked it; the blocking service is absent, so lists start empty.</summary>
    public class BlockManager
    {
        private readonly PlayerManager playerManager;
        private readonly MuteManager muteManager;
        private readonly IBlockTracking tracking;
        private readonly HashSet<string> blocked = new HashSet<string>();
        private readonly HashSet<string> blockedBy = new HashSet<string>();
        public bool HasLoadedBlockedList { get; private set; } = true;
        public event Action<int, bool> OnPlayerBlockedByLocalPlayerUpdate;
        public event Action OnLocalPlayerBlockedByChanged;
        public const string MuteReason = "Blocked";

        public BlockManager(BlockManagerData data, AvatarHandler avatarHandler, PlayerManager playerManager, MuteManager muteManager, IBlockTracking tracking,
            ExponentialBackoffStrategy backoff, Fidelity.Authentication.AuthenticationService authenticationService, string serviceUrl)
        {
            this.playerManager = playerManager;
            this.muteManager = muteManager;
            this.tracking = tracking;
        }

        public bool HasLocalPlayerBlockedPlayer(string playerId) => blocked.Contains(playerId);
        public bool IsLocalPlayerBlockedByPlayer(string playerId) => blockedBy.Contains(playerId);
        public bool HasBlockedPlayer(Player player) => player != null && (HasLocalPlayerBlockedPlayer(playerManager.GetPlayerId(player.ActorNumber)) || IsLocalPlayerBlockedByPlayer(playerManager.GetPlayerId(player.ActorNumber)));

        public void BlockPlayer(int actorNumber) => SetBlocked(actorNumber, true);
        public void UnblockPlayer(int actorNumber) => SetBlocked(actorNumber, false);

        public void SetBlockedBy(string playerId, bool isBlocking)
        {
            if (isBlocking ? blockedBy.Add(playerId) : blockedBy.Remove(playerId)) OnLocalPlayerBlockedByChanged?.Invoke();
        }

        private void SetBlocked(int actorNumber, bool block)
        {
            string id = playerManager.GetPlayerId(actorNumber);
            if (!(block ? blocked.Add(id) : blocked.Remove(id))) return;
            muteManager.SetPlayerMuted(actorNumber, block, MuteReason, true);
            tracking?.OnBlockedPlayer(block);
            OnPlayerBlockedByLocalPlayerUpdate?.Invoke(actorNumber, block);
        }

        public void Stop() { }
    }

    public class TalkingPlayerHandler
    {
        private readonly MuteManager muteManager;
        private readonly BlockManager blockManager;
        private readonly IPlayerManager playerManager;
        private readonly List<PlayerData> avatars = new List<PlayerData>();

        public TalkingPlayerHandler(MuteManager muteManager, BlockManager blockManager, IPlayerManager playerManager)
        {
            this.muteManager = muteManager;
            this.blockManager = blockManager;
            this.playerManager = playerManager;
        }

        public void OnAvatarReady(PlayerData avatar) { if (!avatars.Contains(avatar)) avatars.Add(avatar); }
        public void OnAvatarRemoved(PlayerData avatar) => avatars.Remove(avatar);

        public void Tick()
        {
            foreach (var avatar in avatars)
            {
                if (avatar == null || !(avatar.visualsInstance is ITalkingPlayerIconDisplay display)) continue;
                var speaker = avatar.speakerAudioSource;
                int actor = avatar.photonView != null ? avatar.photonView.OwnerActorNr : 0;
                display.SetMutedIconActive(muteManager.IsPlayerMuted(actor));
                display.SetTalkingIconActive(speaker != null && speaker.isPlaying && !muteManager.IsPlayerMuted(actor));
            }
        }
    }

    /// <summary>Waiting times that double after each failure, up to a maximum.</summary>
    public class ExponentialBackoffStrategy
    {
        private readonly float initialDelay;
        private readonly float maxDelay;
        public int Failures { get; private set; }

        public ExponentialBackoffStrategy(float initialDelay, float maxDelay)
        {
            this.initialDelay = initialDelay;
            this.maxDelay = maxDelay;
        }

        public float NextDelay() => Mathf.Min(maxDelay, initialDelay * Mathf.Pow(2f, Failures++));
        public void Reset() => Failures = 0;
    }

    public class GrabSpamDebug : MonoBehaviour { }

    public class BowserParticlePoolData : MonoBehaviour
    {
        public List<ParticleSystem> effects = new List<ParticleSystem>();
    }

    /// <summary>Plays named particle effects from reused instances.</summary>
    public class BowserParticlePool
    {
        private readonly BowserParticlePoolData data;
        private readonly Dictionary<string, List<ParticleSystem>> instances = new Dictionary<string, List<ParticleSystem>>();

        public BowserParticlePool(BowserParticlePoolData data) { this.data = data; }

        public ParticleSystem PlayEffectAt(string effectName, Vector3 position, Quaternion rotation, bool networked)
        {
            if (!instances.TryGetValue(effectName, out var list)) instances[effectName] = list = new List<ParticleSystem>();
            var instance = list.FirstOrDefault(p => p != null && !p.isPlaying);
            if (instance == null)
            {
                var prefab = data?.effects.FirstOrDefault(e => e != null && e.name == effectName);
                if (prefab == null) return null;
                instance = Object.Instantiate(prefab);
                list.Add(instance);
            }
            instance.transform.position = position;
            instance.transform.rotation = rotation;
            instance.Play();
            return instance;
        }

        public void Tick() { }
    }

    public class HighlightHandler
    {
        private readonly HashSet<GameObject> highlighted = new HashSet<GameObject>();
        public void SetHighlighted(GameObject target, bool on) { if (on) highlighted.Add(target); else highlighted.Remove(target); }
        public bool IsHighlighted(GameObject target) => highlighted.Contains(target);
        public void Tick() => highlighted.RemoveWhere(g => g == null);
    }

}

namespace Bowser
{
    /// <summary>Timed haptic pulses per device; the devices feel nothing.</summary>
    public class HapticsHelper
    {
        private readonly Dictionary<RGXR_Device, float> endTimes = new Dictionary<RGXR_Device, float>();

        public void StartHaptic(float amplitude, RGXR_Device device, float duration = float.PositiveInfinity)
        {
            endTimes[device] = Time.time + duration;
            BowserXR.PlayHaptics(device, amplitude, duration);
        }

        public void StopHaptic(RGXR_Device device) => endTimes.Remove(device);
        public bool IsPlayingHaptics(RGXR_Device device) => endTimes.TryGetValue(device, out var end) && end > Time.time;

        public void Tick()
        {
            foreach (var device in endTimes.Where(p => p.Value <= Time.time).Select(p => p.Key).ToArray()) endTimes.Remove(device);
        }
    }
}
