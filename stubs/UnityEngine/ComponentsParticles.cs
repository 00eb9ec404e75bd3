// Stand-in for the Unity engine (particle systems): keeps module settings, play state and a particle count, renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemRingBufferMode { Disabled = 0, PauseUntilReplaced = 1, LoopUntilReplaced = 2 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
        public Vector3 pivot { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set { constantMax = value; constantMin = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; this.constant = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constantMax;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return curveMax != null ? curveMax.Evaluate(time) * curveMultiplier : 0f;
                    default:
                        float a = curveMin != null ? curveMin.Evaluate(time) : 0f, b = curveMax != null ? curveMax.Evaluate(time) : 0f;
                        return Mathf.Lerp(a, b, lerpFactor) * curveMultiplier;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get => colorMax; set { colorMax = value; colorMin = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
            public Color Evaluate(float time) => Evaluate(time, 1f);
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.Color: return colorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient: return gradientMax != null ? gradientMax.Evaluate(time) : colorMax;
                    default:
                        var a = gradientMin != null ? gradientMin.Evaluate(time) : colorMin;
                        var b = gradientMax != null ? gradientMax.Evaluate(time) : colorMax;
                        return Color.Lerp(a, b, lerpFactor);
                }
            }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; }
        }

        public struct EmitParams
        {
            internal bool hasPosition, hasVelocity, hasColor, hasSize, hasLifetime;
            Vector3 pos, vel; Color32 col; float size, life;
            public Vector3 position { get => pos; set { pos = value; hasPosition = true; } }
            public Vector3 velocity { get => vel; set { vel = value; hasVelocity = true; } }
            public Color32 startColor { get => col; set { col = value; hasColor = true; } }
            public float startSize { get => size; set { size = value; hasSize = true; } }
            public float startLifetime { get => life; set { life = value; hasLifetime = true; } }
            public bool applyShapeToPosition { get; set; }
        }

        // Settings of all modules live in one object that the module structs share.
        internal sealed class Data
        {
            public float duration = 5f, startDelay, simulationSpeed = 1f, gravityModifier;
            public bool loop = true, playOnAwake = true, prewarm;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, startDelayCurve = 0f, gravityCurve = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemRingBufferMode ringBufferMode;
            public ParticleSystemStopAction stopAction;
            public Transform customSimulationSpace;
            public bool emissionEnabled = true; public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public readonly List<Burst> bursts = new List<Burst>();
            public bool shapeEnabled = true; public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f, radiusThickness = 1f;
            public Vector3 shapePosition, shapeRotation, shapeScale = Vector3.one;
            public Mesh shapeMesh; public MeshRenderer shapeMeshRenderer; public SkinnedMeshRenderer shapeSkinned;
            public bool noiseEnabled; public MinMaxCurve noiseStrength = 1f; public float noiseFrequency = 0.5f, noiseScrollSpeed;
            public bool velEnabled; public MinMaxCurve velX = 0f, velY = 0f, velZ = 0f, velSpeedModifier = 1f, velOrbitalX = 0f, velOrbitalY = 0f, velOrbitalZ = 0f, velRadial = 0f;
            public ParticleSystemSimulationSpace velSpace;
        }

        public struct MainModule
        {
            readonly Data d; internal MainModule(Data d) { this.d = d; }
            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            /// <summary>
            /// Prewarm is only stored, so Play here never starts a looping system as if a cycle had
            /// already run, as Unity does.
            /// </summary>
            public bool prewarm { get => d.prewarm; set => d.prewarm = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public MinMaxCurve startDelay { get => d.startDelayCurve; set => d.startDelayCurve = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            /// <summary>
            /// The getter reads constantMax and the setter replaces the whole curve with a
            /// constant. In Unity the multiplier scales the curve and keeps its mode, so a curve
            /// set earlier survives there but not here.
            /// </summary>
            public float startLifetimeMultiplier { get => d.startLifetime.constantMax; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxCurve startRotation { get => d.startRotation; set => d.startRotation = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve gravityModifier { get => d.gravityCurve; set => d.gravityCurve = value; }
            public float simulationSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public Transform customSimulationSpace { get => d.customSimulationSpace; set => d.customSimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
            public ParticleSystemRingBufferMode ringBufferMode { get => d.ringBufferMode; set => d.ringBufferMode = value; }
            /// <summary>
            /// The stop action is only stored. Nothing here disables, destroys or calls back when
            /// the system finishes, as Unity does.
            /// </summary>
            public ParticleSystemStopAction stopAction { get => d.stopAction; set => d.stopAction = value; }
        }

        public struct EmissionModule
        {
            readonly Data d; internal EmissionModule(Data d) { this.d = d; }
            public bool enabled { get => d.emissionEnabled; set => d.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => d.rateOverDistance; set => d.rateOverDistance = value; }
            public Burst GetBurst(int index) => d.bursts[index];
            public void SetBurst(int index, Burst burst) => d.bursts[index] = burst;
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, d.bursts.Count); d.bursts.CopyTo(0, bursts, 0, n); return n; }
            public void SetBursts(Burst[] bursts) { d.bursts.Clear(); d.bursts.AddRange(bursts); }
        }

        public struct ShapeModule
        {
            readonly Data d; internal ShapeModule(Data d) { this.d = d; }
            public bool enabled { get => d.shapeEnabled; set => d.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public float radiusThickness { get => d.radiusThickness; set => d.radiusThickness = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public float arc { get => d.arc; set => d.arc = value; }
            public Vector3 position { get => d.shapePosition; set => d.shapePosition = value; }
            public Vector3 rotation { get => d.shapeRotation; set => d.shapeRotation = value; }
            public Vector3 scale { get => d.shapeScale; set => d.shapeScale = value; }
            public Mesh mesh { get => d.shapeMesh; set => d.shapeMesh = value; }
            public MeshRenderer meshRenderer { get => d.shapeMeshRenderer; set => d.shapeMeshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => d.shapeSkinned; set => d.shapeSkinned = value; }
        }

        public struct NoiseModule
        {
            readonly Data d; internal NoiseModule(Data d) { this.d = d; }
            public bool enabled { get => d.noiseEnabled; set => d.noiseEnabled = value; }
            public MinMaxCurve strength { get => d.noiseStrength; set => d.noiseStrength = value; }
            /// <summary>
            /// As with startLifetimeMultiplier, the setter replaces the curve with a constant
            /// instead of scaling it.
            /// </summary>
            public float strengthMultiplier { get => d.noiseStrength.constantMax; set => d.noiseStrength = value; }
            public float frequency { get => d.noiseFrequency; set => d.noiseFrequency = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly Data d; internal VelocityOverLifetimeModule(Data d) { this.d = d; }
            public bool enabled { get => d.velEnabled; set => d.velEnabled = value; }
            public MinMaxCurve x { get => d.velX; set => d.velX = value; }
            public MinMaxCurve y { get => d.velY; set => d.velY = value; }
            public MinMaxCurve z { get => d.velZ; set => d.velZ = value; }
            /// <summary>
            /// yMultiplier, orbitalYMultiplier and radialMultiplier behave the same way: they read
            /// constantMax and overwrite the curve with a constant.
            /// </summary>
            public float yMultiplier { get => d.velY.constantMax; set => d.velY = value; }
            public float orbitalYMultiplier { get => d.velOrbitalY.constantMax; set => d.velOrbitalY = value; }
            public MinMaxCurve radial { get => d.velRadial; set => d.velRadial = value; }
            public float radialMultiplier { get => d.velRadial.constantMax; set => d.velRadial = value; }
            public ParticleSystemSimulationSpace space { get => d.velSpace; set => d.velSpace = value; }
        }

        readonly Data data = new Data();
        bool playing, paused, emitting;
        float playStart, pausedElapsed;
        int emitted;

        public MainModule main => new MainModule(data);
        public EmissionModule emission => new EmissionModule(data);
        public ShapeModule shape => new ShapeModule(data);
        public NoiseModule noise => new NoiseModule(data);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(data);

        /// <summary>
        /// The start delay plays no part in this clock, so emission counts from Play at once. In
        /// Unity the system waits out startDelay first.
        /// </summary>
        float Elapsed => paused ? pausedElapsed : (Time.time - playStart) * data.simulationSpeed;
        public float time { get => playing || paused ? (data.loop && data.duration > 0f ? Elapsed % data.duration : Mathf.Min(Elapsed, data.duration)) : 0f; set { playStart = Time.time - value; pausedElapsed = value; } }
        public bool isEmitting => playing && !paused && emitting && (data.loop || Elapsed < data.duration);
        public bool isPlaying => playing && !paused && (isEmitting || particleCount > 0);
        public bool isPaused => paused;
        public bool isStopped => !playing && !paused;
        /// <summary>
        /// No particles are simulated. The count is the Emit total plus
        /// floor(rateOverTime.constantMax × min(elapsed, startLifetime.constantMax)), capped at
        /// maxParticles, and bursts, curves and random ranges are ignored. For example, rate 10 and
        /// lifetime 5 give 20 particles two seconds after Play and 50 from five seconds on. In
        /// Unity the count comes from the actual simulation.
        /// </summary>
        public int particleCount
        {
            get
            {
                if (!playing && !paused) return emitted;
                float life = data.startLifetime.constantMax;
                float activeFor = Mathf.Min(Elapsed, life);
                if (!data.loop && Elapsed > data.duration + life) return emitted;
                int fromRate = data.emissionEnabled && emitting ? Mathf.FloorToInt(data.rateOverTime.constantMax * activeFor) : 0;
                return Mathf.Min(data.maxParticles, fromRate + emitted);
            }
        }
        /// <summary>
        /// The seed is only stored, and nothing here depends on it.
        /// </summary>
        public uint randomSeed { get; set; }

        ParticleSystem[] Tree(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var p in Tree(withChildren))
            {
                if (p.paused) { p.paused = false; p.playStart = Time.time - p.pausedElapsed / Mathf.Max(p.data.simulationSpeed, 1e-6f); }
                else if (!p.playing || !p.emitting) { p.playStart = Time.time; }
                p.playing = true; p.emitting = true;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Tree(withChildren))
            {
                p.playing = false; p.paused = false; p.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.emitted = 0;
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            foreach (var p in Tree(withChildren)) if (p.playing) { p.pausedElapsed = p.Elapsed; p.paused = true; }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var p in Tree(withChildren)) { p.emitted = 0; if (p.playing) p.playStart = Time.time; } }
        public bool IsAlive() => IsAlive(true);
        /// <summary>
        /// Only a system that is still playing counts as alive here, so after Stop this returns
        /// false at once. In Unity it stays true until the remaining particles die.
        /// </summary>
        public bool IsAlive(bool withChildren) { foreach (var p in Tree(withChildren)) if (p.isPlaying || p.particleCount > 0 && p.playing) return true; return false; }
        public void Emit(int count) => emitted = Mathf.Min(data.maxParticles, emitted + Math.Max(0, count));
        /// <summary>
        /// The emit parameters are ignored and only the count is added, whereas Unity applies them
        /// to the new particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);
        public void Simulate(float t) => Simulate(t, true, true);
        /// <summary>
        /// fixedTimeStep is ignored and nothing is simulated. The call only moves the paused clock
        /// to the given time, where Unity runs the simulation for that span.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var p in Tree(withChildren))
            {
                float start = restart ? 0f : p.Elapsed;
                p.playing = true; p.paused = true; p.emitting = true; p.pausedElapsed = start + t;
            }
        }
    }
}
