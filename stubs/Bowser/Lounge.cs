// Stand-in for the studio lounge framework (Legacy buttons, menus, emotes, interactable feedback, seats, photo camera, voice, platform): plain working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using Bowser.Core;
using Bowser.Interaction;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bowser.Legacy
{
    public interface IBowserButtonHaptics { void PlayHaptics(RGXR_Device device, float amplitude, float duration); }

    public class BowserButtonData : MonoBehaviour
    {
        public enum SoundEffect { None, Button, Switch }
        public SoundEffect pressSound = SoundEffect.Button;
        public float hapticsAmplitude = 0.5f;
        public float hapticsDuration = 0.1f;
        public event Action<BowserButtonData> OnButtonPressed;
        internal void RaisePressed() => OnButtonPressed?.Invoke(this);
    }

    /// <summary>Physical buttons pressed by a hand; presses raise the button's event, sound and haptics.</summary>
    public class BowserButtonHandler
    {
        private readonly IBowserButtonTriggerHandler triggerHandler;
        private readonly IBowserButtonHaptics haptics;
        private readonly List<BowserButtonData> buttons = new List<BowserButtonData>();

        public BowserButtonHandler(IBowserButtonTriggerHandler triggerHandler, IBowserButtonHaptics haptics)
        {
            this.triggerHandler = triggerHandler;
            this.haptics = haptics;
        }

        public void RegisterBowserButton(BowserButtonData button, Action<BowserButtonData> onPressed = null)
        {
            if (button == null) return;
            if (!buttons.Contains(button)) buttons.Add(button);
            if (onPressed != null) button.OnButtonPressed += onPressed;
        }

        public void Press(BowserButtonData button, RGXR_Device device)
        {
            if (!buttons.Contains(button)) return;
            haptics?.PlayHaptics(device, button.hapticsAmplitude, button.hapticsDuration);
            triggerHandler?.OnButtonClicked(button.transform.position, button.pressSound);
            button.RaisePressed();
        }

        /// <summary>Replays another player's press: the button's sound, not its pressed event (that ran on the presser's side).</summary>
        public void TryToPressFromRemote(BowserButtonData button)
        {
            if (!buttons.Contains(button)) return;
            triggerHandler?.OnButtonClicked(button.transform.position, button.pressSound);
        }

        public BowserButtonData FindButtonAt(Vector3 position, float radius) => buttons.FirstOrDefault(b => b != null && Vector3.Distance(b.transform.position, position) <= radius);

        public void Tick() { }
        public void Stop() => buttons.Clear();
    }

    /// <summary>Presses a button when the hand's physical collider reaches it.</summary>
    public class BowserButtonPhysicalTrigger
    {
        public const float PressRadius = 0.02f;
        private readonly BowserButtonHandler handler;
        private readonly RGXR_Device device;
        private readonly Transform hand;
        private BowserButtonData touching;

        public BowserButtonPhysicalTrigger(BowserButtonHandler handler, RGXR_Device device, Transform hand)
        {
            this.handler = handler;
            this.device = device;
            this.hand = hand;
            EngineLoop.BeforeUpdate += Step;
        }

        private void Step()
        {
            if (hand == null) { EngineLoop.BeforeUpdate -= Step; return; }
            var button = handler.FindButtonAt(hand.position, PressRadius);
            if (button != null && button != touching) handler.Press(button, device);
            touching = button;
        }
    }
}

namespace Bowser.Menus
{
    public interface IWristMenuView
    {
        bool IsVisible { get; }
        void Show();
        void Hide();
        void SetWristAttachment(Transform attachPoint);
    }

    /// <summary>Opens the wrist menu on the wrist whose trigger the player looks at.</summary>
    public class WristMenuInteractionHandler : IHandAttachment
    {
        private readonly IWristMenuView view;
        private readonly WristMenuTriggerData left;
        private readonly WristMenuTriggerData right;
        private readonly LocalPlayer localPlayer;
        private readonly WristMenuBlockerHandler blocker;
        private readonly Dictionary<WristMenuTriggerData, bool> triggerVisible = new Dictionary<WristMenuTriggerData, bool>();
        public event Action<WristMenuTriggerData, bool> OnWristMenuTriggerVisibilityChanged;

        public WristMenuInteractionHandler(IWristMenuView view, WristMenuTriggerData left, WristMenuTriggerData right, LocalPlayer localPlayer, WristMenuBlockerHandler blocker)
        {
            this.view = view;
            this.left = left;
            this.right = right;
            this.localPlayer = localPlayer;
            this.blocker = blocker;
        }

        public bool IsVisible => view.IsVisible;

        public void OpenMenu(Handedness handedness)
        {
            if (blocker.IsBlocked) return;
            var trigger = handedness == Handedness.Left ? left : right;
            if (trigger != null) view.SetWristAttachment(trigger.transform);
            view.Show();
        }

        public void Stop()
        {
            OnWristMenuTriggerVisibilityChanged = null;
            if (view.IsVisible) view.Hide();
        }

        /// <summary>The trigger's visibility; the menu button (B/Y, the secondary button) of a hand whose trigger shows opens the menu on that wrist (its close button closes it).</summary>
        public void Tick()
        {
            foreach (var (trigger, hand) in new[] { (left, Handedness.Left), (right, Handedness.Right) })
            {
                if (trigger == null) continue;
                bool visible = !blocker.IsBlocked && trigger.gameObject.activeInHierarchy;
                if (!triggerVisible.TryGetValue(trigger, out var was) || was != visible)
                {
                    triggerVisible[trigger] = visible;
                    OnWristMenuTriggerVisibilityChanged?.Invoke(trigger, visible);
                }
                var device = HandednessUtil.ToDevice(hand);
                bool pressed = BowserXR.GetDeviceBool(device, RGXR_Bool.SecondaryButton);
                menuButton.TryGetValue(device, out bool wasPressed);
                menuButton[device] = pressed;
                if (pressed && !wasPressed && visible && !view.IsVisible) OpenMenu(hand);
            }
        }

        private readonly Dictionary<RGXR_Device, bool> menuButton = new Dictionary<RGXR_Device, bool>();
    }

}

namespace Bowser.EmoteWheel
{
    public class EmoteSpawnerData : MonoBehaviour
    {
        public GameObject[] emotePrefabs = new GameObject[0];
        public EmoteRpcSender rpcSender;
        public float emoteLifetime = 3f;
    }

    public class EmoteRpcSender : MonoBehaviourPun
    {
        internal Action<int, int> onEmote;
        public void SendEmote(int emote) => photonView.RPC(nameof(BowserSpawnEmoteRPC), RpcTarget.All, emote);
        [PunRPC] private void BowserSpawnEmoteRPC(int emote, PhotonMessageInfo info) => onEmote?.Invoke(info.Sender?.ActorNumber ?? PhotonNetwork.LocalPlayer.ActorNumber, emote);
    }

    /// <summary>Shows emotes above the players who sent them.</summary>
    public class EmoteSpawner : ILogicLifecycle<EmoteSpawner>
    {
        private readonly EmoteSpawnerData data;
        private readonly AvatarHandler avatarHandler;
        private readonly IEmoteSpawnerTracking tracking;
        private readonly BlockManager blockManager;
        private readonly PlayerManager playerManager;
        private readonly IEmoteTriggerHandler triggerHandler;
        private readonly EmoteRpcSender sender;

        public EmoteSpawner(EmoteSpawnerData data, AvatarHandler avatarHandler, BowserParticlePool particlePool, IEmoteSpawnerTracking tracking, PlayerManager playerManager,
            BlockManager blockManager, IEmoteTriggerHandler triggerHandler, EmoteRpcSender sender)
        {
            this.data = data;
            this.avatarHandler = avatarHandler;
            this.tracking = tracking;
            this.playerManager = playerManager;
            this.blockManager = blockManager;
            this.triggerHandler = triggerHandler;
            this.sender = sender;
        }

        public EmoteSpawner Start()
        {
            if (sender != null) sender.onEmote = OnEmote;
            return this;
        }

        public void End() { if (sender != null) sender.onEmote = null; }

        public void onEmoteSpawned(int emote)
        {
            tracking?.OnEmoteSpawned(emote);
            if (sender != null) sender.SendEmote(emote);
            else OnEmote(playerManager.LocalPlayerActorNumber, emote);
        }

        private void OnEmote(int actorNumber, int emote)
        {
            var avatar = avatarHandler.GetAvatar(actorNumber);
            if (avatar == null || emote < 0 || emote >= data.emotePrefabs.Length) return;
            if (actorNumber != playerManager.LocalPlayerActorNumber && blockManager.HasLocalPlayerBlockedPlayer(playerManager.GetPlayerId(actorNumber))) return;
            var head = avatar.avatarHead != null ? avatar.avatarHead : avatar.transform;
            var instance = Object.Instantiate(data.emotePrefabs[emote], head.position + Vector3.up * 0.3f, Quaternion.identity);
            triggerHandler?.OnEmoteSpawned(instance.transform);
            Object.Destroy(instance, data.emoteLifetime);
        }
    }

    public class EmoteMenuData : MonoBehaviour { }

    public class EmoteMenuAccessibilityHandler
    {
        public bool HoldToOpen { get; set; } = true;
    }

    /// <summary>The emote wheel on the player's hand.</summary>
    public class EmoteMenu : IHandAttachment, ILogicLifecycle<EmoteMenu>
    {
        private readonly EmoteMenuData prefab;
        private readonly LocalPlayer localPlayer;
        private readonly IEmoteTriggerHandler triggerHandler;
        private readonly WristMenuBlockerHandler blocker;
        private readonly Action<int> onEmoteSelected;
        private readonly Action onOpened;
        private EmoteMenuData instance;
        public bool IsOpen { get; private set; }
        public bool IsVisible => IsOpen;

        public EmoteMenu(EmoteMenuData prefab, AvatarHandler avatarHandler, PlayerManager playerManager, LocalPlayer localPlayer, IEmoteTriggerHandler triggerHandler,
            WristMenuBlockerHandler blocker, EmoteMenuAccessibilityHandler accessibility, Action<int> onEmoteSelected, Action onOpened)
        {
            this.prefab = prefab;
            this.localPlayer = localPlayer;
            this.triggerHandler = triggerHandler;
            this.blocker = blocker;
            this.onEmoteSelected = onEmoteSelected;
            this.onOpened = onOpened;
        }

        public EmoteMenu Start()
        {
            if (prefab != null) { instance = Object.Instantiate(prefab); instance.gameObject.SetActive(false); }
            return this;
        }

        public void Open()
        {
            if (IsOpen || blocker.IsBlocked) return;
            IsOpen = true;
            if (instance != null) { instance.gameObject.SetActive(true); triggerHandler?.OnEmoteMenuAppear(instance.transform); }
            onOpened?.Invoke();
        }

        public void Close(int selectedEmote = -1)
        {
            if (!IsOpen) return;
            IsOpen = false;
            if (instance != null) { instance.gameObject.SetActive(false); triggerHandler?.OnEmoteMenuHidden(instance.transform); }
            if (selectedEmote >= 0) onEmoteSelected?.Invoke(selectedEmote);
        }

        public void Tick() { }
        public void End() { Close(); if (instance != null) Object.Destroy(instance.gameObject); }
    }
}

namespace Bowser.InteractableFeedback
{
    public class BowserInteractionUnityUIHapticsDeviceResolver
    {
        public RGXR_Device Resolve(PointerDeviceType type) => type == PointerDeviceType.LeftHand ? RGXR_Device.Left : type == PointerDeviceType.RightHand ? RGXR_Device.Right : RGXR_Device.None;
    }

    public class InteractableFeedbackHapticsListener : ILogicLifecycle<InteractableFeedbackHapticsListener>
    {
        public InteractableFeedbackHapticsListener Start() => this;
        public void End() { }
        public void Play(RGXR_Device device, float amplitude, float duration) => BowserXR.PlayHaptics(device, amplitude, duration);
    }

    /// <summary>Turns interactable feedback into haptics and sounds.</summary>
    public class InteractableFeedbackListener
    {
        public static InteractableFeedbackListener Global { get; private set; }
        private readonly BowserInteractionUnityUIHapticsDeviceResolver resolver;
        private readonly InteractableFeedbackHapticsListener haptics;
        private readonly IInteractableSoundListener sounds;

        public InteractableFeedbackListener(BowserInteractionUnityUIHapticsDeviceResolver resolver, InteractableFeedbackHapticsListener haptics, IInteractableSoundListener sounds)
        {
            this.resolver = resolver;
            this.haptics = haptics;
            this.sounds = sounds;
        }

        public void RegisterListenerAsGlobalListener() => Global = this;

        public void OnFeedback(PointerDeviceType device, string soundTrigger, Vector3 position, float amplitude, float duration)
        {
            haptics.Play(resolver.Resolve(device), amplitude, duration);
            sounds?.PlaySound(soundTrigger, position);
        }
    }
}

namespace Bowser.SeatSystem
{
    public interface ISeatingTriggerHandler
    {
        void OnPlayerSatDown(Transform chairTransform, string identifier);
        void OnPlayerStoodUp(Transform chairTransform, string identifier);
    }

    public interface ISeatTracking
    {
        void OnPlayerSatDown(Fidelity.Telemetry.TrackingParameter[] trackingParameters);
        void OnPlayerStoodUp(Fidelity.Telemetry.TrackingParameter[] trackingParameters);
    }

    public interface ILocalSeatedListener
    {
        void OnLocallyWillSitDown(int groupIndex, int slotIndex);
        void OnLocallySatDown(int groupIndex, int slotIndex);
        void OnLocallyWillStandUp(int groupIndex, int slotIndex);
        void OnLocallyStoodUp(int groupIndex, int slotIndex);
        void OnWillChangeSeats(int toGroupIndex, int toSlotIndex);
    }

    public interface ILocalSlotsOwnershipListener
    {
        void OnSlotClaimedForLocalPlayer(int groupIndex, int slotIndex);
        void OnSlotRemovedForLocalPlayer(int groupIndex, int slotIndex);
    }

    public interface IRemoteSlotsOwnershipListener
    {
        void OnSlotClaimedForRemotePlayer(int groupIndex, int slotIndex, int actorNumber);
        void OnSlotRemovedForRemotePlayer(int groupIndex, int slotIndex, int playerActorNumber);
    }

    [Serializable]
    public class SeatGroup
    {
        public Transform[] seats = new Transform[0];
    }

    public class SeatingSlotHandlerData : MonoBehaviour
    {
        public SeatGroup[] groups = new SeatGroup[0];
    }

    /// <summary>Sits the local player down on a seat and stands it up again.</summary>
    public class SeatingSlotHandler
    {
        private readonly SeatingSlotHandlerData data;
        private readonly MovementManager movement;
        private readonly ISeatingTriggerHandler triggerHandler;
        private readonly ISeatTracking tracking;
        private readonly ILocalSeatedListener listener;
        public int SeatedGroup { get; private set; } = -1;
        public int SeatedSlot { get; private set; } = -1;

        public SeatingSlotHandler(SeatingSlotHandlerData data, GrabbableHandler grabbableHandler, MovementManager movement, CameraManager cameraManager,
            ISeatingTriggerHandler triggerHandler, LocalPlayer localPlayer, ISeatTracking tracking, ILocalSeatedListener listener)
        {
            this.data = data;
            this.movement = movement;
            this.triggerHandler = triggerHandler;
            this.tracking = tracking;
            this.listener = listener;
        }

        public int GetSeatsCount(int group) => data != null && group >= 0 && group < data.groups.Length ? data.groups[group].seats.Length : 0;
        internal int GroupCount => data != null ? data.groups.Length : 0;
        internal Transform Seat(int group, int slot) => slot >= 0 && slot < GetSeatsCount(group) ? data.groups[group].seats[slot] : null;

        public void SitDown(int group, int slot)
        {
            var seat = Seat(group, slot);
            if (seat == null) return;
            if (SeatedSlot >= 0) listener?.OnWillChangeSeats(group, slot);
            listener?.OnLocallyWillSitDown(group, slot);
            movement.TeleportCameraTo(seat.position, seat.rotation, false, true, false);
            SeatedGroup = group;
            SeatedSlot = slot;
            triggerHandler?.OnPlayerSatDown(seat, seat.name);
            tracking?.OnPlayerSatDown(new Fidelity.Telemetry.TrackingParameter[0]);
            listener?.OnLocallySatDown(group, slot);
        }

        public void StandUp()
        {
            if (SeatedSlot < 0) return;
            int group = SeatedGroup, slot = SeatedSlot;
            listener?.OnLocallyWillStandUp(group, slot);
            SeatedGroup = SeatedSlot = -1;
            var seat = Seat(group, slot);
            if (seat != null) triggerHandler?.OnPlayerStoodUp(seat, seat.name);
            tracking?.OnPlayerStoodUp(new Fidelity.Telemetry.TrackingParameter[0]);
            listener?.OnLocallyStoodUp(group, slot);
        }

        public void Tick() { }
        public void Stop() => StandUp();
    }

    /// <summary>Relays slot claims between the players of the room.</summary>
    public class SlotOwnershipManagerData : MonoBehaviourPun
    {
        internal SlotOwnershipManager manager;
        [PunRPC] private void BowserSetSlotOwnerRPC(int group, int slot, int actorNumber) => manager?.ApplySlotOwner(group, slot, actorNumber);
    }

    /// <summary>Which player owns which seat slot; the claims are kept the same on every client.</summary>
    public class SlotOwnershipManager
    {
        public const int FREE_SLOT = -1;
        private readonly SlotOwnershipManagerData data;
        private readonly IPlayerManager playerManager;
        private readonly SeatingSlotHandler seats;
        private readonly Dictionary<int, int[]> owners = new Dictionary<int, int[]>();
        private readonly List<ILocalSlotsOwnershipListener> localListeners = new List<ILocalSlotsOwnershipListener>();
        private readonly List<IRemoteSlotsOwnershipListener> remoteListeners = new List<IRemoteSlotsOwnershipListener>();

        public SlotOwnershipManager(SlotOwnershipManagerData data, IPlayerManager playerManager, SeatingSlotHandler seats)
        {
            this.data = data;
            this.playerManager = playerManager;
            this.seats = seats;
            if (data != null) data.manager = this;
            // A seat that is a world button is taken by clicking it.
            for (int g = 0; g < seats.GroupCount; g++)
                for (int i = 0; i < seats.GetSeatsCount(g); i++)
                {
                    int group = g, slot = i;
                    var button = seats.Seat(g, i) != null ? seats.Seat(g, i).GetComponent<Selectable3D>() : null;
                    if (button != null) button.OnClicked += _ => TryClaimSlot(group, slot);
                }
        }

        private int[] Group(int group)
        {
            if (!owners.TryGetValue(group, out var slots))
            {
                slots = Enumerable.Repeat(FREE_SLOT, seats.GetSeatsCount(group)).ToArray();
                owners[group] = slots;
            }
            return slots;
        }

        public void AddLocalSlotOwnershipListener(ILocalSlotsOwnershipListener listener) => localListeners.Add(listener);
        public void AddRemoteSlotOwnershipListener(IRemoteSlotsOwnershipListener listener) => remoteListeners.Add(listener);

        public int GetSlotForPlayer(int group, int actorNumber) => Array.IndexOf(Group(group), actorNumber);
        public int GetLocalPlayerSlot() => seats.SeatedGroup >= 0 ? GetSlotForPlayer(seats.SeatedGroup, playerManager.LocalPlayerActorNumber) : FREE_SLOT;
        public int NumberOfFreeSlots(int group) => Group(group).Count(o => o == FREE_SLOT);

        public void ForEachSlot(int group, Action<int, int> action)
        {
            var slots = Group(group);
            for (int i = 0; i < slots.Length; i++) action(i, slots[i]);
        }

        public bool TryClaimSlot(int group, int slot)
        {
            var slots = Group(group);
            if (slot < 0 || slot >= slots.Length || slots[slot] != FREE_SLOT) return false;
            int previous = GetSlotForPlayer(group, playerManager.LocalPlayerActorNumber);
            if (previous >= 0) SetOwner(group, previous, FREE_SLOT);
            SetOwner(group, slot, playerManager.LocalPlayerActorNumber);
            seats.SitDown(group, slot);
            return true;
        }

        public void OnAbandonSeatButtonPressed(int group, int slot)
        {
            if (slot >= 0 && slot < Group(group).Length && Group(group)[slot] == playerManager.LocalPlayerActorNumber) SetOwner(group, slot, FREE_SLOT);
            seats.StandUp();
        }

        public void RelinquishLocalSlot()
        {
            foreach (var group in owners.Keys.ToArray())
            {
                int slot = GetSlotForPlayer(group, playerManager.LocalPlayerActorNumber);
                if (slot >= 0) SetOwner(group, slot, FREE_SLOT);
            }
            seats.StandUp();
        }

        private void SetOwner(int group, int slot, int actorNumber)
        {
            if (data != null && PhotonNetwork.InRoom) data.photonView.RPC("BowserSetSlotOwnerRPC", RpcTarget.All, group, slot, actorNumber);
            else ApplySlotOwner(group, slot, actorNumber);
        }

        internal void ApplySlotOwner(int group, int slot, int actorNumber)
        {
            var slots = Group(group);
            if (slot < 0 || slot >= slots.Length) return;
            int previous = slots[slot];
            if (previous == actorNumber) return;
            slots[slot] = actorNumber;
            int local = playerManager.LocalPlayerActorNumber;
            if (previous != FREE_SLOT)
            {
                if (previous == local) foreach (var l in localListeners.ToArray()) l.OnSlotRemovedForLocalPlayer(group, slot);
                else foreach (var l in remoteListeners.ToArray()) l.OnSlotRemovedForRemotePlayer(group, slot, previous);
            }
            if (actorNumber != FREE_SLOT)
            {
                if (actorNumber == local) foreach (var l in localListeners.ToArray()) l.OnSlotClaimedForLocalPlayer(group, slot);
                else foreach (var l in remoteListeners.ToArray()) l.OnSlotClaimedForRemotePlayer(group, slot, actorNumber);
            }
        }

        public void Stop()
        {
            localListeners.Clear();
            remoteListeners.Clear();
            if (data != null) data.manager = null;
        }
    }
}

namespace Bowser.PhotoCamera
{
    public interface IPhotoCameraTracking
    {
        void TrackTakePhoto();
        void TrackUploadPhoto(bool success);
    }

    public interface IPhotoCameraListener
    {
        void OnBeforeCaptureFrame(Transform cameraTargetCamera);
        float OnCheckForButtonPress(int heldBy, bool isLeft);
    }

    public static class PhotoCameraTriggerHandler
    {
        public static IPhotoCameraTriggerHandlerListener Listener { get; private set; }
        public static void Setup(IPhotoCameraTriggerHandlerListener listener) => Listener = listener;
    }

    public class PhotoCameraData : MonoBehaviour
    {
        public PhotonView photonView;
        public GrabbableData grabbable;
        public Transform cameraRootTransform;
        public Camera captureCamera;
        public Texture2D localPicture;
        public bool uiBusy;
        public float pressThreshold = 0.8f;
        internal MeshRenderer localRenderer;
        internal MeshRenderer remoteRenderer;
        internal bool pressed;
        internal PhotoCameraHandler handler;

        /// <summary>The camera panel's reset, sent to every client through the camera's PhotonView.</summary>
        [PunRPC] private void BowserResetCameraUIRPC() => handler?.BowserResetCameraUIRPC();
    }

    /// <summary>The lounge's photo cameras: grabbing, taking pictures and resetting.</summary>
    public class PhotoCameraHandler
    {
        private readonly IPhotoCameraListener listener;
        private readonly PhotoCameraData[] cameras;
        private readonly IPhotoCameraTracking tracking;
        private readonly GrabbableHandler grabbableHandler;
        public event Action<int> onCameraSetup;
        public event Action<int, bool> onCameraGrabBegin;
        public event Action<int, bool> onCameraGrabEnd;
        public event Action<int, bool> onTakePicture;
        public event Action<int> onCameraReset;

        public PhotoCameraHandler(IPhotoCameraListener listener, PhotoCameraData[] cameras, IPhotoCameraTracking tracking, GrabbableHandler grabbableHandler)
        {
            this.listener = listener;
            this.cameras = cameras ?? new PhotoCameraData[0];
            this.tracking = tracking;
            this.grabbableHandler = grabbableHandler;
        }

        public PhotoCameraData GetPhotoCameraData(int index) => cameras[index];
        public void SetLocalPictureRenderer(int index, MeshRenderer renderer) => cameras[index].localRenderer = renderer;
        public void SetRemotePictureRenderer(int index, MeshRenderer renderer) => cameras[index].remoteRenderer = renderer;

        public void Start()
        {
            for (int i = 0; i < cameras.Length; i++)
            {
                int index = i;
                var camera = cameras[i];
                camera.handler = this;
                if (camera.grabbable != null)
                {
                    grabbableHandler.RegisterGrabbableInstance(camera.grabbable);
                    grabbableHandler.SetOnResetCallback(camera.grabbable, () => onCameraReset?.Invoke(index));
                    camera.grabbable.OnGrabBegin += (_, __) => onCameraGrabBegin?.Invoke(index, true);
                    camera.grabbable.OnGrabEnd += _ => onCameraGrabEnd?.Invoke(index, true);
                    camera.grabbable.OnRemoteGrabBegin += (_, __) => onCameraGrabBegin?.Invoke(index, false);
                    camera.grabbable.OnRemoteGrabEnd += () => onCameraGrabEnd?.Invoke(index, false);
                }
                onCameraSetup?.Invoke(index);
            }
        }

        public void Tick()
        {
            for (int i = 0; i < cameras.Length; i++)
            {
                var camera = cameras[i];
                if (camera.grabbable == null || !camera.grabbable.IsLocallyGrabbed) { camera.pressed = false; continue; }
                float press = listener.OnCheckForButtonPress(PhotonNetwork.LocalPlayer.ActorNumber, camera.grabbable.IsHeldInLeft);
                bool pressed = press >= camera.pressThreshold;
                if (pressed && !camera.pressed) TakePicture(i);
                camera.pressed = pressed;
            }
        }

        public void TakePicture(int index)
        {
            var camera = cameras[index];
            if (camera.uiBusy) return;
            listener.OnBeforeCaptureFrame(camera.captureCamera != null ? camera.captureCamera.transform : camera.transform);
            var target = camera.captureCamera != null ? camera.captureCamera.targetTexture : null;
            camera.localPicture = new Texture2D(target != null ? target.width : 512, target != null ? target.height : 512);
            if (camera.localRenderer != null && camera.localRenderer.material != null) camera.localRenderer.material.mainTexture = camera.localPicture;
            PhotoCameraTriggerHandler.Listener?.OnCameraTakePhoto(camera.transform);
            tracking?.TrackTakePhoto();
            onTakePicture?.Invoke(index, true);
        }

        public void BowserResetCameraUIRPC()
        {
            for (int i = 0; i < cameras.Length; i++) { cameras[i].uiBusy = false; onCameraReset?.Invoke(i); }
        }

        public void Stop() { }
    }
}

namespace Bowser.Voice
{
    /// <summary>The local player's voice recorder; keeps its state, records nothing.</summary>
    public class VoiceRecorder : MonoBehaviour
    {
        private bool initialized;
        private bool recording;
        public bool IsRecording() => recording;
        public string GetMicrophoneDeviceName() => HasAtLeastOneMicrophone() ? Microphone.devices[0] : string.Empty;
        public bool HasAtLeastOneMicrophone() => Microphone.devices != null && Microphone.devices.Length > 0;
        public bool IsInitialized() => initialized;
        internal void MarkInitialized() => initialized = true;
        public void StartRecording() { if (initialized) recording = true; }
        public void StopRecording() => recording = false;
    }

    public class VoiceRecorderInitializer : MonoBehaviour
    {
        public void Init(VoiceRecorder recorder) => recorder.MarkInitialized();
    }
}

namespace Bowser.Platform
{
    public enum BowserPlatform { Unknown, Windows, Android, OSX, Linux }

    public class BowserPlatformInfo
    {
        public BowserPlatform platform;
        public string deviceModel;
        public override string ToString() => $"{platform} ({deviceModel})";
    }

    public static class BowserPlatformUtil
    {
        public static BowserPlatformInfo GetPlatformInfo()
        {
            var platform = Application.platform switch
            {
                RuntimePlatform.Android => BowserPlatform.Android,
                RuntimePlatform.WindowsPlayer => BowserPlatform.Windows,
                RuntimePlatform.WindowsEditor => BowserPlatform.Windows,
                RuntimePlatform.OSXPlayer => BowserPlatform.OSX,
                RuntimePlatform.OSXEditor => BowserPlatform.OSX,
                RuntimePlatform.LinuxPlayer => BowserPlatform.Linux,
                RuntimePlatform.LinuxEditor => BowserPlatform.Linux,
                _ => BowserPlatform.Unknown,
            };
            return new BowserPlatformInfo { platform = platform, deviceModel = SystemInfo.deviceModel };
        }
    }
}

namespace Bowser.Core
{
    public class RoomSignData : MonoBehaviour
    {
        public TMPro.TMP_Text roomText;
    }

    public class RoomSign
    {
        public RoomSign(RoomSignData data, BowserRoom room)
        {
            if (data != null && data.roomText != null && room != null) data.roomText.text = room.ToString();
        }
    }
}

namespace Bowser
{
    public class WristMenuBlockerHandler : ILogicLifecycle<WristMenuBlockerHandler>
    {
        private readonly HashSet<string> reasons = new HashSet<string>();
        public WristMenuBlockerHandler Start() => this;
        public void End() => reasons.Clear();
        public void AddBlocker(string reason) => reasons.Add(reason);
        public void RemoveBlocker(string reason) => reasons.Remove(reason);
        public bool IsBlocked => reasons.Count > 0;
    }

    public class HandAttachmentVisibilityHandler : ILogicLifecycle<HandAttachmentVisibilityHandler>
    {
        private readonly List<IHandAttachment> attachments = new List<IHandAttachment>();
        public HandAttachmentVisibilityHandler Start() => this;
        public void End() => attachments.Clear();
        public void AddHandAttachment(IHandAttachment attachment) => attachments.Add(attachment);
        public bool AnyVisible => attachments.Any(a => a.IsVisible);
    }

    public interface IPlayerMenuPageData { }

    public interface IHandAttachment { bool IsVisible { get; } }
}
