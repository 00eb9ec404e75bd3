// Stand-in for the Unity engine (screen, cursor, system info, legacy input, immediate-mode GUI, gizmos, microphone, profiler): keeps values, senses and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static int w = 1920, h = 1080;
        public static int width => w;
        public static int height => h;
        /// <summary>
        /// Always 96 here. Unity reports the real display's dots per inch, or 0 when it cannot
        /// tell.
        /// </summary>
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = w, height = h, refreshRate = 60 };
        /// <summary>
        /// A fixed list of three 60 Hz modes here. Unity lists the modes the connected monitor
        /// supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        /// <summary>
        /// The new size takes effect at once here, with each side clamped to at least 1 (a width of
        /// 0 becomes 1). Unity switches resolution only after the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            w = Math.Max(1, width); h = Math.Max(1, height); fullScreenMode = mode;
        }
        /// <summary>
        /// The preferred refresh rate is ignored here, and currentResolution keeps reporting 60 Hz.
        /// Unity passes the rate on to the display mode.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode, int preferredRefreshRate) => SetResolution(width, height, mode);
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static Texture2D texture { get; private set; }
        internal static Vector2 hotspot { get; private set; }
        internal static CursorMode mode { get; private set; }
        /// <summary>
        /// Only records the arguments in the internal properties; nothing on screen changes. Unity
        /// replaces the hardware or software cursor image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture; Cursor.hotspot = hotspot; mode = cursorMode;
        }
    }

    public static class SystemInfo
    {
        static string id;
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id != null) return id;
                var seed = Environment.MachineName + "|" + Environment.UserName + "|" + Environment.OSVersion;
                using (var sha = System.Security.Cryptography.SHA1.Create())
                {
                    var hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(seed));
                    id = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
                return id;
            }
        }
        public static string deviceName => Environment.MachineName;
        /// <summary>
        /// Always "PC" here. Unity returns the model name the operating system reports for the
        /// machine.
        /// </summary>
        public static string deviceModel => "PC";
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311,
        RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334,
        JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339,
        JoystickButton10 = 340, JoystickButton11 = 341, JoystickButton12 = 342, JoystickButton13 = 343, JoystickButton14 = 344,
        JoystickButton15 = 345, JoystickButton16 = 346, JoystickButton17 = 347, JoystickButton18 = 348, JoystickButton19 = 349
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Legacy input: no devices; the state is set from code (SetKey, SetMousePosition, SetAxis, SetButton, AddTouch...).
    // A change becomes visible at the start of the next frame; Down/Up are true only during that frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pending = new HashSet<KeyCode>();
        static HashSet<KeyCode> prev = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, bool> buttonsPending = new Dictionary<string, bool>(), buttons = new Dictionary<string, bool>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touches = new List<Touch>();
        static Vector3 mouse, mousePending, mouseDelta;
        static Vector2 scroll, scrollPending;
        static string text = "", textPending = "";
        static bool hooked;

        static Input() { Hook(); }
        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.BeforeUpdate += NextFrame;
        }

        static void NextFrame()
        {
            lock (held)
            {
                var now = new HashSet<KeyCode>(pending);
                down = new HashSet<KeyCode>(now); down.ExceptWith(prev);
                up = new HashSet<KeyCode>(prev); up.ExceptWith(now);
                held.Clear(); held.UnionWith(now); prev = now;
                mouseDelta = mousePending - mouse; mouse = mousePending;
                scroll = scrollPending; scrollPending = Vector2.zero;
                text = textPending; textPending = "";
                buttonsDown.Clear(); buttonsUp.Clear();
                foreach (var kv in buttonsPending)
                {
                    buttons.TryGetValue(kv.Key, out var was);
                    if (kv.Value && !was) buttonsDown.Add(kv.Key);
                    if (!kv.Value && was) buttonsUp.Add(kv.Key);
                    buttons[kv.Key] = kv.Value;
                }
            }
        }

        // Stand-in controls (not engine API).
        public static void SetKey(KeyCode key, bool pressed) { lock (held) { if (pressed) pending.Add(key); else pending.Remove(key); } }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static void SetMousePosition(Vector3 position) { lock (held) mousePending = position; }
        public static void SetMouseScroll(Vector2 delta) { lock (held) scrollPending += delta; }
        public static void SetAxis(string axisName, float value) { lock (held) axes[axisName] = value; }
        public static void SetButton(string buttonName, bool pressed) { lock (held) buttonsPending[buttonName] = pressed; }
        public static void AddInputString(string s) { lock (held) textPending += s; }
        public static void SetTouches(params Touch[] t) { lock (held) { touches.Clear(); if (t != null) touches.AddRange(t); } }

        public static bool GetKey(KeyCode key) { lock (held) return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { lock (held) return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { lock (held) return up.Contains(key); }
        /// <summary>
        /// A name that TryKey cannot turn into a KeyCode gives false here, and spaces are dropped,
        /// so "left shift" finds LeftShift. Unity throws ArgumentException for an unknown key name.
        /// </summary>
        public static bool GetKey(string name) => TryKey(name, out var k) && GetKey(k);
        public static bool GetKeyDown(string name) => TryKey(name, out var k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => TryKey(name, out var k) && GetKeyUp(k);
        static bool TryKey(string name, out KeyCode key)
        {
            key = KeyCode.None;
            if (string.IsNullOrEmpty(name)) return false;
            var n = name.Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            return Enum.TryParse(n, true, out key);
        }
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// A button name never passed to SetButton gives false here. Unity throws ArgumentException
        /// for a button that is not set up in the input settings.
        /// </summary>
        public static bool GetButton(string buttonName) { lock (held) return buttons.TryGetValue(buttonName, out var b) && b; }
        public static bool GetButtonDown(string buttonName) { lock (held) return buttonsDown.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { lock (held) return buttonsUp.Contains(buttonName); }
        public static bool anyKey { get { lock (held) return held.Count > 0; } }
        public static bool anyKeyDown { get { lock (held) return down.Count > 0; } }
        public static Vector3 mousePosition { get { lock (held) return mouse; } }
        public static Vector2 mouseScrollDelta { get { lock (held) return scroll; } }
        public static string inputString { get { lock (held) return text; } }
        public static int touchCount { get { lock (held) return touches.Count; } }
        public static Touch GetTouch(int index) { lock (held) return touches[index]; }

        /// <summary>
        /// A value set with SetAxis always wins; otherwise the built-in names are worked out from
        /// held keys and last frame's mouse movement. With D and LeftArrow both held, Horizontal is
        /// 1 - 1 = 0. Any other name gives 0 here, whereas Unity throws ArgumentException for an
        /// axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            lock (held)
            {
                if (axes.TryGetValue(axisName, out var v)) return v;
                switch (axisName)
                {
                    case "Horizontal": return Dir(KeyCode.RightArrow, KeyCode.D) - Dir(KeyCode.LeftArrow, KeyCode.A);
                    case "Vertical": return Dir(KeyCode.UpArrow, KeyCode.W) - Dir(KeyCode.DownArrow, KeyCode.S);
                    case "Mouse X": return mouseDelta.x * 0.1f;
                    case "Mouse Y": return mouseDelta.y * 0.1f;
                    case "Mouse ScrollWheel": return scroll.y * 0.1f;
                    default: return 0f;
                }
            }
        }
        static float Dir(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b) ? 1f : 0f;
        /// <summary>
        /// No smoothing is applied: GetAxis returns exactly the raw value. Unity's GetAxis eases
        /// keyboard axes toward their target over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public static implicit operator GUIStyle(string name) => new GUIStyle { name = name };
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind; internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    // Immediate-mode GUI: nothing is drawn and nothing is ever clicked; controls return the value they were given.
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public delegate void WindowFunction(int id);

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static bool Button(Rect position, Texture image) => false;
        public static bool Toggle(Rect position, bool value, string text) => value;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
        public static string TextField(Rect position, string text) => text;
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);
        public static GUILayoutOption MinWidth(float width) => new GUILayoutOption("MinWidth", width);
        public static GUILayoutOption MinHeight(float height) => new GUILayoutOption("MinHeight", height);
        public static GUILayoutOption MaxWidth(float width) => new GUILayoutOption("MaxWidth", width);
        public static GUILayoutOption MaxHeight(float height) => new GUILayoutOption("MaxHeight", height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption("ExpandWidth", expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption("ExpandHeight", expand ? 1 : 0);

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Box(Texture image, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static bool Button(Texture image, params GUILayoutOption[] options) => false;
        public static bool RepeatButton(string text, params GUILayoutOption[] options) => false;
        public static bool RepeatButton(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => value;
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => selected;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static string TextArea(string text, params GUILayoutOption[] options) => text;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void BeginArea(Rect screenRect, string text) { }
        public static void BeginArea(Rect screenRect, string text, GUIStyle style) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) => screenRect;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    // Gizmos draw nothing; color and matrix are kept.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }

    // No microphones exist here.
    public static class Microphone
    {
        public static string[] devices => new string[0];
        public static bool IsRecording(string deviceName) => false;
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => null;
        public static void End(string deviceName) { }
        public static int GetPosition(string deviceName) => 0;
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public Material material { get; set; }
        public bool dynamic => true;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// Nothing is recorded here. Unity's profiler records the named sample while profiling is
        /// enabled.
        /// </summary>
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Device
{
    // The screen of the device the game runs on: here the same as UnityEngine.Screen.
    public static class Screen
    {
        public static Resolution currentResolution => UnityEngine.Screen.currentResolution;
    }
}
