// Stand-in for Unity XR (UnityEngine.XR, subsystems and XR Management): one simulated headset and two controllers
// (XRSimulation: poses and buttons set from code), present once the simulated loader has initialized; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's XR subsystem, device and loader classes around three simulated devices.
    /// SimulatedXRLoader registers its two subsystems with SubsystemManager and connects
    /// XRSimulation. From then on, InputDevice handles index into XRSimulation's device array and
    /// read back poses and buttons set from code. Deinitializing disconnects the devices, and every
    /// query then answers as if no headset were present. XRGeneralSettings.Instance lazily supplies
    /// a manager whose only loader is the simulated one.
    /// </summary>
    public interface ISubsystem
    {
        bool running { get; }
        void Start();
        void Stop();
    }

    public abstract class IntegratedSubsystem : ISubsystem
    {
        public bool running { get; private set; }
        /// <summary>
        /// Start and Stop only flip the running flag in this stub; in Unity they start and stop the
        /// provider behind the subsystem.
        /// </summary>
        public void Start() => running = true;
        public void Stop() => running = false;
    }

    public static class SubsystemManager
    {
        static readonly List<ISubsystem> s_Instances = new List<ISubsystem>();

        // The instances the active XR loader created (none before XR is initialized).
        public static void GetInstances<T>(List<T> subsystems) where T : ISubsystem
        {
            subsystems.Clear();
            foreach (var s in s_Instances) if (s is T t) subsystems.Add(t);
        }

        internal static void Add(ISubsystem subsystem) => s_Instances.Add(subsystem);
        internal static void Remove(ISubsystem subsystem) => s_Instances.Remove(subsystem);
    }
}

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }

    [Flags]
    public enum InputDeviceCharacteristics : uint
    {
        None = 0, HeadMounted = 1, Camera = 2, HeldInHand = 4, HandTracking = 8, EyeTracking = 16, TrackedDevice = 32,
        Controller = 64, TrackingReference = 128, Left = 256, Right = 512, Simulated6DOF = 1024
    }

    [Flags]
    public enum TrackingOriginModeFlags { Unknown = 0, Device = 1, Floor = 2, TrackingReference = 4, Unbounded = 8 }

    public struct InputFeatureUsage<T> : IEquatable<InputFeatureUsage<T>>
    {
        public InputFeatureUsage(string usageName) { name = usageName; }
        public string name { get; set; }
        public bool Equals(InputFeatureUsage<T> other) => name == other.name;
        public override bool Equals(object obj) => obj is InputFeatureUsage<T> u && Equals(u);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool>("PrimaryButton");
        public static readonly InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>("SecondaryButton");
        public static readonly InputFeatureUsage<bool> primary2DAxisClick = new InputFeatureUsage<bool>("Primary2DAxisClick");
        public static readonly InputFeatureUsage<bool> userPresence = new InputFeatureUsage<bool>("UserPresence");
        public static readonly InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
        public static readonly InputFeatureUsage<float> grip = new InputFeatureUsage<float>("Grip");
        public static readonly InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("Primary2DAxis");
    }

    public abstract class XRInputSubsystem : IntegratedSubsystem
    {
        /// <summary>
        /// This stub never raises trackingOriginUpdated, and both methods below always return
        /// false, whereas Unity's return true when the device's provider accepts the origin mode or
        /// the recenter.
        /// </summary>
        public event Action<XRInputSubsystem> trackingOriginUpdated;
        public bool TrySetTrackingOriginMode(TrackingOriginModeFlags origin) => false;
        public bool TryRecenter() => false;
    }

    public abstract class XRDisplaySubsystem : IntegratedSubsystem
    {
    }

    sealed class SimulatedDisplaySubsystem : XRDisplaySubsystem { }
    sealed class SimulatedInputSubsystem : XRInputSubsystem { }

    // A device handle: the index of a simulated device (0 is no device).
    public struct InputDevice : IEquatable<InputDevice>
    {
        readonly ulong m_Id;
        internal InputDevice(ulong id) { m_Id = id; }
        XRSimulation.Device Device => XRSimulation.Get(m_Id);
        public bool isValid => Device != null;
        public string name => Device?.name;
        public InputDeviceCharacteristics characteristics => Device?.characteristics ?? InputDeviceCharacteristics.None;
        public XRInputSubsystem subsystem => Device == null ? null : XRSimulation.InputSubsystem;
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { value = false; var d = Device; return d != null && d.buttons.TryGetValue(usage.name, out value); }
        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) { value = 0f; var d = Device; return d != null && d.axes.TryGetValue(usage.name, out value); }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) { value = default; var d = Device; return d != null && d.sticks.TryGetValue(usage.name, out value); }
        /// <summary>
        /// Reports success for any connected device and ignores channel, amplitude and duration,
        /// with nothing vibrating; Unity returns whether the device accepted the impulse.
        /// </summary>
        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) => Device != null;
        public bool Equals(InputDevice other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is InputDevice d && Equals(d);
        public override int GetHashCode() => m_Id.GetHashCode();
        public static bool operator ==(InputDevice a, InputDevice b) => a.Equals(b);
        public static bool operator !=(InputDevice a, InputDevice b) => !a.Equals(b);
    }

    public static class InputDevices
    {
        public static event Action<InputDevice> deviceConnected;
        public static event Action<InputDevice> deviceDisconnected;
        internal static void RaiseConnected(InputDevice device, bool connected) { if (connected) deviceConnected?.Invoke(device); else deviceDisconnected?.Invoke(device); }
        public static InputDevice GetDeviceAtXRNode(XRNode node) => XRSimulation.At(node);
        public static void GetDevices(List<InputDevice> inputDevices) => XRSimulation.All(inputDevices, null);
        public static void GetDevicesAtXRNode(XRNode node, List<InputDevice> inputDevices) => XRSimulation.All(inputDevices, node);
    }

    /// <summary>
    /// The simulated headset and controllers. They exist while the simulated XR loader is initialized; their
    /// tracking-space poses and their buttons (CommonUsages names) are set from code and read back through
    /// InputDevices and InputTracking as a headset's are.
    /// </summary>
    public static class XRSimulation
    {
        public sealed class Device
        {
            public readonly string name;
            public readonly XRNode node;
            public readonly InputDeviceCharacteristics characteristics;
            public Vector3 position;
            public Quaternion rotation = Quaternion.identity;
            public readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>();
            public readonly Dictionary<string, float> axes = new Dictionary<string, float>();
            public readonly Dictionary<string, Vector2> sticks = new Dictionary<string, Vector2>();

            internal Device(string name, XRNode node, InputDeviceCharacteristics characteristics, bool controller)
            {
                this.name = name;
                this.node = node;
                this.characteristics = characteristics;
                buttons[CommonUsages.userPresence.name] = !controller;
                if (!controller) return;
                foreach (var b in new[] { CommonUsages.primaryButton, CommonUsages.secondaryButton, CommonUsages.primary2DAxisClick }) buttons[b.name] = false;
                axes[CommonUsages.trigger.name] = 0f;
                axes[CommonUsages.grip.name] = 0f;
                sticks[CommonUsages.primary2DAxis.name] = Vector2.zero;
            }
        }

        public static readonly Device Head = new Device("Simulated Headset", XRNode.Head, InputDeviceCharacteristics.HeadMounted | InputDeviceCharacteristics.TrackedDevice, false) { position = new Vector3(0f, 1.6f, 0f) };
        public static readonly Device LeftHand = new Device("Simulated Controller Left", XRNode.LeftHand, InputDeviceCharacteristics.Controller | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.Left, true) { position = new Vector3(-0.2f, 1.2f, 0.3f) };
        public static readonly Device RightHand = new Device("Simulated Controller Right", XRNode.RightHand, InputDeviceCharacteristics.Controller | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.Right, true) { position = new Vector3(0.2f, 1.2f, 0.3f) };
        static readonly Device[] s_Devices = { Head, LeftHand, RightHand };

        public static bool Connected { get; private set; }
        internal static XRInputSubsystem InputSubsystem;

        internal static Device Get(ulong id) => Connected && id > 0 && id <= (ulong)s_Devices.Length ? s_Devices[id - 1] : null;

        internal static void Connect(bool connected)
        {
            if (Connected == connected) return;
            Connected = connected;
            for (int i = 0; i < s_Devices.Length; i++) InputDevices.RaiseConnected(new InputDevice((ulong)i + 1), connected);
        }

        /// <summary>The device tracked at a node; the eyes are the headset's.</summary>
        public static Device For(XRNode node)
        {
            if (node == XRNode.LeftEye || node == XRNode.RightEye || node == XRNode.CenterEye) node = XRNode.Head;
            return Array.Find(s_Devices, d => d.node == node);
        }

        internal static InputDevice At(XRNode node)
        {
            var d = Connected ? For(node) : null;
            return d == null ? default : new InputDevice((ulong)Array.IndexOf(s_Devices, d) + 1);
        }

        internal static void All(List<InputDevice> list, XRNode? node)
        {
            list.Clear();
            if (!Connected) return;
            for (int i = 0; i < s_Devices.Length; i++)
                if (node == null || s_Devices[i] == For(node.Value)) list.Add(new InputDevice((ulong)i + 1));
        }

        /// <summary>Sets a controller button (CommonUsages name: Trigger, Grip, PrimaryButton, ...): axes go to 1 or 0.</summary>
        public static void SetButton(Device device, string usage, bool down)
        {
            if (device.axes.ContainsKey(usage)) device.axes[usage] = down ? 1f : 0f;
            else device.buttons[usage] = down;
        }
    }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
    }

    public static class InputTracking
    {
        /// <summary>
        /// trackingAcquired and nodeAdded are never raised, and Recenter does nothing in this stub;
        /// in Unity, Recenter moves the tracking origin to the headset's current position and
        /// orientation.
        /// </summary>
        public static event Action<XRNodeState> trackingAcquired;
        public static event Action<XRNodeState> nodeAdded;
        public static void Recenter() { }
        public static Vector3 GetLocalPosition(XRNode node) => XRSimulation.Connected ? XRSimulation.For(node)?.position ?? Vector3.zero : Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => XRSimulation.Connected ? XRSimulation.For(node)?.rotation ?? Quaternion.identity : Quaternion.identity;
        /// <summary>
        /// The stub's states carry only the node type and are listed for the headset and both
        /// controllers while connected; Unity's XRNodeState also reports whether the node is
        /// tracked, along with its position and rotation.
        /// </summary>
        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            nodeStates.Clear();
            if (!XRSimulation.Connected) return;
            foreach (var node in new[] { XRNode.Head, XRNode.LeftHand, XRNode.RightHand }) nodeStates.Add(new XRNodeState { nodeType = node });
        }
    }

    public static class XRDevice
    {
        // No headset drives any camera, so there is no tracking to switch off.
        public static void DisableAutoXRCameraTracking(Camera camera, bool disabled) { }
    }

    public static class XRSettings
    {
        public static bool showDeviceView { get; set; } = true;
    }
}

namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
        public virtual bool Initialize() => false;
        public virtual bool Start() => false;
        public virtual bool Stop() => false;
        public virtual bool Deinitialize() => false;
    }

    /// <summary>The loader of the simulated headset: creates its display and input subsystems and connects its devices.</summary>
    public sealed class SimulatedXRLoader : XRLoader
    {
        XRDisplaySubsystem m_Display;
        XRInputSubsystem m_Input;

        public override bool Initialize()
        {
            if (m_Display != null) return true;
            m_Display = new SimulatedDisplaySubsystem();
            m_Input = new SimulatedInputSubsystem();
            SubsystemManager.Add(m_Display);
            SubsystemManager.Add(m_Input);
            XRSimulation.InputSubsystem = m_Input;
            XRSimulation.Connect(true);
            return true;
        }

        public override bool Start() { m_Display?.Start(); m_Input?.Start(); return m_Display != null; }
        public override bool Stop() { m_Display?.Stop(); m_Input?.Stop(); return m_Display != null; }

        public override bool Deinitialize()
        {
            if (m_Display == null) return false;
            Stop();
            XRSimulation.Connect(false);
            SubsystemManager.Remove(m_Display);
            SubsystemManager.Remove(m_Input);
            m_Display = null;
            m_Input = null;
            return true;
        }
    }

    public sealed class XRManagerSettings : ScriptableObject
    {
        // The build's XR plug-in list: the simulated headset's loader.
        readonly List<XRLoader> m_Loaders = new List<XRLoader> { CreateInstance<SimulatedXRLoader>() };
        public XRLoader activeLoader { get; private set; }
        public bool isInitializationComplete { get; private set; }

        // Tries each loader in order; the first that initializes becomes the active loader.
        public System.Collections.IEnumerator InitializeLoader()
        {
            InitializeLoaderSync();
            yield break;
        }

        public void InitializeLoaderSync()
        {
            if (activeLoader != null) return;
            foreach (var loader in m_Loaders)
            {
                if (loader != null && loader.Initialize()) { activeLoader = loader; break; }
            }
            if (activeLoader == null) Debug.LogWarning("No XR loader initialized: no XR device is present.");
            isInitializationComplete = true;
        }

        public void StartSubsystems() => activeLoader?.Start();
        public void StopSubsystems() => activeLoader?.Stop();

        public void DeinitializeLoader()
        {
            activeLoader?.Deinitialize();
            activeLoader = null;
            isInitializationComplete = false;
        }
    }

    public class XRGeneralSettings : ScriptableObject
    {
        static XRGeneralSettings s_Instance;
        XRManagerSettings m_Manager;

        /// <summary>
        /// Never null in this stub: the first read creates settings whose manager lists the
        /// simulated loader, whereas Unity's Instance is null when the build has no XR management
        /// settings.
        /// </summary>
        public static XRGeneralSettings Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = CreateInstance<XRGeneralSettings>();
                    s_Instance.m_Manager = CreateInstance<XRManagerSettings>();
                }
                return s_Instance;
            }
        }

        public XRManagerSettings Manager { get => m_Manager; set => m_Manager = value; }
    }
}
