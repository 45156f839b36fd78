/*
 * Builds the flat-screen TV in two forms that share one set of collider boxes. BuildShopItem hands
 * a spec to the shared tracker-TV builder. BuildLoot clones a wide valuable, keeps one of its
 * solid box colliders as a template and deletes its model. It then copies that collider into the
 * four TV boxes shifted by an offset, adds the TV and a centre-of-mass marker, and registers the
 * result as a valuable. Both need the base TV item built first, since BuildLoot checks its
 * material and both reuse the shared holder.
 */
using System;
using System.Linq;
using REPOLib.Modules;
using RepoTV.Model;
using UnityEngine;

namespace RepoTV
{
    /// <summary>
    /// Registers the 8K flat-screen TV two ways:
    /// 1. A shop item ("Item 8K TV").
    /// 2. A loot valuable ("Valuable 8K TV") built on one of the game's wide valuables,
    ///    so it spawns in Wide valuable spots and can be sold, while still working as a TV.
    /// </summary>
    internal static class FlatPrefabBuilder
    {
        public const string ShopPrefabName = "Item 8K TV";
        public const string LootPrefabName = "Valuable 8K TV";

        const string LootBasePath = "Valuables/05 Wide/Valuable Arctic Sample Cooler Wide";

        /// <summary>
        /// Set from the REPOLib valuable registration. If that returns null, BuildLoot throws right
        /// after.
        /// </summary>
        internal static PrefabRef LootRef;

        // Collider boxes around the flat TV (panel, back, stand base and neck), offset by o.
        static (string Name, Vector3 Centre, Vector3 Size)[] Boxes(Vector3 o)
        {
            // 0.14 is the panel's lower edge. BuildShopItem repeats it for the panel's vertical
            // centre.
            float panelBottom = 0.14f;
            float panelTop = FlatGeometry.PanelTop;
            // The factor enlarges the back, base and neck but not the panel. The base, for
            // example, becomes 0.924 × 0.0336 × 0.364 centred at y = 0.0168.
            float scale = 1.4f;
            // The neck spans from the base's top (0.0336) to 0.06 × 1.4 above the panel's bottom
            // (0.224). That gives a centre of 0.1288 and a height of 0.14 + 0.0504 = 0.1904.
            return new (string, Vector3, Vector3)[]
            {
                ("8K Panel Collider", o + new Vector3(0, (panelBottom + panelTop) / 2, 0),
                    new Vector3(FlatGeometry.PanelW, panelTop - panelBottom, 0.08f)),
                ("8K Back Collider", o + new Vector3(0, FlatGeometry.ScreenCy - 0.05f * scale, -0.035f - 0.025f * scale),
                    new Vector3(0.9f, 0.56f, 0.06f) * scale),
                ("8K Base Collider", o + new Vector3(0, 0.012f * scale, 0),
                    new Vector3(0.66f, 0.024f, 0.26f) * scale),
                ("8K Neck Collider", o + new Vector3(0, (0.024f * scale + panelBottom + 0.06f * scale) / 2, -0.035f * scale),
                    new Vector3(0.1f * scale, panelBottom + 0.036f * scale, 0.03f * scale)),
            };
        }

        public static void BuildShopItem()
        {
            // Midpoint of the panel's bottom and top, used for the centre and the grab point.
            float centreY = (0.14f + FlatGeometry.PanelTop) / 2;
            TvPrefabBuilder.BuildTrackerTv(new TvPrefabBuilder.TrackerTvSpec
            {
                PrefabName = ShopPrefabName,
                DisplayName = "8K TV",
                Description = "A 105 inch 8K flat-screen. Absolutely enormous. Plays whatever is in your Television Videos folders.",
                Layout = TvLayout.Flat,
                Body = FlatGeometry.Build(false),
                Boxes = Boxes(Vector3.zero),
                Centre = new Vector3(0, centreY, 0),
                GrabPoint = new Vector3(0, centreY, 0.03f),
                IconPos = new Vector3(1.7f, 1.5f, 3.1f),
                FreeGrab = true,
                SlotHalfHeight = 0.43f,
                CenterOfMass = new Vector3(0, 0.35f, 0),
                Mass = Plugin.FlatMass.Value,
                ShopSlot = SemiFunc.itemVolume.large_wide,
                SpawnRotation = Quaternion.Euler(0, 90, 0),
                PriceFactor = 2f
            });
        }

        /// <summary>
        /// Throws when a prerequisite is missing, so Plugin logs the failure and no valuable is
        /// registered.
        /// </summary>
        public static void BuildLoot()
        {
            if (TvPrefabBuilder.BodyMat == null)
            {
                throw new Exception("TV materials missing (the TV item failed to build).");
            }

            GameObject baseValuable = Resources.Load<GameObject>(LootBasePath);
            if (baseValuable == null)
            {
                throw new Exception("Base valuable \"" + LootBasePath + "\" not found. The game may have been updated.");
            }

            GameObject prefab = UnityEngine.Object.Instantiate(baseValuable, TvPrefabBuilder.Holder.transform);
            prefab.name = LootPrefabName;
            int layer = prefab.layer;
            Transform root = prefab.transform;

            // Keep one of the base valuable's solid box colliders at the root as the
            // template for the TV's boxes, and drop the base valuable's model.
            Transform baseModel = root.Find("Object");
            // Takes the first non-trigger BoxCollider anywhere in the hierarchy, including
            // inactive ones. Trigger volumes are skipped.
            BoxCollider baseCol = prefab.GetComponentsInChildren<BoxCollider>(true).FirstOrDefault(b => !b.isTrigger);
            if (baseCol == null)
            {
                throw new Exception("Base valuable has no collider to copy.");
            }

            GameObject templateBox = baseCol.gameObject;
            // Moved to the root, keeping its local values, so it survives when the model it may
            // sit under is destroyed next.
            templateBox.transform.SetParent(root, false);
            if (baseModel) { UnityEngine.Object.DestroyImmediate(baseModel.gameObject); }

            // Every box and the TV are shifted 0.5 m forward along z, within the base valuable's
            // frame.
            Vector3 o = new Vector3(0, 0, 0.5f);
            var boxes = Boxes(o);
            for (int i = 0; i < boxes.Length; i++)
            {
                // The first box reuses the template itself, and each later one is cloned from it.
                // All four have their transforms fully overwritten, so what they inherit matters
                // only for the components.
                GameObject part = i == 0 ? templateBox : UnityEngine.Object.Instantiate(templateBox, root);
                part.name = boxes[i].Name;
                part.transform.localPosition = boxes[i].Centre;
                part.transform.localRotation = Quaternion.identity;
                part.transform.localScale = boxes[i].Size;
                var col = part.GetComponent<BoxCollider>();
                col.center = Vector3.zero;
                // A unit collider with the transform's scale carrying the size, as with the cart's
                // boxes.
                col.size = Vector3.one;
            }

            TvPrefabBuilder.AddTv(prefab, root, o, layer, TvLayout.Flat, FlatGeometry.Build(false));

            // Physics-only centre-of-mass correction.
            TvPrefabBuilder.NewChild(root, "Center of Mass", layer, o + new Vector3(0, 0.35f, 0));

            // LootRef is assigned inside the condition, so it stays null when registration fails.
            if ((LootRef = Valuables.RegisterValuable(prefab.GetComponent<ValuableObject>())) == null)
            {
                throw new Exception("REPOLib refused to register the 8K TV valuable (see REPOLib errors above).");
            }

            Plugin.Log.LogInfo("Registered the 8K TV as loot (spawns in Wide spots in every level).");
        }
    }
}
