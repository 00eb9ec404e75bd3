// Stand-in for the Unity Input System package (actions, bindings, processors): plain working replacement fed by code-set device state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Interactions;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        static readonly Dictionary<string, Type> s_Processors = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static bool s_Initialized;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        public static IReadOnlyList<InputDevice> devices { get { EnsureInitialized(); return s_Devices; } }

        // Starts the input system: a desktop keyboard and mouse are present, the update runs at the start of every frame.
        internal static void EnsureInitialized()
        {
            if (s_Initialized) return;
            s_Initialized = true;
            EngineLoop.BeforeUpdate += Update;
            AddDevice(new Keyboard());
            AddDevice(new Mouse());
        }

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            EnsureInitialized();
            var device = new TDevice();
            AddDevice(device);
            return device;
        }

        public static void AddDevice(InputDevice device)
        {
            EnsureInitialized();
            if (device.added) return;
            s_Devices.Add(device);
            device.added = true;
            device.OnAdded();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!device.added) return;
            s_Devices.Remove(device);
            device.added = false;
            device.OnRemoved();
            Users.InputUser.OnDeviceRemoved(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        public static void RegisterProcessor<T>(string name = null)
        {
            if (name == null)
            {
                name = typeof(T).Name;
                if (name.EndsWith("Processor") && name.Length > "Processor".Length) name = name.Substring(0, name.Length - "Processor".Length);
            }
            s_Processors[name] = typeof(T);
        }

        internal static Type FindProcessor(string name) => s_Processors.TryGetValue(name, out var t) ? t : null;

        // Commits the state set on devices since the last update (computing this-frame edges) and runs the enabled actions.
        public static void Update()
        {
            EnsureInitialized();
            foreach (var device in s_Devices.ToArray()) device.Commit();
            Users.InputUser.AfterCommit();
            foreach (var action in s_EnabledActions.ToArray())
                if (action.enabled) action.Evaluate();
        }

        internal static void Track(InputAction action, bool enabled)
        {
            EnsureInitialized();
            if (enabled) { if (!s_EnabledActions.Contains(action)) s_EnabledActions.Add(action); }
            else s_EnabledActions.Remove(action);
        }

        // Finds the controls a binding path like "<Gamepad>/leftStick/x" names on the given devices.
        internal static IEnumerable<InputControl> FindControls(string bindingPath, IEnumerable<InputDevice> candidates)
        {
            if (string.IsNullOrEmpty(bindingPath)) yield break;
            string layout = null, rest = bindingPath;
            if (bindingPath.StartsWith("<"))
            {
                int close = bindingPath.IndexOf('>');
                if (close < 0) yield break;
                layout = bindingPath.Substring(1, close - 1);
                rest = bindingPath.Substring(close + 1);
            }
            else if (bindingPath.StartsWith("/"))
            {
                rest = bindingPath.Substring(1);
                int slash = rest.IndexOf('/');
                layout = slash < 0 ? rest : rest.Substring(0, slash);
                rest = slash < 0 ? "" : rest.Substring(slash);
            }
            // A usage in braces is dropped here, so the path matches every device of the layout,
            // whereas Unity matches only controls that carry that usage.
            if (rest.StartsWith("{"))
            {
                int close = rest.IndexOf('}');
                rest = close < 0 ? "" : rest.Substring(close + 1);
            }
            foreach (var device in candidates)
            {
                if (layout != null && layout != "*" && !IsLayout(device, layout)) continue;
                var control = string.IsNullOrEmpty(rest.Trim('/')) ? device : device.TryGetChildControl(rest);
                if (control != null) yield return control;
            }
        }

        internal static bool IsLayout(InputDevice device, string layout)
        {
            for (var t = device.GetType(); t != null && t != typeof(InputControl); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8 }

        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string overrideInteractions { get; set; }
        public string processors { get; set; }
        public string overrideProcessors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
        public string effectiveInteractions => overrideInteractions ?? interactions;
        public string effectiveProcessors => overrideProcessors ?? processors;
        public override string ToString() => $"{action}:{effectivePath}";
    }

    public abstract class InputProcessor
    {
        public abstract object ProcessAsObject(object value, InputControl control);
    }

    public abstract class InputProcessor<TValue> : InputProcessor where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
        /// <summary>
        /// A value that is not a TValue passes through unchanged in this stub, whereas Unity's
        /// generic processor throws an ArgumentException for it.
        /// </summary>
        public override object ProcessAsObject(object value, InputControl control) => value is TValue v ? Process(v, control) : value;
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's interface, which declares Process and Reset; here an
    /// interaction only carries settings, and InputAction.Evaluate runs the hold logic itself.
    /// </summary>
    public interface IInputInteraction
    {
    }

    public sealed class InputAction
    {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        object m_Value;
        bool m_Actuated;
        InputActionPhase m_Phase = InputActionPhase.Waiting;
        IInputInteraction m_Interaction;
        double m_StartTime;

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; set; }
        public string interactions { get; }
        public string processors { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public InputControl activeControl { get; private set; }
        public InputActionPhase phase => enabled ? m_Phase : InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.interactions = interactions;
            this.processors = processors;
            this.expectedControlType = expectedControlType;
            if (binding != null) AddBinding(binding);
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            m_Phase = InputActionPhase.Waiting;
            InputSystem.Track(this, true);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
                Raise(canceled, InputActionPhase.Canceled, null);
            enabled = false;
            m_Value = null;
            m_Actuated = false;
            activeControl = null;
            m_Phase = InputActionPhase.Waiting;
            InputSystem.Track(this, false);
        }

        public TValue ReadValue<TValue>() where TValue : struct => enabled ? InputValues.Convert<TValue>(m_Value) : default;

        /// <summary>
        /// Returns nothing in this stub, whereas Unity's AddBinding returns a BindingSyntax that
        /// can be chained.
        /// </summary>
        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null)
            => m_Bindings.Add(new InputBinding { path = path, interactions = interactions, processors = processors, groups = groups, action = name });

        public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
        {
            m_Bindings.Add(new InputBinding { name = composite, path = composite, interactions = interactions, processors = processors, isComposite = true, action = name });
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            readonly InputAction m_Action;
            internal CompositeSyntax(InputAction action) { m_Action = action; }

            public CompositeSyntax With(string partName, string path, string groups = null, string processors = null)
            {
                m_Action.m_Bindings.Add(new InputBinding { name = partName, path = path, groups = groups, processors = processors, isPartOfComposite = true, action = m_Action.name });
                return this;
            }
        }

        public void ApplyBindingOverride(int bindingIndex, InputBinding bindingOverride)
        {
            var b = m_Bindings[bindingIndex];
            b.overridePath = bindingOverride.overridePath;
            b.overrideInteractions = bindingOverride.overrideInteractions;
            b.overrideProcessors = bindingOverride.overrideProcessors;
            m_Bindings[bindingIndex] = b;
        }

        public string GetBindingDisplayString(int bindingIndex, InputBinding.DisplayStringOptions options = 0)
        {
            var b = m_Bindings[bindingIndex];
            string text;
            if (b.isComposite)
            {
                var parts = new List<string>();
                for (int i = bindingIndex + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
                    parts.Add(GetBindingDisplayString(i, options | InputBinding.DisplayStringOptions.DontIncludeInteractions));
                text = string.Join("/", parts);
            }
            else
            {
                string p = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? b.path : b.effectivePath;
                var control = InputSystem.FindControls(p, InputSystem.devices).FirstOrDefault();
                text = control != null ? control.displayName : InputValues.Nicify(p?.Split('/').LastOrDefault() ?? "");
            }
            string inter = b.effectiveInteractions;
            if ((options & InputBinding.DisplayStringOptions.DontIncludeInteractions) == 0 && !string.IsNullOrEmpty(inter))
                text = InputValues.Nicify(inter.Split('(')[0]) + " " + text;
            return text;
        }

        // Reads the bound controls (after the devices committed this frame's state) and raises the phase callbacks.
        internal void Evaluate()
        {
            object best = null;
            float bestMagnitude = -1f;
            InputControl bestControl = null;
            string bestInteractions = interactions;
            var devices = actionMap?.asset?.DevicesForBindings() ?? InputSystem.devices;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var b = m_Bindings[i];
                if (b.isPartOfComposite || !GroupActive(b.groups)) continue;
                object value;
                InputControl control;
                if (b.isComposite)
                {
                    int first = i + 1;
                    var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
                    control = null;
                    for (int j = first; j < m_Bindings.Count && m_Bindings[j].isPartOfComposite; j++)
                    {
                        if (!GroupActive(m_Bindings[j].groups)) continue;
                        foreach (var c in InputSystem.FindControls(m_Bindings[j].effectivePath, devices))
                        {
                            float m = InputValues.Magnitude(ApplyProcessors(m_Bindings[j].effectiveProcessors, c.ReadValueAsObject(), c));
                            parts.TryGetValue(m_Bindings[j].name ?? "", out var old);
                            if (m > old) { parts[m_Bindings[j].name ?? ""] = m; control = c; }
                        }
                    }
                    float Part(string n) => parts.TryGetValue(n, out var v) ? v : 0f;
                    string kind = (b.effectivePath ?? "").Split('(')[0];
                    if (kind.Equals("1DAxis", StringComparison.OrdinalIgnoreCase) || kind.Equals("Axis", StringComparison.OrdinalIgnoreCase))
                        value = Part("positive") - Part("negative");
                    else if (kind.Equals("ButtonWithOneModifier", StringComparison.OrdinalIgnoreCase))
                        value = Part("modifier") >= 0.5f ? Part("button") : 0f;
                    else
                    {
                        // 2D parts keep their analog magnitudes here, and the vector is shortened
                        // only when it is longer than 1; Unity's default 2D vector mode treats
                        // each part as pressed or not and then normalizes.
                        var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                        value = v.magnitude > 1f ? v.normalized : v;
                    }
                    value = ApplyProcessors(b.effectiveProcessors, value, control);
                    float mag = InputValues.Magnitude(value);
                    if (mag > bestMagnitude) { best = value; bestMagnitude = mag; bestControl = control; bestInteractions = b.effectiveInteractions ?? interactions; }
                    continue;
                }
                foreach (var c in InputSystem.FindControls(b.effectivePath, devices))
                {
                    value = ApplyProcessors(b.effectiveProcessors, c.ReadValueAsObject(), c);
                    float mag = InputValues.Magnitude(value);
                    if (mag > bestMagnitude) { best = value; bestMagnitude = mag; bestControl = c; bestInteractions = b.effectiveInteractions ?? interactions; }
                }
            }
            best = ApplyProcessors(processors, best, bestControl);
            float magnitude = Math.Max(0f, InputValues.Magnitude(best));
            bool changed = !Equals(best, m_Value);
            m_Value = best;
            activeControl = magnitude > 0f ? bestControl : null;
            var hold = ParseHold(bestInteractions);
            // Hold actions use a fixed 0.5 threshold in this stub and never apply the parsed
            // pressPoint, whereas Unity's hold interaction compares actuation with its own press
            // point.
            bool actuated = type == InputActionType.Value && hold == null ? magnitude > 0f : magnitude >= 0.5f;
            double now = Time.realtimeSinceStartup;

            if (type == InputActionType.PassThrough)
            {
                if (changed) Raise(performed, InputActionPhase.Performed, best);
            }
            else if (hold != null)
            {
                if (actuated && !m_Actuated)
                {
                    m_StartTime = now;
                    m_Interaction = hold;
                    m_Phase = InputActionPhase.Started;
                    Raise(started, InputActionPhase.Started, best);
                }
                if (actuated && m_Phase == InputActionPhase.Started && now - m_StartTime >= ((HoldInteraction)m_Interaction).duration)
                {
                    m_Phase = InputActionPhase.Performed;
                    Raise(performed, InputActionPhase.Performed, best);
                }
                if (!actuated && m_Actuated && m_Phase != InputActionPhase.Waiting)
                {
                    m_Phase = InputActionPhase.Waiting;
                    Raise(canceled, InputActionPhase.Canceled, null);
                }
            }
            else if (actuated && !m_Actuated)
            {
                m_StartTime = now;
                m_Interaction = null;
                m_Phase = InputActionPhase.Started;
                Raise(started, InputActionPhase.Started, best);
                m_Phase = InputActionPhase.Performed;
                Raise(performed, InputActionPhase.Performed, best);
            }
            else if (actuated && changed && type == InputActionType.Value)
            {
                Raise(performed, InputActionPhase.Performed, best);
            }
            else if (!actuated && m_Actuated)
            {
                m_Phase = InputActionPhase.Waiting;
                Raise(canceled, InputActionPhase.Canceled, null);
            }
            m_Actuated = actuated;
        }

        bool GroupActive(string groups) => actionMap == null || actionMap.IsGroupActive(groups);

        void Raise(Action<CallbackContext> handler, InputActionPhase reportedPhase, object value)
        {
            handler?.Invoke(new CallbackContext(this, reportedPhase, value, activeControl, m_Interaction, m_StartTime, Time.realtimeSinceStartup));
        }

        static HoldInteraction ParseHold(string interactionList)
        {
            foreach (var (n, args) in ParseList(interactionList))
            {
                if (!n.Equals("hold", StringComparison.OrdinalIgnoreCase)) continue;
                var hold = new HoldInteraction();
                if (args.TryGetValue("duration", out var d)) hold.duration = float.Parse(d, CultureInfo.InvariantCulture);
                if (args.TryGetValue("pressPoint", out var p)) hold.pressPoint = float.Parse(p, CultureInfo.InvariantCulture);
                return hold;
            }
            return null;
        }

        static object ApplyProcessors(string processorList, object value, InputControl control)
        {
            foreach (var (n, args) in ParseList(processorList))
            {
                bool Flag(string key, bool fallback) => args.TryGetValue(key, out var s) ? bool.Parse(s) : fallback;
                float Num(string key, float fallback) => args.TryGetValue(key, out var s) ? float.Parse(s, CultureInfo.InvariantCulture) : fallback;
                switch (n.ToLowerInvariant())
                {
                    case "invert":
                        if (value is float f) value = -f;
                        break;
                    case "invertvector2":
                        if (value is Vector2 v) value = new Vector2(Flag("invertX", true) ? -v.x : v.x, Flag("invertY", true) ? -v.y : v.y);
                        break;
                    case "scale":
                        if (value is float fs) value = fs * Num("factor", 1f);
                        break;
                    case "scalevector2":
                        if (value is Vector2 vs) value = new Vector2(vs.x * Num("x", 1f), vs.y * Num("y", 1f));
                        break;
                    // Only invert, invertVector2, scale and scaleVector2 are built in here;
                    // Unity's other built-in processors, such as clamp, normalize and the
                    // deadzones, leave the value unchanged here unless a type is registered under
                    // that name.
                    default:
                        var type = InputSystem.FindProcessor(n);
                        if (type == null || value == null) break;
                        var processor = (InputProcessor)Activator.CreateInstance(type);
                        foreach (var kv in args)
                        {
                            var field = type.GetField(kv.Key);
                            if (field != null) field.SetValue(processor, Convert.ChangeType(kv.Value, field.FieldType, CultureInfo.InvariantCulture));
                        }
                        value = processor.ProcessAsObject(value, control);
                        break;
                }
            }
            return value;
        }

        // Parses "name(a=1,b=true),other" lists as used by processor and interaction strings.
        static IEnumerable<(string, Dictionary<string, string>)> ParseList(string list)
        {
            if (string.IsNullOrWhiteSpace(list)) yield break;
            int i = 0;
            while (i < list.Length)
            {
                int open = list.IndexOf('(', i), comma = list.IndexOf(',', i);
                if (comma < 0) comma = list.Length;
                var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string n;
                if (open >= 0 && open < comma)
                {
                    n = list.Substring(i, open - i).Trim();
                    int close = list.IndexOf(')', open);
                    if (close < 0) close = list.Length;
                    foreach (var pair in list.Substring(open + 1, close - open - 1).Split(','))
                    {
                        var kv = pair.Split('=');
                        if (kv.Length == 2) args[kv[0].Trim()] = kv[1].Trim();
                    }
                    i = close + 1;
                    if (i < list.Length && list[i] == ',') i++;
                }
                else
                {
                    n = list.Substring(i, comma - i).Trim();
                    i = comma + 1;
                }
                if (n.Length > 0) yield return (n, args);
            }
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        public struct CallbackContext
        {
            readonly object m_Value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value, InputControl control,
                IInputInteraction interaction, double startTime, double time)
            {
                this.action = action;
                this.phase = phase;
                m_Value = value;
                this.control = control;
                this.interaction = interaction;
                this.startTime = startTime;
                this.time = time;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public InputControl control { get; }
            public IInputInteraction interaction { get; }
            public double startTime { get; }
            public double time { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => InputValues.Convert<TValue>(m_Value);
            public bool ReadValueAsButton() => InputValues.Magnitude(m_Value) >= 0.5f;
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();
        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        public bool enabled => m_Actions.Any(a => a.enabled);

        public InputActionMap(string name = null) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            var action = new InputAction(name, type, binding, interactions, processors, expectedControlType) { actionMap = this };
            m_Actions.Add(action);
            return action;
        }

        /// <summary>
        /// Matches by name only in this stub, while Unity's FindAction also accepts the action's
        /// id.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return action;
        }

        /// <summary>
        /// An unknown name throws ArgumentException in this stub, while Unity's indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }

        internal bool IsGroupActive(string groups)
        {
            string active = asset?.m_ActiveGroup;
            if (string.IsNullOrEmpty(active) || string.IsNullOrEmpty(groups)) return true;
            return groups.Split(';').Any(g => string.Equals(g, active, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        readonly List<InputControlScheme> m_Schemes = new List<InputControlScheme>();
        internal string m_ActiveGroup;
        internal List<InputDevice> m_PairedDevices;

        public IReadOnlyList<InputActionMap> actionMaps => m_Maps;
        public IReadOnlyList<InputControlScheme> controlSchemes => m_Schemes;

        public InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName) { asset = this };
            m_Maps.Add(map);
            return map;
        }

        public void AddControlScheme(InputControlScheme scheme) => m_Schemes.Add(scheme);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'", nameof(nameOrId));
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'", nameof(actionNameOrId));
            return action;
        }

        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }

        internal IReadOnlyList<InputDevice> DevicesForBindings() => m_PairedDevices?.Where(d => d.added).ToList();
    }

    public struct InputControlScheme
    {
        public InputControlScheme(string name, IEnumerable<DeviceRequirement> devices = null, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
            deviceRequirements = (devices ?? Enumerable.Empty<DeviceRequirement>()).ToArray();
        }

        public string name { get; }
        public string bindingGroup { get; }
        public IReadOnlyList<DeviceRequirement> deviceRequirements { get; }

        public struct DeviceRequirement
        {
            public string controlPath { get; set; }
            public bool isOptional { get; set; }
        }

        // Finds the devices that meet the required layouts, or null when a required one is missing.
        internal List<InputDevice> PickDevices(IEnumerable<InputDevice> available)
        {
            var picked = new List<InputDevice>();
            foreach (var req in deviceRequirements ?? Array.Empty<DeviceRequirement>())
            {
                var device = InputSystem.FindControls(req.controlPath, available).Select(c => c.device).FirstOrDefault(d => !picked.Contains(d));
                if (device != null) picked.Add(device);
                else if (!req.isOptional) return null;
            }
            return picked;
        }
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    public class HoldInteraction : IInputInteraction
    {
        /// <summary>
        /// These fields default to 0.4 and 0.5 here, while in Unity they default to 0, which means
        /// the input settings' default hold time and press point are used.
        /// </summary>
        public float duration = 0.4f;
        public float pressPoint = 0.5f;
    }
}
