// Stand-in for UnityEngine's rendering, physics, animation, asset and GUI types: they hold state,
// physics queries test the stand-in's colliders, and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum LineTextureMode { Stretch, Tile }
    public enum LineAlignment { View, TransformZ }
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112, FreezeAll = 126 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RuntimePlatform { LinuxPlayer = 13 }

    public static class Application
    {
        public static string version = "1.4.1";
        public static bool isPlaying = true;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new();
        static readonly Dictionary<string, Shader> found = new();
        /// <summary>
        /// Always true here; in Unity this depends on whether the running graphics hardware can use
        /// the shader.
        /// </summary>
        public bool isSupported => true;
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out var i)) ids[name] = i = ids.Count + 1; return i; }
        /// The stand-in knows the engine's built-in shaders by name; any other name is not found.
        public static Shader Find(string name)
        {
            if (name == null || !(name.StartsWith("Universal Render Pipeline/") || name.StartsWith("Sprites/") || name.StartsWith("Unlit/") || name.StartsWith("Hidden/Internal"))) return null;
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new();
        readonly HashSet<string> keywords = new();
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = -1;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source.props) props[kv.Key] = kv.Value; keywords.UnionWith(source.keywords); }
        /// <summary>
        /// Any property name counts as present while a shader is set, unlike Unity, which checks
        /// whether that shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => shader != null;
        public bool HasProperty(int id) => shader != null;
        public void SetFloat(string name, float v) => props[Shader.PropertyToID(name)] = v;
        public void SetFloat(int id, float v) => props[id] = v;
        public void SetInt(string name, int v) => props[Shader.PropertyToID(name)] = (float)v;
        public float GetFloat(string name) => props.TryGetValue(Shader.PropertyToID(name), out var v) ? (float)v : 0f;
        public void SetColor(string name, Color c) => props[Shader.PropertyToID(name)] = c;
        public void SetColor(int id, Color c) => props[id] = c;
        public Color GetColor(string name) => props.TryGetValue(Shader.PropertyToID(name), out var v) ? (Color)v : Color.white;
        public void SetVector(string name, Vector4 v) => props[Shader.PropertyToID(name)] = v;
        public void SetVector(int id, Vector4 v) => props[id] = v;
        public void SetTexture(string name, Texture t) => props[Shader.PropertyToID(name)] = t;
        public void SetTexture(int id, Texture t) => props[id] = t;
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        static Texture2D white;
        public static Texture2D whiteTexture { get { if (white == null) { white = new Texture2D(4, 4); white.pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray(); } return white; } }
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height) { }
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void SetPixels32(Color32[] c) => pixels = (Color32[])c.Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// Leaves the pixels and format unchanged, unlike Unity, which compresses the texture to a
        /// GPU-compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }
    }

    public static class ImageConversion
    {
        /// Reads a PNG's size from its header and keeps the image blank; false for anything that is not a PNG.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => LoadImage(tex, data);
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            int w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19], h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            if (w <= 0 || h <= 0 || w > 8192 || h > 8192) return false;
            tex.width = w; tex.height = h; tex.pixels = new Color32[w * h];
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored, unlike Unity, which creates a depth buffer with that many
        /// bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public bool Create() => true;
        public void Release() { }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, msaaSamples, depthBufferBits;
        public UnityEngine.Experimental.Rendering.GraphicsFormat graphicsFormat, depthStencilFormat;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped, unlike Unity, which keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        readonly List<int[]> subs = new() { new int[0] };
        public int subMeshCount { get => subs.Count; set { while (subs.Count < value) subs.Add(new int[0]); while (subs.Count > value && subs.Count > 1) subs.RemoveAt(subs.Count - 1); } }
        public Bounds bounds { get; set; }
        /// <summary>
        /// Reads and writes only submesh 0, unlike Unity, whose getter returns the triangles of all
        /// submeshes and whose setter resets subMeshCount to 1.
        /// </summary>
        public int[] triangles { get => subs[0]; set => subs[0] = value; }
        public UnityEngine.Rendering.IndexFormat indexFormat { get; set; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        /// <summary>
        /// UVs for any channel other than 0 are discarded, unlike Unity, which stores each channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(int[] t, int submesh) => subs[submesh] = t;
        public int[] GetTriangles(int submesh) => subs[submesh];
        /// <summary>
        /// Only resizes the array to zero vectors to match the vertex count, unlike Unity, which
        /// computes normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { if (normals.Length != vertices.Length) normals = new Vector3[vertices.Length]; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = vertices[0], hi = vertices[0];
            foreach (var v in vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public class Renderer : Component
    {
        bool on = true;
        public bool enabled { get => on; set => on = value; }
        public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        /// <summary>
        /// Hands back the shared material itself, unlike Unity, which makes a per-renderer copy on
        /// first access, so edits here reach every renderer sharing it.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public int sortingOrder { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>
        /// Scales the mesh bounds by lossyScale and ignores rotation, unlike Unity, whose world
        /// bounds enclose the rotated mesh.
        /// </summary>
        public override Bounds bounds { get { var f = GetComponent<MeshFilter>(); var m = f == null ? null : f.sharedMesh; return m == null ? base.bounds : new Bounds(transform.TransformPoint(m.bounds.center), Vector3.Scale(m.bounds.size, transform.lossyScale)); } }
    }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } public Transform rootBone { get; set; } }
    public class TrailRenderer : Renderer { public float time { get; set; } = 5f; }
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } public Mesh mesh { get => sharedMesh; set => sharedMesh = value; } }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
        public Vector3 GetPosition(int i) => points[i];
        public void SetPositions(Vector3[] ps) { for (int i = 0; i < ps.Length && i < points.Length; i++) points[i] = ps[i]; }
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new(Color.white, 0), new(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new(1, 0), new(1, 1) };
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
    }

    public class Light : Behaviour { public Color color { get; set; } = Color.white; public float intensity { get; set; } = 1f; public float range { get; set; } = 10f; }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new();
        public static Camera main => all.FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => all.Where(c => c && c.isActiveAndEnabled).ToArray();
        public Camera() { all.Add(this); }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public float aspect => (float)Screen.width / Screen.height;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = transform.InverseTransformPoint(p);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Math.Abs(v.z) < 1e-6f) return new Vector3(0.5f, 0.5f, v.z);
            return new Vector3(0.5f + v.x / (v.z * t * aspect) * 0.5f, 0.5f + v.y / (v.z * t) * 0.5f, v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        /// <summary>
        /// Does nothing, unlike Unity, which renders the camera's view into its target.
        /// </summary>
        public void Render() { }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public float mass { get; set; } = 1f;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Teleports the transform at once, unlike Unity, which moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        /// <summary>
        /// The force is applied to velocity at once rather than in the next physics step, and
        /// Acceleration takes the Force branch, which divides by mass, unlike Unity, where
        /// Acceleration ignores mass.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { if (!isKinematic) linearVelocity += mode == ForceMode.VelocityChange ? f : mode == ForceMode.Impulse ? f / mass : f / mass * Time.fixedDeltaTime; }
        public void WakeUp() { }
        public void Sleep() { linearVelocity = Vector3.zero; angularVelocity = Vector3.zero; }
    }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// Where the segment from a to b first meets this collider, if it does.
        internal virtual bool Cast(Vector3 a, Vector3 b, out float t, out Vector3 normal) { t = 0; normal = Vector3.up; return false; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        float R => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Max(Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z)));
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * R * 2);
        internal override bool Cast(Vector3 a, Vector3 b, out float t, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center), d = b - a, f = a - c;
            float A = Vector3.Dot(d, d), B = 2 * Vector3.Dot(f, d), C = Vector3.Dot(f, f) - R * R, disc = B * B - 4 * A * C;
            t = 0; normal = Vector3.up;
            if (A < 1e-12f || disc < 0) return false;
            t = (-B - Mathf.Sqrt(disc)) / (2 * A);
            if (t < 0 || t > 1) return false;
            normal = (a + d * t - c).normalized;
            return true;
        }
    }

    /// An axis-aligned box; as ground it stands in for terrain.
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
        internal override bool Cast(Vector3 a, Vector3 b, out float t, out Vector3 normal)
        {
            var bx = bounds; Vector3 lo = bx.min, hi = bx.max, d = b - a;
            float t0 = 0, t1 = 1; normal = Vector3.up; t = 0;
            // As in the engine, a cast that starts inside the box or on its face does not hit it.
            if (bx.Contains(a)) return false;
            for (int i = 0; i < 3; i++)
            {
                float s = a[i], dd = d[i];
                if (Mathf.Abs(dd) < 1e-9f) { if (s < lo[i] || s > hi[i]) return false; continue; }
                float u0 = (lo[i] - s) / dd, u1 = (hi[i] - s) / dd;
                var n = Vector3.zero; n[i] = -Mathf.Sign(dd);
                if (u0 > u1) (u0, u1) = (u1, u0);
                if (u0 > t0) { t0 = u0; normal = n; }
                t1 = Mathf.Min(t1, u1);
                if (t0 > t1) return false;
            }
            t = t0;
            return true;
        }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
        public GameObject gameObject => collider == null ? null : collider.gameObject;
        public Transform transform => collider == null ? null : collider.transform;
        public Vector3 relativeVelocity { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider == null ? null : collider.transform;
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    }

    /// Queries run over the enabled colliders of the active objects; layers come from each object's layer.
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        static IEnumerable<RaycastHit> Hits(Vector3 a, Vector3 b, int mask)
        {
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                // Triggers are always skipped and the QueryTriggerInteraction argument is never
                // read, unlike Unity, where UseGlobal with the default settings lets queries hit
                // triggers.
                if (!c.enabled || c.isTrigger || (mask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Cast(a, b, out var t, out var n)) yield return new RaycastHit { point = a + (b - a) * t, normal = n, distance = (b - a).magnitude * t, collider = c };
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var best = Hits(origin, origin + direction.normalized * Mathf.Min(maxDistance, 1e6f), layerMask).OrderBy(h => h.distance).ToList();
            hit = best.FirstOrDefault();
            return best.Count > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var best = Hits(start, end, layerMask).OrderBy(h => h.distance).ToList();
            hit = best.FirstOrDefault();
            return best.Count > 0;
        }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var h in Hits(origin, origin + direction.normalized * Mathf.Min(maxDistance, 1e6f), layerMask)) { if (n == results.Length) break; results[n++] = h; }
            return n;
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (n < results.Length && c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.SqrDistance(position) <= radius * radius) results[n++] = c;
            return n;
        }
    }

    public struct Ray { public Vector3 origin, direction; public Ray(Vector3 o, Vector3 d) { origin = o; direction = d.normalized; } }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public void SetFloat(string name, float v) => floats[name] = v;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool v) => floats[name] = v ? 1 : 0;
        public bool GetBool(string name) => GetFloat(name) != 0;
        /// <summary>
        /// Does not change any state, unlike Unity, which switches the Animator to the named state.
        /// </summary>
        public void Play(string state) { }
        public void Update(float dt) { }
    }
    public class RuntimeAnimatorController : Object { }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient { public Color color; public MinMaxGradient(Color c) { color = c; } public static implicit operator MinMaxGradient(Color c) => new(c); }
        public struct MinMaxCurve { public float constant; public MinMaxCurve(float c) { constant = c; } public static implicit operator MinMaxCurve(float c) => new(c); }
        public class MainModule
        {
            public MinMaxGradient startColor { get; set; }
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startLifetime { get; set; } = 1f;
            public MinMaxCurve startSpeed { get; set; } = 1f;
            public bool playOnAwake { get; set; } = true;
            public bool loop { get; set; }
            public float duration { get; set; } = 1f;
            public float simulationSpeed { get; set; } = 1f;
        }
        public struct Burst { public float time; public MinMaxCurve count; public int cycleCount; public Burst(float time, float count) { this.time = time; this.count = count; cycleCount = 1; } }
        public class EmissionModule
        {
            Burst[] bursts = new Burst[0];
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; }
            public int burstCount => bursts.Length;
            public Burst GetBurst(int index) => bursts[index];
            public void SetBursts(Burst[] b) => bursts = (Burst[])b.Clone();
        }
        public MainModule main { get; } = new();
        public EmissionModule emission { get; } = new();
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior how) => isPlaying = false;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Does nothing and there are no particles, unlike Unity, which removes all live particles.
        /// </summary>
        public void Clear() { }
        internal override Component Copy(GameObject g) => base.Copy(g);
    }
    public class ParticleSystemRenderer : Renderer { }

    public class AssetBundle : Object
    {
        readonly List<Object> assets = new();
        /// Reads the stand-in's bundle format: UTF-8 lines, one asset each as "kind name"; a bundle whose first line is not "SBGM-BUNDLE" fails.
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            var req = new AssetBundleCreateRequest();
            var lines = binary == null ? new string[0] : System.Text.Encoding.UTF8.GetString(binary).Split('\n');
            if (lines.Length > 0 && lines[0].Trim() == "SBGM-BUNDLE")
            {
                var b = new AssetBundle();
                foreach (var l in lines.Skip(1).Select(x => x.Trim()).Where(x => x.Length > 0))
                {
                    int sp = l.IndexOf(' ');
                    if (sp > 0 && l.Substring(0, sp) == "shader") b.assets.Add(new Shader { name = l.Substring(sp + 1) });
                }
                req.assetBundle = b;
            }
            return req;
        }
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>
    /// Every operation is finished the moment it is created, unlike Unity, where bundle loading
    /// completes over later frames.
    /// </summary>
    public class AsyncOperation { public bool isDone => true; public float progress => 1f; }
    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }

    public class Font : Object { }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; fontStyle = other.fontStyle; richText = other.richText; wordWrap = other.wordWrap; normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background }; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new();
        public RectOffset padding { get; set; } = new();
        /// <summary>
        /// Estimates width as 0.55 of the font size per character and height as 1.3 times it, with
        /// a floor of 12, unlike Unity, which measures the real glyphs.
        /// </summary>
        public Vector2 CalcSize(GUIContent c) => new Vector2((c?.text?.Length ?? 0) * Mathf.Max(fontSize, 12) * 0.55f, Mathf.Max(fontSize, 12) * 1.3f);
    }
    public class GUIStyleState { public Color textColor { get; set; } = Color.white; public Texture2D background { get; set; } }
    public class RectOffset { public int left, right, top, bottom; public RectOffset() { } public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; } }
    public class GUIContent { public string text; public GUIContent(string t) { text = t; } }
    public class GUISkin { public GUIStyle label { get; } = new GUIStyle { fontSize = 12 }; public GUIStyle box { get; } = new GUIStyle(); public Font font { get; set; } }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    /// Draw calls are recorded for the frame's Repaint, so what the plug-in shows can be read back.
    public static class GUI
    {
        public static readonly List<string> Drawn = new();
        public static GUISkin skin { get; } = new();
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void Label(Rect r, string text) { if (Event.current?.type == EventType.Repaint) Drawn.Add(text); }
        public static void Label(Rect r, string text, GUIStyle style) => Label(r, text);
        public static void Box(Rect r, string text) => Label(r, text);
        public static void DrawTexture(Rect r, Texture t) { }
        /// <summary>
        /// Draws nothing and records nothing, unlike Unity, which draws the texture.
        /// </summary>
        public static void DrawTexture(Rect r, Texture t, ScaleMode m) { }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend) { }
    }

}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8_UNorm = 5, R8G8B8A8_UNorm = 8 }
}
