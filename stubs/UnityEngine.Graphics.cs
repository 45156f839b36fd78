// Stand-in for the Unity engine (UnityEngine): meshes, textures, shaders, materials, renderers, cameras and
// lights. Nothing is drawn: data is kept and checked the way Unity checks it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine;

/// <summary>Pixel formats of script-made textures.</summary>
public enum TextureFormat { RGBA32 = 4 }
/// <summary>Texture sampling.</summary>
public enum FilterMode { Point, Bilinear, Trilinear }
/// <summary>Texture addressing.</summary>
public enum TextureWrapMode { Repeat, Clamp }
/// <summary>Render texture formats.</summary>
public enum RenderTextureFormat { ARGB32 = 0 }
/// <summary>Render texture colour conversion.</summary>
public enum RenderTextureReadWrite { Default, Linear, sRGB }

/// <summary>Vertices with normals and uvs, and a triangle list per submesh.</summary>
public sealed class Mesh : Object
{
    Vector3[] verts = new Vector3[0], norms = new Vector3[0];
    Vector2[] uvs = new Vector2[0];
    readonly List<int[]> submeshes = new List<int[]> { new int[0] };
    IndexFormat format;
    bool readable = true;

    public IndexFormat indexFormat { get => format; set => format = Fits(verts.Length, value); }

    /// <summary>A new vertex count clears normals and uvs.</summary>
    public Vector3[] vertices
    {
        get => (Vector3[])Readable().verts.Clone();
        set
        {
            Readable();
            Fits(value.Length, format);
            if (submeshes.Any(s => s.Any(i => i >= value.Length))) throw new ArgumentException($"Mesh '{name}': the triangles use more than {value.Length} vertices.");
            if (value.Length != verts.Length) (norms, uvs) = (new Vector3[0], new Vector2[0]);
            verts = (Vector3[])value.Clone();
        }
    }

    public Vector3[] normals { get => (Vector3[])Readable().norms.Clone(); set => norms = PerVertex(value, "normals"); }
    public Vector2[] uv { get => (Vector2[])Readable().uvs.Clone(); set => uvs = PerVertex(value, "uv"); }

    public int subMeshCount
    {
        get => submeshes.Count;
        set
        {
            if (value < 0) throw new ArgumentOutOfRangeException(nameof(subMeshCount));
            while (submeshes.Count > value) submeshes.RemoveAt(value);
            while (submeshes.Count < value) submeshes.Add(new int[0]);
        }
    }

    public Bounds bounds { get; private set; }

    public void SetTriangles(List<int> triangles, int submesh)
    {
        Readable();
        if (submesh < 0 || submesh >= submeshes.Count) throw new ArgumentOutOfRangeException(nameof(submesh), $"Submesh {submesh} of {submeshes.Count}.");
        if (triangles.Count % 3 != 0) throw new ArgumentException($"{triangles.Count} triangle indices: not a multiple of 3.");
        if (triangles.Any(i => i < 0 || i >= verts.Length)) throw new ArgumentException($"A triangle index is out of the {verts.Length} vertices.");
        submeshes[submesh] = triangles.ToArray();
    }

    public void RecalculateBounds()
    {
        if (Readable().verts.Length == 0) { bounds = default; return; }
        Vector3 min = verts[0], max = verts[0];
        foreach (var v in verts)
        {
            min = new(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
            max = new(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
        }
        bounds = new((min + max) / 2f, max - min);
    }

    /// <summary>Tangents only serve drawing, which doesn't happen here.</summary>
    public void RecalculateTangents() => Readable();
    public void UploadMeshData(bool markNoLongerReadable) => readable = Readable().readable && !markNoLongerReadable;

    Mesh Readable() => readable ? this : throw new InvalidOperationException($"Mesh '{name}' is no longer readable (UploadMeshData).");

    IndexFormat Fits(int vertexCount, IndexFormat f) =>
        f == IndexFormat.UInt16 && vertexCount > 65535 ? throw new ArgumentException($"Mesh '{name}': {vertexCount} vertices need IndexFormat.UInt32.") : f;

    T[] PerVertex<T>(T[] value, string channel) => value.Length == 0 || value.Length == Readable().verts.Length ? (T[])value.Clone()
        : throw new ArgumentException($"Mesh.{channel}: {value.Length} values for {verts.Length} vertices.");
}

/// <summary>Base of the textures: size and sampling settings.</summary>
public class Texture : Object
{
    private protected Texture() { }
    public int width { get; private protected set; }
    public int height { get; private protected set; }
    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public int anisoLevel { get; set; } = 1;
}

/// <summary>A texture whose pixels script gives (RGBA32: 4 bytes a pixel); Apply may make them unreadable.</summary>
public sealed class Texture2D : Texture
{
    byte[] pixels;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
    {
        if (width <= 0 || height <= 0) throw new ArgumentException($"Failed to create a {width} x {height} texture.");
        (this.width, this.height, pixels) = (width, height, new byte[width * height * 4]);
    }

    /// <summary>Mip level 0 only (Apply makes the others).</summary>
    public void SetPixelData(byte[] data, int mipLevel, int sourceDataStartIndex = 0)
    {
        if (mipLevel != 0) throw new ArgumentOutOfRangeException(nameof(mipLevel));
        if (sourceDataStartIndex < 0 || data.Length - sourceDataStartIndex < Readable().Length)
            throw new ArgumentException($"SetPixelData: {data.Length - sourceDataStartIndex} bytes for {pixels.Length} ({width} x {height} RGBA32).");
        Array.Copy(data, sourceDataStartIndex, pixels, 0, pixels.Length);
    }

    public void SetPixels32(Color32[] colors)
    {
        if (colors.Length != width * height) throw new ArgumentException($"SetPixels32: {colors.Length} pixels for {width} x {height}.");
        var p = Readable();
        for (var i = 0; i < colors.Length; i++) (p[4 * i], p[4 * i + 1], p[4 * i + 2], p[4 * i + 3]) = (colors[i].r, colors[i].g, colors[i].b, colors[i].a);
    }

    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
    {
        Readable();
        if (makeNoLongerReadable) pixels = null;
    }

    byte[] Readable() => pixels ?? throw new InvalidOperationException($"Texture '{name}' is no longer readable.");
}

/// <summary>A texture the GPU draws into (the video's target).</summary>
public sealed class RenderTexture : Texture
{
    bool created, mips;

    public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
        (this.width, this.height) = (width, height);

    public bool useMipMap { get => mips; set => mips = created ? throw new InvalidOperationException("Setting mipmap mode of already created render texture is not supported!") : value; }
    public bool autoGenerateMips { get; set; } = true;
    /// <summary>False for a size that isn't positive.</summary>
    public bool Create() => created = width > 0 && height > 0;
    public void Release() => created = false;
}

/// <summary>A shader: its name and the properties it declares.</summary>
public sealed class Shader : Object
{
    internal static readonly Dictionary<string, Shader> declared = new();
    HashSet<string> properties;

    Shader() { }

    /// <summary>Stand-in only: a shader that Find then finds.</summary>
    public static Shader Declare(string name, params string[] propertyNames) => declared[name] = new Shader { name = name, properties = new(propertyNames) };
    public static Shader Find(string name) => declared.TryGetValue(name, out var s) ? s : null;
    internal bool Declares(string property) => properties.Contains(property);
}

/// <summary>A shader and property values (kept whether or not the shader declares them).</summary>
public class Material : Object
{
    Dictionary<string, Texture> textures = new();
    Dictionary<string, Color> colors = new();
    Dictionary<string, float> floats = new();

    public Material(Shader shader) => this.shader = shader ?? throw new ArgumentNullException(nameof(shader));

    /// <summary>A copy: name, shader and every value.</summary>
    public Material(Material source) : this(source.shader)
    {
        (name, renderQueue, mainTextureScale, mainTextureOffset) = (source.name, source.renderQueue, source.mainTextureScale, source.mainTextureOffset);
        textures = new(source.textures);
        colors = new(source.colors);
        floats = new(source.floats);
    }

    public Shader shader { get; set; }
    public int renderQueue { get; set; } = 2000; // Geometry
    /// <summary>The _MainTex texture.</summary>
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    public Vector2 mainTextureScale { get; set; } = Vector2.one;
    public Vector2 mainTextureOffset { get; set; }
    public bool HasProperty(string name) => shader && shader.Declares(name);
    public void SetTexture(string name, Texture value) => textures[name] = value;
    public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
    public void SetColor(string name, Color value) => colors[name] = value;
    public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
    /// <summary>Nothing enables a keyword here, so there is none to turn off.</summary>
    public void DisableKeyword(string keyword) { }
}

/// <summary>Draws with materials, one per submesh.</summary>
public class Renderer : Component
{
    Material[] mats = new Material[0];
    [NonSerialized] readonly HashSet<Material> own = new();

    public bool enabled { get; set; } = true;

    /// <summary>The first material; setting it replaces only the first.</summary>
    public Material sharedMaterial
    {
        get => mats.FirstOrDefault();
        set => (mats = mats.Length == 0 ? new Material[1] : mats)[0] = value;
    }

    public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }

    /// <summary>The renderer's own copies: the first read replaces each shared material by a copy "... (Instance)".</summary>
    public Material[] materials
    {
        get
        {
            for (var i = 0; i < mats.Length; i++)
                if (mats[i] && !own.Contains(mats[i])) own.Add(mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" });
            return (Material[])mats.Clone();
        }
    }
}

/// <summary>Draws the mesh of its object's MeshFilter.</summary>
public class MeshRenderer : Renderer { }

/// <summary>Holds the mesh a MeshRenderer draws.</summary>
public class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
}

/// <summary>A camera.</summary>
public class Camera : Behaviour
{
    /// <summary>The first enabled camera on an active object (creation order).</summary>
    public static Camera main => EngineLoop.all.OfType<Camera>().FirstOrDefault(c => !c.destroyed && c.isActiveAndEnabled);
}

/// <summary>A light (only switched on and off here).</summary>
public class Light : Behaviour { }
