/*
 * Builds a television item at runtime by cloning the game's Valuable Tracker prefab and Item
 * asset, removing the tracker's own parts, and adding a TV rig with a body mesh, controls, an LED,
 * a speaker and a video player. InitShared must run first. It loads the base assets, builds the
 * shared textures, clip and materials into the static fields, and creates the hidden, inactive
 * holder that parents every clone. BuildAndRegister runs it and then passes a CRT spec to
 * BuildTrackerTv. BuildTrackerTv reshapes the clone, wires a TvController through AddTv, clones
 * the Item with its own Value and registers it through REPOLib, throwing if that fails.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Photon.Pun;
using REPOLib.Modules;
using RepoTV.Model;
using UnityEngine;
using UnityEngine.Video;

namespace RepoTV;

/// <summary>
/// Builds the in game television prefab at runtime. Everything is cloned from the game's own
/// "Item Valuable Tracker" prefab, then its own body, controls and screen are added.
/// </summary>
static class TvPrefabBuilder
{
    /// <summary>
    /// Resources path of the base prefab; InitShared throws if nothing loads from it.
    /// </summary>
    private const string BaseResourcePath = "Items/Item Valuable Tracker";

    public const string PrefabName = "Item Television";

    /// <summary>
    /// Parent of every cloned prefab. It is inactive, so clones under it stay inactive in the
    /// hierarchy. HideAndDontSave and DontDestroyOnLoad keep it hidden and alive across scene
    /// loads.
    /// </summary>
    internal static GameObject Holder;

    /// <summary>
    /// Shared assets that InitShared fills in; they stay null until it has run, and AddTv and
    /// MakeScreenMaterial read them.
    /// </summary>
    public static Texture2D Atlas;
    public static Texture2D ScreenOff;
    public static Texture2D Static;
    public static AudioClip StaticClip;
    internal static Material BodyMat;
    internal static Material ScreenMat;
    internal static Material LedOnMat;
    internal static Material LedOffMat;

    private static GameObject trackerPrefab;

    private static Item trackerItem;

    private static void InitShared()
    {
        // Resources.Load returns null for a missing path, which the next check turns into an
        // exception.
        trackerPrefab = Resources.Load<GameObject>(BaseResourcePath);

        if (trackerPrefab == null)
        {
            throw new System.Exception($"Base item \"{BaseResourcePath}\" not found. The game may have been updated.");
        }

        // Falls back to scanning every loaded Item asset by name when the prefab has no
        // ItemAttributes or its item is unset.
        trackerItem = trackerPrefab.GetComponent<ItemAttributes>()?.item;

        if (trackerItem == null)
        {
            trackerItem = Resources.LoadAll<Item>("").FirstOrDefault(i => i && i.name == "Item Valuable Tracker");
        }

        if (trackerItem == null)
        {
            throw new System.Exception("Base Item asset for the Valuable Tracker not found.");
        }

        // The atlas is 1024 pixels with mipmaps; the screen-off image is 64 pixels without them.
        Atlas = UnityConvert.ToTexture(TvTexture.Build("VIDEOMATIC"), 1024, "RepoTV Atlas", mips: true);
        ScreenOff = UnityConvert.ToTexture(TvTexture.BuildScreenOff(64), 64, "RepoTV Screen Off", mips: false);
        Static = UnityConvert.Static(96, 72);
        StaticClip = UnityConvert.StaticSound();

        // Without DontUnloadUnusedAsset, an unused-asset sweep could free these generated assets
        // while nothing references them.
        foreach (var o in new Object[] { Atlas, ScreenOff, Static, StaticClip })
        {
            o.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        }

        Holder = new GameObject("RepoTV Prefabs");
        Holder.SetActive(false);
        Holder.hideFlags = HideFlags.HideAndDontSave;
        Object.DontDestroyOnLoad(Holder);

        // Passing true includes inactive children, so renderers on disabled parts of the prefab
        // are found too.
        var renderers = trackerPrefab.GetComponentsInChildren<MeshRenderer>(true);
        var baseBody = renderers.FirstOrDefault(r => r.name == "Valuable Tracker Mesh")?.sharedMaterial;
        var baseDisplay = renderers.FirstOrDefault(r => r.name == "Display")?.sharedMaterial;

        // Only the body material is required; a missing display material is handled in
        // MakeScreenMaterial.
        if (baseBody == null)
        {
            throw new System.Exception("Could not find the base item's material.");
        }

        BuildMaterials(baseBody, baseDisplay);
    }

    public static void BuildAndRegister()
    {
        InitShared();

        var bodyCY = TvGeometry.BodyCenterY;
        // With a height of 0.505, the body collider's centre is at 0.2525, so its bottom sits at y
        // = 0.
        var bodyHeight = 0.505f;
        // The back collider's centre is at z = -0.15 - 0.10 = -0.25; with a depth of 0.2 it spans
        // -0.35 to -0.15.
        var bodyBackZ = -0.15f;

        BuildTrackerTv(new TrackerTvSpec
        {
            PrefabName = PrefabName,
            DisplayName = "Television",
            Description = "An old CRT television. Plays whatever is in your Television Videos folders.",
            Layout = TvLayout.Crt,
            Body = TvGeometry.Build(),

            Boxes = new (string name, Vector3 centre, Vector3 size)[]
            {
                ("TV Body Collider", new Vector3(0, bodyHeight / 2, 0.01f), new Vector3(0.72f, bodyHeight, 0.32f)),
                ("TV Back Collider", new Vector3(0, bodyCY - 0.02f, bodyBackZ - 0.10f), new Vector3(0.48f, 0.36f, 0.2f)),
            },
            Centre = new Vector3(0, bodyCY, -0.0875f),
            GrabPoint = new Vector3(0, bodyCY, 0.02f),
            IconPos = new Vector3(0.55f, 0.62f, 1.15f),
            Mass = Plugin.Mass.Value,
            ShopSlot = SemiFunc.itemVolume.large,
            SlotHalfHeight = 0.47f,
            CenterOfMass = new Vector3(0, 0.15f, -0.05f),
        });
    }

    /// <summary>
    /// Builds a television from the game's own Valuable Tracker and registers it as an item.
    /// </summary>
    internal static void BuildTrackerTv(TrackerTvSpec spec)
    {
        // Instantiating under the inactive Holder keeps the clone's components from waking during
        // setup.
        var item = Object.Instantiate(trackerPrefab, Holder.transform);
        item.name = spec.PrefabName;
        // Captured once so every child added later shares the root's layer.
        var rootLayer = item.layer;

        // DestroyImmediate through DestroyComponent removes these now, so later lookups in this
        // method no longer see them.
        DestroyComponent<ItemTracker>(item);
        DestroyComponent<ItemBattery>(item);

        // Children missing from the prefab are skipped.
        foreach (var childName in new[] { "Mesh", "Nozzle", "Item Battery" })
        {
            var child = item.transform.Find(childName);

            if (child)
            {
                Object.DestroyImmediate(child.gameObject);
            }
        }

        var controller = AddTv(item, item.transform, Vector3.zero, rootLayer, spec.Layout, spec.Body);

        var colliders = item.transform.Find("Colliders");
        // Requires a Colliders child holding at least one BoxCollider; First throws otherwise.
        var firstBox = colliders.GetComponentsInChildren<BoxCollider>(true).First().gameObject;

        // ToList takes a snapshot of the children first, because destroying them changes the child
        // list while it is being walked.
        foreach (var extra in colliders.Cast<Transform>().ToList())
        {
            if (extra.gameObject != firstBox)
            {
                Object.DestroyImmediate(extra.gameObject);
            }
        }

        // Entry 0 reshapes the kept collider and later entries clone it, so each inherits its
        // components and layer. An empty Boxes array leaves the original collider as it is.
        for (var i = 0; i < spec.Boxes.Length; i++)
        {
            var slot = i == 0 ? firstBox : Object.Instantiate(firstBox, colliders);
            var box = spec.Boxes[i];
            SetBox(slot.transform, box.name, box.centre, box.size);
        }

        var grabPoint = item.transform.Find("Force Grab Point");
        // FreeGrab removes the force grab point. Otherwise the point is moved; SetLocal ignores a
        // missing transform.
        if (spec.FreeGrab && grabPoint)
        {
            Object.DestroyImmediate(grabPoint.gameObject);
        }
        else
        {
            SetLocal(grabPoint, spec.GrabPoint);
        }
        SetLocal(item.transform.Find("Item Light"), spec.Centre);

        var iconMaker = item.transform.Find("SemiIcon Maker");

        if (iconMaker)
        {
            iconMaker.localPosition = spec.IconPos;
            // Aims the icon camera from IconPos toward Centre. For the CRT, the direction is
            // (-0.55, bodyCY - 0.62, -1.2375).
            iconMaker.localRotation = Quaternion.LookRotation(spec.Centre - spec.IconPos);
        }

        var itemVolume = item.GetComponentInChildren<ItemVolume>(true);

        if (itemVolume)
        {
            // For the CRT, SlotHalfHeight 0.47 gives y = 0.45, with x and z taken from Centre (0,
            // -0.0875). A value of 0 or less places the volume at Centre itself.
            itemVolume.transform.localPosition = spec.SlotHalfHeight > 0
                ? new Vector3(spec.Centre.x, spec.SlotHalfHeight - 0.02f, spec.Centre.z)
                : spec.Centre;

            // A null ShopSlot keeps the tracker's volume size.
            if (spec.ShopSlot is { } shopSlot)
            {
                itemVolume.itemVolume = shopSlot;
            }
        }

        if (spec.CenterOfMass is { } com)
        {
            // Creates a Center of Mass child when the prefab lacks one, then moves it.
            var comTransform = item.transform.Find("Center of Mass") ?? NewChild(item.transform, "Center of Mass", rootLayer, Vector3.zero).transform;
            comTransform.localPosition = com;
        }

        var itemLight = item.GetComponentInChildren<ItemLight>(true);

        if (itemLight)
        {
            // Limits the item light's highlight to the TV body renderer, because the tracker
            // meshes it pointed at have been removed.
            itemLight.meshRenderers = new List<MeshRenderer>() { controller.bodyRenderer };
        }

        // Assumes the root has a Rigidbody; without one this throws.
        var rb = item.GetComponent<Rigidbody>();
        rb.mass = spec.Mass;
        var nvo = item.GetComponent<NotValuableObject>();
        if (nvo)
        {
            // A fresh PhysAttribute carries the spec mass, so the tracker's shared preset is left
            // untouched.
            var phys = ScriptableObject.CreateInstance<PhysAttribute>();
            phys.name = "PhysAttribute " + spec.DisplayName;
            phys.mass = spec.Mass;
            phys.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            nvo.physAttributePreset = phys;
        }
        rb.angularDamping = Plugin.AngularDamping.Value;
        rb.linearDamping = Plugin.LinearDamping.Value;

        var toggle = item.GetComponent<ItemToggle>();
        toggle.autoTurnOffWhenEquipped = true;
        toggle.playSound = true;
        var myItem = CloneItem(trackerItem, spec.PrefabName, spec.DisplayName, spec.Description, spec.PriceFactor);
        // Applied to the Item as well, so the asset and the ItemVolume component agree.
        if (spec.ShopSlot is { } slot2)
        {
            myItem.itemVolume = slot2;
        }

        myItem.spawnRotationOffset = spec.SpawnRotation;
        item.GetComponent<ItemAttributes>().item = myItem;
        // RegisterItem returns null when REPOLib refuses the item; that is turned into an
        // exception.
        if (REPOLib.Modules.Items.RegisterItem(item.GetComponent<ItemAttributes>()) == null)
        {
            throw new System.Exception("REPOLib refused to register " + spec.DisplayName + " (see REPOLib errors above).");
        }

        Plugin.Log.LogInfo("Registered the " + spec.DisplayName + " item.");
    }

    /// <summary>Per-TV parameters for BuildTrackerTv.</summary>
    internal class TrackerTvSpec
    {
        public string PrefabName;
        public string DisplayName;
        public string Description;
        public TvLayout Layout;
        public MeshData Body;
        /// <summary>
        /// Collider boxes as name, local centre and size. The first entry reuses the prefab's
        /// collider.
        /// </summary>
        public (string name, Vector3 centre, Vector3 size)[] Boxes;
        public Vector3 Centre;
        public Vector3 GrabPoint;
        public Vector3 IconPos;
        public float Mass;
        /// <summary>
        /// Copied into the Item's spawnRotationOffset; identity by default.
        /// </summary>
        public Quaternion SpawnRotation = Quaternion.identity;
        /// <summary>
        /// Null keeps the tracker's shop slot.
        /// </summary>
        public SemiFunc.itemVolume? ShopSlot;
        public bool FreeGrab;
        /// <summary>
        /// Values of 0 or less place the item volume at Centre.
        /// </summary>
        public float SlotHalfHeight;
        /// <summary>
        /// Null leaves the prefab's centre of mass as it is.
        /// </summary>
        public Vector3? CenterOfMass;
        /// <summary>
        /// Multiplies the base item's value range, together with the configured price multiplier.
        /// </summary>
        public float PriceFactor = 1f;
    }

    private static void BuildMaterials(Material baseBody, Material baseDisplay)
    {
        // Copying the tracker's body material keeps its shader; the properties below override its
        // textures and colours.
        var body = new Material(baseBody) { name = "RepoTV Body" };
        body.SetTexture("_BaseTexture", Atlas);
        body.SetColor("_BaseColor", Color.white);
        // A black emission texture and colour leave the body without glow.
        body.SetTexture("_EmissionTexture", UnityConvert.Solid(new Color32(0, 0, 0, 255), "RepoTV Black"));
        body.SetColor("_EmissionColor", Color.black);
        // A solid (128, 128, 255) normal texture marked linear decodes to a straight-out normal,
        // giving flat shading.
        body.SetTexture("_NormalTexture", UnityConvert.Solid(new Color32(128, 128, 255, 255), "RepoTV Flat Normal", linear: true));
        body.SetFloat("_TilingX", 1);
        body.SetFloat("_TilingY", 1);
        body.SetFloat("_OffsetX", 0);
        body.SetFloat("_OffsetY", 0);
        body.SetColor("_FresnelColor", new Color(0.12f, 0.12f, 0.11f));
        body.SetColor("_FresnelEmissionColor", new Color(0.02f, 0.02f, 0.02f));
        body.SetFloat("_Smoothness", 0.35f);
        BodyMat = body;

        ScreenMat = MakeScreenMaterial(baseDisplay, body);

        // The LED materials copy the body, so they share its shader and settings and differ only
        // in base texture and emission.
        LedOffMat = new Material(body) { name = "RepoTV LED Off" };
        LedOffMat.SetTexture("_BaseTexture", UnityConvert.Solid(new Color32(60, 14, 10, 255), "RepoTV LED Off"));

        LedOnMat = new Material(body) { name = "RepoTV LED On" };
        LedOnMat.SetTexture("_BaseTexture", UnityConvert.Solid(new Color32(255, 60, 40, 255), "RepoTV LED On"));
        LedOnMat.SetTexture("_EmissionTexture", UnityConvert.Solid(new Color32(255, 255, 255, 255), "RepoTV White"));
        // Emission components above 1 give the lit LED a bright red glow.
        LedOnMat.SetColor("_EmissionColor", new Color(3f, 0.3f, 0.15f));
    }

    // --- the TV rig ---

    /// <summary>Adds a television into an existing object: the body with its screen,
    /// the controls, the power LED, and a speaker with a video player.</summary>
    internal static TvController AddTv(GameObject item, Transform parent, Vector3 localPos, int layer, TvLayout layout = null, MeshData bodyMesh = null)
    {
        // Null arguments fall back to the CRT layout and the default body geometry.
        layout = layout ?? TvLayout.Crt;
        bodyMesh = bodyMesh ?? TvGeometry.Build();
        // Control scale: it sets every part's localScale in Part and also scales the lever offset
        // below.
        var cs = layout.ControlScale;

        var tv = NewChild(parent, "TV", layer, localPos).transform;

        var bodyGo = NewChild(tv, "TV Mesh", layer, Vector3.zero);
        bodyGo.AddComponent<MeshFilter>().sharedMesh = UnityConvert.ToMesh(bodyMesh, "RepoTV Body " + layout.Id);
        var bodyRenderer = bodyGo.AddComponent<MeshRenderer>();
        // Unity maps materials by submesh index, so submesh 0 uses the body material and submesh 1
        // uses the screen.
        bodyRenderer.sharedMaterials = new[] { BodyMat, ScreenMat };

        var up = Part("Channel Up", layout.BuildControl(TvGeometry.Control.ChannelUp), V(TvGeometry.Control.ChannelUp), BodyMat, out _);
        var down = Part("Channel Down", layout.BuildControl(TvGeometry.Control.ChannelDown), V(TvGeometry.Control.ChannelDown), BodyMat, out _);
        var volume = Part("Volume Knob", layout.BuildControl(TvGeometry.Control.Volume), V(TvGeometry.Control.Volume), BodyMat, out _);
        var power = Part("Power Button", layout.BuildControl(TvGeometry.Control.Power), V(TvGeometry.Control.Power), BodyMat, out _);

        Part("Power LED", TvGeometry.BuildLed(), UnityConvert.V(layout.LedPos), LedOffMat, out var led);

        var bright = Part("Brightness Slider", layout.BuildControl(TvGeometry.Control.Brightness), V(TvGeometry.Control.Brightness), BodyMat, out _);

        var switchPos = V(TvGeometry.Control.Shuffle);
        var shuffleSwitch = Part("Random Switch", layout.BuildControl(TvGeometry.Control.Shuffle), switchPos, BodyMat, out _);
        // The lever sits 0.004 control units in front of the switch, scaled by cs like the parts
        // themselves, and is tilted to the shuffle-off position (-32 degrees).
        var shuffleLever = Part("Random Lever", TvGeometry.BuildShuffleLever(), switchPos + new Vector3(0, 0, 0.004f * cs), BodyMat, out _);
        // Starts the lever in the shuffle-off tilt.
        shuffleLever.localRotation = Quaternion.Euler(TvController.SwitchDown, 0, 0);

        var speaker = NewChild(tv, "TV Speaker", layer, UnityConvert.V(layout.SpeakerPos));
        var audio = speaker.AddComponent<AudioSource>();
        ConfigureSource(audio);

        // Video comes from a URL and renders to a texture. Its sound goes through the speaker's
        // AudioSource, and it does not loop or play on awake.
        var player = speaker.AddComponent<VideoPlayer>();
        player.playOnAwake = false;
        player.source = VideoSource.Url;
        player.renderMode = VideoRenderMode.RenderTexture;
        player.audioOutputMode = VideoAudioOutputMode.AudioSource;
        player.isLooping = false;
        player.skipOnDrop = true;
        player.waitForFirstFrame = true;
        player.aspectRatio = VideoAspectRatio.FitInside;

        // Static noise has its own looping source with the same 3D settings, so it can play
        // without the video's audio.
        var staticSource = NewChild(speaker.transform, "TV Static", layer, Vector3.zero).AddComponent<AudioSource>();
        ConfigureSource(staticSource);
        staticSource.loop = true;
        staticSource.clip = StaticClip;

        // The controller sits on the item root and receives every part built above, so it can
        // drive them.
        var controller = item.AddComponent<TvController>();
        controller.tvRoot = tv;
        controller.layoutId = layout.Id;
        controller.staticSource = staticSource;
        controller.bodyRenderer = bodyRenderer;
        controller.channelUp = up;
        controller.channelDown = down;
        controller.volumeKnob = volume;
        controller.powerButton = power;
        controller.shuffleSwitch = shuffleSwitch;
        controller.brightnessKnob = bright;
        controller.shuffleLever = shuffleLever;
        controller.ledRenderer = led;
        controller.ledOnMaterial = LedOnMat;
        controller.ledOffMaterial = LedOffMat;
        controller.videoPlayer = player;
        controller.audioSource = audio;
        return controller;

        // One mesh-backed part of the tv, scaled by the layout's control scale.
        Transform Part(string name, MeshData data, Vector3 pos, Material mat, out MeshRenderer partRenderer)
        {
            // Parts are children of the body mesh, so they move with it.
            var go = NewChild(bodyGo.transform, name, layer, pos);
            go.AddComponent<MeshFilter>().sharedMesh = UnityConvert.ToMesh(data, "RepoTV " + name);
            partRenderer = go.AddComponent<MeshRenderer>();
            partRenderer.sharedMaterial = mat;
            // Scales the whole part, its mesh and anything under it, by cs.
            go.transform.localScale = Vector3.one * cs;
            return go.transform;
        }

        // A layout control position.
        Vector3 V(TvGeometry.Control c)
        {
            return UnityConvert.V(layout.Pos(c));
        }
    }

    private static void ConfigureSource(AudioSource s)
    {
        // Fully 3D sound with linear falloff from 1.5 units to the configured hearing distance,
        // and no doppler shift.
        s.playOnAwake = false;
        s.spatialBlend = 1f;
        s.rolloffMode = AudioRolloffMode.Linear;
        s.minDistance = 1.5f;
        s.maxDistance = Plugin.HearingDistance.Value;
        s.dopplerLevel = 0f;
    }

    /// <summary>
    /// Clones the game's Item asset and overrides its name, display name, description and value.
    /// </summary>
    internal static Item CloneItem(Item baseItem, string assetName, string displayName, string description, float priceFactor = 1f)
    {
        // Copies the base asset, so the tracker's own Item is left unchanged.
        var item = Object.Instantiate(baseItem);
        item.name = assetName;
        item.itemName = displayName;
        // Clearing the localized name leaves itemName as the name to use.
        item.itemNameLocalized = null;
        item.description = description;
        item.physicalItem = true;

        // A new Value object keeps the tracker's price intact. For example, a valueMin of 1000
        // with factor 1 and a multiplier of 2 becomes 2000.
        var value = ScriptableObject.CreateInstance<Value>();
        value.name = "Value - " + displayName;
        value.valueMin = baseItem.value.valueMin * priceFactor * Plugin.PriceMultiplier.Value;
        value.valueMax = baseItem.value.valueMax * priceFactor * Plugin.PriceMultiplier.Value;
        item.value = value;

        Object.DontDestroyOnLoad(item);
        Object.DontDestroyOnLoad(value);
        return item;
    }

    private static Material MakeScreenMaterial(Material baseDisplay, Material body)
    {
        Material screenMat;

        // The display clone is forced opaque: One/Zero blending, depth writes on, mode 0 and the
        // geometry queue of 2000. Each property is set only where the shader has it.
        if (baseDisplay != null)
        {
            screenMat = new Material(baseDisplay) { name = "RepoTV Screen" };
            screenMat.DisableKeyword("_ALPHABLEND_ON");
            if (screenMat.HasProperty("_SrcBlend")) { screenMat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.One); }
            if (screenMat.HasProperty("_DstBlend")) { screenMat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.Zero); }
            if (screenMat.HasProperty("_ZWrite")) { screenMat.SetFloat("_ZWrite", 1f); }
            if (screenMat.HasProperty("_Mode")) { screenMat.SetFloat("_Mode", 0f); }
            screenMat.renderQueue = 2000;

            if (screenMat.HasProperty("_Color")) { screenMat.SetColor("_Color", Color.white); }
        }
        else
        {
            // Without a display material, the screen uses Unlit/Texture, or a copy of the body
            // material if that shader is not found.
            var unlit = Shader.Find("Unlit/Texture");
            screenMat = unlit != null ? new Material(unlit) : new Material(body);
            screenMat.name = "RepoTV Screen";
        }

        // The screen starts by showing the screen-off texture.
        screenMat.mainTexture = ScreenOff;
        return screenMat;
    }

    // --- helpers ---

    internal static MeshRenderer FindRenderer(GameObject root, string name)
    {
        // Searches inactive children too and returns null when no renderer has that name.
        return root.GetComponentsInChildren<MeshRenderer>(true).FirstOrDefault(r => r.name == name);
    }

    internal static void DestroyComponent<T>(GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();

        if (component)
        {
            // Removal is immediate rather than deferred, so the component is gone before the
            // caller's next lookup.
            Object.DestroyImmediate(component);
        }
    }

    internal static GameObject NewChild(Transform parent, string name, int layer, Vector3 localPos)
    {
        var go = new GameObject(name) { layer = layer };
        // Passing false keeps the local transform, so localPosition below is relative to the
        // parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go;
    }

    internal static void SetLocal(Transform t, Vector3 p)
    {
        if (t)
        {
            t.localPosition = p;
        }
    }

    // The collider's size lives on the transform's scale; the box itself stays a unit cube.
    private static void SetBox(Transform t, string name, Vector3 centre, Vector3 size)
    {
        t.name = name;
        t.localPosition = centre;
        t.localRotation = Quaternion.identity;
        // For example, a size of (0.72, 0.505, 0.32) becomes the transform's scale while the
        // collider stays a unit cube, so the collider's size equals the scale.
        t.localScale = size;

        var box = t.GetComponent<BoxCollider>();
        box.center = Vector3.zero;
        box.size = Vector3.one;
    }
}
