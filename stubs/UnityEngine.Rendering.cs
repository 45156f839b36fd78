// Stand-in for the Unity engine (UnityEngine.Rendering): the rendering enums src/ names.
namespace UnityEngine.Rendering;

/// <summary>Index size of a mesh: 16-bit meshes address at most 65535 vertices.</summary>
public enum IndexFormat { UInt16, UInt32 }

/// <summary>Blend factors (shader property values).</summary>
public enum BlendMode { Zero = 0, One = 1 }
