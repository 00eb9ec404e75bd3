// Engine run-time part (input devices): turns lines typed on standard input into the keyboard and mouse input the engine delivers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NewKey = UnityEngine.InputSystem.Key;
using NewKeyboard = UnityEngine.InputSystem.Keyboard;
using NewMouse = UnityEngine.InputSystem.Mouse;

namespace Player
{
    /// <summary>
    /// One line of standard input is one thing the player does:
    ///   !key NAME      presses and releases a key (a KeyCode name: F2, Escape, Return, A, ...)
    ///   !hold NAME N   keeps the key down for N frames (for inputs that are held, such as skipping the turn)
    ///   !type TEXT     types TEXT (no Enter)
    ///   !click NAME    clicks the active on-screen button of that object name (mouse moved onto it, pressed, released);
    ///                  NAME may be a path "Parent/Child" (the end of the object's transform path) when names repeat, and
    ///                  NAME#N the N-th (from 0, in hierarchy order) of several objects so named (a list's clones; all are
    ///                  counted, clickable or not, and the click waits until the N-th is clickable)
    ///   !drag NAME F   presses the mouse on the named slider at F (0..1) of its length from its left (bottom) end, drags, releases
    ///   !point X Y     moves the mouse over board tile (X, Y) of the level (through the main camera)
    ///   !pointat NAME  moves the mouse over the named object (the centre of its collider's or renderer's bounds; an on-screen
    ///                  UI object: the centre of its rect); NAME#N as for !click
    ///   !press [left|right], !release [left|right]   presses or releases a mouse button where the mouse is (a UI object
    ///                  pointed at gets the press, and the object that got the press gets the release, as the event system does)
    ///   !mouseclick [left|right]   presses a mouse button for one frame and releases it on the next
    ///   !scroll N      turns the mouse wheel N lines (positive away from the user, zooming in; negative towards)
    ///   !wait N        lets N frames pass
    ///   !until TEXT    waits until the log shows a line holding TEXT (after the line the previous !until found)
    ///   !quit          quits as Application.Quit does
    ///   !vrpoint, !vrtouch, !vrmove, !vrpress, !vrrelease   the simulated VR controllers (see VrInput)
    ///   anything else  a line for the game's input console: its hotkey F2, then the text and Enter
    /// Each step is delivered on its own frame. A console line waits until the game's console is there (ConsoleReady),
    /// a click until its button is on screen, each at most WaitLimitFrames. End of input quits the game once everything
    /// typed has been delivered and SettleFrames more have passed.
    /// </summary>
    public sealed class TypedInput
    {
        readonly Queue<Func<bool>> m_Steps = new Queue<Func<bool>>();
        readonly Queue<string> m_Lines = new Queue<string>();
        readonly object m_Lock = new object();
        bool m_Ended;
        int m_Waited, m_QuitIn = -1;

        public Func<bool> ConsoleReady = () => true;
        public int WaitLimitFrames = 60 * 60;
        /// <summary>Frames left after the last typed line before end of input quits (so the last command can run).</summary>
        public int SettleFrames = 60;

        /// <summary>Reads the reader on a background thread; lines are handed to the frame loop.</summary>
        public void Listen(TextReader reader)
        {
            var t = new Thread(() =>
            {
                string line;
                try { while ((line = reader.ReadLine()) != null) lock (m_Lock) m_Lines.Enqueue(line); }
                catch (IOException) { }
                lock (m_Lock) m_Ended = true;
            }) { IsBackground = true, Name = "stdin" };
            t.Start();
            LogWatch.Start();
            EngineLoop.BeforeUpdate += Tick;
        }

        public void Stop() => EngineLoop.BeforeUpdate -= Tick;

        /// <summary>Types a line as if it came from standard input (without a reader: nothing ends the input).</summary>
        public void Type(string line)
        {
            lock (m_Lock) m_Lines.Enqueue(line);
            EngineLoop.BeforeUpdate -= Tick;
            EngineLoop.BeforeUpdate += Tick;
        }

        void Tick()
        {
            if (m_Steps.Count > 0)
            {
                // A step that is not done yet is tried again next frame, up to the wait limit.
                if (m_Steps.Peek()() || ++m_Waited >= WaitLimitFrames) { m_Steps.Dequeue(); m_Waited = 0; }
                return;
            }
            string line = null;
            bool ended;
            lock (m_Lock)
            {
                if (m_Lines.Count > 0) line = m_Lines.Dequeue();
                ended = m_Ended && m_Lines.Count == 0;
            }
            if (line != null) { Plan(line); return; }
            if (!ended) return;
            if (m_QuitIn < 0) m_QuitIn = SettleFrames;
            if (m_QuitIn-- == 0)
            {
                Debug.Log("[Player] end of input: quitting");
                Application.Quit();
            }
        }

        internal void Step(Action a) => m_Steps.Enqueue(() => { a(); return true; });

        internal void WaitFor(Func<bool> condition, string what) => m_Steps.Enqueue(() =>
        {
            if (condition()) return true;
            if (m_Waited + 1 >= WaitLimitFrames) Debug.LogWarning("[Player] gave up waiting for " + what);
            return false;
        });

        void Plan(string line)
        {
            m_QuitIn = -1;
            var trimmed = line.Trim();
            if (trimmed.StartsWith("!"))
            {
                int sp = trimmed.IndexOf(' ');
                var cmd = sp < 0 ? trimmed.Substring(1) : trimmed.Substring(1, sp - 1);
                var arg = sp < 0 ? "" : trimmed.Substring(sp + 1).Trim();
                switch (cmd.ToLowerInvariant())
                {
                    case "key": TapKey(arg); return;
                    case "hold": { var parts = arg.Split(' '); HoldKey(parts[0], parts.Length > 1 && int.TryParse(parts[1], out var f) ? f : 60); return; }
                    case "type": TypeText(arg); return;
                    case "click": Click(arg); return;
                    case "drag": Drag(arg); return;
                    case "point": PointAtTile(arg); return;
                    case "pointat": PointAt(arg); return;
                    case "press": MouseButton(arg, true); return;
                    case "release": MouseButton(arg, false); return;
                    case "mouseclick": MouseButton(arg, true); MouseButton(arg, false); return;
                    case "scroll": Scroll(arg); return;
                    case "wait": for (int i = int.TryParse(arg, out var n) ? n : 1; i > 0; i--) Step(() => { }); return;
                    case "until": WaitFor(() => LogWatch.Next(arg), "a log line with " + arg); return;
                    case "quit": Step(() => Application.Quit()); return;
                    case "vrpoint": VrInput.Point(this, arg); return;
                    case "vrtouch": VrInput.Point(this, arg, 0f); return;
                    case "vrmove": VrInput.Move(this, arg); return;
                    case "vrpress": VrInput.Press(this, arg, true); return;
                    case "vrrelease": VrInput.Press(this, arg, false); return;
                    default: Debug.LogWarning("[Player] unknown input command: " + line); return;
                }
            }
            WaitFor(ConsoleReady, "the game's input console");
            TapKey("F2");
            TypeText(line + "\n");
        }

        void TapKey(string name) => HoldKey(name, 1);

        /// <summary>Presses the key, keeps it down for the given frames, and releases it.</summary>
        void HoldKey(string name, int frames)
        {
            if (!Enum.TryParse(name, true, out KeyCode code)) { Debug.LogWarning("[Player] unknown key: " + name); return; }
            bool hasNew = Enum.TryParse(code == KeyCode.Return ? "Enter" : name, true, out NewKey key);
            Step(() => { Input.SetKey(code, true); if (hasNew) NewKeyboard.current?.SetKeyState(key, true); });
            for (int i = 1; i < frames; i++) Step(() => { });
            Step(() => { Input.SetKey(code, false); if (hasNew) NewKeyboard.current?.SetKeyState(key, false); });
        }

        void TypeText(string text)
        {
            Step(() =>
            {
                Input.AddInputString(text);
                NewKeyboard.current?.SendText(text);
                if (text.EndsWith("\n")) Input.SetKey(KeyCode.Return, true);
            });
            if (text.EndsWith("\n")) Step(() => Input.SetKey(KeyCode.Return, false));
        }

        /// <summary>The object's name is NAME, or, for a path "Parent/Child", its transform path ends with that path.</summary>
        static bool IsNamed(Transform t, string name)
        {
            if (t.name == name) return true;
            var parts = name.Split('/');
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != parts[i]) return false;
            return true;
        }

        /// <summary>
        /// The object NAME names (IsNamed) among the candidates; "NAME#N" names the N-th of them (from 0), in the order they
        /// stand in the hierarchy (as a list's items, say), where several share NAME. With ready given, NAME names the first
        /// ready one, and NAME#N counts them all but gives the N-th only once it is ready.
        /// </summary>
        static T Named<T>(IEnumerable<T> candidates, string name, Func<T, bool> ready = null) where T : Component
        {
            int hash = name.LastIndexOf('#');
            if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out int index)) return candidates.FirstOrDefault(c => IsNamed(c.transform, name) && (ready == null || ready(c)));
            var named = candidates.Where(c => IsNamed(c.transform, name.Substring(0, hash))).OrderBy(c => HierarchyPlace(c.transform), StringComparer.Ordinal).ToList();
            if (index < 0 || index >= named.Count || ready != null && !ready(named[index])) return null;
            Debug.Log($"[Player] {name}: {named.Count} so named, number {index} (from 0) picked");
            return named[index];
        }

        /// <summary>The sibling indexes from the root down to the object, so that the hierarchy's order sorts as text.</summary>
        static string HierarchyPlace(Transform t)
        {
            var place = "";
            for (; t != null; t = t.parent) place = t.GetSiblingIndex().ToString("D6") + "/" + place;
            return place;
        }

        /// <summary>Presses the mouse on the slider at the fraction of its rect along its axis, drags there and releases.</summary>
        void Drag(string arg)
        {
            int sp = arg.LastIndexOf(' ');
            if (sp < 0 || !float.TryParse(arg.Substring(sp + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var fraction))
            { Debug.LogWarning("[Player] !drag needs a slider name and a fraction: " + arg); return; }
            var name = arg.Substring(0, sp).Trim();
            Slider target = null;
            WaitFor(() => (target = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => IsNamed(s.transform, name) && s.isActiveAndEnabled && s.IsInteractable())) != null, "a slider named " + name);
            Step(() =>
            {
                if (target == null) return;
                var rt = (RectTransform)target.transform;
                var r = rt.rect;
                bool vertical = target.direction == Slider.Direction.BottomToTop || target.direction == Slider.Direction.TopToBottom;
                Vector2 pos = rt.TransformPoint(vertical ? new Vector3(r.center.x, r.yMin + fraction * r.height) : new Vector3(r.xMin + fraction * r.width, r.center.y));
                var data = new PointerEventData(EventSystem.current) { position = pos, button = PointerEventData.InputButton.Left };
                Input.SetMousePosition(pos);
                NewMouse.current?.SetPosition(pos);
                Input.SetMouseButton(0, true);
                NewMouse.current?.SetButton(UnityEngine.InputSystem.MouseButton.Left, true);
                ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.dragHandler);
            });
            Step(() =>
            {
                if (target == null) return;
                var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition, button = PointerEventData.InputButton.Left };
                Input.SetMouseButton(0, false);
                NewMouse.current?.SetButton(UnityEngine.InputSystem.MouseButton.Left, false);
                ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerUpHandler);
            });
        }

        void Click(string name)
        {
            Selectable target = null;
            Vector2 pos = default;
            WaitFor(() => (target = Named(UnityEngine.Object.FindObjectsOfType<Selectable>().Where(s => s.isActiveAndEnabled), name, s => s.IsInteractable())) != null, "a button named " + name);
            Step(() =>
            {
                if (target == null) return;
                pos = target.transform.position;
                Input.SetMousePosition(pos);
                NewMouse.current?.SetPosition(pos);
            });
            Step(() =>
            {
                if (target == null) return;
                Input.SetMouseButton(0, true);
                NewMouse.current?.SetButton(UnityEngine.InputSystem.MouseButton.Left, true);
                var data = new PointerEventData(EventSystem.current) { position = pos, button = PointerEventData.InputButton.Left };
                ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerDownHandler);
            });
            Step(() =>
            {
                if (target == null) return;
                Input.SetMouseButton(0, false);
                NewMouse.current?.SetButton(UnityEngine.InputSystem.MouseButton.Left, false);
                var data = new PointerEventData(EventSystem.current) { position = pos, button = PointerEventData.InputButton.Left };
                ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerClickHandler);
            });
        }

        /// <summary>The board of the level being played (the game's own BoardModel), or null outside a level.</summary>
        static Boardgame.BoardModel Board()
        {
            var startup = UnityEngine.Object.FindObjectOfType<Boardgame.GameStartup>();
            return startup == null ? null : (Build.Get(startup, "gameContext") as Boardgame.GameContext)?.boardModel;
        }

        static Camera ActiveCamera() => Prototyping.RG.ActiveCamera != null ? Prototyping.RG.ActiveCamera : Camera.main;

        /// <summary>Moves the mouse (legacy Input and the InputSystem mouse) to where the main camera shows a world point.</summary>
        static void MoveMouseOver(Vector3 world, string what)
        {
            var camera = ActiveCamera();
            if (camera == null) { Debug.LogWarning("[Player] no camera to point at " + what + " through"); return; }
            var screen = camera.WorldToScreenPoint(world);
            if (screen.z <= 0f || screen.x < 0f || screen.y < 0f || screen.x > Screen.width || screen.y > Screen.height)
                Debug.LogWarning($"[Player] {what} is not on screen ({screen.x:0}, {screen.y:0})");
            var pos = new Vector2(screen.x, screen.y);
            Input.SetMousePosition(pos);
            NewMouse.current?.SetPosition(pos);
            var under = Physics.Raycast(camera.ScreenPointToRay(pos), out var hit) ? hit.collider.name : "nothing";
            Debug.Log($"[Player] mouse at ({pos.x:0}, {pos.y:0}) over {what} (first collider under it: {under})");
        }

        void PointAtTile(string arg)
        {
            var parts = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !int.TryParse(parts[0], out int x) || !int.TryParse(parts[1], out int y)) { Debug.LogWarning("[Player] !point takes a tile: X Y"); return; }
            var tile = new Boardgame.Data.IntPoint2D(x, y);
            WaitFor(() => Board()?.tileSet != null, "a level's board");
            Step(() =>
            {
                m_PointedUi = null;
                var board = Board();
                if (board?.tileSet == null) return;
                if (!board.TileExist(tile)) { Debug.LogWarning($"[Player] the board has no tile ({x}, {y})"); return; }
                MoveMouseOver(board.GetLocalPosForTile(tile), $"tile ({x}, {y})");
            });
        }

        /// <summary>The UI object the mouse was last put over by !pointat, and the one that got the last press.</summary>
        GameObject m_PointedUi, m_PressedUi;

        void PointAt(string name)
        {
            GameObject target = null;
            WaitFor(() => (target = name.Contains('#') ? Named(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy), name)?.gameObject
                : GameObject.Find(name)) != null, "an object named " + name);
            Step(() =>
            {
                m_PointedUi = null;
                if (target == null) return;
                if (target.transform is RectTransform rect && target.GetComponentInParent<Canvas>() != null)
                {
                    Vector2 pos = rect.TransformPoint(rect.rect.center);
                    Input.SetMousePosition(pos);
                    NewMouse.current?.SetPosition(pos);
                    m_PointedUi = target;
                    Debug.Log($"[Player] mouse at ({pos.x:0}, {pos.y:0}) over {name}");
                    return;
                }
                var collider = target.GetComponentInChildren<Collider>();
                var renderer = target.GetComponentInChildren<Renderer>();
                var centre = collider != null ? collider.bounds.center : renderer != null ? renderer.bounds.center : target.transform.position;
                MoveMouseOver(centre, name);
            });
        }

        /// <summary>One wheel line is 1 for the legacy Input and 120 for the input system's mouse (the desktop wheel's notch).</summary>
        void Scroll(string arg)
        {
            float lines = float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 1f;
            Step(() =>
            {
                Input.SetMouseScroll(new Vector2(0f, lines));
                NewMouse.current?.AddScroll(new Vector2(0f, lines * 120f));
            });
        }

        /// <summary>Presses or releases a mouse button (left unless "right" or "middle" is named) where the mouse is.</summary>
        void MouseButton(string arg, bool pressed)
        {
            var button = arg.Trim().ToLowerInvariant() == "right" ? UnityEngine.InputSystem.MouseButton.Right
                : arg.Trim().ToLowerInvariant() == "middle" ? UnityEngine.InputSystem.MouseButton.Middle : UnityEngine.InputSystem.MouseButton.Left;
            Step(() =>
            {
                Input.SetMouseButton((int)button, pressed);
                NewMouse.current?.SetButton(button, pressed);
                if (button != UnityEngine.InputSystem.MouseButton.Left) return;
                var target = pressed ? m_PressedUi = m_PointedUi : m_PressedUi;
                if (target == null) return;
                var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition, button = PointerEventData.InputButton.Left };
                if (pressed) ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
                else ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
                if (!pressed) m_PressedUi = null;
            });
        }
    }
}
