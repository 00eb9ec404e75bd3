// Stand-in for Unity XR (UnityEngine.XR and subsystems): there is no headset, so no device is ever found or tracked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public interface ISubsystem
    {
        bool running { get; }
        void Start();
        void Stop();
    }

    public abstract class IntegratedSubsystem : ISubsystem
    {
        public bool running { get; private set; }
        public void Start() => running = true;
        public void Stop() => running = false;
    }

    public static class SubsystemManager
    {
        // No XR runtime is loaded, so no subsystem instance exists.
        public static void GetInstances<T>(List<T> subsystems) where T : ISubsystem => subsystems.Clear();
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
        public event Action<XRInputSubsystem> trackingOriginUpdated;
        public bool TrySetTrackingOriginMode(TrackingOriginModeFlags origin) => false;
        public bool TryRecenter() => false;
    }

    public abstract class XRDisplaySubsystem : IntegratedSubsystem
    {
    }

    // A device handle; with no XR runtime every handle is invalid and reads nothing.
    public struct InputDevice : IEquatable<InputDevice>
    {
        readonly ulong m_Id;
        public bool isValid => false;
        public string name => null;
        public InputDeviceCharacteristics characteristics => InputDeviceCharacteristics.None;
        public XRInputSubsystem subsystem => null;
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { value = false; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) { value = 0f; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) { value = default; return false; }
        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) => false;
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
        public static InputDevice GetDeviceAtXRNode(XRNode node) => default;
        public static void GetDevices(List<InputDevice> inputDevices) => inputDevices.Clear();
        public static void GetDevicesAtXRNode(XRNode node, List<InputDevice> inputDevices) => inputDevices.Clear();
    }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
    }

    public static class InputTracking
    {
        public static event Action<XRNodeState> trackingAcquired;
        public static event Action<XRNodeState> nodeAdded;
        public static void Recenter() { }
        public static Vector3 GetLocalPosition(XRNode node) => Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => Quaternion.identity;
        public static void GetNodeStates(List<XRNodeState> nodeStates) => nodeStates.Clear();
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

    public sealed class XRManagerSettings : ScriptableObject
    {
        readonly List<XRLoader> m_Loaders = new List<XRLoader>();
        public XRLoader activeLoader { get; private set; }
        public bool isInitializationComplete { get; private set; }

        // Tries each loader in order; with no headset none succeeds and activeLoader stays null.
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
