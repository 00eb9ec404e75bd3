// Stand-in for the Unity engine (UnityEngine core: MonoBehaviour lifetime, frame loop, time, coroutines): plain working replacement, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnableCalled, m_AwakeQueued;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<EngineLoop.InvokeEntry> m_Invokes = new List<EngineLoop.InvokeEntry>();

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutineNamed(routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutineNamed(routine, methodName);
        }

        Coroutine StartCoroutineNamed(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsAlive || gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (gameObject != null ? gameObject.name : "") + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, methodName);
            m_Coroutines.Add(c);
            EngineLoop.s_Coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) routine.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines.ToArray()) c.Stop();
        }

        // ---- invoke ----
        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            AddInvoke(methodName, time, repeatRate);
        }

        void AddInvoke(string methodName, float time, float repeat)
        {
            if (Messages.Find(GetType(), methodName) == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            var e = new EngineLoop.InvokeEntry { owner = this, method = methodName, due = Time.time + Math.Max(0f, time), repeat = repeat };
            m_Invokes.Add(e);
            EngineLoop.s_Invokes.Add(e);
        }

        public void CancelInvoke()
        {
            foreach (var e in m_Invokes) e.cancelled = true;
            m_Invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            foreach (var e in m_Invokes.Where(x => x.method == methodName).ToArray()) { e.cancelled = true; m_Invokes.Remove(e); }
        }

        public bool IsInvoking() => m_Invokes.Count > 0;
        public bool IsInvoking(string methodName) => m_Invokes.Any(x => x.method == methodName);
    }

    // Calls the engine messages of MonoBehaviours in the engine's order.
    internal static class Lifetime
    {
        static int s_DeferDepth;
        static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();

        internal static void BeginDefer() => s_DeferDepth++;

        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            while (s_Deferred.Count > 0)
            {
                var list = s_Deferred.OrderBy(mb => EngineLoop.OrderOf(mb.GetType())).ToArray();
                s_Deferred.Clear();
                foreach (var mb in list) { mb.m_AwakeQueued = false; Refresh(mb); }
            }
        }

        internal static void Added(MonoBehaviour mb)
        {
            EngineLoop.s_Behaviours.Add(mb);
            if (EngineLoop.OrderOf(mb.GetType()) != 0) EngineLoop.s_HasOrder = true;
            Refresh(mb);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its enabled flag and hierarchy.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (!mb.IsAlive || mb.m_GameObject == null) return;
            bool active = mb.m_GameObject.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                if (s_DeferDepth > 0)
                {
                    if (!mb.m_AwakeQueued) { mb.m_AwakeQueued = true; s_Deferred.Add(mb); }
                    return;
                }
                mb.m_Awoken = true;
                Messages.Call(mb, "Awake");
                if (!mb.IsAlive) return;
                active = mb.m_GameObject.activeInHierarchy;
            }
            if (!active) mb.StopAllCoroutines();
            bool want = active && mb.m_Enabled && mb.m_Awoken;
            if (want && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                if (!mb.m_Started) EngineLoop.s_StartQueue.Add(mb);
                Messages.Call(mb, "OnEnable");
            }
            else if (!want && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) Refresh(mb);
                else if (c.IsAlive) c.OnActiveChanged();
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) RefreshHierarchy(child.m_GameObject);
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.m_Transform.m_Children) Collect(child.m_GameObject, into);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                {
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Messages.Call(mb, "OnDisable"); }
                    if (go.m_Transform.m_Parent != null) go.m_Transform.DetachFromParent();
                    SceneManager.DetachRoot(go);
                    foreach (var g in all)
                    {
                        foreach (var c in g.m_Components.ToArray()) DestroyComponent(c, true);
                        g.m_Destroyed = true;
                        Registry.GameObjects.Remove(g);
                    }
                    break;
                }
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, false);
                    break;
                case ScriptableObject so:
                    Messages.Call(so, "OnDisable");
                    Messages.Call(so, "OnDestroy");
                    so.m_Destroyed = true;
                    Registry.Assets.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    obj.OnDestroyed();
                    break;
            }
        }

        static void DestroyComponent(Component c, bool withObject)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Messages.Call(mb, "OnDisable"); }
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                EngineLoop.s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            c.OnDestroyed();
            if (!withObject && c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
        }
    }

    public static class EngineLoop
    {
        internal sealed class InvokeEntry
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due, repeat;
            internal bool cancelled;
        }

        internal enum Phase { Idle = 100, Start = 0, Fixed = 1, Update = 2, Late = 3, EndOfFrame = 4 }

        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float due)> s_Destroys = new List<(Object, float)>();
        static List<Action> s_Posted = new List<Action>();
        internal static Phase s_Phase = Phase.Idle;
        internal static bool s_QuitRequested;

        /// <summary>Length of one frame in seconds (unscaled).</summary>
        public static float FrameStep = 1f / 60f;

        public static event Action BeforeUpdate;

        /// <summary>Stand-in only: turns a GameObject hierarchy into a prefab asset (outside every scene, never awake; Instantiate makes live copies).</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            if (root == null) return null;
            if (root.transform.parent != null) root.transform.SetParent(null, true);
            SceneManager.DetachRoot(root);
            root.transform.SetScene(null);
            root.m_IsAsset = true;
            Lifetime.RefreshHierarchy(root);
            return root;
        }

        public static void Post(Action action)
        {
            if (action == null) return;
            lock (s_Posted) s_Posted.Add(action);
        }

        internal static void ScheduleDestroy(Object obj, float delay) => s_Destroys.Add((obj, Time.time + Math.Max(0f, delay)));

        public static void Step()
        {
            Time.BeginFrame(FrameStep);
            List<Action> posted;
            lock (s_Posted) { posted = s_Posted; s_Posted = new List<Action>(); }
            foreach (var a in posted) Guard(a);
            SceneManager.ProcessPending();

            s_Phase = Phase.Start;
            RunStarts();
            var before = BeforeUpdate;
            if (before != null) foreach (Action a in before.GetInvocationList()) Guard(a);

            s_Phase = Phase.Fixed;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
            {
                Time.BeginFixedStep();
                foreach (var mb in Ordered(s_Behaviours)) if (Runs(mb)) Messages.Call(mb, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                ResumeCoroutines(Coroutine.Wait.FixedUpdate);
                Time.EndFixedStep();
            }

            s_Phase = Phase.Update;
            RunStarts();
            foreach (var mb in Ordered(s_Behaviours)) if (Runs(mb)) Messages.Call(mb, "Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Update);

            s_Phase = Phase.Late;
            foreach (var mb in Ordered(s_Behaviours)) if (Runs(mb)) Messages.Call(mb, "LateUpdate");

            s_Phase = Phase.EndOfFrame;
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            RunDestroys();
            SceneManager.ProcessPending();
            s_Phase = Phase.Idle;
        }

        public static int RunUntilQuit(int maxFrames = int.MaxValue)
        {
            int frames = 0;
            while (!s_QuitRequested && frames < maxFrames)
            {
                Step();
                frames++;
            }
            if (s_QuitRequested) Application.RaiseQuit();
            return frames;
        }

        public static void Reset()
        {
            foreach (var go in Registry.GameObjects.ToArray()) if (go && go.transform.parent == null) Lifetime.DestroyNow(go);
            foreach (var so in Registry.Assets.ToArray()) so.m_Destroyed = true;
            Registry.GameObjects.Clear();
            Registry.Assets.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            lock (s_Posted) s_Posted.Clear();
            s_QuitRequested = false;
            s_Phase = Phase.Idle;
            Time.Reset();
            SceneManager.Reset();
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        internal static bool s_HasOrder;

        internal static int OrderOf(Type t)
        {
            if (!s_Order.TryGetValue(t, out int o))
                s_Order[t] = o = (t.GetCustomAttributes(typeof(DefaultExecutionOrder), true).FirstOrDefault() as DefaultExecutionOrder)?.order ?? 0;
            return o;
        }

        // The behaviours in script execution order ([DefaultExecutionOrder]), otherwise in creation order.
        static MonoBehaviour[] Ordered(List<MonoBehaviour> list)
        {
            var a = list.ToArray();
            return s_HasOrder ? a.OrderBy(mb => OrderOf(mb.GetType())).ToArray() : a;
        }

        static bool Runs(MonoBehaviour mb) => mb.IsAlive && mb.m_Started && mb.m_OnEnableCalled;

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var list = Ordered(s_StartQueue);
                s_StartQueue.Clear();
                foreach (var mb in list)
                {
                    if (!mb.IsAlive || mb.m_Started || !mb.m_OnEnableCalled) continue;
                    mb.m_Started = true;
                    if (Messages.Call(mb, "Start") is IEnumerator routine && mb.IsAlive && mb.gameObject.activeInHierarchy)
                        mb.StartCoroutine(routine);
                }
            }
        }

        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.cancelled || !e.owner.IsAlive) { s_Invokes.Remove(e); e.owner.m_Invokes.Remove(e); continue; }
                if (Time.time + 1e-6f < e.due) continue;
                if (e.repeat > 0f) e.due += e.repeat;
                else { s_Invokes.Remove(e); e.owner.m_Invokes.Remove(e); }
                Messages.Call(e.owner, e.method);
            }
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && c.ReadyIn(phase)) c.Advance();
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void RunDestroys()
        {
            if (s_Destroys.Count == 0) return;
            var due = s_Destroys.Where(d => d.due <= Time.time + 1e-6f).ToArray();
            s_Destroys.RemoveAll(d => d.due <= Time.time + 1e-6f);
            foreach (var d in due) Lifetime.DestroyNow(d.obj);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Update, FixedUpdate, EndOfFrame }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        Wait m_Wait;
        int m_EarliestFrame;
        float m_ResumeTime;
        bool m_Realtime;
        object m_WaitingOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }

        internal bool ReadyIn(Wait phase)
        {
            if (phase != m_Wait || Time.frameCount < m_EarliestFrame) return false;
            if (m_ResumeTime > 0f && (m_Realtime ? Time.realtimeSinceStartup : Time.time) + 1e-6f < m_ResumeTime) return false;
            switch (m_WaitingOn)
            {
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
            }
            return true;
        }

        int NextFrame(EngineLoop.Phase waitPhase) =>
            EngineLoop.s_Phase < waitPhase ? Time.frameCount : Time.frameCount + 1;

        internal void Advance()
        {
            m_WaitingOn = null;
            m_ResumeTime = 0f;
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Stop();
                    return;
                }
                if (m_Done) return;
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                switch (y)
                {
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done) { m_Wait = Wait.Update; m_EarliestFrame = NextFrame(EngineLoop.Phase.Update); return; }
                        m_WaitingOn = other;
                        m_Wait = Wait.Update;
                        m_EarliestFrame = Time.frameCount;
                        return;
                    case WaitForSeconds w:
                        m_Wait = Wait.Update;
                        m_ResumeTime = Time.time + w.m_Seconds;
                        m_Realtime = false;
                        m_EarliestFrame = NextFrame(EngineLoop.Phase.Update);
                        if (m_ResumeTime <= 0f) m_ResumeTime = 0f;
                        return;
                    case WaitForEndOfFrame _:
                        m_Wait = Wait.EndOfFrame;
                        m_EarliestFrame = NextFrame(EngineLoop.Phase.EndOfFrame);
                        return;
                    case WaitForFixedUpdate _:
                        m_Wait = Wait.FixedUpdate;
                        m_EarliestFrame = Time.frameCount + 1;
                        return;
                    case AsyncOperation op:
                        m_WaitingOn = op;
                        m_Wait = Wait.Update;
                        m_EarliestFrame = Time.frameCount + 1;
                        return;
                    default:
                        m_Wait = Wait.Update;
                        m_EarliestFrame = NextFrame(EngineLoop.Phase.Update);
                        return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress => m_IsDone ? 1f : m_Progress;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value?.Invoke(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            var c = m_Completed;
            m_Completed = null;
            c?.Invoke(this);
        }
    }

    public class Time
    {
        static float s_FixedDeltaTime = 0.02f;

        public static float time { get; private set; }
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// In this stub this is the current frame's scaled delta time with no smoothing. Unity
        /// returns a smoothed average of recent deltaTime values.
        /// </summary>
        public static float smoothDeltaTime => s_DeltaTime;
        public static float realtimeSinceStartup { get; private set; }
        public static double realtimeSinceStartupAsDouble => realtimeSinceStartup;
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = Math.Max(0.0001f, value); }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static bool inFixedTimeStep { get; private set; }
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;

        static float s_DeltaTime;
        static float s_LevelLoadTime;

        /// <summary>
        /// Every frame moves all the clocks forward by the same given step. That makes
        /// realtimeSinceStartup, unscaledTime and unscaledDeltaTime count simulated frames, not
        /// wall-clock time as they do in Unity.
        /// </summary>
        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            s_DeltaTime = step * timeScale;
            time += s_DeltaTime;
            unscaledTime += step;
            realtimeSinceStartup += step;
        }

        internal static void BeginFixedStep()
        {
            inFixedTimeStep = true;
            fixedTime += fixedDeltaTime;
        }

        internal static void EndFixedStep() => inFixedTimeStep = false;

        internal static void MarkLevelLoad() => s_LevelLoadTime = time;

        internal static void Reset()
        {
            time = 0; unscaledTime = 0; realtimeSinceStartup = 0; fixedTime = 0;
            s_DeltaTime = 0; unscaledDeltaTime = 0; frameCount = 0; s_LevelLoadTime = 0; timeScale = 1f;
            inFixedTimeStep = false;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

}
