// Stand-in for the Unity Input System package (controls and devices): state is set from code, nothing is sensed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// InputControl.TryGetChildControl is the sole stub-divergence point in this class: it walks
    /// plain child names split on '/', case-insensitively, so wildcards, usages and other path
    /// syntax that Unity accepts find nothing here and return null.
    /// </summary>
    public abstract class InputControl
    {
        internal readonly List<InputControl> m_Children = new List<InputControl>();
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputControl parent { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;
        public abstract Type valueType { get; }
        public abstract object ReadValueAsObject();

        internal T Add<T>(T child, string childName, string childDisplayName = null) where T : InputControl
        {
            child.name = childName;
            child.displayName = childDisplayName ?? InputValues.Nicify(childName);
            child.parent = this;
            m_Children.Add(child);
            return child;
        }

        internal void SetDevice(InputDevice d)
        {
            device = d;
            foreach (var c in m_Children) c.SetDevice(d);
        }

        internal virtual void Commit()
        {
            foreach (var c in m_Children) c.Commit();
        }

        public InputControl TryGetChildControl(string relativePath)
        {
            InputControl current = this;
            foreach (var part in relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.m_Children.FirstOrDefault(c => string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase));
                if (current == null) return null;
            }
            return current;
        }

        public override string ToString() => $"{GetType().Name}:{path}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public override Type valueType => typeof(TValue);
        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }

    // Value helpers shared by controls and actions.
    internal static class InputValues
    {
        public static float Magnitude(object value)
        {
            switch (value)
            {
                case null: return 0f;
                case float f: return Mathf.Abs(f);
                case double d: return (float)Math.Abs(d);
                case int i: return Math.Abs(i);
                case bool b: return b ? 1f : 0f;
                case Vector2 v: return v.magnitude;
                case Vector3 v3: return v3.magnitude;
                default: return 0f;
            }
        }

        public static T Convert<T>(object value) where T : struct
        {
            if (value == null) return default;
            if (value is T t) return t;
            if (typeof(T) == typeof(bool)) return (T)(object)(Magnitude(value) >= 0.5f);
            if (value is bool b) value = b ? 1f : 0f;
            if (value is IConvertible && (typeof(T) == typeof(float) || typeof(T) == typeof(double) || typeof(T) == typeof(int)))
                return (T)System.Convert.ChangeType(value, typeof(T));
            throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from a control of value type '{value.GetType().Name}'");
        }

        public static string Nicify(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1])) sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus,
        NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled, UsageChanged, ConfigurationChanged }

    public class InputDevice : InputControl
    {
        public bool added { get; internal set; }
        public override Type valueType => typeof(byte[]);
        /// <summary>
        /// This stub returns null, whereas Unity's InputDevice returns the device's raw state as a
        /// byte array here.
        /// </summary>
        public override object ReadValueAsObject() => null;
        internal bool m_ChangedSinceCommit;
        internal bool m_ActivityThisFrame;

        protected InputDevice()
        {
            name = GetType().Name;
            displayName = name;
        }

        protected void FinishSetup() => SetDevice(this);

        // Stand-in helper: sets an axis or button control (by path relative to the device) to a value,
        // seen from the next input update on.
        public void SetControlValue(string controlPath, float value)
        {
            if (!(TryGetChildControl(controlPath) is AxisControl axis))
                throw new ArgumentException($"'{controlPath}' is not an axis or button of {name}");
            axis.SetPending(value);
            m_ChangedSinceCommit = true;
        }

        // Stand-in helper: sets a two-axis control (stick, position, dpad...) to a value.
        public void SetControlValue(string controlPath, Vector2 value)
        {
            if (!(TryGetChildControl(controlPath) is Vector2Control v))
                throw new ArgumentException($"'{controlPath}' is not a vector control of {name}");
            v.x.SetPending(value.x);
            v.y.SetPending(value.y);
            m_ChangedSinceCommit = true;
        }

        internal override void Commit()
        {
            m_ActivityThisFrame = m_ChangedSinceCommit;
            m_ChangedSinceCommit = false;
            base.Commit();
        }

        internal virtual void OnAdded() { }
        internal virtual void OnRemoved() { }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get { InputSystem.EnsureInitialized(); return s_Current; } private set => s_Current = value; }
        static Keyboard s_Current;
        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();
        readonly Queue<char> m_PendingText = new Queue<char>();
        public event Action<char> onTextInput;
        public AnyKeyControl anyKey { get; }

        public Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None) continue;
                string n = key.ToString();
                string controlName = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
                string display = n.StartsWith("Digit") ? n.Substring(5) : InputValues.Nicify(n);
                m_Keys[key] = Add(new KeyControl { keyCode = key }, controlName, display);
            }
            anyKey = Add(new AnyKeyControl(), "anyKey", "Any Key");
            FinishSetup();
        }

        public KeyControl this[Key key] => m_Keys[key];
        public KeyControl backspaceKey => m_Keys[Key.Backspace];
        public KeyControl enterKey => m_Keys[Key.Enter];
        public KeyControl escapeKey => m_Keys[Key.Escape];
        public KeyControl spaceKey => m_Keys[Key.Space];
        public KeyControl leftArrowKey => m_Keys[Key.LeftArrow];
        public KeyControl rightArrowKey => m_Keys[Key.RightArrow];
        public KeyControl upArrowKey => m_Keys[Key.UpArrow];
        public KeyControl downArrowKey => m_Keys[Key.DownArrow];
        public KeyControl aKey => m_Keys[Key.A];
        public KeyControl dKey => m_Keys[Key.D];
        public KeyControl mKey => m_Keys[Key.M];
        public KeyControl nKey => m_Keys[Key.N];
        public KeyControl sKey => m_Keys[Key.S];
        public KeyControl wKey => m_Keys[Key.W];
        public KeyControl xKey => m_Keys[Key.X];
        public KeyControl zKey => m_Keys[Key.Z];

        // Stand-in helper: presses or releases a key; seen from the next input update on.
        public void SetKeyState(Key key, bool pressed)
        {
            m_Keys[key].SetPending(pressed ? 1f : 0f);
            m_ChangedSinceCommit = true;
        }

        // Stand-in helper: queues typed characters; onTextInput receives them at the next input update.
        public void SendText(string text)
        {
            foreach (var c in text) m_PendingText.Enqueue(c);
            m_ChangedSinceCommit = true;
        }

        internal override void Commit()
        {
            anyKey.SetPending(m_Keys.Values.Any(k => k.pendingValue >= 0.5f) ? 1f : 0f);
            base.Commit();
            while (m_PendingText.Count > 0)
            {
                char c = m_PendingText.Dequeue();
                onTextInput?.Invoke(c);
            }
        }

        internal override void OnAdded() => current = this;
        internal override void OnRemoved() { if (s_Current == this) current = InputSystem.devices.OfType<Keyboard>().LastOrDefault(); }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }

        public Pointer()
        {
            position = Add(new Vector2Control(), "position");
            delta = Add(new Vector2Control(accumulating: true), "delta");
            press = Add(new ButtonControl(), "press");
        }

        // Stand-in helper: moves the pointer; delta accumulates the movement until the next input update.
        public void SetPosition(Vector2 newPosition)
        {
            var old = new Vector2(position.x.pendingValue, position.y.pendingValue);
            position.x.SetPending(newPosition.x);
            position.y.SetPending(newPosition.y);
            delta.x.SetPending(delta.x.pendingValue + newPosition.x - old.x);
            delta.y.SetPending(delta.y.pendingValue + newPosition.y - old.y);
            m_ChangedSinceCommit = true;
        }
    }

    public enum MouseButton { Left, Right, Middle, Forward, Back }

    public class Mouse : Pointer
    {
        public static Mouse current { get { InputSystem.EnsureInitialized(); return s_Current; } private set => s_Current = value; }
        static Mouse s_Current;
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        public Mouse()
        {
            scroll = Add(new Vector2Control(accumulating: true), "scroll");
            leftButton = Add(new ButtonControl(), "leftButton");
            rightButton = Add(new ButtonControl(), "rightButton");
            middleButton = Add(new ButtonControl(), "middleButton");
            FinishSetup();
        }

        // Stand-in helper: presses or releases a mouse button.
        public void SetButton(MouseButton button, bool pressed)
        {
            var control = button == MouseButton.Left ? leftButton : button == MouseButton.Right ? rightButton : middleButton;
            control.SetPending(pressed ? 1f : 0f);
            if (button == MouseButton.Left) press.SetPending(pressed ? 1f : 0f);
            m_ChangedSinceCommit = true;
        }

        // Stand-in helper: adds scroll wheel movement until the next input update.
        public void AddScroll(Vector2 amount)
        {
            scroll.x.SetPending(scroll.x.pendingValue + amount.x);
            scroll.y.SetPending(scroll.y.pendingValue + amount.y);
            m_ChangedSinceCommit = true;
        }

        internal override void OnAdded() => current = this;
        internal override void OnRemoved() { if (s_Current == this) current = InputSystem.devices.OfType<Mouse>().LastOrDefault(); }
    }

    public class Joystick : InputDevice
    {
    }

    public class Gamepad : InputDevice
    {
        static readonly List<Gamepad> s_All = new List<Gamepad>();
        public static Gamepad current { get { InputSystem.EnsureInitialized(); return s_Current; } private set => s_Current = value; }
        static Gamepad s_Current;
        public static IReadOnlyList<Gamepad> all { get { InputSystem.EnsureInitialized(); return s_All; } }

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public DpadControl dpad { get; }
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        public Gamepad()
        {
            buttonSouth = Add(new ButtonControl(), "buttonSouth", "Button South");
            buttonEast = Add(new ButtonControl(), "buttonEast", "Button East");
            buttonWest = Add(new ButtonControl(), "buttonWest", "Button West");
            buttonNorth = Add(new ButtonControl(), "buttonNorth", "Button North");
            leftShoulder = Add(new ButtonControl(), "leftShoulder");
            rightShoulder = Add(new ButtonControl(), "rightShoulder");
            leftTrigger = Add(new ButtonControl(), "leftTrigger");
            rightTrigger = Add(new ButtonControl(), "rightTrigger");
            startButton = Add(new ButtonControl(), "start", "Start");
            selectButton = Add(new ButtonControl(), "select", "Select");
            leftStickButton = Add(new ButtonControl(), "leftStickPress", "Left Stick Press");
            rightStickButton = Add(new ButtonControl(), "rightStickPress", "Right Stick Press");
            leftStick = Add(new StickControl(), "leftStick");
            rightStick = Add(new StickControl(), "rightStick");
            dpad = Add(new DpadControl(), "dpad", "D-Pad");
            FinishSetup();
        }

        /// <summary>
        /// This stub only stores the two speeds and sends nothing to any device, whereas Unity
        /// issues a rumble command to the gamepad.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }

        public void ResetHaptics() => SetMotorSpeeds(0f, 0f);

        internal override void OnAdded() { s_All.Add(this); current = this; }
        internal override void OnRemoved() { s_All.Remove(this); if (s_Current == this) current = s_All.LastOrDefault(); }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float pendingValue, currentValue, previousValue;
        readonly bool m_Accumulating;
        public AxisControl() { }
        internal AxisControl(bool accumulating) { m_Accumulating = accumulating; }
        internal void SetPending(float value) => pendingValue = value;
        public override float ReadValue() => currentValue;

        internal override void Commit()
        {
            previousValue = currentValue;
            currentValue = pendingValue;
            if (m_Accumulating) pendingValue = 0f;
        }
    }

    public class ButtonControl : AxisControl
    {
        /// <summary>
        /// The press point is fixed at 0.5 here, whereas Unity's field defaults to -1 and then
        /// falls back to the global default press point from the input settings.
        /// </summary>
        public float pressPoint = 0.5f;
        public bool isPressed => currentValue >= pressPoint;
        public bool wasPressedThisFrame => currentValue >= pressPoint && previousValue < pressPoint;
        public bool wasReleasedThisFrame => currentValue < pressPoint && previousValue >= pressPoint;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class AnyKeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }
        public Vector2Control() : this(false) { }

        internal Vector2Control(bool accumulating)
        {
            x = Add(new AxisControl(accumulating), "x", "X");
            y = Add(new AxisControl(accumulating), "y", "Y");
        }

        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
    }

    public class StickControl : Vector2Control
    {
    }

    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        public DpadControl()
        {
            up = Add(new ButtonControl(), "up");
            down = Add(new ButtonControl(), "down");
            left = Add(new ButtonControl(), "left");
            right = Add(new ButtonControl(), "right");
        }

        internal override void Commit()
        {
            // A diagonal press yields a vector such as (1, 1) here, because the buttons are
            // subtracted without the normalisation Unity applies to the dpad vector (about 0.707
            // per axis).
            x.SetPending(right.pendingValue - left.pendingValue);
            y.SetPending(up.pendingValue - down.pendingValue);
            base.Commit();
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
        internal Color m_LightBarColor;
        /// <summary>
        /// This stub only keeps the colour in a field and sends nothing to the controller, unlike
        /// Unity, which sends the light bar colour to the device.
        /// </summary>
        public void SetLightBarColor(Color color) => m_LightBarColor = color;
    }

    public class DualSenseGamepadHID : DualShockGamepad
    {
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.XR
{
    public class XRController : InputDevice
    {
    }
}
