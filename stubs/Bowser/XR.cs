// Stand-in for the studio lounge framework (RGXR device layer, BowserXR, Bowser.XR): plain replacement; no headset or controllers are present.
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

    public enum RGXR_Bool { PrimaryButton, SecondaryButton }
    public enum RGXR_Float { Trigger, PrimaryTrigger = Trigger, PrimaryGrip }
    public enum RGXR_Vector2 { PrimaryThumbstick }
    public enum RGXR_Vector3 { Position, DevicePosition = Position, CenterEyePosition }

    public enum ControllerType { None, Touch, Index, Vive, WindowsMixedReality, KeyboardAndMouse }

    public static class RGXRDevices
    {
        public static bool IsLeft(RGXR_Device device) => device == RGXR_Device.Left;
    }

    /// <summary>Reads XR device state. With no device present, buttons read released, axes zero and poses at the rig.</summary>
    public class BowserXR
    {
        private static BowserXR instance;
        private readonly Transform rig;
        private readonly GameObject head;
        private readonly BowserTrailerManager trailerManager;
        private static readonly Dictionary<RGXR_Device, float> hapticsEnd = new Dictionary<RGXR_Device, float>();

        public BowserXR(Transform rig, GameObject head, BowserTrailerManager trailerManager)
        {
            this.rig = rig;
            this.head = head;
            this.trailerManager = trailerManager;
            instance = this;
        }

        private static Transform Head => instance != null && instance.head != null ? instance.head.transform : null;

        public static bool GetDeviceBool(RGXR_Device device, RGXR_Bool input) => false;
        public static float GetDeviceFloat(RGXR_Device device, RGXR_Float input) => 0f;
        public static Vector2 GetDeviceVector2(RGXR_Device device, RGXR_Vector2 input) => Vector2.zero;

        public static Vector3 GetDeviceVector3(RGXR_Device device, RGXR_Vector3 input = RGXR_Vector3.Position)
        {
            var head = Head;
            if (head == null) return Vector3.zero;
            return input == RGXR_Vector3.CenterEyePosition ? head.position : head.position;
        }

        public static Quaternion GetDeviceQuaternion(RGXR_Device device) => Head != null ? Head.rotation : Quaternion.identity;
        public static ControllerType GetLatestControllerType() => ControllerType.None;
        public static bool IsDeviceConnected(RGXR_Device device) => false;

        public static void PlayHaptics(RGXR_Device device, float amplitude, float duration = 0.1f) => hapticsEnd[device] = Time.time + duration;
        public static bool IsPlayingHaptics(RGXR_Device device) => hapticsEnd.TryGetValue(device, out var end) && end > Time.time;

        public void Tick() { }
        public void Stop() { if (instance == this) instance = null; }
    }

    /// <summary>Raises connection changes of XR devices; none ever connect here.</summary>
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
        public void InitializeXRSynchronously(bool startSubsystems = true) => IsInitialized = false;
        public void Stop(bool isQuitting = false) => IsInitialized = false;
    }
}

namespace Bowser.XR
{
    public enum HideUITypes { Visible, Hidden }
}
