// Stand-in for Unity's rendering types: cameras, lights, renderers, materials, shaders,
// textures, meshes and the render and quality settings. Plain: they keep the values set on them
// and draw nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, RGBAHalf, RGB24, ARGB32 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>An image; nothing is drawn, so only its size and settings are kept.</summary>
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A 2D image whose pixels are kept.</summary>
    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// format and mipChain are ignored: unlike Unity, every texture keeps one Color per pixel
        /// and has no mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        static Texture2D white;

        /// <summary>A 4 by 4 white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4);
                for (int i = 0; i < 16; i++) white.pixels[i] = Color.white;
                return white;
            }
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < pixels.Length; i++) pixels[i] = colors[i];
        }

        /// <summary>Would upload the pixels to the graphics card.</summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    /// <summary>A six-sided image for reflections.</summary>
    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            this.width = height = width;
        }

        /// <summary>
        /// The colours are dropped, where Unity stores them on the given face.
        /// </summary>
        public void SetPixels(Color[] colors, CubemapFace face) { }

        public void Apply() { }
    }

    /// <summary>A font; none is shipped, so loads give null.</summary>
    public class Font : Object { }

    /// <summary>A shader, found by name; the stand-in knows every name.</summary>
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s) || !s) found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    /// <summary>A shader with its property values.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) => this.shader = shader;

        /// <summary>A copy of another material, values and all.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => values.TryGetValue("_MainTex", out var t) ? t as Texture : null;
            set => SetTexture("_MainTex", value);
        }

        /// <summary>Properties the game has set are the ones this material has.</summary>
        public bool HasProperty(string name) => values.ContainsKey(name);

        public void SetFloat(string name, float value) => values[name] = value;

        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;

        public void SetColor(string name, Color value) => values[name] = value;

        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : Color.white;

        public void SetTexture(string name, Texture value) => values[name] = value;

        public void SetTextureScale(string name, Vector2 scale) => values[name + "_ST"] = scale;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void SetOverrideTag(string tag, string value) => values["tag:" + tag] = value;
    }

    /// <summary>Per-renderer values over its material.</summary>
    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => colors[nameID] = value;
    }

    /// <summary>A shape's vertices; only its bounds matter here.</summary>
    public class Mesh : Object
    {
        readonly List<Vector3> vertices = new List<Vector3>();

        public Bounds bounds { get; set; }
        public int subMeshCount { get; set; } = 1;

        public void SetVertices(List<Vector3> v)
        {
            vertices.Clear();
            vertices.AddRange(v);
        }

        /// <summary>
        /// Normals, UVs and triangles are dropped, and subMeshCount never changes with them, while
        /// Unity keeps all of them on the mesh; only vertices are kept, for RecalculateBounds.
        /// </summary>
        public void SetNormals(List<Vector3> normals) { }

        public void SetUVs(int channel, List<Vector2> uvs) { }

        public void SetTriangles(List<int> triangles, int submesh) { }

        /// <summary>The box around the vertices set.</summary>
        public void RecalculateBounds()
        {
            if (vertices.Count == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateTangents() { }
    }

    /// <summary>Holds the mesh of a renderer.</summary>
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    /// <summary>Draws a mesh; its bounds come from the mesh and the transform.</summary>
    public class Renderer : Component
    {
        Material[] shared = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set => shared = value == null ? new Material[0] : new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = value ?? new Material[0];
        }

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                // One owned flag serves both material and materials: once either getter has
                // copied, later reads hand back the kept array, even after a new sharedMaterial is
                // set, where Unity would copy again; and after material has copied only the first,
                // materials copies nothing more.
                if (shared.Length > 0 && !owned) { shared[0] = new Material(shared[0]); owned = true; }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        bool owned;

        public Material[] materials
        {
            get
            {
                if (!owned) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); owned = true; }
                return (Material[])shared.Clone();
            }
            set => shared = value ?? new Material[0];
        }

        /// <summary>
        /// The block is dropped, so its colours never reach the renderer as they would in Unity.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock block) { }

        /// <summary>The world box of the mesh, or a point where there is none.</summary>
        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A renderer of a mesh bent by bones.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
    }

    public class LineRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    /// <summary>A camera; <see cref="main"/> is the enabled one tagged MainCamera.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;

        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }

    /// <summary>A light; it lights nothing here, but the game reads its values back.</summary>
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    /// <summary>A reflection probe's settings.</summary>
    public class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; }
        public Vector3 size { get; set; } = Vector3.one * 10f;
        public float intensity { get; set; } = 1f;
        public int importance { get; set; } = 1;
        public bool boxProjection { get; set; }
        public float blendDistance { get; set; }
        public Texture customBakedTexture { get; set; }
    }

    /// <summary>The scene's sky, ambient light and fog.</summary>
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
    }

    /// <summary>The quality levels the settings page offers.</summary>
    public static class QualitySettings
    {
        /// <summary>
        /// Three fixed levels, starting at High; Unity takes the names and the starting level from
        /// the project's quality settings.
        /// </summary>
        static int level = 2;

        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    /// <summary>Makes engine assets such as a post-processing profile.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
}
