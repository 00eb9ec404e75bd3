// Stand-in for the studio lounge framework (Bowser.Core grabbing and the local player): plain working replacement; no hands are tracked.
using System;
using Bowser.Core;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bowser.Core
{
    public interface ILocalGrabEvents
    {
        delegate void OnGrabBeginHandler(LocalPlayer localPlayer, RGXR_Device device);
        delegate void OnGrabEndHandler(Vector3 throwForce);
    }

    public interface IHandGrabbingBlocker { bool IsGrabbingBlocked(Handedness hand); }

    /// <summary>A networked object players can pick up.</summary>
    public class GrabbableData : MonoBehaviour
    {
        public delegate void OnRemoteGrabBeginHandler(PlayerData remotePlayer, RGXR_Device device);
        public delegate void OnRemoteGrabEndHandler();

        [Serializable]
        public class GrabOffsets
        {
            public Vector3 grabOffsetLeft;
            public Vector3 grabOffsetRight;
            public Vector3 grabRotationOffsetLeft;
            public Vector3 grabRotationOffsetRight;
            public Vector3 GetGrabOffset(bool isLeftHand) => isLeftHand ? grabOffsetLeft : grabOffsetRight;
            public void SetGrabOffset(bool isLeftHand, Vector3 offset) { if (isLeftHand) grabOffsetLeft = offset; else grabOffsetRight = offset; }
        }

        public PhotonView photonView;
        public PhotonObservableProxy observableProxy;
        public Rigidbody rigidBody;
        public HandPoseDefinition handPose;
        public GrabOffsets grabOffsets = new GrabOffsets();
        public bool localGrabbingEnabled = true;
        public bool distanceGrabEnabled;
        public bool forceKinematic;

        public LocalPlayer locallyGrabbedBy { get; private set; }
        public RGXR_Device localInputDevice { get; private set; }
        public RGXR_Device localInputSecondHandDevice { get; private set; }
        public PlayerData remotelyGrabbedBy { get; private set; }

        public event ILocalGrabEvents.OnGrabBeginHandler OnGrabBegin;
        public event ILocalGrabEvents.OnGrabEndHandler OnGrabEnd;
        public event OnRemoteGrabBeginHandler OnRemoteGrabBegin;
        public event OnRemoteGrabEndHandler OnRemoteGrabEnd;
        public event Action<Collision> OnCollided;

        public bool IsLocallyGrabbed => locallyGrabbedBy != null;
        public bool IsRemoteGrabbed => remotelyGrabbedBy != null;
        public bool IsGrabbed => IsLocallyGrabbed || IsRemoteGrabbed;
        public bool IsHeldInLeft => IsLocallyGrabbed && localInputDevice == RGXR_Device.Left;
        public bool IsLocalGrabbedWithTwoHands => IsLocallyGrabbed && localInputSecondHandDevice != RGXR_Device.None;
        public Handedness HeldByHand => HandednessUtil.FromDevice(localInputDevice);

        internal void BeginLocalGrab(LocalPlayer player, RGXR_Device device)
        {
            if (IsLocallyGrabbed && device != localInputDevice) { localInputSecondHandDevice = device; return; }
            locallyGrabbedBy = player;
            localInputDevice = device;
            if (photonView != null && !photonView.IsMine) photonView.RequestOwnership();
            if (rigidBody != null) rigidBody.isKinematic = true;
            OnGrabBegin?.Invoke(player, device);
        }

        internal void EndLocalGrab(Vector3 throwForce)
        {
            if (!IsLocallyGrabbed) return;
            locallyGrabbedBy = null;
            localInputDevice = RGXR_Device.None;
            localInputSecondHandDevice = RGXR_Device.None;
            if (rigidBody != null)
            {
                rigidBody.isKinematic = forceKinematic;
                if (!forceKinematic) rigidBody.velocity = throwForce;
            }
            OnGrabEnd?.Invoke(throwForce);
        }

        public void BeginRemoteGrab(PlayerData player, RGXR_Device device) { remotelyGrabbedBy = player; OnRemoteGrabBegin?.Invoke(player, device); }
        public void EndRemoteGrab() { if (remotelyGrabbedBy == null) return; remotelyGrabbedBy = null; OnRemoteGrabEnd?.Invoke(); }

        public void OnCollisionEnter(Collision collision) => OnCollided?.Invoke(collision);

        public void Stop()
        {
            EndLocalGrab(Vector3.zero);
            EndRemoteGrab();
        }
    }

    public class GrabTriggerData : MonoBehaviour
    {
        public bool distanceGrabEnabled;
        public Action<LocalPlayer> onGrab;
    }

    /// <summary>Registered grabbables, their spawn poses and reset callbacks.</summary>
    public class GrabbableHandler
    {
        private class Entry
        {
            public Vector3 position;
            public Quaternion rotation;
            public Action onReset;
        }

        private readonly Dictionary<GrabbableData, Entry> grabbables = new Dictionary<GrabbableData, Entry>();
        private readonly List<GrabTriggerData> triggers = new List<GrabTriggerData>();
        private readonly IGrabbableTriggerHandler triggerHandler;
        private readonly IGrabbableTracking tracking;

        public GrabbableHandler(AvatarHandler avatarHandler, HighlightHandler highlightHandler, BowserParticlePool particlePool, IGrabbableTracking tracking,
            NetworkHeartbeatManager heartbeatManager, IGrabbableTriggerHandler triggerHandler, LayerMask grabbablesLayerMask)
        {
            this.tracking = tracking;
            this.triggerHandler = triggerHandler;
        }

        public IEnumerable<GrabbableData> Grabbables => grabbables.Keys;

        public void RegisterGrabbableInstance(GrabbableData grabbable)
        {
            if (grabbable == null || grabbables.ContainsKey(grabbable)) return;
            grabbables[grabbable] = new Entry { position = grabbable.transform.position, rotation = grabbable.transform.rotation };
            grabbable.OnGrabBegin += (player, device) =>
            {
                triggerHandler?.OnGrab(grabbable.transform, grabbable.name);
                tracking?.OnGrab(grabbable.name, device.ToString(), new Fidelity.Telemetry.TrackingParameter[0]);
            };
            grabbable.OnGrabEnd += force => tracking?.OnGrabEnd(grabbable.name, grabbable.localInputDevice.ToString(), force, Vector3.zero, new Fidelity.Telemetry.TrackingParameter[0]);
        }

        public void RegisterGrabTrigger(GrabTriggerData trigger) { if (trigger != null && !triggers.Contains(trigger)) triggers.Add(trigger); }

        public void SetOnResetCallback(GrabbableData grabbable, Action onReset)
        {
            RegisterGrabbableInstance(grabbable);
            grabbables[grabbable].onReset = onReset;
        }

        public void Respawn(GrabbableData grabbable)
        {
            if (grabbable == null || !grabbables.TryGetValue(grabbable, out var entry)) return;
            grabbable.Stop();
            grabbable.transform.position = entry.position;
            grabbable.transform.rotation = entry.rotation;
            if (grabbable.rigidBody != null) { grabbable.rigidBody.velocity = Vector3.zero; grabbable.rigidBody.angularVelocity = Vector3.zero; }
            entry.onReset?.Invoke();
        }

        public void AvoidOngoingReset(GrabbableData grabbable) { }

        public bool IsHoldingAny(RGXR_Device device) => grabbables.Keys.Any(g => g != null && g.IsLocallyGrabbed && (g.localInputDevice == device || g.localInputSecondHandDevice == device));

        private LocalPlayer localPlayer;
        private readonly Dictionary<RGXR_Device, bool> gripWas = new Dictionary<RGXR_Device, bool>();
        private readonly Dictionary<GrabbableData, Pose> holdOffsets = new Dictionary<GrabbableData, Pose>();

        internal void SetLocalPlayer(LocalPlayer player) => localPlayer = player;

        /// <summary>
        /// Grabbing with the controllers: pressing the grip grabs the grabbable the controller's ray hits first (a distance grab;
        /// registered or not, as a book's page corners are), which then follows the controller keeping its offset; letting go
        /// of the grip drops it. A part of another grabbable (a bow's string, a book's page corner) stays on its owner, whose
        /// own code moves it (the string rests where the bow's animation puts it).
        /// </summary>
        public void Tick()
        {
            if (localPlayer == null) return;
            foreach (var device in new[] { RGXR_Device.Left, RGXR_Device.Right })
            {
                Vector3 handPosition = BowserXR.GetDeviceVector3(device);
                Quaternion handRotation = BowserXR.GetDeviceQuaternion(device);
                bool grip = BowserXR.GetDeviceFloat(device, RGXR_Float.PrimaryGrip) > 0.5f;
                gripWas.TryGetValue(device, out bool was);
                gripWas[device] = grip;
                if (grip && !was)
                {
                    var target = Physics.RaycastAll(new Ray(handPosition, handRotation * Vector3.forward)).OrderBy(h => h.distance)
                        .Select(h => h.collider.GetComponentInParent<GrabbableData>()).FirstOrDefault(g => g != null && !g.IsGrabbed);
                    if (target != null && localPlayer.TryGrabbing(device, target))
                    {
                        var inverse = Quaternion.Inverse(handRotation);
                        holdOffsets[target] = new Pose(inverse * (target.transform.position - handPosition), inverse * target.transform.rotation);
                        Debug.Log($"[Grab] {device} grabs {target.name}");
                    }
                }
                else if (!grip && was) localPlayer.DropGrabbableInHand(device);
                foreach (var held in holdOffsets.Keys.Where(g => g != null && g.IsLocallyGrabbed && g.localInputDevice == device
                    && (g.transform.parent == null || g.transform.parent.GetComponentInParent<GrabbableData>() == null)))
                    held.transform.SetPositionAndRotation(handPosition + handRotation * holdOffsets[held].position, handRotation * holdOffsets[held].rotation);
            }
        }

        public void LateTick() { }
        public void Stop()
        {
            foreach (var grabbable in grabbables.Keys) if (grabbable != null) grabbable.Stop();
            grabbables.Clear();
            triggers.Clear();
        }
    }

    public class Grabber : MonoBehaviour
    {
        public Transform attachPoint;
    }

    /// <summary>Works out each frame whether objects are in view and in range of the headset.</summary>
    public class ObjectVisibilityHandler
    {
        private readonly Transform headset;
        private readonly ObjectVisibilityData[] objects;

        public ObjectVisibilityHandler(Transform headset, ObjectVisibilityData[] objects)
        {
            this.headset = headset;
            this.objects = objects ?? new ObjectVisibilityData[0];
        }

        public void Tick()
        {
            if (headset == null) return;
            foreach (var data in objects)
            {
                if (data == null) continue;
                Vector3 toObject = data.transform.position - headset.position;
                data.passDistanceCheck = toObject.magnitude <= data.maxDistance;
                data.passVisibilityCheck = Vector3.Dot(headset.forward, toObject) > 0f;
                data.passAllChecks = data.passDistanceCheck && data.passVisibilityCheck;
            }
        }
    }

    public class GrabbablePropHandlerData : MonoBehaviour
    {
        public GrabbableData[] props = new GrabbableData[0];
    }

    public class GrabbablePropHandler
    {
        public GrabbablePropHandler(GrabbablePropHandlerData data, GrabbableHandler grabbableHandler)
        {
            if (data == null) return;
            foreach (var prop in data.props) grabbableHandler.RegisterGrabbableInstance(prop);
        }

        public void Stop() { }
    }

    public class ReturnOnReleaseData : MonoBehaviour
    {
        public float returnSpeed = 5f;
    }

    /// <summary>Moves a grabbable back to where it started once it is released.</summary>
    public class ReturnOnReleaseLogic
    {
        private readonly ReturnOnReleaseData data;
        private readonly GrabbableData grabbable;
        private readonly Vector3 restPosition;
        private readonly Quaternion restRotation;

        public ReturnOnReleaseLogic(ReturnOnReleaseData data, GrabbableData grabbable)
        {
            this.data = data;
            this.grabbable = grabbable;
            restPosition = grabbable.transform.localPosition;
            restRotation = grabbable.transform.localRotation;
            EngineLoop.BeforeUpdate += Step;
        }

        private void Step()
        {
            if (grabbable == null) { EngineLoop.BeforeUpdate -= Step; return; }
            if (grabbable.IsGrabbed) return;
            float t = Mathf.Clamp01((data != null ? data.returnSpeed : 5f) * Time.deltaTime);
            grabbable.transform.localPosition = Vector3.Lerp(grabbable.transform.localPosition, restPosition, t);
            grabbable.transform.localRotation = Quaternion.Slerp(grabbable.transform.localRotation, restRotation, t);
        }
    }

    public class WristMenuTriggerData : MonoBehaviour
    {
        public Handedness handedness;
    }
}

namespace Bowser
{
    /// <summary>The local player's rig: hands, grabbing and hand overrides.</summary>
    public class LocalPlayer
    {
        public interface IHandOverrideController { }

        private readonly GrabbableHandler grabbableHandler;
        private readonly Dictionary<RGXR_Device, IHandOverrideController> overrides = new Dictionary<RGXR_Device, IHandOverrideController>();
        private readonly Dictionary<Handedness, List<IHandGrabbingBlocker>> grabbingBlockers = new Dictionary<Handedness, List<IHandGrabbingBlocker>>();
        private readonly Dictionary<RGXR_Device, GrabbableData> held = new Dictionary<RGXR_Device, GrabbableData>();
        private readonly OutOfBoundsData outOfBounds;
        private readonly Transform spawnPoint;
        public bool GrabbingDebug { get; private set; }

        public PlayerData PlayerData { get; }
        public GameObject LocalPlayerAvatar => PlayerData != null ? PlayerData.gameObject : null;
        public Transform LeftHand => PlayerData?.leftHandReferences != null ? PlayerData.leftHandReferences.transform : null;
        public Transform RightHand => PlayerData?.rightHandReferences != null ? PlayerData.rightHandReferences.transform : null;

        public LocalPlayer(GameObject avatarPrefab, GrabbableHandler grabbableHandler, AvatarHandler avatarHandler, Alert alert, OutOfBoundsData outOfBounds,
            LayerMask grabbablesLayerMask, bool networked, Transform spawnPoint, bool isNpc, BowserXRConnectionCallbackSender connectionCallbackSender)
        {
            this.grabbableHandler = grabbableHandler;
            this.outOfBounds = outOfBounds;
            this.spawnPoint = spawnPoint;
            GameObject avatar = null;
            if (avatarPrefab != null)
            {
                Vector3 position = spawnPoint != null ? spawnPoint.position : Vector3.zero;
                Quaternion rotation = spawnPoint != null ? spawnPoint.rotation : Quaternion.identity;
                avatar = networked && PhotonNetwork.InRoom ? PhotonNetwork.Instantiate(avatarPrefab.name, position, rotation) : Object.Instantiate(avatarPrefab, position, rotation);
            }
            grabbableHandler?.SetLocalPlayer(this);
            PlayerData = avatar != null ? avatar.GetComponent<PlayerData>() : null;
            if (PlayerData != null)
            {
                PlayerData.isNetworked = networked;
                avatarHandler?.AddAvatar(PhotonNetwork.LocalPlayer.ActorNumber, PlayerData);
            }
        }

        public void AddHandGrabbingBlocker(Handedness hand, IHandGrabbingBlocker blocker)
        {
            if (!grabbingBlockers.TryGetValue(hand, out var list)) grabbingBlockers[hand] = list = new List<IHandGrabbingBlocker>();
            list.Add(blocker);
        }

        private bool IsGrabbingBlocked(RGXR_Device device)
        {
            var hand = HandednessUtil.FromDevice(device);
            return grabbingBlockers.TryGetValue(hand, out var list) && list.Any(b => b.IsGrabbingBlocked(hand));
        }

        public bool TryGrabbing(RGXR_Device device, GrabbableData grabbable)
        {
            if (grabbable == null || !grabbable.localGrabbingEnabled || IsGrabbingBlocked(device)) return false;
            DropGrabbableInHand(device);
            held[device] = grabbable;
            grabbable.BeginLocalGrab(this, device);
            return true;
        }

        public void DropGrabbable(GrabbableData grabbable)
        {
            foreach (var device in held.Where(p => p.Value == grabbable).Select(p => p.Key).ToArray()) held.Remove(device);
            grabbable?.EndLocalGrab(Vector3.zero);
        }

        public void DropGrabbableInHand(RGXR_Device device)
        {
            if (held.TryGetValue(device, out var grabbable)) DropGrabbable(grabbable);
        }

        public void DropAllGrabbables()
        {
            foreach (var grabbable in held.Values.Distinct().ToArray()) DropGrabbable(grabbable);
        }

        public void OverrideHandControl(IHandOverrideController controller, RGXR_Device device, HandPoseDefinition pose) => overrides[device] = controller;

        public void RelinquishHandControl(IHandOverrideController controller, RGXR_Device device)
        {
            if (overrides.TryGetValue(device, out var current) && current == controller) overrides.Remove(device);
        }

        public bool IsHandControlOverriden(RGXR_Device device) => overrides.ContainsKey(device);

        public void SetBlendHandGesture(bool isLeft, HandPoseDefinition pose, float value) => PlayerData?.visualsInstance?.SetBlendHandPose(isLeft, pose, value);

        public void EnableGrabbingDebug() => GrabbingDebug = true;

        private Vector3 sentLeft, sentRight;

        public void Tick()
        {
            // The hands follow the controllers, the head the headset (the main camera).
            if (PlayerData?.headset != null) PlayerData.headset.SetPositionAndRotation(BowserXR.GetDeviceVector3(RGXR_Device.None, RGXR_Vector3.CenterEyePosition), BowserXR.GetDeviceQuaternion(RGXR_Device.None));
            if (LeftHand != null) LeftHand.SetPositionAndRotation(BowserXR.GetDeviceVector3(RGXR_Device.Left), BowserXR.GetDeviceQuaternion(RGXR_Device.Left));
            if (RightHand != null) RightHand.SetPositionAndRotation(BowserXR.GetDeviceVector3(RGXR_Device.Right), BowserXR.GetDeviceQuaternion(RGXR_Device.Right));
            // The other visitors see the hands where they are held: sent when they move.
            if (LeftHand != null && RightHand != null && PlayerData.isNetworked && PhotonNetwork.InRoom && (LeftHand.position != sentLeft || RightHand.position != sentRight))
            {
                sentLeft = LeftHand.position;
                sentRight = RightHand.position;
                PlayerData.photonView.RPC("BowserAvatarHandsRPC", RpcTarget.Others, LeftHand.position, LeftHand.rotation, RightHand.position, RightHand.rotation);
            }
            if (PlayerData == null || outOfBounds == null || spawnPoint == null) return;
            if (PlayerData.transform.position.y < outOfBounds.minimumHeight)
            {
                PlayerData.transform.position = spawnPoint.position;
                PlayerData.transform.rotation = spawnPoint.rotation;
            }
        }

        public void LateTick() { }

        public void Stop()
        {
            DropAllGrabbables();
            overrides.Clear();
            if (PlayerData != null)
            {
                if (PlayerData.isNetworked && PhotonNetwork.InRoom) PhotonNetwork.Destroy(PlayerData.gameObject);
                else Object.Destroy(PlayerData.gameObject);
            }
        }
    }

    /// <summary>Raises trigger and collision events of its collider.</summary>
    public class ColliderProxy : MonoBehaviour
    {
        public Collider proxyCollider;
        public event Action<Collider, Collider> onTriggerEnter;
        public event Action<Collider, Collider> onTriggerExit;
        public event Action<Collision> onCollisionEnter;

        private Collider Own => proxyCollider != null ? proxyCollider : proxyCollider = GetComponent<Collider>();
        private void OnTriggerEnter(Collider other) => onTriggerEnter?.Invoke(Own, other);
        private void OnTriggerExit(Collider other) => onTriggerExit?.Invoke(Own, other);

        // The engine stand-in reports no trigger contacts, so the proxy finds them itself: each frame, the colliders whose
        // bounds overlap its collider's enter, those that no longer do exit.
        private readonly List<Collider> inside = new List<Collider>();

        private void Update()
        {
            var own = Own;
            if (own == null || !own.enabled) return;
            var bounds = own.bounds;
            var now = FindObjectsOfType<Collider>().Where(c => c != own && c.enabled && c.bounds.Intersects(bounds)).ToList();
            foreach (var c in now.Where(c => !inside.Contains(c)).ToList()) { inside.Add(c); OnTriggerEnter(c); }
            foreach (var c in inside.Where(c => c == null || !now.Contains(c)).ToList()) { inside.Remove(c); if (c != null) OnTriggerExit(c); }
        }

        private void OnDisable() => inside.Clear();
        private void OnCollisionEnter(Collision collision) => onCollisionEnter?.Invoke(collision);

        public void Stop()
        {
            onTriggerEnter = null;
            onTriggerExit = null;
            onCollisionEnter = null;
        }
    }

    public class ObjectVisibilityData : MonoBehaviour
    {
        public float maxDistance = 10f;
        public float distanceTimeInterval = 1f;
        public Renderer[] renderers = new Renderer[0];
        public bool isInFocus;
        public bool passVisibilityCheck;
        public bool passDistanceCheck;
        public bool passAllChecks;
    }
}
