// Stand-in for the Unity engine (cameras, renderers, materials, shaders, meshes, textures, lights): keeps values, draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [Flags] public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public class Camera : Behaviour
    {
        static List<Camera> Live()
        {
            var list = new List<Camera>(FindObjectsOfType<Camera>());
            list.Sort((a, b) => a.depth.CompareTo(b.depth));
            return list;
        }

        public static Camera main
        {
            get
            {
                foreach (var c in Live()) if (c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        /// <summary>
        /// Always the same camera as main here. In Unity this is the camera currently rendering,
        /// and it is null outside rendering.
        /// </summary>
        public static Camera current => main;

        // The camera's world-space speed, measured from its movement between the last two frames.
        public Vector3 velocity { get; private set; }
        Vector3? lastPosition;
        static bool velocityHooked;
        static void MeasureVelocities()
        {
            foreach (var c in Live())
            {
                var p = c.transform.position;
                c.velocity = c.lastPosition.HasValue && Time.deltaTime > 0f ? (p - c.lastPosition.Value) / Time.deltaTime : Vector3.zero;
                c.lastPosition = p;
            }
        }
        public Camera() { if (!velocityHooked) { velocityHooked = true; EngineLoop.BeforeUpdate += MeasureVelocities; } }
        public static Camera[] allCameras => Live().ToArray();

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }
        public bool allowHDR { get; set; } = true;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Shader replacementShader { get; private set; }
        public string replacementTag { get; private set; }
        readonly List<KeyValuePair<CameraEvent, CommandBuffer>> buffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        public int pixelWidth => targetTexture != null ? targetTexture.width : Mathf.Max(1, Mathf.RoundToInt(Screen.width * rect.width));
        public int pixelHeight => targetTexture != null ? targetTexture.height : Mathf.Max(1, Mathf.RoundToInt(Screen.height * rect.height));
        public float aspect { get => aspectSet ?? (float)pixelWidth / pixelHeight; set => aspectSet = value; }
        public void ResetAspect() => aspectSet = null;
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        float? aspectSet;

        float HalfHeightAt(float z) => orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeightAt(local.z);
            if (Mathf.Abs(hh) < 1e-8f) hh = 1e-8f;
            float hw = hh * aspect;
            return new Vector3(local.x / hw * 0.5f + 0.5f, local.y / hh * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeightAt(position.z), hw = hh * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        public Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, (far - near).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        public void Render() { }
        public void SetReplacementShader(Shader shader, string tag) { replacementShader = shader; replacementTag = tag; }
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => buffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => buffers.RemoveAll(p => p.Key == evt && p.Value == buffer);
        public void RemoveAllCommandBuffers() => buffers.Clear();

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; targetTexture = other.targetTexture;
            depth = other.depth; allowHDR = other.allowHDR; rect = other.rect; aspectSet = other.aspectSet;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        /// <summary>
        /// Never gives null here: the first call with a name creates a Shader of that name and
        /// caches it, and later calls return the same object. Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (shaders)
            {
                if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Always true here. Unity reports whether the shader can run on the current graphics
        /// hardware.
        /// </summary>
        public bool isSupported => true;

        public static void EnableKeyword(string keyword) { lock (globalKeywords) globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (globalKeywords) globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (globalKeywords) return globalKeywords.Contains(keyword); }

        static void SetGlobal(int id, object value) { lock (globals) globals[id] = value; }
        static T GetGlobal<T>(int id) { lock (globals) return globals.TryGetValue(id, out var v) && v is T t ? t : default; }
        public static void SetGlobalFloat(string name, float value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalFloat(int id, float value) => SetGlobal(id, value);
        public static void SetGlobalInt(string name, int value) => SetGlobal(PropertyToID(name), (float)value);
        public static void SetGlobalInt(int id, int value) => SetGlobal(id, (float)value);
        public static void SetGlobalColor(string name, Color value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalColor(int id, Color value) => SetGlobal(id, value);
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalVector(int id, Vector4 value) => SetGlobal(id, value);
        public static void SetGlobalTexture(string name, Texture value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalTexture(int id, Texture value) => SetGlobal(id, value);
        public static float GetGlobalFloat(string name) => GetGlobal<float>(PropertyToID(name));
        public static float GetGlobalFloat(int id) => GetGlobal<float>(id);
    }

    // Property storage shared by Material and MaterialPropertyBlock.
    public class ShaderPropertyValues
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal void Set(int id, object v) => values[id] = v;
        internal T Get<T>(int id)
        {
            if (!values.TryGetValue(id, out var v)) return default;
            if (v is T t) return t;
            if (typeof(T) == typeof(Vector4) && v is Color c) return (T)(object)(Vector4)c;
            if (typeof(T) == typeof(Color) && v is Vector4 w) return (T)(object)(Color)w;
            return default;
        }
        internal bool Has(int id) => values.ContainsKey(id);
    }

    public class Material : Object
    {
        internal readonly ShaderPropertyValues props = new ShaderPropertyValues();
        readonly HashSet<string> keywords = new HashSet<string>();
        int? queue;
        static readonly int ColorId = Shader.PropertyToID("_Color"), MainTexId = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader; name = source.name;
            foreach (var kv in source.props.values) props.values[kv.Key] = kv.Value;
            foreach (var k in source.keywords) keywords.Add(k);
            queue = source.queue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get => queue ?? (shader != null ? shader.renderQueue : 2000); set => queue = value; }
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public bool HasProperty(string name) => props.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => props.Has(id);
        public void SetColor(string name, Color value) => props.Set(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => props.Set(id, value);
        public Color GetColor(string name) => props.Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.Get<Color>(id);
        public void SetFloat(string name, float value) => props.Set(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => props.Set(id, value);
        public float GetFloat(string name) => props.Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int id) => props.Get<float>(id);
        public void SetInt(string name, int value) => props.Set(Shader.PropertyToID(name), (float)value);
        public void SetInt(int id, int value) => props.Set(id, (float)value);
        public int GetInt(string name) => (int)props.Get<float>(Shader.PropertyToID(name));
        public int GetInt(int id) => (int)props.Get<float>(id);
        public void SetVector(string name, Vector4 value) => props.Set(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => props.Set(id, value);
        public Vector4 GetVector(string name) => props.Get<Vector4>(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => props.Get<Vector4>(id);
        public void SetTexture(string name, Texture value) => props.Set(Shader.PropertyToID(name), value);
        public void SetTexture(int id, Texture value) => props.Set(id, value);
        public Texture GetTexture(string name) => props.Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => props.Get<Texture>(id);
        Vector4 ST(int id) => props.Has(-id) ? props.Get<Vector4>(-id) : new Vector4(1f, 1f, 0f, 0f);
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public void SetTextureOffset(int id, Vector2 value) { var v = ST(id); props.Set(-id, new Vector4(v.x, v.y, value.x, value.y)); }
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
        public Vector2 GetTextureOffset(int id) { var v = ST(id); return new Vector2(v.z, v.w); }
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public void SetTextureScale(int id, Vector2 value) { var v = ST(id); props.Set(-id, new Vector4(value.x, value.y, v.z, v.w)); }
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));
        public Vector2 GetTextureScale(int id) { var v = ST(id); return new Vector2(v.x, v.y); }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var kv in start.props.values)
            {
                if (!end.props.values.TryGetValue(kv.Key, out var e)) continue;
                if (kv.Value is float fa && e is float fb) props.values[kv.Key] = Mathf.Lerp(fa, fb, t);
                else if (kv.Value is Color ca && e is Color cb) props.values[kv.Key] = Color.Lerp(ca, cb, t);
                else if (kv.Value is Vector4 va && e is Vector4 vb) props.values[kv.Key] = Vector4.Lerp(va, vb, t);
            }
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderPropertyValues props = new ShaderPropertyValues();
        public void Clear() => props.values.Clear();
        public bool HasProperty(string name) => props.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => props.Has(id);
        public void SetColor(string name, Color value) => props.Set(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => props.Set(id, value);
        public Color GetColor(string name) => props.Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.Get<Color>(id);
        public void SetFloat(string name, float value) => props.Set(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => props.Set(id, value);
        public float GetFloat(string name) => props.Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int id) => props.Get<float>(id);
        public void SetInt(string name, int value) => props.Set(Shader.PropertyToID(name), (float)value);
        public void SetInt(int id, int value) => props.Set(id, (float)value);
        public int GetInt(int id) => (int)props.Get<float>(id);
        public void SetVector(string name, Vector4 value) => props.Set(Shader.PropertyToID(name), value);
        public void SetVector(int id, Vector4 value) => props.Set(id, value);
        public Vector4 GetVector(string name) => props.Get<Vector4>(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => props.Get<Vector4>(id);
        public void SetTexture(string name, Texture value) => props.Set(Shader.PropertyToID(name), value);
        public void SetTexture(int id, Texture value) => props.Set(id, value);
        public Texture GetTexture(string name) => props.Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => props.Get<Texture>(id);
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            props.values.Clear();
            if (other != null) foreach (var kv in other.props.values) props.values[kv.Key] = kv.Value;
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here this is true whenever the renderer is enabled and its object is active in the
        /// hierarchy. Unity's isVisible is true only while some camera actually sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = value != null ? (Material[])value.Clone() : new Material[0]; instanced = false; }
        }
        void Instance()
        {
            if (instanced) return;
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            instanced = true;
        }
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set { sharedMaterials = value; instanced = true; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (!blocks.TryGetValue(materialIndex, out var b)) blocks[materialIndex] = b = new MaterialPropertyBlock();
            b.CopyFrom(properties);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) =>
            dest.CopyFrom(blocks.TryGetValue(materialIndex, out var b) ? b : null);

        protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds localBounds => LocalBounds;
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds;
                Vector3 c = lb.center, e = lb.extents;
                var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds
        {
            get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        Bounds? lb;
        public new Bounds localBounds { get => LocalBounds; set => lb = value; }
        protected override Bounds LocalBounds => lb ?? (sharedMesh != null ? sharedMesh.bounds : base.LocalBounds);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
        protected override Bounds LocalBounds => sprite != null ? sprite.bounds : base.LocalBounds;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Mathf.Max(0, value)); }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, points.Length);
            Array.Copy(positions, points, n);
        }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        protected override Bounds LocalBounds
        {
            get
            {
                if (points.Length == 0) return base.LocalBounds;
                var b = new Bounds(points[0], Vector3.zero);
                foreach (var p in points) b.Encapsulate(p);
                return b;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        /// <summary>
        /// No trail points are ever recorded here, so positionCount stays 0 and Clear has nothing
        /// to remove. Unity's TrailRenderer collects positions as the object moves while emitting
        /// is on.
        /// </summary>
        public int positionCount => 0;
        public void Clear() { }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;
        public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (!instanced && shared != null) { shared = shared.Copy(); instanced = true; }
                else if (shared == null) { shared = new Mesh(); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Color[] cols = new Color[0];
        Vector4[][] uvs = NewUVs();
        static Vector4[][] NewUVs() { var u = new Vector4[8][]; for (int i = 0; i < 8; i++) u[i] = new Vector4[0]; return u; }
        List<int[]> subs = new List<int[]> { new int[0] };

        public Mesh() { name = ""; }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name + " Instance", verts = (Vector3[])verts.Clone(), norms = (Vector3[])norms.Clone(),
                tans = (Vector4[])tans.Clone(), cols = (Color[])cols.Clone(), uvs = Array.ConvertAll(uvs, u => (Vector4[])u.Clone()), bounds = bounds };
            m.subs = subs.ConvertAll(s => (int[])s.Clone());
            return m;
        }

        static T[] C<T>(T[] a) => a != null ? (T[])a.Clone() : new T[0];
        public Vector3[] vertices { get => C(verts); set => verts = C(value); }
        public Vector3[] normals { get => C(norms); set => norms = C(value); }
        public Color[] colors { get => C(cols); set => cols = C(value); }
        public Color32[] colors32
        {
            get => Array.ConvertAll(cols, c => (Color32)c);
            set => cols = value != null ? Array.ConvertAll(value, c => (Color)c) : new Color[0];
        }
        Vector2[] UV2(int ch) => Array.ConvertAll(uvs[ch], v => (Vector2)v);
        void SetUV2(int ch, Vector2[] a) => uvs[ch] = a != null ? Array.ConvertAll(a, v => (Vector4)v) : new Vector4[0];
        public Vector2[] uv { get => UV2(0); set => SetUV2(0, value); }
        public Vector2[] uv2 { get => UV2(1); set => SetUV2(1, value); }
        public Vector2[] uv3 { get => UV2(2); set => SetUV2(2, value); }
        public Vector2[] uv4 { get => UV2(3); set => SetUV2(3, value); }
        public Vector2[] uv5 { get => UV2(4); set => SetUV2(4, value); }
        public Vector2[] uv6 { get => UV2(5); set => SetUV2(5, value); }
        public Vector2[] uv7 { get => UV2(6); set => SetUV2(6, value); }
        public int vertexCount => verts.Length;
        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 0 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
        }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subs) all.AddRange(s); return all.ToArray(); }
            set { subs = new List<int[]> { C(value) }; RecalculateBounds(); }
        }
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true here, because UploadMeshData ignores markNoLongerReadable. In Unity,
        /// uploading with true makes the mesh data unreadable from script.
        /// </summary>
        public bool isReadable => true;

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0]; cols = new Color[0];
            uvs = NewUVs();
            subs = new List<int[]> { new int[0] }; bounds = default;
        }
        public int[] GetTriangles(int submesh) => C(subs[submesh]);
        /// <summary>
        /// Bounds are left unchanged here, and indices are not checked against vertexCount. Unity's
        /// SetTriangles recalculates bounds by default and rejects indices past the vertex array.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh) { subMeshCount = Mathf.Max(subMeshCount, submesh + 1); subs[submesh] = C(tris); }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        public void SetUVs(int channel, List<Vector2> v) => SetUV2(channel, v?.ToArray());
        public void SetUVs(int channel, List<Vector4> v) => uvs[channel] = v != null ? v.ToArray() : new Vector4[0];
        public void SetUVs(int channel, List<Vector3> v) { uvs[channel] = new Vector4[v?.Count ?? 0]; for (int i = 0; i < uvs[channel].Length; i++) uvs[channel][i] = v[i]; }
        public void SetUVs(int channel, Vector3[] v) => SetUVs(channel, v != null ? new List<Vector3>(v) : null);
        public void GetUVs(int channel, List<Vector2> v) { v.Clear(); foreach (var u in uvs[channel]) v.Add(u); }
        public void GetUVs(int channel, List<Vector4> v) { v.Clear(); v.AddRange(uvs[channel]); }
        public void GetTriangles(List<int> t, int submesh) { t.Clear(); t.AddRange(subs[submesh]); }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    var f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            var v = new List<Vector3>(); var nr = new List<Vector3>(); var u = new List<Vector4>(); var u2 = new List<Vector4>(); var cl = new List<Color>();
            var subList = new List<List<int>>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                int baseIndex = v.Count;
                var mv = ci.mesh.verts; var mn = ci.mesh.norms;
                for (int i = 0; i < mv.Length; i++) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(mv[i]) : mv[i]);
                for (int i = 0; i < mv.Length; i++) nr.Add(i < mn.Length ? (useMatrices ? ci.transform.MultiplyVector(mn[i]).normalized : mn[i]) : Vector3.up);
                var mu = ci.mesh.uvs[0]; var mu2 = ci.mesh.uvs[1].Length > 0 ? ci.mesh.uvs[1] : mu; var so = ci.lightmapScaleOffset;
                for (int i = 0; i < mv.Length; i++) u.Add(i < mu.Length ? mu[i] : Vector4.zero);
                for (int i = 0; i < mv.Length; i++)
                {
                    var w = i < mu2.Length ? mu2[i] : Vector4.zero;
                    u2.Add(hasLightmapData ? new Vector4(w.x * so.x + so.z, w.y * so.y + so.w, 0f, 0f) : w);
                }
                for (int i = 0; i < mv.Length; i++) cl.Add(i < ci.mesh.cols.Length ? ci.mesh.cols[i] : Color.white);
                var tris = ci.mesh.subs[Mathf.Clamp(ci.subMeshIndex, 0, ci.mesh.subs.Count - 1)];
                if (mergeSubMeshes) { if (subList.Count == 0) subList.Add(new List<int>()); }
                else subList.Add(new List<int>());
                foreach (var t in tris) subList[subList.Count - 1].Add(t + baseIndex);
            }
            verts = v.ToArray(); norms = nr.ToArray(); uvs = NewUVs(); uvs[0] = u.ToArray(); uvs[1] = u2.ToArray(); cols = cl.ToArray();
            subs = subList.Count > 0 ? subList.ConvertAll(l => l.ToArray()) : new List<int[]> { new int[0] };
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
        public Vector4 lightmapScaleOffset { get; set; }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; }
        public float bounceIntensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    // Level-of-detail group: holds its LOD levels (none here, as no model data is loaded); switches nothing.
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public LOD[] GetLODs() => (LOD[])lods.Clone();
    }

    // Light probes: there is no baked probe data here, so tetrahedralizing has nothing to rebuild and the
    // engine never asks for it.
    public sealed class LightProbes : Object
    {
        public static event Action needsRetetrahedralization;
        public static void Tetrahedralize() { }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int masterTextureLimit { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13,
        BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62,
        ETC2_RGB = 45, ETC2_RGBA8 = 47, ASTC_4x4 = 48, ASTC_5x5 = 49, ASTC_6x6 = 50, ASTC_8x8 = 51, ASTC_10x10 = 52, ASTC_12x12 = 53
    }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, RFloat = 14, RHalf = 15, R8 = 16, DefaultHDR = 9 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public virtual int mipmapCount => 1;
        /// <summary>
        /// Always IntPtr.Zero here, since no GPU texture exists. Unity returns the handle of the
        /// native graphics API texture.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
        public void IncrementUpdateCount() => updateCount++;
        public uint updateCount { get; private set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Alloc(width, height); format = textureFormat; mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(0.804f, 0.804f, 0.804f, 1f);
        }
        void Alloc(int w, int h) { base.width = Math.Max(0, w); base.height = Math.Max(0, h); pixels = new Color[base.width * base.height]; }

        public TextureFormat format { get; private set; }
        public override int mipmapCount { get; }
        public bool isReadable => true;
        public override int width { get => base.width; set => throw new InvalidOperationException("A Texture2D cannot be resized this way."); }
        public override int height { get => base.height; set => throw new InvalidOperationException("A Texture2D cannot be resized this way."); }

        static Texture2D Solid(Color c) { var t = new Texture2D(4, 4); for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c; return t; }
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex) =>
            new Texture2D(width, height, format, mipChain, linear);

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
            return y * width + x;
        }
        public Color GetPixel(int x, int y) => pixels.Length == 0 ? default : pixels[Index(x, y)];
        /// <summary>
        /// The mip level is ignored, here and in the other miplevel overloads of GetPixels,
        /// SetPixels and the 32-bit versions. Every level reads or writes the single full-size
        /// pixel array, while Unity uses the chosen mip level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Apply only raises updateCount: no upload and no mipmap generation happen, and
        /// makeNoLongerReadable leaves isReadable true. In Unity, passing true to
        /// makeNoLongerReadable makes the texture unreadable from script.
        /// </summary>
        public void Apply() => IncrementUpdateCount();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => IncrementUpdateCount();
        /// <summary>
        /// Format and pixels stay as they are here. Unity converts the texture to a compressed
        /// format.
        /// </summary>
        public void Compress(bool highQuality) { }

        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        /// <summary>
        /// When RenderTexture.active is null, the copied area becomes black here, whereas Unity
        /// reads from the screen. recalculateMipMaps is ignored. Reading a 2x2 source into destX 5,
        /// destY 5 writes pixels 5 and 6 on both axes, and any target pixel outside the texture is
        /// silently skipped by SetPixel.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var src = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, src != null ? src.Read((int)source.x + i, (int)source.y + j) : Color.black);
        }

        /// <summary>
        /// Produces a valid 8-bit RGBA PNG, but its deflate data is stored uncompressed, so the
        /// bytes are larger than Unity's compressed output for the same image.
        /// </summary>
        public byte[] EncodeToPNG() => Png.Encode(width, height, pixels);

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// Only 8-bit greyscale, RGB and RGBA PNG data is accepted here; other bit depths, other
        /// colour types, JPG and malformed data give false and leave the texture unchanged. Unity
        /// also decodes JPG. markNonReadable is ignored. On success the size is replaced and the
        /// format becomes RGBA32, but mipmapCount keeps its old value.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!Png.TryDecode(data, out int w, out int h, out var px)) return false;
            Alloc(w, h); pixels = px; format = TextureFormat.RGBA32;
            return true;
        }

        internal Color Read(int x, int y) => GetPixel(x, y);
        internal void CopyPixelsFrom(Texture src)
        {
            if (src is Texture2D t) { if (t.width == width && t.height == height) Array.Copy(t.pixels, pixels, pixels.Length); }
            else if (src is RenderTexture r) for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) SetPixel(x, y, r.Read(x, y));
        }
    }

    // Minimal PNG writer/reader for the pixel arrays (8-bit RGBA, stored zlib blocks; reads what it writes).
    static class Png
    {
        static readonly uint[] crcTable = MakeCrc();
        static uint[] MakeCrc()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
            return t;
        }
        static void Be(List<byte> o, uint v) { o.Add((byte)(v >> 24)); o.Add((byte)(v >> 16)); o.Add((byte)(v >> 8)); o.Add((byte)v); }
        static void Chunk(List<byte> o, string type, byte[] data)
        {
            Be(o, (uint)data.Length);
            var body = new List<byte>(); foreach (var ch in type) body.Add((byte)ch); body.AddRange(data);
            o.AddRange(body);
            uint c = 0xFFFFFFFFu; foreach (var b in body) c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            Be(o, c ^ 0xFFFFFFFFu);
        }

        public static byte[] Encode(int w, int h, Color[] px)
        {
            var raw = new byte[(w * 4 + 1) * h];
            int p = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[p++] = 0;
                for (int x = 0; x < w; x++) { Color32 c = px[y * w + x]; raw[p++] = c.r; raw[p++] = c.g; raw[p++] = c.b; raw[p++] = c.a; }
            }
            var z = new List<byte> { 0x78, 0x01 };
            int pos = 0;
            do
            {
                int len = Math.Min(65535, raw.Length - pos);
                z.Add((byte)(pos + len >= raw.Length ? 1 : 0));
                z.Add((byte)len); z.Add((byte)(len >> 8)); z.Add((byte)~len); z.Add((byte)(~len >> 8));
                for (int i = 0; i < len; i++) z.Add(raw[pos + i]);
                pos += len;
            } while (pos < raw.Length);
            uint a = 1, b2 = 0; foreach (var v in raw) { a = (a + v) % 65521; b2 = (b2 + a) % 65521; }
            Be(z, (b2 << 16) | a);

            var o = new List<byte> { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            var ihdr = new List<byte>(); Be(ihdr, (uint)w); Be(ihdr, (uint)h); ihdr.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(o, "IHDR", ihdr.ToArray());
            Chunk(o, "IDAT", z.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        static uint ReadBe(byte[] d, int i) => (uint)(d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]);

        public static bool TryDecode(byte[] data, out int w, out int h, out Color[] px)
        {
            w = h = 0; px = null;
            try
            {
                if (data == null || data.Length < 33 || data[0] != 0x89 || data[1] != 0x50) return false;
                int i = 8; var idat = new System.IO.MemoryStream(); int depth = 0, ctype = 0;
                while (i + 8 <= data.Length)
                {
                    int len = (int)ReadBe(data, i); string type = System.Text.Encoding.ASCII.GetString(data, i + 4, 4);
                    if (type == "IHDR") { w = (int)ReadBe(data, i + 8); h = (int)ReadBe(data, i + 12); depth = data[i + 16]; ctype = data[i + 17]; }
                    else if (type == "IDAT") idat.Write(data, i + 8, len);
                    else if (type == "IEND") break;
                    i += 12 + len;
                }
                if (depth != 8 || (ctype != 6 && ctype != 2 && ctype != 0)) return false;
                int bpp = ctype == 6 ? 4 : ctype == 2 ? 3 : 1;
                idat.Position = 2;
                var raw = new System.IO.MemoryStream();
                using (var ds = new System.IO.Compression.DeflateStream(idat, System.IO.Compression.CompressionMode.Decompress)) ds.CopyTo(raw);
                var r = raw.ToArray(); int stride = w * bpp;
                var prev = new byte[stride]; var cur = new byte[stride];
                px = new Color[w * h];
                for (int y = 0; y < h; y++)
                {
                    int f = r[y * (stride + 1)];
                    Array.Copy(r, y * (stride + 1) + 1, cur, 0, stride);
                    for (int x = 0; x < stride; x++)
                    {
                        int left = x >= bpp ? cur[x - bpp] : 0, up = prev[x], ul = x >= bpp ? prev[x - bpp] : 0;
                        int pred = f == 1 ? left : f == 2 ? up : f == 3 ? (left + up) / 2 : f == 4 ? Paeth(left, up, ul) : 0;
                        cur[x] = (byte)(cur[x] + pred);
                    }
                    for (int x = 0; x < w; x++)
                    {
                        int o = x * bpp;
                        var c = bpp == 4 ? new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3])
                              : bpp == 3 ? new Color32(cur[o], cur[o + 1], cur[o + 2], 255) : new Color32(cur[o], cur[o], cur[o], 255);
                        px[(h - 1 - y) * w + x] = c;
                    }
                    var tmp = prev; prev = cur; cur = tmp;
                }
                return true;
            }
            catch (Exception) { return false; }
        }
        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }

    public sealed class Texture2DArray : Texture
    {
        readonly Color[][] slices;
        public Texture2DArray(int width, int height, int depth, TextureFormat format, bool mipChain) : this(width, height, depth, format, mipChain, false) { }
        public Texture2DArray(int width, int height, int depth, TextureFormat format, bool mipChain, bool linear)
        {
            base.width = width; base.height = height; this.depth = depth; this.format = format;
            slices = new Color[depth][];
            for (int i = 0; i < depth; i++) slices[i] = new Color[width * height];
        }
        public int depth { get; }
        public TextureFormat format { get; }
        public Color[] GetPixels(int arrayElement) => (Color[])slices[arrayElement].Clone();
        public Color[] GetPixels(int arrayElement, int miplevel) => GetPixels(arrayElement);
        public void SetPixels(Color[] colors, int arrayElement) => Array.Copy(colors, slices[arrayElement], Math.Min(colors.Length, slices[arrayElement].Length));
        public void SetPixels(Color[] colors, int arrayElement, int miplevel) => SetPixels(colors, arrayElement);
        public void Apply() => IncrementUpdateCount();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => IncrementUpdateCount();
        internal void CopySlice(Texture src, int element)
        {
            if (src is Texture2D t && t.width == width && t.height == height) slices[element] = t.GetPixels();
        }
    }

    public class RenderTexture : Texture
    {
        Color[] pixels;
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            base.width = width; base.height = height; this.depth = depth; this.format = format;
        }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, int mipCount) : this(width, height, depth, format) { useMipMap = mipCount != 1; }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth, other.format) { }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool IsCreated() => created;
        bool created;
        public bool Create() { created = true; if (pixels == null || pixels.Length != width * height) pixels = new Color[width * height]; return true; }
        public void Release() { created = false; pixels = null; }
        public void DiscardContents() { }

        internal Color Read(int x, int y)
        {
            if (pixels == null || x < 0 || y < 0 || x >= width || y >= height) return Color.black;
            return pixels[y * width + x];
        }
        internal void CopyFrom(Texture src)
        {
            Create();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int sx = src.width > 0 ? x * src.width / width : 0, sy = src.height > 0 ? y * src.height / height : 0;
                    pixels[y * width + x] = src is Texture2D t ? t.Read(sx, sy) : src is RenderTexture r ? r.Read(sx, sy) : Color.black;
                }
        }

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        /// <summary>
        /// A pooled texture is reused only on an exact match of width, height, depth and format,
        /// and it keeps its old pixels. Pooled textures are never freed, whereas Unity also
        /// releases temporaries that stay unused for a few frames.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (pool)
            {
                var i = pool.FindIndex(r => r.width == width && r.height == height && r.depth == depthBuffer && r.format == format);
                if (i >= 0) { var r = pool[i]; pool.RemoveAt(i); return r; }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) lock (pool) if (!pool.Contains(temp)) pool.Add(temp); }
    }

    public class CustomRenderTexture : RenderTexture
    {
        public CustomRenderTexture(int width, int height) : base(width, height, 0) { }
        public CustomRenderTexture(int width, int height, RenderTextureFormat format) : base(width, height, 0, format) { }
        public Material material { get; set; }
        public int shaderPass { get; set; }
        public int updateCountRequested { get; private set; }
        /// <summary>
        /// Only counts the requests; no material pass runs. Unity's CustomRenderTexture.Update
        /// renders the material into the texture.
        /// </summary>
        public void Update() => updateCountRequested++;
        public void Update(int count) => updateCountRequested += count;
        public void Initialize() => Create();
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture, rect = rect, ppu = pixelsPerUnit,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name
            };
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        float ppu = 100f;
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / ppu, rect.height / ppu, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / ppu, (rect.height * 0.5f - pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
        public Vector2[] uv
        {
            // Always the four corners of the rect, in the order top-left, top-right, bottom-left,
            // bottom-right. A 64x32 rect at the origin of a 128x64 texture gives (0,0.5),
            // (0.5,0.5), (0,0), (0.5,0). Unity returns one UV per vertex of the sprite's generated
            // mesh, which can have more vertices.
            get
            {
                float w = texture != null ? texture.width : 1f, h = texture != null ? texture.height : 1f;
                return new[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h),
                               new Vector2(rect.xMin / w, rect.yMin / h), new Vector2(rect.xMax / w, rect.yMin / h) };
            }
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            var target = dest ?? RenderTexture.active;
            if (source != null && target != null) target.CopyFrom(source);
        }
        /// <summary>
        /// Material, pass, scale and offset are all ignored by these overloads: the source is only
        /// resampled by nearest pixel into the target. Blitting a 4-wide source into a 2-wide
        /// target reads source column 1*4/2 = 2 for target column 1. Unity instead draws a
        /// full-screen quad with the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) => Blit(source, dest);
        /// <summary>
        /// Between two Texture2D objects, mismatched sizes copy nothing and raise no error. Unity
        /// reports an error when the sizes differ.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (dst is Texture2D t2) t2.CopyPixelsFrom(src);
            else if (dst is RenderTexture rt) rt.CopyFrom(src);
        }
        /// <summary>
        /// The source element, the source mip and the destination mip are ignored. A Texture2DArray
        /// target gets the whole source texture in slice dstElement, but only when the sizes match;
        /// any other target is copied as the plain overload does.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            if (dst is Texture2DArray arr) arr.CopySlice(src, dstElement);
            else CopyTexture(src, dst);
        }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum CameraEvent
    {
        BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeDepthNormalsTexture = 2, AfterDepthNormalsTexture = 3, BeforeGBuffer = 4,
        AfterGBuffer = 5, BeforeLighting = 6, AfterLighting = 7, BeforeFinalPass = 8, AfterFinalPass = 9, BeforeForwardOpaque = 10,
        AfterForwardOpaque = 11, BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13, BeforeSkybox = 14, AfterSkybox = 15,
        BeforeForwardAlpha = 16, AfterForwardAlpha = 17, BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20
    }
    public enum BuiltinRenderTextureType { CurrentActive = 1, CameraTarget = 2, None = 0 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    public struct RenderTargetIdentifier
    {
        public readonly Texture texture; public readonly int nameId; public readonly BuiltinRenderTextureType type;
        public RenderTargetIdentifier(Texture tex) { texture = tex; nameId = 0; type = BuiltinRenderTextureType.None; }
        public RenderTargetIdentifier(int id) { texture = null; nameId = id; type = BuiltinRenderTextureType.None; }
        public RenderTargetIdentifier(BuiltinRenderTextureType t) { texture = null; nameId = 0; type = t; }
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public static implicit operator RenderTargetIdentifier(int id) => new RenderTargetIdentifier(id);
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType t) => new RenderTargetIdentifier(t);
    }

    // Records the commands it is given; nothing executes them.
    public class CommandBuffer : System.IDisposable
    {
        readonly List<string> commands = new List<string>();
        public string name { get; set; } = "";
        public void Clear() => commands.Clear();
        public void Release() => commands.Clear();
        public void Dispose() => Release();
        public void DrawRenderer(Renderer renderer, Material material) => commands.Add("DrawRenderer");
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) => commands.Add("DrawRenderer");
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) => commands.Add("DrawRenderer");
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) => commands.Add("DrawMesh");
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) => commands.Add("DrawMesh");
        public void SetRenderTarget(RenderTargetIdentifier rt) => commands.Add("SetRenderTarget");
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => commands.Add("ClearRenderTarget");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => commands.Add("Blit");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => commands.Add("Blit");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) => commands.Add("Blit");
        public void GetTemporaryRT(int nameID, int width, int height) => commands.Add("GetTemporaryRT");
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) => commands.Add("GetTemporaryRT");
        public void ReleaseTemporaryRT(int nameID) => commands.Add("ReleaseTemporaryRT");
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => commands.Add("SetGlobalTexture");
        public void SetGlobalFloat(int nameID, float value) => commands.Add("SetGlobalFloat");
    }
}
