// Stand-in for the Unity engine (physics: colliders, rigidbodies, queries): each fixed step moves the non-kinematic bodies by
// their velocity and gravity (no rotation, no bounce: a body stops where it meets a collider, and both get OnCollisionEnter);
// ray, sphere and overlap queries are computed over the enabled colliders (box, sphere, capsule; a mesh collider by its mesh's bounds, a
// ray by a non-convex one's triangles: ComponentsPhysicsMesh.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Colliders compute casts and nearest points from their local bounds or sphere and capsule
    /// shapes. Physics runs every query as a pass over all enabled colliders, ordered by distance.
    /// Only Step moves the bodies, so forces change nothing until it runs.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds; Vector3 c = lb.center, e = lb.extents;
                var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
        public Vector3 ClosestPoint(Vector3 position) => Nearest(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var dir = ray.direction.normalized;
            if (!Cast(ray.origin, dir, 0f, out float t, out Vector3 normal) || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.origin + dir * t, normal = normal, distance = t, collider = this };
            return true;
        }

        /// <summary>Where a sphere of the given radius moving from origin along dir (normalized) first touches this collider
        /// (distance along dir and the surface normal there); a cast that starts inside the collider finds nothing.</summary>
        internal virtual bool Cast(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal)
        {
            // A box in the collider's own space (scaled and rotated with its transform), widened by the radius.
            t = 0f; normal = Vector3.zero;
            var lb = LocalBounds;
            Vector3 scale = transform.lossyScale, lo = transform.InverseTransformPoint(origin);
            Vector3 ld = transform.InverseTransformPoint(origin + dir) - lo;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float s = Mathf.Abs(scale[i]);
                float e = lb.extents[i] + (s > 1e-8f ? radius / s : 0f), c = lb.center[i];
                if (Mathf.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < c - e || lo[i] > c + e) return false;
                    continue;
                }
                float t1 = (c - e - lo[i]) / ld[i], t2 = (c + e - lo[i]) / ld[i];
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0f) return false;
            var n = Vector3.zero;
            n[axis] = -Mathf.Sign(ld[axis]) * Mathf.Sign(scale[axis] == 0f ? 1f : scale[axis]);
            t = tMin;
            normal = transform.TransformDirection(n).normalized;
            return true;
        }

        /// <summary>The point of the collider nearest to position (position itself when inside).</summary>
        internal virtual Vector3 Nearest(Vector3 position)
        {
            var lb = LocalBounds;
            var local = transform.InverseTransformPoint(position);
            return transform.TransformPoint(Vector3.Min(Vector3.Max(local, lb.min), lb.max));
        }

        /// <summary>A ray (from origin along dir, normalized) against a sphere: the entry distance; none from inside.</summary>
        internal static bool CastSphere(Vector3 origin, Vector3 dir, Vector3 centre, float r, out float t)
        {
            t = 0f;
            var oc = origin - centre;
            float b = Vector3.Dot(oc, dir), c = Vector3.Dot(oc, oc) - r * r;
            if (c < 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return t >= 0f;
        }

        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
        Vector3 WorldCentre => transform.TransformPoint(center);
        float WorldRadius { get { var s = transform.lossyScale; return radius * MaxAbs(MaxAbs(s.x, s.y), s.z); } }

        internal override bool Cast(Vector3 origin, Vector3 dir, float castRadius, out float t, out Vector3 normal)
        {
            var c = WorldCentre;
            bool hit = CastSphere(origin, dir, c, WorldRadius + castRadius, out t);
            normal = hit ? (origin + dir * t - c).normalized : Vector3.zero;
            return hit;
        }

        internal override Vector3 Nearest(Vector3 position)
        {
            Vector3 c = WorldCentre, d = position - c;
            return d.magnitude <= WorldRadius ? position : c + d.normalized * WorldRadius;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get
            {
                var s = Vector3.one * radius * 2f;
                float h = Mathf.Max(height, radius * 2f);
                if (direction == 0) s.x = h; else if (direction == 1) s.y = h; else s.z = h;
                return new Bounds(center, s);
            }
        }

        // The segment between the centres of the two end spheres, and the radius, in world space.
        void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            var axis = Vector3.zero;
            axis[direction] = Mathf.Max(0f, height * 0.5f - radius);
            a = transform.TransformPoint(center + axis);
            b = transform.TransformPoint(center - axis);
            var s = transform.lossyScale;
            r = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y));
        }

        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var d = b - a;
            float len2 = d.sqrMagnitude;
            return len2 < 1e-12f ? a : a + d * Mathf.Clamp01(Vector3.Dot(p - a, d) / len2);
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float castRadius, out float t, out Vector3 normal)
        {
            Segment(out var a, out var b, out float r);
            r += castRadius;
            t = float.PositiveInfinity; normal = Vector3.zero;
            if ((origin - OnSegment(a, b, origin)).magnitude < r) return false;
            if (CastSphere(origin, dir, a, r, out float ta) && ta < t) t = ta;
            if (CastSphere(origin, dir, b, r, out float tb) && tb < t) t = tb;
            // The side: the ray against the infinite cylinder around the segment, kept where it lies between the ends.
            var u = b - a;
            float len = u.magnitude;
            if (len > 1e-6f)
            {
                u /= len;
                Vector3 m = origin - a, mp = m - u * Vector3.Dot(m, u), np = dir - u * Vector3.Dot(dir, u);
                float qa = Vector3.Dot(np, np), qb = Vector3.Dot(mp, np), qc = Vector3.Dot(mp, mp) - r * r, disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / qa, along = Vector3.Dot(m + dir * tc, u);
                    if (tc >= 0f && along >= 0f && along <= len && tc < t) t = tc;
                }
            }
            if (float.IsPositiveInfinity(t)) return false;
            var p = origin + dir * t;
            normal = (p - OnSegment(a, b, p)).normalized;
            return true;
        }

        internal override Vector3 Nearest(Vector3 position)
        {
            Segment(out var a, out var b, out float r);
            var c = OnSegment(a, b, position);
            var d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    }

    public class Rigidbody : Component
    {
        /// <summary>Every live body, for the simulation's step.</summary>
        internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        public Rigidbody() { s_Bodies.Add(this); }
        internal override void OnDestroyed() => s_Bodies.Remove(this);

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        /// <summary>
        /// Drag is stored, but Step never applies it, unlike Unity, which damps the velocity by it
        /// each step; Step likewise does not use collisionDetectionMode, interpolation or
        /// centerOfMass.
        /// </summary>
        public float drag { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7f;
        /// <summary>
        /// Step moves a body along every axis whatever these flags hold, unlike Unity, where the
        /// FreezePosition flags keep the body still along those axes.
        /// </summary>
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        /// <summary>
        /// These setters move the transform at once, whereas in Unity, setting Rigidbody.position
        /// or rotation moves the body and the Transform follows only after the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Only Sleep sets this, so a body never falls asleep by itself here, unlike Unity, which
        /// puts a body to sleep once its motion stays below a threshold.
        /// </summary>
        bool sleeping;
        public bool IsSleeping() => sleeping;
        public void Sleep() { sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() => sleeping = false;

        static float Dt => Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
        Vector3 Delta(Vector3 force, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: return force * Dt / m;
                case ForceMode.Acceleration: return force * Dt;
                case ForceMode.Impulse: return force / m;
                default: return force;
            }
        }
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode) { if (isKinematic) return; sleeping = false; velocity += Delta(force, mode); }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            sleeping = false;
            var w = angularVelocity + Delta(torque, mode);
            angularVelocity = w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;
        }
        /// <summary>
        /// Both set the transform at once, unlike Unity, where MovePosition and MoveRotation take
        /// effect during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collision
    {
        // Stand-in constructor (the engine builds these itself).
        public Collision(Collider collider) { this.collider = collider; }
        public Collider collider { get; }
        public Transform transform => collider != null ? collider.transform : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    // The queries look at the colliders as they stand; Step moves the bodies once per fixed step.
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static readonly HashSet<(int, int)> ignoredColliders = new HashSet<(int, int)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>Every hit of a sphere of the given radius (0: a ray) cast along the ray, nearest first.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !triggers) continue;
                if (!c.Cast(origin, dir, radius, out float t, out Vector3 normal) || t > maxDistance) continue;
                hits.Add(new RaycastHit { point = origin + dir * t - normal * radius, normal = normal, distance = t, collider = c, textureCoord = c is MeshCollider m ? m.hitTextureCoord : default });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = Cast(origin, direction, radius, maxDistance, layerMask, q);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, Mathf.Infinity);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => First(origin, direction, 0f, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(origin, direction, 0f, maxDistance, layerMask, q).ToArray();
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, q);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(Cast(origin, direction, 0f, maxDistance, layerMask, q), results);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Linecast(start, end, out _, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(start, end - start, 0f, out hitInfo, (end - start).magnitude, layerMask, q);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(origin, direction, radius, out hitInfo, maxDistance, layerMask, q);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(ray.origin, ray.direction, radius, out hitInfo, maxDistance, layerMask, q);
        // The box is cast as the sphere of its mean half extent (the engine sweeps the box itself).
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            First(center, direction, (Mathf.Abs(halfExtents.x) + Mathf.Abs(halfExtents.y) + Mathf.Abs(halfExtents.z)) / 3f, out hitInfo, maxDistance, layerMask, q);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || triggers) && (c.Nearest(position) - position).magnitude <= radius)
                    found.Add(c);
            return found.ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var found = OverlapSphere(position, radius, layerMask, q);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        static (int, int) Pair(int a, int b) => a < b ? (a, b) : (b, a);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { if (ignore) ignoredLayers.Add(Pair(layer1, layer2)); else ignoredLayers.Remove(Pair(layer1, layer2)); }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers.Contains(Pair(layer1, layer2));
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            var p = Pair(collider1.GetInstanceID(), collider2.GetInstanceID());
            if (ignore) ignoredColliders.Add(p); else ignoredColliders.Remove(p);
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            collider1 != null && collider2 != null && ignoredColliders.Contains(Pair(collider1.GetInstanceID(), collider2.GetInstanceID()));
        /// <summary>
        /// Empty in this stub, unlike Unity's Physics.Simulate, which advances the simulation by
        /// step; here bodies move only through Step.
        /// </summary>
        public static void Simulate(float step) { }

        static readonly Dictionary<Rigidbody, Collider> contacts = new Dictionary<Rigidbody, Collider>();

        /// <summary>
        /// One fixed step of the engine's simulation: each awake non-kinematic body takes gravity into its velocity and moves
        /// by it; where one of its colliders would meet another enabled, non-trigger collider on the way, the body stops
        /// there (velocity zero) and, when that contact is new, its object and the other collider's get OnCollisionEnter.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (var body in Rigidbody.s_Bodies.ToArray())
            {
                if (!body.IsAlive || body.isKinematic || body.IsSleeping() || !body.gameObject.activeInHierarchy) { contacts.Remove(body); continue; }
                if (body.useGravity) body.velocity += gravity * dt;
                var move = body.velocity * dt;
                float travel = move.magnitude;
                if (travel < 1e-6f) continue;
                var dir = move / travel;
                Collider own = null, other = null;
                foreach (var c in body.GetComponentsInChildren<Collider>())
                {
                    if (!c.enabled || c.isTrigger || c.attachedRigidbody != body) continue;
                    var b = c.bounds;
                    // How far the collider reaches from its centre along the motion.
                    float reach = Mathf.Abs(dir.x) * b.extents.x + Mathf.Abs(dir.y) * b.extents.y + Mathf.Abs(dir.z) * b.extents.z;
                    foreach (var hit in Cast(b.center, dir, 0f, travel + reach, AllLayers, QueryTriggerInteraction.Ignore))
                    {
                        if (hit.collider.attachedRigidbody == body || GetIgnoreCollision(c, hit.collider) ||
                            GetIgnoreLayerCollision(c.gameObject.layer, hit.collider.gameObject.layer)) continue;
                        if (hit.distance - reach < travel) { travel = Mathf.Max(0f, hit.distance - reach); own = c; other = hit.collider; }
                        break;
                    }
                }
                body.position += dir * travel;
                if (other == null) { contacts.Remove(body); continue; }
                body.velocity = Vector3.zero;
                if (contacts.TryGetValue(body, out var last) && last == other) continue;
                contacts[body] = other;
                // Only the first step of a contact sends a message here; unlike Unity, no
                // OnCollisionStay or OnCollisionExit follows, and Step sends no trigger messages.
                Messages.Send(body.gameObject, "OnCollisionEnter", new Collision(other));
                Messages.Send(other.gameObject, "OnCollisionEnter", new Collision(own));
            }
        }
    }
}
