// Stand-in for the Unity Input System package (users, device pairing, PlayerInput): plain working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange { Added, Removed, DevicePaired, DeviceUnpaired, DeviceLost, ControlSchemeChanged, ControlsChanged }

    public struct InputUser : IEquatable<InputUser>
    {
        sealed class Record
        {
            public int id;
            public readonly List<InputDevice> devices = new List<InputDevice>();
            public InputControlScheme? scheme;
        }

        static readonly List<Record> s_Users = new List<Record>();
        static int s_NextId = 1;
        internal static event Action s_AfterCommit;
        readonly int m_Id;

        InputUser(int id) { m_Id = id; }

        Record record => Find(m_Id);
        static Record Find(int id) => id == 0 ? null : s_Users.FirstOrDefault(r => r.id == id);
        public bool valid => record != null;
        public static IReadOnlyList<InputUser> all => s_Users.Select(r => new InputUser(r.id)).ToList();
        public IReadOnlyList<InputDevice> pairedDevices => (IReadOnlyList<InputDevice>)record?.devices ?? Array.Empty<InputDevice>();
        public InputControlScheme? controlScheme => record?.scheme;

        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        internal static InputUser Create()
        {
            var r = new Record { id = s_NextId++ };
            s_Users.Add(r);
            var user = new InputUser(r.id);
            onChange?.Invoke(user, InputUserChange.Added, null);
            return user;
        }

        internal void Remove()
        {
            var r = record;
            if (r == null) return;
            UnpairDevices();
            onChange?.Invoke(this, InputUserChange.Removed, null);
            s_Users.Remove(r);
        }

        internal void Pair(InputDevice device)
        {
            var r = record;
            if (r == null || r.devices.Contains(device)) return;
            r.devices.Add(device);
            onChange?.Invoke(this, InputUserChange.DevicePaired, device);
        }

        internal void UnpairDevices()
        {
            var r = record;
            if (r == null) return;
            foreach (var d in r.devices.ToArray())
            {
                r.devices.Remove(d);
                onChange?.Invoke(this, InputUserChange.DeviceUnpaired, d);
            }
        }

        internal void SetControlScheme(InputControlScheme scheme)
        {
            var r = record;
            if (r == null) return;
            r.scheme = scheme;
            onChange?.Invoke(this, InputUserChange.ControlSchemeChanged, null);
        }

        internal static void OnDeviceRemoved(InputDevice device)
        {
            foreach (var r in s_Users.ToArray())
                if (r.devices.Remove(device))
                    onChange?.Invoke(new InputUser(r.id), InputUserChange.DeviceLost, device);
        }

        internal static void AfterCommit() => s_AfterCommit?.Invoke();

        public bool Equals(InputUser other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is InputUser u && Equals(u);
        public override int GetHashCode() => m_Id;
        public static bool operator ==(InputUser a, InputUser b) => a.m_Id == b.m_Id;
        public static bool operator !=(InputUser a, InputUser b) => a.m_Id != b.m_Id;
        public override string ToString() => valid ? $"User #{m_Id}" : "<Invalid>";
    }
}

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string defaultControlScheme;
        public string defaultActionMap;
        public bool neverAutoSwitchControlSchemes;
        InputUser m_User;

        public InputUser user => m_User;
        public string currentControlScheme => m_User.controlScheme?.name;

        void OnEnable()
        {
            if (!m_User.valid) m_User = InputUser.Create();
            if (actions != null)
            {
                var scheme = actions.controlSchemes.FirstOrDefault(s => s.name == defaultControlScheme && s.PickDevices(InputSystem.devices) != null);
                if (scheme.name == null) scheme = actions.controlSchemes.FirstOrDefault(s => s.PickDevices(InputSystem.devices) != null);
                if (scheme.name != null) Activate(scheme, scheme.PickDevices(InputSystem.devices));
                else foreach (var d in InputSystem.devices) m_User.Pair(d);
                if (!string.IsNullOrEmpty(defaultActionMap)) actions.FindActionMap(defaultActionMap)?.Enable();
            }
            InputUser.s_AfterCommit += AutoSwitch;
        }

        void OnDisable()
        {
            InputUser.s_AfterCommit -= AutoSwitch;
            if (actions != null)
            {
                actions.m_ActiveGroup = null;
                actions.m_PairedDevices = null;
            }
            m_User.Remove();
            m_User = default;
        }

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (actions == null) return false;
            var scheme = actions.controlSchemes.FirstOrDefault(s => string.Equals(s.name, controlScheme, StringComparison.OrdinalIgnoreCase));
            if (scheme.name == null) throw new ArgumentException($"No control scheme '{controlScheme}' in actions '{actions.name}'", nameof(controlScheme));
            if (!m_User.valid) m_User = InputUser.Create();
            Activate(scheme, devices.Where(d => d != null).ToList());
            return true;
        }

        void Activate(InputControlScheme scheme, List<InputDevice> devices)
        {
            m_User.UnpairDevices();
            foreach (var d in devices) m_User.Pair(d);
            actions.m_ActiveGroup = scheme.bindingGroup;
            actions.m_PairedDevices = devices;
            m_User.SetControlScheme(scheme);
        }

        // Switches to the scheme of an unpaired device that was used this frame, as the real component does.
        void AutoSwitch()
        {
            if (neverAutoSwitchControlSchemes || actions == null || !m_User.valid) return;
            var used = InputSystem.devices.FirstOrDefault(d => d.m_ActivityThisFrame && !m_User.pairedDevices.Contains(d));
            if (used == null) return;
            foreach (var scheme in actions.controlSchemes)
            {
                var picked = scheme.PickDevices(new[] { used }.Concat(InputSystem.devices.Where(d => d != used)));
                if (picked != null && picked.Contains(used))
                {
                    Activate(scheme, picked);
                    return;
                }
            }
        }
    }
}
