/*
 * Plugin entry point. Awake binds every configuration entry, scans the video library and applies
 * the input and truck-slot Harmony patches. It then builds the items in a fixed order. The CRT TV
 * comes first, because the cart and the flat-screen loot check for its material. The 8K shop item,
 * the 8K loot and the cart follow, each only if its config flag is true. Every build runs in its
 * own try/catch, so one failure is logged without stopping the others.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using REPOLib.Modules;
using System;
using UnityEngine;

namespace RepoTV
{
    /// <summary>
    /// A hard dependency: BepInEx loads REPOLib before this plugin and will not load this plugin
    /// without it.
    /// </summary>
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "tvmodder.repotv";
        public const string Name = "RepoTV";
        public const string Version = "1.1.3";

        /// <summary>
        /// Null until Awake runs, after which the other classes log through it.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        internal static ConfigEntry<float> DefaultVolume;
        internal static ConfigEntry<float> MaxVolume;
        internal static ConfigEntry<float> HearingDistance;
        internal static ConfigEntry<float> Mass;
        internal static ConfigEntry<float> AngularDamping;
        internal static ConfigEntry<float> LinearDamping;
        internal static ConfigEntry<float> PriceMultiplier;
        internal static ConfigEntry<float> ScreenBrightness;
        internal static ConfigEntry<bool> ShuffleOnFirstPowerOn;
        internal static ConfigEntry<bool> StartWithTV;
        internal static ConfigEntry<bool> EnableTvCart;
        internal static ConfigEntry<bool> Enable8KTV;
        internal static ConfigEntry<bool> FlatscreenLoot;
        internal static ConfigEntry<float> FlatMass;

        void Awake()
        {
            Log = Logger;

            // Each Bind takes section, key and default. BepInEx clamps values outside an
            // AcceptableValueRange to that range.
            DefaultVolume = Config.Bind("Audio", "DefaultVolume", 0.5f,
                new ConfigDescription("Volume knob position when a TV spawns (0-1).",
                    new AcceptableValueRange<float>(0f, 1f)));
            MaxVolume = Config.Bind("Audio", "MaxVolume", 1.0f,
                new ConfigDescription("Loudness of the TV when the knob is turned all the way up (0-1).",
                    new AcceptableValueRange<float>(0f, 1f)));
            HearingDistance = Config.Bind("Audio", "HearingDistance", 20f,
                new ConfigDescription("How far away (metres) the TV can be heard.",
                    new AcceptableValueRange<float>(5f, 60f)));

            ScreenBrightness = Config.Bind("Video", "ScreenBrightness", 0.55f,
                new ConfigDescription("Base picture brightness (the BRIGHT slider on the TV scales this x0.4 to x1.6). Lower it if REPO's bloom washes videos out.",
                    new AcceptableValueRange<float>(0.2f, 1.5f)));

            Mass = Config.Bind("Item", "Mass", 2.4f,
                new ConfigDescription("How heavy the TV is to carry. REPO's scale: Light 0.5-0.8, Medium 1-3.5, Heavy 4-6, Very Heavy 8.",
                    new AcceptableValueRange<float>(0.5f, 15f)));
            AngularDamping = Config.Bind("Item", "SpinDamping", 6f,
                new ConfigDescription("How quickly the TV stops spinning when carried or knocked.",
                    new AcceptableValueRange<float>(0f, 20f)));
            LinearDamping = Config.Bind("Item", "DriftDamping", 1.5f,
                new ConfigDescription("How quickly the TV stops sliding/drifting.",
                    new AcceptableValueRange<float>(0f, 10f)));
            PriceMultiplier = Config.Bind("Item", "PriceMultiplier", 1f,
                new ConfigDescription("Shop price relative to the base item (host's setting is used).",
                    new AcceptableValueRange<float>(0.1f, 10f)));
            // Bound with a plain description string, so no range applies.
            EnableTvCart = Config.Bind("Item", "EnableTvCart", true,
                "Adds the TV Cart (a pushable AV cart with a TV on top) to the shop. Everyone in the lobby should use the same setting.");
            Enable8KTV = Config.Bind("Item", "Enable8KTV", true,
                "Adds the 75 inch 8K TV to the shop. Everyone in the lobby should use the same setting.");
            FlatscreenLoot = Config.Bind("Item", "FlatscreenLoot", true,
                "The 8K TV also spawns as loot in levels (a valuable you can sell, which still works as a TV). Everyone in the lobby should use the same setting.");
            FlatMass = Config.Bind("Item", "FlatMass", 4f,
                new ConfigDescription("How heavy the shop 8K TV is to carry (REPO's Heavy is 4).",
                    new AcceptableValueRange<float>(0.5f, 15f)));

            StartWithTV = Config.Bind("Testing", "StartWithTV", false,
                "If true (host only), every run starts with a free CRT TV in the truck, like the starting cart.");

            ShuffleOnFirstPowerOn = Config.Bind("Videos", "StartOnRandomChannel", true,
                "If true, a TV that is switched on for the first time starts on a random video instead of the first one.");

            // The video scan runs before any item is built.
            VideoLibrary.Scan();

            // Records the active colour space in the log.
            Log.LogInfo($"Colour space: {QualitySettings.activeColorSpace}");

            // The Harmony instance is identified by the plugin's Guid.
            var harmony = new Harmony(Guid);
            // PatchAll with a type applies only the patch attributes declared on that class.
            harmony.PatchAll(typeof(InputPatches));
            harmony.PatchAll(typeof(TruckSlotPatch));

            try
            {
                // Must run before the builds below, since CartPrefabBuilder and
                // FlatPrefabBuilder.BuildLoot throw if the TV's body material is missing.
                TvPrefabBuilder.BuildAndRegister();
            }
            catch (Exception e)
            {
                Log.LogError($"Failed to build the TV item: {e}");
            }

            // A failed TV build doesn't skip this step. BuildShopItem is still called, and any
            // exception is caught and logged here.
            if (Enable8KTV.Value)
            {
                try
                {
                    FlatPrefabBuilder.BuildShopItem();
                }
                catch (Exception e)
                {
                    Log.LogError($"Failed to build the 8K TV item: {e}");
                }
            }

            // Independent of Enable8KTV: the loot can be registered even when the 8K shop item is
            // turned off.
            if (FlatscreenLoot.Value)
            {
                try
                {
                    FlatPrefabBuilder.BuildLoot();
                }
                catch (Exception e)
                {
                    Log.LogError($"Failed to build the 8K TV loot: {e}");
                }
            }

            // Built last, after the TV item whose material and holder it reuses. When the TV build
            // fails, CartPrefabBuilder throws and only an error is logged.
            if (EnableTvCart.Value)
            {
                try
                {
                    CartPrefabBuilder.BuildAndRegister();
                }
                catch (Exception e)
                {
                    Log.LogError($"Failed to build the TV Cart item: {e}");
                }
            }
        }
    }
}
