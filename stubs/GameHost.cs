// Stand-in for the running game as a host drives it: the boot (managers, player, truck, shaders and
// the three base prefabs that the plug-in clones), frames, spawning and a level's truck.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using static SemiFunc.itemVolume;

/// <summary>The host's handle on the stand-in game: Boot, load the plug-in, then Frame, Spawn, Truck.</summary>
public static class GameHost
{
    /// <summary>The game mode that SemiFunc reads.</summary>
    public static bool Multiplayer { get; set; }

    /// <summary>The player's camera.</summary>
    public static Camera Camera { get; private set; }

    /// <summary>Items registered through REPOLib, by their Item asset's name.</summary>
    public static readonly Dictionary<string, GameObject> ItemPrefabs = new Dictionary<string, GameObject>();

    /// <summary>Valuables registered through REPOLib, by their prefab's name.</summary>
    public static readonly Dictionary<string, GameObject> ValuablePrefabs = new Dictionary<string, GameObject>();

    private static int nextViewId = 1001;

    /// <summary>A new game whose BepInEx folder lies under gameFolder.</summary>
    public static void Boot(string gameFolder)
    {
        EngineLoop.Reset();
        BepInEx.Paths.GameRootPath = gameFolder;
        ItemPrefabs.Clear();
        ValuablePrefabs.Clear();
        PhotonView.ForgetAll();
        nextViewId = 1001;
        Multiplayer = false;
        // In PUN, IsMasterClient is read-only and follows the room's master client; here the host
        // sets it, and Boot starts every game as master.
        PhotonNetwork.IsMasterClient = true;

        var managers = new GameObject("Game Managers");
        foreach (var type in new[] { typeof(InputManager), typeof(StatsManager), typeof(ItemManager), typeof(PunManager), typeof(AudioManager), typeof(AssetManager) })
            managers.AddComponent(type);

        var player = new GameObject("Player");
        player.AddComponent<PlayerController>();
        player.AddComponent<PhysGrabber>();
        player.AddComponent<PhotonView>().ViewID = 1;
        var eye = new GameObject("Player Camera");
        eye.transform.position = new Vector3(0f, 1.6f, 0f);
        Camera = eye.AddComponent<Camera>();

        // The truck's slots; none is wide, so a bought 8K TV needs one borrowed.
        var truck = new GameObject("Truck");
        truck.transform.position = new Vector3(0f, 0f, 8f);
        var volumes = new[] { small, small, small, medium, medium, medium, large, large, large_high, large_plus };
        for (int i = 0; i < volumes.Length; i++)
        {
            var slot = Add<ItemVolume>(truck, "Item Volume", new Vector3(i - 4.5f, 0.5f, 0f));
            slot.itemVolume = volumes[i];
            ItemManager.instance.itemVolumes.Add(slot);
        }

        BuildBasePrefabs();
    }

    /// <summary>One frame; then the one-frame input (keys down, wheel, analog axis) is cleared.</summary>
    public static void Frame(float deltaTime)
    {
        EngineLoop.RunFrame(deltaTime);
        var input = InputManager.instance;
        if (!input) return;
        input.keysDown.Clear();
        input.scrollNotches = 0f;
        input.analogAxis = 0f;
    }

    /// <summary>A copy of the registered item (turned by its spawnRotationOffset) or valuable, with a new ViewID; null if unknown.</summary>
    public static GameObject Spawn(string name, Vector3 position)
    {
        var rotation = Quaternion.identity;
        if (ItemPrefabs.TryGetValue(name, out var prefab))
            rotation = prefab.GetComponent<ItemAttributes>().item.spawnRotationOffset;
        else if (!ValuablePrefabs.TryGetValue(name, out prefab))
            return null;

        var copy = Object.Instantiate(prefab);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        var view = copy.GetComponent<PhotonView>();
        // PUN gives a view ID only when spawning through PhotonNetwork; plain Instantiate leaves
        // the copy with the prefab's ID. Here each copy takes the next number of a counter that
        // Boot resets to 1001.
        if (view) view.ViewID = nextViewId++;
        return copy;
    }

    /// <summary>A level start: the run's purchases go into the truck's slots.</summary>
    public static void Truck()
    {
        ItemManager.instance.GetPurchasedItems();
        PunManager.instance.TruckPopulateItemVolumes(ItemManager.instance);
    }

    // The game's shaders and its three prefabs that the plug-in clones, under an inactive holder so
    // they never wake.
    private static void BuildBasePrefabs()
    {
        // Unity cannot declare shaders at run time; it finds built ones by name. These calls give
        // the names and property lists that the cloned materials are checked against.
        var bodyShader = Shader.Declare("Game/Body", "_MainTex", "_BaseTexture", "_BaseColor", "_EmissionTexture",
            "_EmissionColor", "_NormalTexture", "_TilingX", "_TilingY", "_OffsetX", "_OffsetY",
            "_FresnelColor", "_FresnelEmissionColor", "_Smoothness");
        var displayShader = Shader.Declare("Game/Display", "_MainTex", "_Color", "_SrcBlend", "_DstBlend", "_ZWrite", "_Mode");
        Shader.Declare("Unlit/Texture", "_MainTex");

        var body = new Material(bodyShader) { name = "Game Body" };
        // The display is see-through; the plug-in makes its copy opaque.
        var display = new Material(displayShader) { name = "Game Display", renderQueue = 3000 };
        foreach (var (property, value) in new[] { ("_SrcBlend", 5f), ("_DstBlend", 10f), ("_ZWrite", 0f), ("_Mode", 3f) })
            display.SetFloat(property, value);

        var holder = new GameObject("Game Prefabs");
        holder.SetActive(false);

        var tracker = Child(holder, "Item Valuable Tracker");
        tracker.AddComponent<ItemAttributes>().item = NewItem("Item Valuable Tracker", "Valuable Tracker", 1500f, 2000f, small);
        foreach (var type in new[] { typeof(ItemTracker), typeof(ItemBattery), typeof(ItemToggle), typeof(ItemEquippable), typeof(PhysGrabObject), typeof(PhotonView) })
            tracker.AddComponent(type);
        tracker.AddComponent<Rigidbody>().mass = 0.5f;
        var phys = ScriptableObject.CreateInstance<PhysAttribute>();
        phys.name = "PhysAttribute Light";
        phys.mass = 0.5f;
        tracker.AddComponent<NotValuableObject>().physAttributePreset = phys;
        var trackerMesh = Add<MeshRenderer>(Child(tracker, "Mesh"), "Valuable Tracker Mesh");
        trackerMesh.sharedMaterial = body;
        Add<MeshRenderer>(tracker, "Display").sharedMaterial = display;
        var colliders = Child(tracker, "Colliders");
        Add<BoxCollider>(colliders, "Collider").size = new Vector3(0.12f, 0.2f, 0.08f);
        Add<BoxCollider>(colliders, "Collider Nozzle").size = new Vector3(0.04f, 0.06f, 0.04f);
        Add<ItemLight>(tracker, "Item Light").meshRenderers.Add(trackerMesh);
        foreach (var name in new[] { "Nozzle", "Item Battery", "Force Grab Point", "SemiIcon Maker" })
            Child(tracker, name);
        Add<ItemVolume>(tracker, "Item Volume").itemVolume = small;
        // Unity's Resources holds only assets built from a project's Resources folders and has no
        // run-time registration; this stub adds the prefab under the path a load would use.
        Resources.Register("Items/Item Valuable Tracker", tracker);

        var cart = Child(holder, "Item Cart Medium");
        cart.AddComponent<ItemAttributes>().item = NewItem("Item Cart Medium", "Medium Cart", 2000f, 2500f, large_plus);
        cart.AddComponent<PhysGrabObject>();
        cart.AddComponent<PhotonView>();
        cart.AddComponent<Rigidbody>().mass = 2f;
        Add<MeshRenderer>(cart, "Cart Mesh").sharedMaterial = body;
        var handle = Child(cart, "Cart Handle");
        handle.AddComponent<MeshRenderer>().sharedMaterial = body;
        Child(handle, "Grab", new Vector3(-0.3f, 0.05f, 0.02f));
        Child(handle, "Grab", new Vector3(0.3f, 0.05f, 0.02f));
        var screen = Child(cart, "Screen");
        screen.AddComponent<MeshRenderer>().sharedMaterial = display;
        Add<Light>(screen, "Screen Light");
        Add<Light>(screen, "Screen Light");
        for (int i = 0; i < 4; i++)
            Add<BoxCollider>(Child(cart, "Cart Wall Collider"), "Semi Box Collider");
        Add<BoxCollider>(cart, "Inside");
        Add<BoxCollider>(cart, "Phys Object Collider");
        Add<BoxCollider>(cart, "In Cart").isTrigger = true;
        foreach (var name in new[] { "Capsule", "Capsule", "Capsule", "Cart Grab Point", "Grab Area", "Thrust Effect" })
            Child(cart, name);
        Add<ItemVolume>(cart, "Item Volume").itemVolume = large_plus;
        Resources.Register("Items/Item Cart Medium", cart);

        var cooler = Child(holder, "Valuable Arctic Sample Cooler Wide");
        cooler.AddComponent<ValuableObject>().valuePreset = NewValue("Value Wide", 3000f, 5000f);
        cooler.AddComponent<PhysGrabObject>();
        cooler.AddComponent<PhotonView>();
        cooler.AddComponent<Rigidbody>().mass = 3f;
        var model = Child(cooler, "Object");
        model.AddComponent<MeshRenderer>().sharedMaterial = body;
        // The trigger comes first, so a clone must pick the solid box.
        Add<BoxCollider>(model, "Trigger").isTrigger = true;
        Add<BoxCollider>(model, "Collider").size = new Vector3(1.2f, 0.5f, 0.5f);
        Resources.Register("Valuables/05 Wide/Valuable Arctic Sample Cooler Wide", cooler);
    }

    private static T Add<T>(GameObject parent, string name, Vector3 localPosition = default) where T : Component =>
        Child(parent, name, localPosition).AddComponent<T>();

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static Item NewItem(string assetName, string displayName, float valueMin, float valueMax, SemiFunc.itemVolume volume)
    {
        var item = ScriptableObject.CreateInstance<Item>();
        item.name = assetName;
        item.itemName = displayName;
        item.description = "The game's " + displayName + ".";
        item.physicalItem = true;
        item.value = NewValue("Value - " + displayName, valueMin, valueMax);
        item.itemVolume = volume;
        return item;
    }

    private static Value NewValue(string name, float valueMin, float valueMax)
    {
        var value = ScriptableObject.CreateInstance<Value>();
        value.name = name;
        value.valueMin = valueMin;
        value.valueMax = valueMax;
        return value;
    }
}
