// Stand-in for the engine's rendering, physics and audio objects (UnityEngine): plain holders of the values the game sets; rendering gives blank images.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, where Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Named properties (colours, floats, textures, vectors) and keywords; a placeholder lists the properties it has.</summary>
    public class Material : Object
    {
        internal readonly Dictionary<string, object> props = new Dictionary<string, object>();
        internal readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            foreach (var p in source.props) props[p.Key] = p.Value;
            foreach (var k in source.keywords) keywords.Add(k);
        }
        internal override Object CloneObject() => new Material(this);

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetColor(string n, Color c) { props[n] = c; }
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : Color.clear;
        public void SetFloat(string n, float f) { props[n] = f; }
        public float GetFloat(string n) => props.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public void SetInt(string n, int i) { props[n] = (float)i; }
        public void SetTexture(string n, Texture t) { props[n] = t; }
        public Texture GetTexture(string n) => props.TryGetValue(n, out var v) ? v as Texture : null;
        public void SetVector(string n, Vector4 v) { props[n] = v; }
        /// <summary>
        /// Does nothing in this stub, where Unity binds the buffer to the material.
        /// </summary>
        public void SetBuffer(int id, ComputeBuffer b) { }
        public void EnableKeyword(string k) { keywords.Add(k); }
        public void DisableKeyword(string k) { keywords.Remove(k); }
    }

    public class MaterialPropertyBlock
    {
        /// <summary>
        /// The value is dropped in this stub, where Unity stores it in the block for the renderer
        /// to use.
        /// </summary>
        public void SetVector(string n, Vector4 v) { }
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>A texture of a size and no pixels; EncodeToPNG gives a blank (transparent) image of that size.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>
        /// Leaves the texture unchanged in this stub, where Unity copies pixels from the active
        /// render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public byte[] EncodeToPNG() => Png.Blank(width, height);

        /// <summary>Takes the size from PNG or JPEG bytes; other bytes fail, as in the engine.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!Png.TryReadSize(data, out int w, out int h)) return false;
            width = w; height = h;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) => new RenderTexture(width, height, depth, format);
        public static void ReleaseTemporary(RenderTexture t) { }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        /// <summary>
        /// The pivot and pixelsPerUnit are ignored in this stub, where Unity keeps them on the
        /// sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; } = "";
        /// <summary>
        /// Gives the text encoded as UTF-8 in this stub, where Unity gives the asset's raw file
        /// bytes.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    /// <summary>A mesh is its name, its blend shapes and the bones it was skinned to (names only).</summary>
    public class Mesh : Object
    {
        internal List<string> blendShapes = new List<string>();
        internal string[] boneNames = new string[0];
        public int blendShapeCount => blendShapes.Count;
        public string GetBlendShapeName(int index) => blendShapes[index];
        public int GetBlendShapeIndex(string n) => blendShapes.IndexOf(n);
        /// <summary>
        /// Gives 0 for any submesh in this stub, where Unity gives the submesh's real index count.
        /// </summary>
        public uint GetIndexCount(int submesh) => 0;
        public uint GetIndexStart(int submesh) => 0;
        public uint GetBaseVertex(int submesh) => 0;
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public class Renderer : Component
    {
        private bool _enabled = true;
        internal Material[] shared = new Material[0];
        private bool instanced;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public int sortingOrder;

        public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; instanced = false; } }
        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value ?? new Material[0]; instanced = false; } }

        /// <summary>The renderer's own copies of its materials (made on first use, as in the engine).</summary>
        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set { shared = value ?? new Material[0]; instanced = true; }
        }
        public Material material { get { Instance(); return shared.Length > 0 ? shared[0] : null; } set { sharedMaterial = value; instanced = true; } }

        private void Instance()
        {
            if (instanced) return;
            instanced = true;
            shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }

        internal override Component CloneComponent()
        {
            var r = (Renderer)base.CloneComponent();
            r.shared = (Material[])shared.Clone();
            return r;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    /// <summary>Blend-shape weights are kept by index into the shared mesh's shapes.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        private Mesh _mesh;
        internal Dictionary<int, float> weights = new Dictionary<int, float>();
        public Transform[] bones = new Transform[0];
        public Transform rootBone;

        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; weights.Clear(); } }
        public void SetBlendShapeWeight(int index, float value)
        {
            if (_mesh == null || index < 0 || index >= _mesh.blendShapeCount) return;
            weights[index] = value;
        }
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;

        internal override Component CloneComponent()
        {
            var r = (SkinnedMeshRenderer)base.CloneComponent();
            r.weights = new Dictionary<int, float>(weights);
            return r;
        }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor = Color.black;
        public int cullingMask = -1;
        public float nearClipPlane = 0.3f;
        public float orthographicSize = 5f;
        public bool orthographic;
        public float depth;
        public RenderTexture targetTexture;
        private float _aspect = -1;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get { return _aspect > 0 ? _aspect : (float)pixelWidth / pixelHeight; } set { _aspect = value; } }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));

        /// <summary>No renderer: the target stays blank.</summary>
        public void Render() { }

        /// <summary>
        /// Always projects orthographically with the screen size, ignoring orthographic and
        /// targetTexture, unlike Unity, which uses a perspective projection when orthographic is
        /// false.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            float h = orthographicSize * 2, w = h * Screen.width / Screen.height;
            return new Vector3((local.x / w + 0.5f) * Screen.width, (local.y / h + 0.5f) * Screen.height, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float h = orthographicSize * 2, w = h * Screen.width / Screen.height;
            return transform.TransformPoint(new Vector3((s.x / Screen.width - 0.5f) * w, (s.y / Screen.height - 0.5f) * h, s.z));
        }
        /// <summary>
        /// The direction is always the camera's forward, where Unity's perspective rays spread out
        /// from the camera.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), transform.forward);
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    /// <summary>Plays for its duration; no particles are drawn.</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule { public float duration { get; set; } }
        public float duration = 1f;
        /// <summary>
        /// Gives a copy, so setting duration through it leaves the system unchanged, unlike Unity,
        /// where the module writes through to the system.
        /// </summary>
        public MainModule main => new MainModule { duration = duration };
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class MeshCollider : Collider { }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; internal set; }
    }

    /// <summary>No geometry: a ray hits the collider of the object the driver says the finger is on.</summary>
    public static class Physics
    {
        /// <summary>Driver: the name of the object under the finger (null: nothing).</summary>
        public static string TouchTarget { get; set; }

        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (string.IsNullOrEmpty(TouchTarget)) return false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.name == TouchTarget)
                {
                    hit = new RaycastHit { collider = c, point = c.transform.position };
                    return true;
                }
            }
            return false;
        }
    }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioClip : Object
    {
        public float length;
        public int samples, channels = 1, frequency = 44100;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        public float time;
        /// <summary>
        /// Time does not advance in this stub, and isPlaying stays true until Stop or Pause; Unity
        /// moves time on while the clip plays.
        /// </summary>
        public void Play() { isPlaying = clip != null; time = 0; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        /// <summary>
        /// Always fills the array with zeros, where Unity copies the samples that are playing.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
    }

    public enum ComputeBufferType { Default = 0, Append = 2 }

    public class ComputeBuffer : IDisposable
    {
        public int count { get; }
        public int stride { get; }
        public ComputeBuffer(int count, int stride) { this.count = count; this.stride = stride; }
        public ComputeBuffer(int count, int stride, ComputeBufferType type) : this(count, stride) { }
        public void SetData(Array data) { }
        public void SetData<T>(List<T> data) where T : struct { }
        /// <summary>
        /// Leaves the array unchanged in this stub, where Unity copies the buffer's contents into
        /// it.
        /// </summary>
        public void GetData(Array data) { }
        public void SetCounterValue(uint value) { }
        public void Release() { }
        public void Dispose() { }
        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes) { }
    }

    public class ComputeShader : Object
    {
        /// <summary>
        /// Any name gives kernel 0 in this stub, where Unity looks the kernel up by name.
        /// </summary>
        public int FindKernel(string name) => 0;
        public void SetBuffer(int kernel, int id, ComputeBuffer b) { }
        public void SetBuffer(int kernel, string name, ComputeBuffer b) { }
        public void SetBuffer(int kernel, int id, GraphicsBuffer b) { }
        public void SetBuffer(int kernel, string name, GraphicsBuffer b) { }
        public void SetInt(int id, int v) { }
        public void SetInt(string name, int v) { }
        public void SetInts(int id, params int[] v) { }
        public void SetFloat(int id, float v) { }
        public void SetFloat(string name, float v) { }
        public void SetTexture(int kernel, int id, Texture t) { }
        public void SetTexture(int kernel, string name, Texture t) { }
        public void SetVector(int id, Vector4 v) { }
        public void SetMatrix(int id, Matrix4x4 m) { }
        public void SetMatrix(string name, Matrix4x4 m) { }
        public void SetConstantBuffer(int id, ComputeBuffer b, int offset, int size) { }
        public void SetConstantBuffer(string name, ComputeBuffer b, int offset, int size) { }
        public void SetConstantBuffer(int id, GraphicsBuffer b, int offset, int size) { }
        public void SetConstantBuffer(string name, GraphicsBuffer b, int offset, int size) { }
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
        public void Dispatch(int kernel, int x, int y, int z) { }
        public void DispatchIndirect(int kernel, GraphicsBuffer args, uint argsOffset = 0) { }
    }

    public class GraphicsBuffer : IDisposable
    {
        public enum Target { Append = 4, Structured = 16 }
        public GraphicsBuffer(Target target, int count, int stride) { }
        public void Dispose() { }
    }

    public static class Graphics
    {
        /// <summary>No renderer: the destination stays blank.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        /// <summary>
        /// Draws nothing in this stub, where Unity issues an instanced draw with its counts taken
        /// from args.
        /// </summary>
        public static void DrawMeshInstancedIndirect(Mesh mesh, int submesh, Material material, Bounds bounds, ComputeBuffer args, int argsOffset, MaterialPropertyBlock properties, Rendering.ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera, Rendering.LightProbeUsage lightProbeUsage) { }
    }

    /// <summary>Blank PNG writing and PNG/JPEG size reading for the stand-in textures.</summary>
    internal static class Png
    {
        internal static byte[] Blank(int width, int height)
        {
            width = Math.Max(1, width); height = Math.Max(1, height);
            var raw = new byte[(width * 4 + 1) * height];
            var ms = new System.IO.MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, width); WriteBE(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(ms, "IHDR", ihdr);
            var z = new System.IO.MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        internal static bool TryReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            for (int i = 2; d.Length > 3 && d[0] == 0xFF && d[1] == 0xD8 && i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3) { h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8]; return true; }
                i += 2 + len;
            }
            return false;
        }

        private static void WriteBE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        private static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            var len = new byte[4]; WriteBE(len, 0, data.Length);
            s.Write(len, 0, 4);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            var crc = new byte[4]; WriteBE(crc, 0, (int)Crc(body));
            s.Write(crc, 0, 4);
        }

        private static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off, BlendProbes }
}

namespace Unity.Profiling
{
    public enum ProfilerCategory { Internal, Memory, Render }
    public enum ProfilerRecorderOptions { None = 0, KeepAliveDuringDomainReload = 1 << 6 }

    /// <summary>No profiler: a recorder reads 0.</summary>
    public struct ProfilerRecorder : System.IDisposable
    {
        public long LastValue => 0;
        public void Start() { }
        public void Dispose() { }
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.None) => new ProfilerRecorder();
    }
}
