// Stand-in for the Unity engine (Animator, Animation, clips, state machine behaviours): keeps parameters and played states, animates nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    // A controller asset: holds its clips, states and parameters (filled in by whoever builds it).
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> clips = new List<AnimationClip>();
        internal readonly Dictionary<int, string> stateNames = new Dictionary<int, string>();
        internal readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        public void AddState(string stateName, AnimationClip clip = null)
        {
            stateNames[Animator.StringToHash(stateName)] = stateName;
            stateNames[Animator.StringToHash("Base Layer." + stateName)] = stateName;
            if (clip != null && !clips.Contains(clip)) clips.Add(clip);
        }
        public void AddParameter(AnimatorControllerParameter parameter) => parameterList.Add(parameter);
    }


    public class Avatar : Object
    {
        /// <summary>
        /// Always true in this stub, whereas Unity reports whether the avatar was built correctly.
        /// </summary>
        public bool isValid => true;
        public bool isHuman { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Short, m_Full, m_Tag;
        internal float m_Length, m_Normalized, m_Speed;
        internal bool m_Loop;
        public int fullPathHash => m_Full;
        public int shortNameHash => m_Short;
        public int nameHash => m_Full;
        public float normalizedTime => m_Normalized;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_Full || h == m_Short;
        }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
    }


    public class Animator : Behaviour
    {
        class LayerState { public int shortHash, fullHash; public string name = ""; public float startTime, offset, weight = 1f; public AnimationClip clip; }
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly HashSet<int> triggers = new HashSet<int>();
        readonly Dictionary<int, AnimatorControllerParameter> known = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        readonly HashSet<int> playedStates = new HashSet<int>();
        /// <summary>
        /// Only the base layer exists here, so layerCount is always 1 whatever the controller
        /// holds, unlike Unity.
        /// </summary>
        readonly List<string> layerNames = new List<string> { "Base Layer" };
        float pausedAt = -1f;

        public static int StringToHash(string name)
        {
            // CRC32 of the UTF-8 bytes: stable across runs and processes.
            uint crc = 0xFFFFFFFFu;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool isInitialized => runtimeAnimatorController != null;
        public int layerCount => layerNames.Count;
        public bool isHuman => avatar != null && avatar.isHuman;
        /// <summary>
        /// Root motion is never produced here: these are always zero and identity, where Unity
        /// gives the last frame's movement.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;

        /// <summary>
        /// Any parameter passed to a setter is registered here and then listed by parameters,
        /// whereas Unity ignores names the controller does not define and logs a warning.
        /// </summary>
        void Know(int hash, string name, AnimatorControllerParameterType type)
        {
            if (!known.ContainsKey(hash)) known[hash] = new AnimatorControllerParameter { name = name ?? hash.ToString(), type = type };
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                var seen = new HashSet<int>();
                if (runtimeAnimatorController != null)
                    foreach (var p in runtimeAnimatorController.parameterList) if (seen.Add(p.nameHash)) list.Add(p);
                foreach (var kv in known) if (seen.Add(kv.Key)) list.Add(kv.Value);
                return list.ToArray();
            }
        }

        public void SetBool(string name, bool value) { Know(StringToHash(name), name, AnimatorControllerParameterType.Bool); bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { Know(id, null, AnimatorControllerParameterType.Bool); bools[id] = value; }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) ? v : Default(id)?.defaultBool ?? false;
        public void SetFloat(string name, float value) { Know(StringToHash(name), name, AnimatorControllerParameterType.Float); floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { Know(id, null, AnimatorControllerParameterType.Float); floats[id] = value; }
        /// <summary>
        /// The dampTime and deltaTime arguments are ignored, so the value is set at once instead of
        /// being damped toward it as in Unity.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : Default(id)?.defaultFloat ?? 0f;
        public void SetInteger(string name, int value) { Know(StringToHash(name), name, AnimatorControllerParameterType.Int); ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { Know(id, null, AnimatorControllerParameterType.Int); ints[id] = value; }
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : Default(id)?.defaultInt ?? 0;
        /// <summary>
        /// Transitions never consume triggers here, so a trigger stays set until ResetTrigger or
        /// Rebind.
        /// </summary>
        public void SetTrigger(string name) { Know(StringToHash(name), name, AnimatorControllerParameterType.Trigger); triggers.Add(StringToHash(name)); }
        public void SetTrigger(int id) { Know(id, null, AnimatorControllerParameterType.Trigger); triggers.Add(id); }
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);
        // Stand-in query (not engine API): whether a trigger is set and not yet reset.
        AnimatorControllerParameter Default(int id)
        {
            if (runtimeAnimatorController != null)
                foreach (var p in runtimeAnimatorController.parameterList) if (p.nameHash == id) return p;
            return null;
        }

        public int GetLayerIndex(string layerName) => layerNames.IndexOf(layerName);
        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < layerNames.Count ? layerNames[layerIndex] : "";
        public void SetLayerWeight(int layerIndex, float weight) => Layer(layerIndex).weight = weight;
        LayerState Layer(int index) { if (!layers.TryGetValue(index, out var l)) layers[index] = l = new LayerState(); return l; }

        /// <summary>
        /// The layerIndex argument is ignored: a state counts if it was ever played or the
        /// controller names it, on any layer.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) =>
            playedStates.Contains(stateID) || (runtimeAnimatorController != null && runtimeAnimatorController.stateNames.ContainsKey(stateID));

        void Enter(int layer, int hash, string name, float normalizedTime)
        {
            var l = Layer(layer < 0 ? 0 : layer);
            string stateName = name;
            if (stateName == null && runtimeAnimatorController != null) runtimeAnimatorController.stateNames.TryGetValue(hash, out stateName);
            stateName ??= "";
            string shortName = stateName.Contains(".") ? stateName.Substring(stateName.LastIndexOf('.') + 1) : stateName;
            l.name = stateName;
            l.shortHash = name != null || stateName.Length > 0 ? StringToHash(shortName) : hash;
            l.fullHash = stateName.Contains(".") ? StringToHash(stateName) : stateName.Length > 0 ? StringToHash(GetLayerName(layer < 0 ? 0 : layer) + "." + stateName) : hash;
            l.clip = null;
            if (runtimeAnimatorController != null) foreach (var c in runtimeAnimatorController.clips) if (c.name == shortName) l.clip = c;
            l.startTime = Time.time;
            l.offset = float.IsNegativeInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            playedStates.Add(hash); playedStates.Add(l.shortHash); playedStates.Add(l.fullHash);
        }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Enter(layer, StringToHash(stateName), stateName, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime) => Enter(layer, stateNameHash, null, normalizedTime);
        /// <summary>
        /// The transition duration is ignored and the state starts at once, so IsInTransition is
        /// always false and GetNextAnimatorStateInfo gives a default value, unlike Unity.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName, -1, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => Play(stateHashName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layers.TryGetValue(layerIndex, out var l)) return new AnimatorStateInfo { m_Length = 1f, m_Speed = speed };
            float length = l.clip != null ? Mathf.Max(l.clip.length, 1e-4f) : 1f;
            // Progress is derived from Time.time, not from animator updates, and the current speed
            // scales the whole elapsed time, so changing speed rescales progress already made,
            // unlike Unity. For example, a 2-second clip entered 3 seconds ago at speed 1 gives
            // normalizedTime 1.5, and the same clip at speed 2 gives 3.
            float elapsed = (pausedAt >= 0f ? pausedAt : Time.time) - l.startTime;
            return new AnimatorStateInfo
            {
                m_Short = l.shortHash, m_Full = l.fullHash, m_Length = length, m_Speed = speed,
                m_Normalized = l.offset + elapsed * speed / length, m_Loop = l.clip != null && l.clip.isLooping
            };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        public void Rebind()
        {
            floats.Clear(); ints.Clear(); bools.Clear(); triggers.Clear(); layers.Clear();
        }
        /// <summary>
        /// Does nothing here, whereas Unity's Animator.Update evaluates the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        // Stand-in helpers used by callers that pause/resume animators.
        public void Pause() { if (pausedAt < 0f) pausedAt = Time.time; }
        public void Resume()
        {
            if (pausedAt < 0f) return;
            float d = Time.time - pausedAt;
            foreach (var l in layers.Values) l.startTime += d;
            pausedAt = -1f;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
    }

    // Legacy animation component: keeps its clip and whether it is playing (for the clip's length).
    public sealed class Animation : Behaviour
    {
        float playStart;
        bool playing;
        public AnimationClip clip { get; set; }
        public bool isPlaying => playing && clip != null && (clip.isLooping || (Time.time - playStart) < clip.length);
        public bool Play()
        {
            if (clip == null) return false;
            playing = true; playStart = Time.time;
            return true;
        }
        public void Stop() => playing = false;
    }
}
