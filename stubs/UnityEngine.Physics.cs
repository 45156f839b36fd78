// Stand-in for the Unity engine (UnityEngine): rigidbodies, box colliders and raycasts against them.
using System;

namespace UnityEngine;

/// <summary>Whether a query hits trigger colliders.</summary>
public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

/// <summary>A half line: origin and a unit direction.</summary>
public struct Ray
{
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

    public Vector3 origin { get; set; }
    public Vector3 direction { get; set; }
}

/// <summary>What a raycast hit.</summary>
public struct RaycastHit
{
    public float distance { get; set; }
    public Collider collider { get; internal set; }
}

/// <summary>Scene queries.</summary>
public static class Physics
{
    /// <summary>The nearest hit within maxDistance among the enabled box colliders of active objects on
    /// layerMask's layers (triggers too unless Ignore). A ray starting inside a box doesn't hit it.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        hitInfo = default;
        foreach (var c in EngineLoop.all)
            if (c is BoxCollider box && !box.destroyed && box.enabled && box.gameObject.activeInHierarchy
                && (layerMask & (1 << box.gameObject.layer)) != 0
                && !(box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                && box.Hit(ray, out var d) && d <= maxDistance && (hitInfo.collider is null || d < hitInfo.distance))
                hitInfo = new RaycastHit { distance = d, collider = box };
        return hitInfo.collider is object;
    }
}

/// <summary>The physics body; its settings are kept (nothing moves here).</summary>
public class Rigidbody : Component
{
    public float mass { get; set; } = 1f;
    public float linearDamping { get; set; }
    public float angularDamping { get; set; } = 0.05f;
}

/// <summary>A collision shape.</summary>
public class Collider : Component
{
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
}

/// <summary>A box of center and size in its transform's space.</summary>
public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;

    // Slab test in the box's space: the transform is affine, so the ray's parameter there is its world distance.
    internal bool Hit(Ray ray, out float distance)
    {
        var o = transform.InverseTransformPoint(ray.origin);
        var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
        var half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) / 2f;
        var (lo, hi) = (center - half, center + half);
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        var hit = Slab(o.x, d.x, lo.x, hi.x, ref near, ref far) && Slab(o.y, d.y, lo.y, hi.y, ref near, ref far)
            && Slab(o.z, d.z, lo.z, hi.z, ref near, ref far);
        distance = near;
        return hit && near >= 0f;
    }

    static bool Slab(float o, float d, float lo, float hi, ref float near, ref float far)
    {
        if (Math.Abs(d) < 1e-12f) return o >= lo && o <= hi;
        float t1 = (lo - o) / d, t2 = (hi - o) / d;
        near = Math.Max(near, Math.Min(t1, t2));
        far = Math.Min(far, Math.Max(t1, t2));
        return near <= far;
    }
}
