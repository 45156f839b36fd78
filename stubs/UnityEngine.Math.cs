// Stand-in for the Unity engine (UnityEngine): vectors, rotations, bounds, colours, Mathf and Random.
using System;

namespace UnityEngine;

/// <summary>A 2D vector (texture scale and offset, uvs).</summary>
public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    public static Vector2 zero => new(0f, 0f);
    public static Vector2 one => new(1f, 1f);
}

/// <summary>A 3D vector; Unity is left-handed: x right, y up, z forward.</summary>
public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 right => new(1f, 0f, 0f);
    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 forward => new(0f, 0f, 1f);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    internal static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    public float sqrMagnitude => Dot(this, this);
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    /// <summary>Zero for a vector too short to have a direction.</summary>
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
}

/// <summary>A rotation as a unit quaternion.</summary>
public struct Quaternion
{
    const float Degree = (float)(Math.PI / 180);
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Quaternion identity => new(0f, 0f, 0f, 1f);
    float Norm => (float)Math.Sqrt(x * x + y * y + z * z + w * w);
    public Quaternion normalized => new(x / Norm, y / Norm, z / Norm, w / Norm);
    internal static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    /// <summary>Degrees about z, then x, then y (Unity's order): qY * qX * qZ.</summary>
    public static Quaternion Euler(float x, float y, float z) => Axis(Vector3.up, y) * Axis(Vector3.right, x) * Axis(Vector3.forward, z);
    static Quaternion Axis(Vector3 a, float degrees)
    {
        var s = (float)Math.Sin(degrees * Degree / 2);
        return new(a.x * s, a.y * s, a.z * s, (float)Math.Cos(degrees * Degree / 2));
    }

    /// <summary>The rotation whose z axis is forward, with no roll (x axis level).</summary>
    public static Quaternion LookRotation(Vector3 forward)
    {
        var f = forward.normalized;
        return Euler(-(float)Math.Asin(f.y) / Degree, (float)Math.Atan2(f.x, f.z) / Degree, 0f);
    }

    /// <summary>b first, then a.</summary>
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        // v + 2w (u x v) + 2 u x (u x v), u the vector part
        var u = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(u, v) * 2f;
        return v + t * q.w + Vector3.Cross(u, t);
    }
}

/// <summary>An axis-aligned box.</summary>
public struct Bounds
{
    public Bounds(Vector3 center, Vector3 size) => (this.center, this.size) = (center, size);
    public Vector3 center { get; set; }
    public Vector3 size { get; set; }
}

/// <summary>A colour with float channels (above 1 for HDR).</summary>
public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    public static Color white => new(1f, 1f, 1f);
    public static Color black => new(0f, 0f, 0f);
}

/// <summary>A colour with byte channels.</summary>
public struct Color32
{
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
}

/// <summary>Unity's float maths.</summary>
public static class Mathf
{
    public const float PI = (float)Math.PI;
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    /// <summary>t is clamped to [0, 1].</summary>
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    /// <summary>1 from zero up, -1 below.</summary>
    public static float Sign(float f) => f >= 0f ? 1f : -1f;
    public static float MoveTowards(float current, float target, float maxDelta) =>
        Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
    public static bool Approximately(float a, float b) =>
        Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
}

/// <summary>The engine's random numbers, seeded alike on every run so runs repeat.</summary>
public static class Random
{
    static readonly System.Random rng = new(1);
    /// <summary>In [min, max].</summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
    public static float value => (float)rng.NextDouble();
}
