// Stand-in for REPOLib, the game's modding library: registering items and valuables so that the
// game's shop, truck and levels know them.
using BepInEx.Logging;
using UnityEngine;

namespace REPOLib.Modules
{
    /// <summary>What a registration gives back: the prefab and its name.</summary>
    public class PrefabRef
    {
        public string PrefabName { get; }
        public GameObject Prefab { get; }

        public PrefabRef(GameObject prefab)
        {
            Prefab = prefab;
            PrefabName = prefab.name;
        }
    }

    /// <summary>Registers shop items.</summary>
    public static class Items
    {
        /// <summary>The Item joins the game's item dictionary and its prefab can be spawned, by the Item's name; null if refused.</summary>
        public static PrefabRef RegisterItem(ItemAttributes itemAttributes)
        {
            if (!itemAttributes)
                return Refuse("Failed to register item: no prefab.");
            var item = itemAttributes.item;
            if (!item)
                return Refuse($"Failed to register item \"{itemAttributes.gameObject.name}\": it has no Item asset.");
            if (GameHost.ItemPrefabs.ContainsKey(item.name) || StatsManager.instance.itemDictionary.ContainsKey(item.name))
                return Refuse($"Failed to register item \"{item.name}\": an item of that name is already registered.");

            StatsManager.instance.itemDictionary[item.name] = item;
            GameHost.ItemPrefabs[item.name] = itemAttributes.gameObject;
            Log.LogInfo($"Registered item \"{item.name}\".");
            return new PrefabRef(itemAttributes.gameObject);
        }

        internal static readonly ManualLogSource Log = new ManualLogSource("REPOLib");

        internal static PrefabRef Refuse(string why)
        {
            Log.LogError(why);
            return null;
        }
    }

    /// <summary>Registers valuables, the loot that levels spawn.</summary>
    public static class Valuables
    {
        /// <summary>The prefab joins the valuables a level can spawn, by its name; null if refused.</summary>
        public static PrefabRef RegisterValuable(ValuableObject valuableObject)
        {
            if (!valuableObject)
                return Items.Refuse("Failed to register valuable: no prefab.");
            var prefab = valuableObject.gameObject;
            if (GameHost.ValuablePrefabs.ContainsKey(prefab.name))
                return Items.Refuse($"Failed to register valuable \"{prefab.name}\": a valuable of that name is already registered.");

            GameHost.ValuablePrefabs[prefab.name] = prefab;
            Items.Log.LogInfo($"Registered valuable \"{prefab.name}\".");
            return new PrefabRef(prefab);
        }
    }
}
