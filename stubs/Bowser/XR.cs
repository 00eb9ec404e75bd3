// Stand-in for the studio lounge framework (RGXR device layer, BowserXR, Bowser.XR): plain replacement; reads the XR stand-in's simulated headset
// and controllers (UnityEngine.XR.XRSimulation) once the XR loader has started.
using System;
using System.Collections.Generic;
using Bowser.Core;
using UnityEngine;

namespace Bowser
{
    /// <summary>XR devices. Callers spell the same device in several ways; each spelling names one value per real device.</summary>
    public enum RGXR_Device
    {
        None = 0,
        Left = 1,
        LeftController = Left,
        LeftHand = Left,
        DeviceLeft = Left,
        Controller_Left = Left,
        Right = 2,
        RightController = Right,
        RightHand = Right,
        DeviceRight = Right,
    }

    public enum RGXR_Bool { PrimaryButton, SecondaryButton, Primary2DAxisClick }
    public enum RGXR_Float { Trigger, PrimaryTrigger = Trigger, PrimaryGrip }
    public enum RGXR_Vector2 { PrimaryThumbstick }
    public enum RGXR_Vector3 { Position, DevicePosition = Position, CenterEyePosition }

    public enum ControllerType { None, Touch, Index, Vive, WindowsMixedReality, KeyboardAndMouse }

    public static class RGXRDevices
    {
        public static bool IsLeft(RGXR_Device device) => device == RGXR_Device.Left;
    }

    /// <summary>
    /// Reads XR device state from the simulated devices: buttons and axes as they are set, controller poses in the space of the
    /// camera rig (the main camera's parent). Without a device, buttons read released, axes zero and poses at the head.
    /// Each frame the rig's children "LeftController" and "RightController" are put at the controllers' poses, and the head (the
    /// main camera) at the headset's, as the engine's XR camera tracking does.
    /// </summary>
    public class BowserXR
    {
        private static BowserXR instance;
        private readonly Transform rig;
        private readonly GameObject head;
        private readonly BowserTrailerManager trailerManager;
        private readonly Dictionary<RGXR_Device, Transform> controllers = new Dictionary<RGXR_Device, Transform>();
        private static readonly Dictionary<RGXR_Device, float> hapticsEnd = new Dictionary<RGXR_Device, float>();

        public BowserXR(Transform rig, GameObject head, BowserTrailerManager trailerManager)
        {
            this.rig = rig;
            this.head = head;
            this.trailerManager = trailerManager;
            instance = this;
        }

        private static Transform Head => instance != null && instance.head != null ? instance.head.transform : null;
        private static Transform Rig => instance != null ? instance.rig : null;

        private static UnityEngine.XR.XRSimulation.Device Device(RGXR_Device device)
        {
            if (!UnityEngine.XR.XRSimulation.Connected) return null;
            return device == RGXR_Device.Left ? UnityEngine.XR.XRSimulation.LeftHand : device == RGXR_Device.Right ? UnityEngine.XR.XRSimulation.RightHand : null;
        }

        public static bool GetDeviceBool(RGXR_Device device, RGXR_Bool input)
        {
            var usage = input == RGXR_Bool.PrimaryButton ? UnityEngine.XR.CommonUsages.primaryButton.name
                : input == RGXR_Bool.Primary2DAxisClick ? UnityEngine.XR.CommonUsages.primary2DAxisClick.name : UnityEngine.XR.CommonUsages.secondaryButton.name;
            return Device(device) != null && Device(device).buttons.TryGetValue(usage, out bool down) && down;
        }

        public static float GetDeviceFloat(RGXR_Device device, RGXR_Float input)
        {
            var usage = input == RGXR_Float.Trigger ? UnityEngine.XR.CommonUsages.trigger.name : UnityEngine.XR.CommonUsages.grip.name;
            return Device(device) != null && Device(device).axes.TryGetValue(usage, out float value) ? value : 0f;
        }

        public static Vector2 GetDeviceVector2(RGXR_Device device, RGXR_Vector2 input)
            => Device(device) != null && Device(device).sticks.TryGetValue(UnityEngine.XR.CommonUsages.primary2DAxis.name, out var value) ? value : Vector2.zero;

        public static Vector3 GetDeviceVector3(RGXR_Device device, RGXR_Vector3 input = RGXR_Vector3.Position)
        {
            var d = Device(device);
            if (d != null && input != RGXR_Vector3.CenterEyePosition) return Rig != null ? Rig.TransformPoint(d.position) : d.position;
            var head = Head;
            return head == null ? Vector3.zero : head.position;
        }

        public static Quaternion GetDeviceQuaternion(RGXR_Device device)
        {
            var d = Device(device);
            if (d != null) return Rig != null ? Rig.rotation * d.rotation : d.rotation;
            return Head != null ? Head.rotation : Quaternion.identity;
        }

        public static ControllerType GetLatestControllerType() => UnityEngine.XR.XRSimulation.Connected ? ControllerType.Touch : ControllerType.None;
        public static bool IsDeviceConnected(RGXR_Device device) => Device(device) != null;

        public static void PlayHaptics(RGXR_Device device, float amplitude, float duration = 0.1f) => hapticsEnd[device] = Time.time + duration;
        public static bool IsPlayingHaptics(RGXR_Device device) => hapticsEnd.TryGetValue(device, out var end) && end > Time.time;

        public void Tick()
        {
            if (rig == null) return;
            foreach (var device in new[] { RGXR_Device.Left, RGXR_Device.Right })
            {
                if (!controllers.TryGetValue(device, out var controller) || controller == null)
                {
                    controller = new GameObject(device == RGXR_Device.Left ? "LeftController" : "RightController").transform;
                    controller.SetParent(rig, false);
                    controllers[device] = controller;
                }
                controller.SetPositionAndRotation(GetDeviceVector3(device), GetDeviceQuaternion(device));
            }
            if (head != null && UnityEngine.XR.XRSimulation.Connected)
                head.transform.SetPositionAndRotation(rig.TransformPoint(UnityEngine.XR.XRSimulation.Head.position), rig.rotation * UnityEngine.XR.XRSimulation.Head.rotation);
        }

        public void Stop() { if (instance == this) instance = null; }
    }

    /// <summary>Raises connection changes of XR devices.</summary>
    public class BowserXRConnectionCallbackSender : ILogicLifecycle<BowserXRConnectionCallbackSender>
    {
        public event Action<RGXR_Device, bool> OnDeviceConnectionChanged;
        public BowserXRConnectionCallbackSender Start() => this;
        public void End() { }
        public bool IsConnected(RGXR_Device device) => BowserXR.IsDeviceConnected(device);
    }

    public class XRPluginManager
    {
        public bool IsInitialized { get; private set; }
        private static UnityEngine.XR.Management.XRManagerSettings Manager => UnityEngine.XR.Management.XRGeneralSettings.Instance.Manager;

        public void InitializeXRSynchronously(bool startSubsystems = true)
        {
            Manager.InitializeLoaderSync();
            if (startSubsystems) Manager.StartSubsystems();
            IsInitialized = Manager.activeLoader != null;
        }

        public void Stop(bool isQuitting = false)
        {
            Manager.StopSubsystems();
            IsInitialized = false;
        }
    }
}

namespace Bowser.XR
{
    public enum HideUITypes { Visible, Hidden }
}
