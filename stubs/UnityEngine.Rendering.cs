// Stand-in for Unity's rendering types (UnityEngine, UnityEngine.Rendering). No renderer: nothing is
// drawn or lit. They keep what is set; a mesh computes its bounds; a texture keeps its pixels, reads a
// PNG's size and writes its pixels as a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { BlendProbes, Off }
    public enum ReflectionProbeUsage { BlendProbes, Off }
    public enum ReflectionProbeMode { Baked, Custom }
    public enum AmbientMode { Skybox, Trilight }
    public enum TextureDimension { Tex2D, Cube }
    public enum GraphicsDeviceType { Null, Vulkan }

    // Ambient lighting only feeds the renderer.
    public struct SphericalHarmonicsL2
    {
        public void AddAmbientLight(Color color) { }
        public void AddDirectionalLight(Vector3 direction, Color color, float intensity) { }
    }
}

namespace UnityEngine
{
    public enum LightType { Directional, Point }
    public enum LightShadows { None, Soft }
    public enum FogMode { Linear }
    public enum ShadowResolution { Medium, High }
    public enum ColorSpace { Gamma, Linear }
    public enum DepthTextureMode { None, Depth }
    public enum RenderingPath { Forward, DeferredShading }
    public enum CameraClearFlags { Skybox }
    public enum RenderTextureFormat { ARGB32, ARGBHalf }
    public enum TextureFormat { RGB24, RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear, Trilinear }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Cone, Box }

    public sealed class Mesh : Object
    {
        Vector3[] points = new Vector3[0];
        public IndexFormat indexFormat;
        public Vector3[] normals;
        public Vector2[] uv;
        public int[] triangles = new int[0];
        public Color[] colors;

        // As in Unity, the vertices are copied in and out.
        public Vector3[] vertices { get => (Vector3[])points.Clone(); set => points = (Vector3[])value.Clone(); }
        /// <summary>
        /// Only RecalculateBounds sets the bounds here, while Unity also lets code assign them.
        /// </summary>
        public Bounds bounds { get; private set; }

        public void RecalculateBounds()
        {
            var box = new Bounds(points.Length > 0 ? points[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 p in points) box.Encapsulate(p);
            bounds = box;
        }

        // Tangents only feed the renderer.
        public void RecalculateTangents() { }
    }

    public sealed class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public LightProbeUsage lightProbeUsage;
        public ReflectionProbeUsage reflectionProbeUsage;
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public float widthMultiplier = 1;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float min, max;
            public MinMaxCurve(float min, float max) { this.min = min; this.max = max; }
            public static implicit operator MinMaxCurve(float value) => new MinMaxCurve(value, value);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public sealed class MainModule
        {
            public MinMaxCurve startLifetime, startSpeed, startSize;
            public MinMaxGradient startColor;
            public int maxParticles;
            public ParticleSystemSimulationSpace simulationSpace;
            public bool prewarm;
        }

        public sealed class EmissionModule { public MinMaxCurve rateOverTime; }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType;
            public float radius, angle;
            public Vector3 scale;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
    }

    public sealed class Shader : Object
    {
        internal Shader(string name) { this.name = name; }
        // Without a graphics device no shader runs.
        public bool isSupported => SystemInfo.graphicsDeviceType != GraphicsDeviceType.Null;
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Vector2 mainTextureScale = Vector2.one;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; }
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetVector(string name, Vector3 value) => properties[name] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out object value) ? (float)value : 0;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Texture : Object
    {
        public int width, height, anisoLevel;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public sealed class Texture2D : Texture
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture { get; } = White();

        static Texture2D White()
        {
            var white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            white.SetPixels(Enumerable.Repeat(new Color(1, 1, 1), 16).ToArray());
            return white;
        }

        Color[] Pixels() => pixels ?? (pixels = new Color[width * height]);
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void SetPixel(int x, int y, Color color) => Pixels()[y * width + x] = color;
        /// <summary>
        /// Unity uploads the set pixels to the graphics device here; this stub keeps them in memory
        /// only, so the call changes nothing.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        // Nothing was rendered, so the pixels read back stay blank.
        public void ReadPixels(Rect source, int destX, int destY) { }

        // Takes the PNG's size; false for bytes that are not a PNG.
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            // Unity decodes the image into the texture; here the pixels are dropped, so they read
            // back blank at the new size.
            pixels = null;
            return true;
        }

        static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];

        // An 8-bit RGBA PNG of the pixels, top row first.
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(signature, 0, 8);
            Chunk(png, "IHDR", Bytes(width).Concat(Bytes(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x01);
            uint a = 1, b = 0;
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Fastest, true))
            {
                var row = new byte[width * 4 + 1];
                for (int y = height - 1; y >= 0; y--)
                {
                    // Pixels never set stay blank, as the zeroed row already is.
                    for (int x = 0; pixels != null && x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        row[1 + x * 4] = Channel(c.r);
                        row[2 + x * 4] = Channel(c.g);
                        row[3 + x * 4] = Channel(c.b);
                        row[4 + x * 4] = Channel(c.a);
                    }
                    // The sums are reduced every 4096 bytes, before they can overflow.
                    for (int i = 0; i < row.Length; i++)
                    {
                        a += row[i];
                        b += a;
                        if ((i & 4095) == 4095) { a %= 65521; b %= 65521; }
                    }
                    a %= 65521;
                    b %= 65521;
                    deflate.Write(row, 0, row.Length);
                }
            }
            byte[] adler = Bytes((int)(b << 16 | a));
            zlib.Write(adler, 0, 4);
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte Channel(float v) => (byte)(Mathf.Clamp01(v) * 255 + .5f);
        static byte[] Bytes(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = ~0u;
            foreach (byte value in body)
            {
                crc ^= value;
                for (int k = 0; k < 8; k++) crc = crc >> 1 ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            png.Write(Bytes(data.Length), 0, 4);
            png.Write(body, 0, body.Length);
            png.Write(Bytes((int)~crc), 0, 4);
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active;
        public TextureDimension dimension;
        public bool useMipMap, autoGenerateMips;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Unity allocates and frees the texture on the graphics device in these; here both do
        /// nothing.
        /// </summary>
        public void Create() { }
        public void Release() { }
    }

    public sealed class Camera : Component
    {
        public DepthTextureMode depthTextureMode;
        public float fieldOfView = 60, nearClipPlane = .3f, farClipPlane = 1000;
        public bool allowHDR, orthographic;
        public RenderingPath renderingPath;
        public CameraClearFlags clearFlags;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        public static Camera[] allCameras => live.OfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();

        /// <summary>
        /// Unity draws the camera's view into its target; this stub draws nothing, and
        /// RenderToCubemap draws no faces either, returning true just for a cube-dimension texture.
        /// </summary>
        public void Render() { }
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) => cubemap.dimension == TextureDimension.Cube;
    }

    public sealed class Light : Component
    {
        public LightType type;
        public Color color;
        public float intensity, range, shadowStrength, shadowBias, shadowNormalBias;
        public LightShadows shadows;
    }

    public sealed class ReflectionProbe : Component
    {
        public Vector3 size;
        public ReflectionProbeMode mode;
        public int resolution, cullingMask;
        public bool hdr, boxProjection;
        public float intensity, farClipPlane;
        public Texture customBakedTexture;
    }

    public static class QualitySettings
    {
        public static float shadowDistance = 150;
        public static int shadowCascades = 2;
        public static ShadowResolution shadowResolution = ShadowResolution.Medium;
        public static ColorSpace activeColorSpace = ColorSpace.Linear;
    }

    public static class RenderSettings
    {
        public static Light sun;
        public static Material skybox;
        public static AmbientMode ambientMode;
        public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor, fogColor;
        public static float ambientIntensity, fogStartDistance, fogEndDistance;
        public static SphericalHarmonicsL2 ambientProbe;
        public static bool fog;
        public static FogMode fogMode;
    }
}
