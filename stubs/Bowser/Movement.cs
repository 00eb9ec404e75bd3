// Stand-in for the studio lounge framework (Bowser.Core movement, teleport and door triggers): plain working replacement.
using System;
using Bowser.Core;
using System.Collections.Generic;
using System.Linq;
using Bowser.Settings;
using UnityEngine;

namespace Bowser.Core
{
    public class NavMeshProximityHandler : MonoBehaviour
    {
        public float maxDistance = 0.5f;
    }

    /// <summary>Runs a door's action when the player's head enters its trigger.</summary>
    public class DoorTriggerHandler
    {
        private readonly Dictionary<DoorTriggerData, Action> doors = new Dictionary<DoorTriggerData, Action>();

        public void AddInstance(DoorTriggerData door, Action onEnter) { if (door != null) doors[door] = onEnter; }
        public void RemoveInstance(DoorTriggerData door) => doors.Remove(door);

        public bool TryEnter(Vector3 position)
        {
            foreach (var pair in doors.ToArray())
            {
                var collider = pair.Key != null ? pair.Key.triggerCollider : null;
                if (collider != null && collider.bounds.Contains(position)) { pair.Value?.Invoke(); return true; }
            }
            return false;
        }

        public void Stop() => doors.Clear();
    }

    public class TeleportData : MonoBehaviour
    {
        public GameObject xrRig;
        public Transform head;
    }

    /// <summary>Moves the rig so that the head ends up at a target.</summary>
    public class Teleport
    {
        private readonly TeleportData data;
        private readonly DoorTriggerHandler doors;
        private readonly Fade fade;
        public event Action<Vector3> OnPlayerTeleported;
        public bool Enabled { get; set; } = true;

        private readonly LayerMask beamLayerMask;
        private readonly Dictionary<RGXR_Device, bool> stickWas = new Dictionary<RGXR_Device, bool>();

        public Teleport(TeleportData data, NavMeshProximityHandler navMesh, DoorTriggerHandler doors, Fade fade, LayerMask teleportBeamLayerMask)
        {
            this.data = data;
            this.doors = doors;
            this.fade = fade;
            beamLayerMask = teleportBeamLayerMask;
        }

        /// <summary>
        /// Teleporting with the controllers: while the stick is pressed the beam runs along the controller's ray; letting the
        /// stick go moves the player to where the beam hits a (non-trigger) collider of the beam's layers, facing as before.
        /// </summary>
        public void Tick()
        {
            foreach (var device in new[] { RGXR_Device.Left, RGXR_Device.Right })
            {
                bool stick = BowserXR.GetDeviceBool(device, RGXR_Bool.Primary2DAxisClick);
                stickWas.TryGetValue(device, out bool was);
                stickWas[device] = stick;
                if (!Enabled || stick || !was || data == null || data.xrRig == null) continue;
                var ray = new Ray(BowserXR.GetDeviceVector3(device), BowserXR.GetDeviceQuaternion(device) * Vector3.forward);
                if (!Physics.Raycast(ray, out var hit, 30f, beamLayerMask, QueryTriggerInteraction.Ignore)) continue;
                Debug.Log($"[Teleport] {device} to {hit.collider.name} {hit.point}");
                TeleportTo(hit.point, data.xrRig.transform.rotation);
            }
        }

        public void TeleportTo(Vector3 position, Quaternion rotation)
        {
            if (data == null || data.xrRig == null) return;
            var rig = data.xrRig.transform;
            Vector3 headOffset = data.head != null ? data.head.position - rig.position : Vector3.zero;
            headOffset.y = 0f;
            rig.rotation = rotation;
            rig.position = position - headOffset;
            OnPlayerTeleported?.Invoke(position);
            doors?.TryEnter(position);
        }
    }

    public class SmoothMovement
    {
        private readonly SmoothMovementData data;
        public bool Enabled { get; set; }
        public SmoothMovement(SmoothMovementData data, NavMeshProximityHandler navMesh, DoorTriggerHandler doors, Fade fade) { this.data = data; }
        public void Tick() { }
    }

    public class MovementBlockRequestManager
    {
        private readonly Dictionary<MovementManager.MovementMethod, HashSet<string>> reasons = new Dictionary<MovementManager.MovementMethod, HashSet<string>>();
        private MovementManager listener;

        public void SetBlockRequestListener(MovementManager movementManager) => listener = movementManager;

        public void AddBlockReason(MovementManager.MovementMethod method, string reason)
        {
            if (!reasons.TryGetValue(method, out var set)) reasons[method] = set = new HashSet<string>();
            if (set.Add(reason)) listener?.OnBlockChanged();
        }

        public void RemoveBlockReason(MovementManager.MovementMethod method, string reason)
        {
            if (reasons.TryGetValue(method, out var set) && set.Remove(reason)) listener?.OnBlockChanged();
        }

        public bool IsBlocked(MovementManager.MovementMethod method) => reasons.TryGetValue(method, out var set) && set.Count > 0;
    }

}

namespace Bowser
{
    /// <summary>Chooses between teleport and smooth movement and honours block requests.</summary>
    public class MovementManager
    {
        public enum MovementType { Teleport, Smooth, Teleportation = Teleport }
        public enum MovementMethod { Joystick, SendToSpawn }

        private readonly Teleport teleport;
        private readonly SmoothMovement smoothMovement;
        private readonly MovementBlockRequestManager blocks;
        public MovementType CurrentMovementType { get; private set; }
        public bool ForcedDisabled { get; private set; }

        public MovementManager(Teleport teleport, SmoothMovement smoothMovement, MovementBlockRequestManager blocks)
        {
            this.teleport = teleport;
            this.smoothMovement = smoothMovement;
            this.blocks = blocks;
        }

        public void SetMovementType(MovementType type)
        {
            CurrentMovementType = type;
            Refresh();
        }

        public void ForceMoveAndTurnDisabled(bool forceDisabled, bool dropGrabbables = false)
        {
            ForcedDisabled = forceDisabled;
            Refresh();
        }

        internal void OnBlockChanged() => Refresh();

        private void Refresh()
        {
            bool allowed = !ForcedDisabled && !blocks.IsBlocked(MovementMethod.Joystick);
            teleport.Enabled = allowed && CurrentMovementType == MovementType.Teleport;
            smoothMovement.Enabled = allowed && CurrentMovementType == MovementType.Smooth;
        }

        public void TeleportCameraTo(Vector3 position, Quaternion rotation, bool fade = true, bool ignoreBlock = false, bool triggerDoors = true)
        {
            if (!ignoreBlock && blocks.IsBlocked(MovementMethod.SendToSpawn)) return;
            teleport.TeleportTo(position, rotation);
        }

        public void Tick()
        {
            if (smoothMovement.Enabled) smoothMovement.Tick();
            teleport.Tick();
        }
    }

    public class DoorTriggerData : MonoBehaviour
    {
        public Collider triggerCollider;
    }
}
