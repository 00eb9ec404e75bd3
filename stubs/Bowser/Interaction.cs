// Stand-in for the studio lounge framework (Bowser.Interaction and grabbing in Bowser.Core): plain working replacement; a pointer is a ray from its
// controller that hovers and clicks (on a trigger press) the Selectable3D whose collider it hits first.
using System;
using System.Collections.Generic;
using System.Linq;
using Bowser.Core;
using Photon.Pun;
using UnityEngine;

namespace Bowser.Interaction
{
    /// <summary>
    /// Each fixed tick, PointerInputHandler marks a pointer pressed while its device's trigger is
    /// above 0.5 and clicks are allowed. PointerInteractionHandler then casts the pointer's forward
    /// ray and keeps the nearest hit that has a Selectable3D among its parents. It sends hover exit
    /// and enter only when that target changes, and it clicks only on the tick where isPressed
    /// turns true. A pointer is active only while every registered blocker allows it, so any single
    /// blocker vetoes it.
    /// </summary>
    public enum PointerInteractionType { Hover, Click, Drag }
    public enum PointerDeviceType { None, LeftHand, RightHand, Mouse }

    public interface IPointerActiveBlocker { bool IsPointerActive(PointerData pointerData, PointerInteractionType interactionType); }

    public class PointerStateInfo
    {
        public bool hasTarget;
        public Collider targetCollider;
        public Vector3 hitWorldPosition;
        public bool isPressed;
    }

    public class ClickEventArgs { public PointerData pointer; }
    public class HoverEnterEventArgs { public PointerData pointer; }
    public class HoverExitEventArgs { public PointerData pointer; }

    /// <summary>A world-space button that pointers hover and click.</summary>
    public class Selectable3D : MonoBehaviour
    {
        public Interactables.States.InteractableStates states;
        public bool IsInteractable { get; set; } = true;
        public bool IsHovered { get; private set; }
        public event Action<ClickEventArgs> OnClicked;
        public event Action<HoverEnterEventArgs> OnHoverEnter;
        public event Action<HoverExitEventArgs> OnHoverExit;

        public void AddOnClicked(Action action) => OnClicked += _ => action();
        public void AddOnHoverEnter(Action action) => OnHoverEnter += _ => action();
        public void AddOnHoverExit(Action action) => OnHoverExit += _ => action();

        public void TriggerClick(ClickEventArgs args) { if (IsInteractable) OnClicked?.Invoke(args); }
        public void TriggerHoverEnter(HoverEnterEventArgs args) { if (!IsInteractable) return; IsHovered = true; OnHoverEnter?.Invoke(args); }
        public void TriggerHoverExit(HoverExitEventArgs args) { if (!IsHovered) return; IsHovered = false; OnHoverExit?.Invoke(args); }
    }

    /// <summary>A pointer (a ray from a hand or the mouse) with its blockers and last state.</summary>
    public class PointerData : MonoBehaviour
    {
        public PointerDeviceType pointerDeviceType;
        public int PointerId { get; private set; }
        public PointerStateInfo currentState = new PointerStateInfo();
        private readonly List<IPointerActiveBlocker> blockers = new List<IPointerActiveBlocker>();

        public void Setup(int pointerId) => PointerId = pointerId;
        public void AddPointerBlocker(IPointerActiveBlocker blocker) { if (!blockers.Contains(blocker)) blockers.Add(blocker); }
        public void RemovePointerBlocker(IPointerActiveBlocker blocker) => blockers.Remove(blocker);
        public bool IsActive(PointerInteractionType type) => blockers.All(b => b.IsPointerActive(this, type));
        public void Clear() { currentState = new PointerStateInfo(); }
    }

    public class PointerVisuals : MonoBehaviour { }

    [Serializable]
    public class PointerController
    {
        public PointerData pointer;
        public PointerVisuals visuals;
    }

    public class PointerCollectionData : MonoBehaviour
    {
        public PointerController leftController = new PointerController();
        public PointerController rightController = new PointerController();
        public PointerController editorOnlyMouse = new PointerController();
    }

    public class BowserInteractionUIInputModule : MonoBehaviour
    {
        private readonly List<PointerData> pointers = new List<PointerData>();
        public void RegisterPointer(PointerData pointer) { if (!pointers.Contains(pointer)) pointers.Add(pointer); }
    }

    public class BowserXRDevicePointerInputDataSource
    {
        public RGXR_Device Device { get; }
        public BowserXRDevicePointerInputDataSource(RGXR_Device device) { Device = device; }
        public bool IsPressed => BowserXR.GetDeviceFloat(Device, RGXR_Float.Trigger) > 0.5f;
    }

    public class BasicPointerInfo
    {
        public int PointerId { get; }
        public Handedness Handedness { get; }
        public BasicPointerInfo(int pointerId, Handedness handedness) { PointerId = pointerId; Handedness = handedness; }
    }

    public class BasicPointerResolver : ILogicLifecycle<BasicPointerResolver>
    {
        private readonly List<BasicPointerInfo> infos = new List<BasicPointerInfo>();
        public BasicPointerResolver Start() => this;
        public void End() => infos.Clear();
        public void AddPointerInfo(BasicPointerInfo info) => infos.Add(info);
        public BasicPointerInfo Resolve(int pointerId) => infos.FirstOrDefault(i => i.PointerId == pointerId);
    }

    public class ClosestToPointerRaycastResultProcessor : ILogicLifecycle<ClosestToPointerRaycastResultProcessor>
    {
        public ClosestToPointerRaycastResultProcessor Start() => this;
        public void End() { }
        public RaycastHit? Process(IEnumerable<RaycastHit> hits) => hits.OrderBy(h => h.distance).Cast<RaycastHit?>().FirstOrDefault();
    }

    public class PointerInputHandler : ILogicLifecycle<PointerInputHandler>
    {
        private readonly Dictionary<PointerData, BowserXRDevicePointerInputDataSource> sources = new Dictionary<PointerData, BowserXRDevicePointerInputDataSource>();
        public PointerInputHandler Start() => this;
        public void End() => sources.Clear();
        public void RegisterPointerAndInput(PointerData pointer, BowserXRDevicePointerInputDataSource source) => sources[pointer] = source;
        public void FixedTick()
        {
            foreach (var pair in sources) if (pair.Key != null) pair.Key.currentState.isPressed = pair.Value.IsPressed && pair.Key.IsActive(PointerInteractionType.Click);
        }
    }

    public class PointerInteractionHandler : ILogicLifecycle<PointerInteractionHandler>
    {
        private readonly ClosestToPointerRaycastResultProcessor processor;
        private readonly List<PointerData> pointers = new List<PointerData>();
        public PointerInteractionHandler(ClosestToPointerRaycastResultProcessor processor) { this.processor = processor; }
        public PointerInteractionHandler Start() => this;
        public void End() => pointers.Clear();
        public void Register(PointerData pointer) { if (!pointers.Contains(pointer)) pointers.Add(pointer); }

        private readonly Dictionary<PointerData, Selectable3D> hovered = new Dictionary<PointerData, Selectable3D>();
        private readonly Dictionary<PointerData, bool> wasPressed = new Dictionary<PointerData, bool>();

        public void FixedTick()
        {
            foreach (var pointer in pointers)
            {
                if (pointer == null) continue;
                var state = pointer.currentState;
                // The pointer's targets are the world buttons.
                var hit = pointer.IsActive(PointerInteractionType.Hover)
                    ? processor.Process(Physics.RaycastAll(new Ray(pointer.transform.position, pointer.transform.forward)).Where(h => h.collider.GetComponentInParent<Selectable3D>() != null))
                    : null;
                state.hasTarget = hit.HasValue;
                state.targetCollider = hit?.collider;
                state.hitWorldPosition = hit?.point ?? Vector3.zero;

                var selectable = hit.HasValue ? hit.Value.collider.GetComponentInParent<Selectable3D>() : null;
                hovered.TryGetValue(pointer, out var before);
                if (before != selectable)
                {
                    if (before != null) before.TriggerHoverExit(new HoverExitEventArgs { pointer = pointer });
                    if (selectable != null) selectable.TriggerHoverEnter(new HoverEnterEventArgs { pointer = pointer });
                    hovered[pointer] = selectable;
                }
                wasPressed.TryGetValue(pointer, out bool was);
                if (state.isPressed && !was && selectable != null && pointer.IsActive(PointerInteractionType.Click))
                {
                    Debug.Log($"[Pointer] {pointer.pointerDeviceType} clicks {selectable.name}");
                    selectable.TriggerClick(new ClickEventArgs { pointer = pointer });
                }
                wasPressed[pointer] = state.isPressed;
            }
        }
    }

    public class PointerVisualHandler : ILogicLifecycle<PointerVisualHandler>
    {
        private readonly List<PointerVisuals> visuals = new List<PointerVisuals>();
        public PointerVisualHandler Start() => this;
        public void End() => visuals.Clear();
        public void RegisterVisual(PointerVisuals visual) => visuals.Add(visual);
        public void LateTick() { }
    }

    public class BowserXRPointerTransformHandler : ILogicLifecycle<BowserXRPointerTransformHandler>
    {
        private readonly Transform left;
        private readonly Transform right;
        public BowserXRPointerTransformHandler(Transform left, Transform right) { this.left = left; this.right = right; }
        public BowserXRPointerTransformHandler Start() => this;
        public void End() { }
        public void Tick()
        {
            if (left != null) left.SetPositionAndRotation(BowserXR.GetDeviceVector3(RGXR_Device.Left), BowserXR.GetDeviceQuaternion(RGXR_Device.Left));
            if (right != null) right.SetPositionAndRotation(BowserXR.GetDeviceVector3(RGXR_Device.Right), BowserXR.GetDeviceQuaternion(RGXR_Device.Right));
        }
    }

    public class LocalPlayerPointerBlocker : IPointerActiveBlocker, ILogicLifecycle<LocalPlayerPointerBlocker>
    {
        private readonly LocalPlayer localPlayer;
        public LocalPlayerPointerBlocker(LocalPlayer localPlayer) { this.localPlayer = localPlayer; }
        public LocalPlayerPointerBlocker Start() => this;
        public void End() { }
        public bool IsPointerActive(PointerData pointerData, PointerInteractionType interactionType) => !localPlayer.IsHandControlOverriden(DeviceOf(pointerData));
        internal static RGXR_Device DeviceOf(PointerData pointer) => pointer.pointerDeviceType == PointerDeviceType.LeftHand ? RGXR_Device.Left : pointer.pointerDeviceType == PointerDeviceType.RightHand ? RGXR_Device.Right : RGXR_Device.None;
    }

    public class HoldingGrabbablePointerBlocker : IPointerActiveBlocker, ILogicLifecycle<HoldingGrabbablePointerBlocker>
    {
        private readonly GrabbableHandler grabbableHandler;
        public HoldingGrabbablePointerBlocker(GrabbableHandler grabbableHandler) { this.grabbableHandler = grabbableHandler; }
        public HoldingGrabbablePointerBlocker Start() => this;
        public void End() { }
        public bool IsPointerActive(PointerData pointerData, PointerInteractionType interactionType) => !grabbableHandler.IsHoldingAny(LocalPlayerPointerBlocker.DeviceOf(pointerData));
    }

    public class NetworkTransitionPointerBlocker : IPointerActiveBlocker, ILogicLifecycle<NetworkTransitionPointerBlocker>
    {
        private readonly NetworkManager networkManager;
        public NetworkTransitionPointerBlocker(NetworkManager networkManager) { this.networkManager = networkManager; }
        public NetworkTransitionPointerBlocker Start() => this;
        public void End() { }
        public bool IsPointerActive(PointerData pointerData, PointerInteractionType interactionType) => !networkManager.IsTransitioning;
    }

    public class BowserXRConnectedDevicePointerBlocker : IPointerActiveBlocker, ILogicLifecycle<BowserXRConnectedDevicePointerBlocker>
    {
        private readonly BowserXRConnectionCallbackSender sender;
        public BowserXRConnectedDevicePointerBlocker(BowserXRConnectionCallbackSender sender) { this.sender = sender; }
        public BowserXRConnectedDevicePointerBlocker Start() => this;
        public void End() { }
        public bool IsPointerActive(PointerData pointerData, PointerInteractionType interactionType)
            => pointerData.pointerDeviceType == PointerDeviceType.Mouse || sender.IsConnected(LocalPlayerPointerBlocker.DeviceOf(pointerData));
    }

    public class EmoteMenuPointerBlocker : IPointerActiveBlocker, ILogicLifecycle<EmoteMenuPointerBlocker>
    {
        private readonly EmoteWheel.EmoteMenu emoteMenu;
        public EmoteMenuPointerBlocker(EmoteWheel.EmoteMenu emoteMenu) { this.emoteMenu = emoteMenu; }
        public EmoteMenuPointerBlocker Start() => this;
        public void End() { }
        public bool IsPointerActive(PointerData pointerData, PointerInteractionType interactionType) => !emoteMenu.IsOpen;
    }

    /// <summary>Blocks grabbing with a hand while that hand's pointer has a target.</summary>
    public class PointerHasTargetGrabbingBlocker : IHandGrabbingBlocker, ILogicLifecycle<PointerHasTargetGrabbingBlocker>
    {
        private readonly PointerData left;
        private readonly PointerData right;
        public PointerHasTargetGrabbingBlocker(PointerData left, PointerData right) { this.left = left; this.right = right; }
        public PointerHasTargetGrabbingBlocker Start() => this;
        public void End() { }
        public bool IsGrabbingBlocked(Handedness hand) => (hand == Handedness.Left ? left : right)?.currentState.hasTarget ?? false;
    }
}

namespace Bowser.Interactables.States
{
    /// <summary>The named visual states of an interactable ("Default", "Selected", ...).</summary>
    public class InteractableStates : MonoBehaviour
    {
        public string CurrentState { get; private set; } = "Default";
        public event System.Action<string> onStateChanged;

        public void SetState(string state)
        {
            if (state == CurrentState) return;
            CurrentState = state;
            onStateChanged?.Invoke(state);
        }
    }
}
