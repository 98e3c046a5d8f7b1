// Stand-in for Unity's rendering types (Renderer, Material, Shader, Mesh, textures, lights, probes, particles): values are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        // Any name is found; the same name gives the same Shader.
        public static Shader Find(string name)
        {
            // Any name gives a Shader here, one made on first request; Unity's Shader.Find returns
            // null for a shader it cannot find.
            if (!found.TryGetValue(name ?? "", out var s)) found[name ?? ""] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.props);
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Shader shader { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }

        T Get<T>(string n) => props.TryGetValue(n, out var v) && v is T t ? t : default;

        /// <summary>
        /// Always true in this stub; Unity returns false when the material's shader has no property
        /// of that name.
        /// </summary>
        public bool HasProperty(string name) => true;
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Get<Color>(name);
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetInt(string name, int value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => props[name] = value;

        // Host/test view: the value last set under the name (null when none was).
        public object HostValue(string name) => props.TryGetValue(name, out var v) ? v : null;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public void SetTexture(string name, Texture value) => props[name] = value;
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        // The copies this renderer made for itself (see material), as Unity keeps track of them.
        readonly HashSet<Material> own = new HashSet<Material>();
        readonly Dictionary<string, object> block = new Dictionary<string, object>();

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // As Unity: a get copies each material that is not yet this renderer's own ("<name> (Instance)")
        // and uses the copies from then on; a material assigned here is copied on the next get.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { sharedMaterials = value; }
        }

        void Instance()
        {
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] == null || own.Contains(shared[i])) continue;
                shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                own.Add(shared[i]);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.Clear();
            if (properties != null) foreach (var kv in properties.props) block[kv.Key] = kv.Value;
        }

        // Host/test view: the value the property block last set under the name (null when none).
        public object HostBlockValue(string name) => block.TryGetValue(name, out var v) ? v : null;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= points.Length) positionCount = index + 1;
            points[index] = position;
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        /// <summary>
        /// Unlike vertices, these arrays are stored and returned as the same reference here;
        /// Unity's Mesh getters return a copy each time.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        /// <summary>
        /// Setting triangles leaves bounds untouched in this stub; Unity recalculates the bounding
        /// volume when a triangle array is assigned.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }

        public void Clear()
        {
            verts = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0];
            uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; triangles = new int[0];
            bounds = default;
        }

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;
        public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }

        // As Unity: the first get of mesh makes an instance copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (!instanced && shared != null)
                {
                    var src = shared;
                    shared = new Mesh
                    {
                        name = src.name + " Instance", vertices = src.vertices, normals = src.normals, tangents = src.tangents,
                        uv = src.uv, uv2 = src.uv2, colors = src.colors, triangles = src.triangles, bounds = src.bounds
                    };
                }
                if (shared == null) shared = new Mesh(); // as Unity: a filter without a mesh gets a new one
                instanced = true;
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
    }

    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { this.width = width; height = width; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
        /// <summary>
        /// Always a new texture in this stub; Unity hands out pooled textures and may reuse one
        /// released earlier with matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        /// <summary>
        /// Does nothing here, so nothing goes back to a pool; in Unity the texture returns to the
        /// temporary pool for reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// These do nothing in this stub: no pixels are drawn or copied, and the destination keeps
        /// its contents, unlike Unity.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void CopyTexture(Texture src, Texture dst) { }
    }

    public static class GL
    {
        /// <summary>
        /// Returns the matrix unchanged; Unity adjusts it to the graphics API's conventions, such
        /// as depth range and flipping for render textures.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed set of flags here; in Unity the value depends on the device and graphics API in
        /// use.
        /// </summary>
        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.Basic | CopyTextureSupport.Copy3D | CopyTextureSupport.DifferentTypes | CopyTextureSupport.TextureToRT | CopyTextureSupport.RTToTexture;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ReflectionProbe : Behaviour
    {
        int renders;
        public ReflectionProbeClearFlags clearFlags { get; set; } = ReflectionProbeClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public bool hdr { get; set; } = true;
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; } = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        public int resolution { get; set; } = 128;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Texture texture { get; private set; }

        // Rendering is instant here: the returned id is finished at once.
        public int RenderProbe()
        {
            texture = new Cubemap(resolution, hdr ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, false);
            return ++renders;
        }

        public bool IsFinishedRendering(int renderId) => true;
    }

    public static class RenderSettings
    {
        static RenderSettings() { EngineHost.Resetting += Defaults; Defaults(); }
        static void Defaults()
        {
            ambientMode = AmbientMode.Skybox; ambientIntensity = 1f; reflectionIntensity = 1f;
            ambientLight = ambientSkyColor = ambientEquatorColor = ambientGroundColor = Color.grey;
            defaultReflectionMode = DefaultReflectionMode.Skybox; defaultReflectionResolution = 128;
            skybox = null; customReflection = null;
        }

        public static AmbientMode ambientMode { get; set; }
        public static float ambientIntensity { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float reflectionIntensity { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static int defaultReflectionResolution { get; set; }
        public static Material skybox { get; set; }
        public static Texture customReflection { get; set; }
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class ParticleSystem : Component
    {
        Color startColor = Color.white;

        public MainModule main => new MainModule(this);
        /// <summary>
        /// Both do nothing in this stub: no particles are played or emitted, unlike Unity.
        /// </summary>
        public void Play() { }
        public void Emit(int count) { }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem s) { system = s; }
            public MinMaxGradient startColor { get => new MinMaxGradient(system.startColor); set => system.startColor = value.color; }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    [Flags] public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }
    public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1, Custom = 2 }
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce = 0, IndividualFaces = 1, NoTimeSlicing = 2 }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        static RenderPipelineAsset asset;
        static GraphicsSettings() { EngineHost.Resetting += () => asset = null; }
        // As the project's settings: a LightweightRenderPipelineAsset.
        public static RenderPipelineAsset renderPipelineAsset => asset ??= ScriptableObject.CreateInstance<LWRP.LightweightRenderPipelineAsset>();
    }
}

namespace UnityEngine.Rendering.LWRP
{
    public class LightweightRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
    }
}
