// Stand-in for the Unity engine (UnityEngine): objects, the hierarchy, transforms, messages and the game loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

/// <summary>Object flags; only kept.</summary>
[Flags]
public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }

/// <summary>Marks a private field that Instantiate copies, as Unity serializes it.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

/// <summary>Base of everything the engine owns. A destroyed object equals null and is false as a bool.</summary>
public class Object
{
    [NonSerialized] string objectName = "";
    [NonSerialized] internal bool destroyed;

    public virtual string name { get => objectName; set => objectName = value; }
    public HideFlags hideFlags { get; set; }

    public static implicit operator bool(Object o) => !(o is null || o.destroyed);
    public static bool operator ==(Object a, Object b) => a && b ? ReferenceEquals(a, b) : !a && !b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

    /// <summary>A GameObject's hierarchy (for a component, its counterpart is returned) or a ScriptableObject.</summary>
    public static T Instantiate<T>(T original) where T : Object => EngineLoop.Clone(original, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => EngineLoop.Clone(original, parent);
    /// <summary>At the end of the (next) frame.</summary>
    public static void Destroy(Object obj) { if (obj) EngineLoop.pending.Add(obj); }
    public static void DestroyImmediate(Object obj) { if (obj) obj.DestroyNow(); }
    public static void DontDestroyOnLoad(Object target) { } // one scene here
    internal virtual void DestroyNow() => destroyed = true;
}

/// <summary>A data asset made in code or copied.</summary>
public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

/// <summary>An object of the scene: name, layer, active flag, a Transform and components.</summary>
public sealed class GameObject : Object
{
    [NonSerialized] internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = (Transform)Attach(new Transform());
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        activeSelf = value;
        EngineLoop.AwakeTree(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>Stand-in's non-generic form; on an active object the component gets Awake at once.</summary>
    public Component AddComponent(Type componentType)
    {
        var c = Attach((Component)Activator.CreateInstance(componentType, true));
        EngineLoop.AwakeTree(this);
        return c;
    }

    internal Component Attach(Component c)
    {
        c.gameObject = this;
        components.Add(c);
        EngineLoop.all.Add(c);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    /// <summary>Depth first, this object first.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => !includeInactive && !activeInHierarchy ? new T[0]
        : components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

    internal override void DestroyNow()
    {
        transform.parentT?.children.Remove(transform);
        Tear();
    }

    void Tear()
    {
        foreach (var c in components.ToArray()) c.Finish();
        foreach (var child in transform.children.ToArray()) child.gameObject.Tear();
        destroyed = true;
    }
}

/// <summary>A part of a GameObject; its name is the object's.</summary>
public class Component : Object
{
    [field: NonSerialized] public GameObject gameObject { get; internal set; }
    [NonSerialized] internal bool awoken;

    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    internal override void DestroyNow()
    {
        if (this is Transform) throw new InvalidOperationException("Destroying the transform component is not allowed.");
        gameObject.components.Remove(this);
        Finish();
    }

    internal void Finish()
    {
        if (awoken && this is MonoBehaviour) EngineLoop.Send(this, "OnDestroy");
        destroyed = true;
    }
}

/// <summary>A component that can be switched off.</summary>
public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
    internal bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    /// <summary>The engine's own work each frame (sound, video), before Start and Update.</summary>
    internal virtual void Tick(float deltaTime) { }
}

/// <summary>A script: its private Awake, Start, Update and OnDestroy are found by reflection.</summary>
public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool started;
}

/// <summary>Place, rotation and scale relative to the parent; enumerates its direct children.</summary>
public class Transform : Component, IEnumerable
{
    [NonSerialized] internal Transform parentT;
    [NonSerialized] internal readonly List<Transform> children = new();

    internal Transform() { }

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Transform parent { get => parentT; set => SetParent(value); }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (!parent) parent = null;
        if (parent == parentT) return;
        var (pos, rot, scale) = (position, rotation, lossyScale);
        parentT?.children.Remove(this);
        parentT = parent;
        parentT?.children.Add(this);
        if (worldPositionStays)
        {
            (position, rotation) = (pos, rot);
            var ps = parentT ? parentT.lossyScale : Vector3.one;
            localScale = new(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }
        EngineLoop.AwakeTree(gameObject);
    }

    public Vector3 position
    {
        get => parentT ? parentT.TransformPoint(localPosition) : localPosition;
        set => localPosition = parentT ? parentT.InverseTransformPoint(value) : value;
    }

    public Quaternion rotation
    {
        get => parentT ? parentT.rotation * localRotation : localRotation;
        set => localRotation = parentT ? Quaternion.Inverse(parentT.rotation) * value : value;
    }

    public Vector3 lossyScale => parentT ? Vector3.Scale(parentT.lossyScale, localScale) : localScale;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

    public Vector3 TransformPoint(Vector3 position)
    {
        var p = localPosition + localRotation * Vector3.Scale(localScale, position);
        return parentT ? parentT.TransformPoint(p) : p;
    }

    public Vector3 InverseTransformPoint(Vector3 position)
    {
        var p = Quaternion.Inverse(localRotation) * ((parentT ? parentT.InverseTransformPoint(position) : position) - localPosition);
        return new(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
    }

    /// <summary>A direct child.</summary>
    public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

    /// <summary>True for itself too.</summary>
    public bool IsChildOf(Transform parent) => this == parent || (parentT && parentT.IsChildOf(parent));

    /// <summary>By index over the live list, as Unity does.</summary>
    public IEnumerator GetEnumerator()
    {
        for (var i = 0; i < children.Count; i++) yield return children[i];
    }
}

/// <summary>The frame clock; it only goes forward (EngineLoop.RunFrame).</summary>
public static class Time
{
    internal static double elapsed;
    public static int frameCount { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float time => (float)elapsed;
    public static double realtimeSinceStartupAsDouble => elapsed;
}

/// <summary>Assets by path, registered by the game's stand-in.</summary>
public static class Resources
{
    internal static readonly List<KeyValuePair<string, Object>> assets = new();

    public static void Register(string path, Object asset) => assets.Add(new(path, asset));
    public static T Load<T>(string path) where T : Object => Assets<T>(a => a == path).FirstOrDefault();
    /// <summary>Every asset of type T whose path starts with path ("" = all).</summary>
    public static T[] LoadAll<T>(string path) where T : Object => Assets<T>(a => a.StartsWith(path, StringComparison.Ordinal)).ToArray();
    static IEnumerable<T> Assets<T>(Func<string, bool> match) => assets.Where(a => a.Value && match(a.Key)).Select(a => a.Value).OfType<T>();
}

/// <summary>The colour space the project renders in.</summary>
public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

/// <summary>Project quality settings: the game renders in linear space.</summary>
public static class QualitySettings
{
    public static ColorSpace activeColorSpace => ColorSpace.Linear;
}

/// <summary>Stand-in only: runs the game loop and owns the scene.</summary>
public static class EngineLoop
{
    /// <summary>Every component of the scene in creation order (destroyed ones until the next frame).</summary>
    internal static readonly List<Component> all = new();
    internal static readonly List<Object> pending = new();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new();
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>One frame: the clock, sound and video, Start, Update, then the pending Destroy calls.</summary>
    public static void RunFrame(float deltaTime)
    {
        Time.frameCount++;
        Time.deltaTime = deltaTime;
        Time.elapsed += deltaTime;
        all.RemoveAll(c => c.destroyed);
        var now = all.OfType<Behaviour>().ToArray();
        foreach (var b in now.Where(Live)) b.Tick(deltaTime);
        foreach (var m in now.OfType<MonoBehaviour>().Where(m => Live(m) && m.awoken && !m.started))
        {
            m.started = true;
            Send(m, "Start");
        }
        foreach (var m in now.OfType<MonoBehaviour>().Where(m => Live(m) && m.started)) Send(m, "Update");
        for (var i = 0; i < pending.Count; i++) Object.DestroyImmediate(pending[i]); // OnDestroy may add more
        pending.Clear();
    }

    static bool Live(Behaviour b) => !b.destroyed && b.isActiveAndEnabled;

    /// <summary>Forgets the scene, the Resources registry and the declared shaders; the clock stays.</summary>
    public static void Reset()
    {
        foreach (var c in all) c.destroyed = c.gameObject.destroyed = true;
        all.Clear();
        pending.Clear();
        Resources.assets.Clear();
        Shader.declared.Clear();
    }

    /// <summary>Awake for what is active in the hierarchy from go down and hasn't had it.</summary>
    internal static void AwakeTree(GameObject go)
    {
        if (!go.activeInHierarchy) return;
        foreach (var c in go.components.ToArray().Where(c => !c.awoken && !c.destroyed))
        {
            c.awoken = true;
            if (c is MonoBehaviour) Send(c, "Awake");
        }
        foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
    }

    /// <summary>Calls the script's method of that name, if any; an exception is logged, as Unity does.</summary>
    internal static void Send(Component c, string message)
    {
        var key = (c.GetType(), message);
        if (!messages.TryGetValue(key, out var method))
            for (var t = c.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = messages[key] = t.GetMethod(message, Declared, null, Type.EmptyTypes, null);
        try { method?.Invoke(c, null); }
        catch (TargetInvocationException e) { Console.Error.WriteLine($"{e.InnerException} (in {c.GetType().Name}.{message})"); }
    }

    internal static T Clone<T>(T original, Transform parent) where T : Object
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        if (original is ScriptableObject)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, null);
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }
        var source = original as GameObject ?? (original as Component)?.gameObject ?? throw new ArgumentException("Can't instantiate " + original);
        var map = new Dictionary<Object, Object>();
        var root = CopyTree(source, map);
        foreach (var pair in map.Where(p => p.Key is Component)) CopyFields(pair.Key, pair.Value, map);
        root.name = source.name + "(Clone)";
        if (parent) root.transform.SetParent(parent, false);
        else (root.transform.localPosition, root.transform.localRotation) = (source.transform.position, source.transform.rotation);
        AwakeTree(root);
        return (T)map[original];
    }

    // The objects and components of the copy; their fields are set once all exist.
    static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf, hideFlags = source.hideFlags };
        map[source] = copy;
        map[source.transform] = copy.transform;
        foreach (var c in source.components.Where(c => !(c is Transform)))
            map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
        foreach (var child in source.transform.children)
        {
            var t = CopyTree(child.gameObject, map).transform;
            t.parentT = copy.transform;
            copy.transform.children.Add(t);
        }
        return copy;
    }

    // Engine types copy all their state but what is [NonSerialized]; scripts and assets what Unity
    // serializes: public and [SerializeField] fields of types it serializes.
    static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
    {
        var type = source.GetType();
        if (!fieldCache.TryGetValue(type, out var fields))
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != typeof(Object); t = t.BaseType)
            {
                var engine = t.Assembly == typeof(Object).Assembly && (t.Namespace ?? "").StartsWith("UnityEngine");
                list.AddRange(t.GetFields(Declared).Where(f => !f.IsNotSerialized && (engine || Serialized(f))));
            }
            fieldCache[type] = fields = list.ToArray();
        }
        foreach (var f in fields) f.SetValue(copy, CopyValue(f.GetValue(source), map));
    }

    static bool Serialized(FieldInfo f)
    {
        var t = f.FieldType.IsArray ? f.FieldType.GetElementType()
            : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
        return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly
            && (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine"));
    }

    // References into the copied hierarchy point at the copy's counterparts; arrays and lists are new.
    static object CopyValue(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case Object o:
                return map != null && map.TryGetValue(o, out var counterpart) ? counterpart : o;
            case Array a:
                var array = (Array)a.Clone();
                for (var i = 0; i < array.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                return array;
            case IList l when l.GetType().IsGenericType:
                var list = (IList)Activator.CreateInstance(l.GetType());
                foreach (var e in l) list.Add(CopyValue(e, map));
                return list;
            default:
                return value;
        }
    }
}
