/*
 * Builds the TV Cart shop item by cloning the base game's Medium Cart and reshaping its parts. It
 * first hides every renderer except the handle. It then turns the cart's wall colliders into lips,
 * a top shelf and TV blocks, moves the interior volumes, wheels, handle and grab points, and adds
 * the AV cart mesh and a TV. Box layouts are written in the model frame and turned into the root
 * frame by R and RS. The TV item must be built first, because its body material is reused here,
 * and the finished prefab is registered through REPOLib with its own cloned Item asset.
 */
using System;
using System.Linq;
using REPOLib.Modules;
using RepoTV.Model;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RepoTV
{
    /// <summary>
    /// Builds the "TV Cart" shop item: REPO's own Medium Cart reshaped into an AV cart
    /// with two shelves, wheels and a pull handle, carrying the TV on its top shelf.
    /// </summary>
    internal static class CartPrefabBuilder
    {
        /// <summary>
        /// Path relative to a Resources folder, loaded with Resources.Load.
        /// </summary>
        private const string BaseResourcePath = "Items/Item Cart Medium";
        public const string PrefabName = "Item TV Cart";

        // Model space (x across, z along the cart) to the cart's root frame: a quarter turn about Y.
        static Vector3 R(Vector3 v) => new Vector3(v.z, v.y, -v.x);
        /// <summary>
        /// Sizes are unsigned extents, so x and z are only swapped, with no sign flip: RS((0.92,
        /// 0.12, 0.02)) gives (0.02, 0.12, 0.92).
        /// </summary>
        static Vector3 RS(Vector3 s) => new Vector3(s.z, s.y, s.x);

        // Quarter turn from the AV cart model's frame into the cart's root frame.
        static readonly Quaternion AvToCart = Quaternion.Euler(0, 90, 0);

        /// <summary>
        /// Throws on any missing prerequisite, so the caller's try/catch logs the failure and no
        /// cart is registered.
        /// </summary>
        public static void BuildAndRegister()
        {
            // BodyMat is produced by the TV item build and later reused as the AV mesh's material,
            // so this check enforces that build order.
            if (TvPrefabBuilder.BodyMat == null)
            {
                throw new Exception("TV materials missing (the TV item failed to build).");
            }

            GameObject baseCart = Resources.Load<GameObject>(BaseResourcePath);
            if (baseCart == null)
            {
                throw new Exception("Base item \"" + BaseResourcePath + "\" not found. The game may have been updated.");
            }

            // The `?.` turns a missing ItemAttributes into a null asset, which the check below
            // reports.
            Item baseAsset = baseCart.GetComponent<ItemAttributes>()?.item;
            if (baseAsset == null)
            {
                throw new Exception("Base Item asset for the Medium Cart not found.");
            }

            // The clone is parented under the shared holder, not the base resource, so the game's
            // own Medium Cart stays untouched.
            GameObject prefab = Object.Instantiate(baseCart, TvPrefabBuilder.Holder.transform);
            prefab.name = PrefabName;
            // Every new child below is put on this same layer as the cloned cart.
            int layer = prefab.layer;
            Transform root = prefab.transform;

            // Cart geometry (metres).
            const float floorY = -0.5f;
            // Width and depth are in the model frame, with x across and z along. The root frame
            // swaps them.
            const float baseW = 0.92f, baseD = 0.64f;
            // The top shelf's surface is its centre plus half its thickness: the Top Shelf box
            // sits at 0.36 - 0.0125 = 0.3475.
            const float bottomShelfY = -0.3f, topShelfY = 0.36f;   // bottom shelf top at -0.3, top shelf top at 0.36
            const float shelfT = 0.025f, lipH = 0.12f;
            // Extents in the cart's root frame, where model x and z are swapped.
            const float cartX = baseD, cartZ = baseW;

            // Hide the factory cart's visuals, keeping only its handle.
            foreach (var rend in prefab.GetComponentsInChildren<Renderer>(true))
            {
                // IsUnder keeps the renderers anywhere below the root's direct "Cart Handle" child
                // visible.
                if (!IsUnder(rend.transform, root, "Cart Handle"))
                {
                    rend.enabled = false;
                }
            }

            // The factory screen's lights are switched off.
            var baseScreen = root.Find("Screen");
            if (baseScreen)
            {
                foreach (var light in baseScreen.GetComponentsInChildren<Light>(true))
                {
                    light.enabled = false;
                }
            }

            // The TV offset is in the model frame. It places the TV collider boxes here and is
            // passed through R when the TV is attached.
            Vector3 tvOffset = UnityConvert.V(CartGeometry.TvOffset);
            const float tvBodyH = 0.505f;
            // Seven model-frame boxes, matched by index to the wall colliders below. Front Lip,
            // for example, has centre (0, -0.3 + 0.06, 0.32 - 0.01) = (0, -0.24, 0.31), which R
            // maps to (0.31, -0.24, 0).
            var boxes = new (string Name, Vector3 Centre, Vector3 Size)[]
            {
                ("Front Lip", new Vector3(0, bottomShelfY + lipH / 2, baseD / 2 - 0.01f), new Vector3(baseW, lipH, 0.02f)),
                ("Back Lip", new Vector3(0, bottomShelfY + lipH / 2, -baseD / 2 + 0.01f), new Vector3(baseW, lipH, 0.02f)),
                ("Left Lip", new Vector3(baseW / 2 - 0.01f, bottomShelfY + lipH / 2, 0), new Vector3(0.02f, lipH, baseD)),
                ("Right Lip", new Vector3(-baseW / 2 + 0.01f, bottomShelfY + lipH / 2, 0), new Vector3(0.02f, lipH, baseD)),
                ("Top Shelf", new Vector3(0, topShelfY - shelfT / 2, 0), new Vector3(baseW, shelfT, baseD)),
                ("TV Body", tvOffset + new Vector3(0, tvBodyH / 2, 0.01f), new Vector3(0.72f, tvBodyH, 0.32f)),
                ("TV Back", tvOffset + new Vector3(0, TvGeometry.BodyCenterY - 0.02f, -0.25f), new Vector3(0.48f, 0.36f, 0.20f)),
            };

            // The Medium Cart's wall colliders become these boxes: clone more as needed,
            // drop any spares.
            var walls = root.Cast<Transform>()
                .Where(t => t.name.Contains("Cart Wall Collider"))
                .ToList();

            // At least one wall is needed as the template for the clones.
            if (walls.Count == 0)
            {
                throw new Exception("Medium Cart has no wall colliders; the game may have changed.");
            }

            // The first wall is cloned until there is one per box. For instance, four walls and
            // seven boxes give three clones, all carrying the original name.
            while (walls.Count < boxes.Length)
            {
                var duplicate = Object.Instantiate(walls[0].gameObject, root);
                duplicate.name = walls[0].name;
                walls.Add(duplicate.transform);
            }

            // Walls beyond the seventh box are destroyed at once rather than at frame end, so they
            // never exist in the registered prefab.
            for (int i = 0; i < walls.Count; i++)
            {
                if (i < boxes.Length)
                {
                    // Centre and size are rotated into the root frame before placing.
                    PlaceBox(walls[i], R(boxes[i].Centre), RS(boxes[i].Size));
                }
                else
                {
                    Object.DestroyImmediate(walls[i].gameObject);
                }
            }

            // Already in root-frame extents (cartX, cartZ), so it skips R. Its centre is -0.3 -
            // 0.0125 = -0.3125, which puts its top face at -0.3, the bottom shelf's surface.
            PlaceBox(root.Find("Inside"), new Vector3(0, bottomShelfY - shelfT / 2, 0), new Vector3(cartX, shelfT, cartZ));
            // Sits just under the Inside slab at y = -0.3 - 0.025 - 0.01 = -0.335, and is inset 4
            // cm: 0.60 by 0.88.
            PlaceBox(root.Find("Phys Object Collider"), new Vector3(0, bottomShelfY - shelfT - 0.01f, 0), new Vector3(cartX - 0.04f, 0.02f, cartZ - 0.04f));
            var inCart = root.Find("In Cart");
            if (inCart)
            {
                // Fills the gap between the shelves. The centre is (-0.3 + 0.335) / 2 = 0.0175,
                // and the height is 0.335 + 0.3 - 0.02 = 0.615.
                inCart.localPosition = new Vector3(0, (bottomShelfY + topShelfY - shelfT) / 2, 0);
                inCart.localRotation = Quaternion.identity;
                // The transform's scale carries the size, so the collider below is reset to a unit
                // box at its centre to avoid applying the size twice.
                inCart.localScale = new Vector3(cartX - 0.04f, topShelfY - shelfT - bottomShelfY - 0.02f, cartZ - 0.04f);
                var box = inCart.GetComponent<BoxCollider>();
                if (box)
                {
                    box.center = Vector3.zero;
                    box.size = Vector3.one;
                }
            }

            // Wheel capsules just above the floor.
            var wheelXs = new[] { -0.20f, 0f, 0.20f };
            // Counts wheel capsules in child order. Mathf.Min stops the index past the last entry,
            // so a fourth or later capsule gets x = 0.20 as well.
            int wi = 0;
            foreach (Transform child in root)
            {
                if (!child.name.Contains("Capsule"))
                {
                    continue;
                }

                // Every capsule is set to y = -0.5 + 0.25 = -0.25.
                child.localPosition = new Vector3(wheelXs[Mathf.Min(wi, 2)], floorY + 0.25f, 0);
                // The y scale is (0.92 - 0.04) / 2 = 0.44.
                child.localScale = new Vector3(0.5f, (cartZ - 0.04f) / 2, 0.5f);
                wi++;
            }

            // Handle behind the cart at -Z, just above the top shelf.
            Vector3 handlePos = new Vector3(0, topShelfY + 0.1f, -cartZ / 2 - 0.04f);
            // handlePos works out to (0, 0.46, -0.46 - 0.04 = -0.5), just behind the rear edge at
            // z = -0.46.
            var handle = root.Find("Cart Handle");
            if (handle)
            {
                handle.localPosition = handlePos;
                handle.localRotation = new Quaternion(0f, 1f, 0.07f, 0f).normalized;
                handle.localScale = new Vector3(2.1f, 0.64f, 0.64f);
                // Centre the grab colliders vertically on the handle bar.
                foreach (Transform grab in handle)
                {
                    // Only the y and z of each Grab child are zeroed. The x spread along the bar
                    // is kept.
                    if (grab.name.StartsWith("Grab"))
                    {
                        var p = grab.localPosition;
                        grab.localPosition = new Vector3(p.x, 0, 0);
                    }
                }
            }

            // The grab point is 1 cm further back than the handle, at z = -0.51.
            TvPrefabBuilder.SetLocal(root.Find("Cart Grab Point"),
                                     handlePos + new Vector3(0, 0, -0.01f));
            var grabArea = root.Find("Grab Area");
            if (grabArea)
            {
                // The grab area sits 4 cm in front of the handle, at z = -0.46, the cart's rear
                // edge.
                grabArea.localPosition = handlePos + new Vector3(0, 0, 0.04f);
                grabArea.localRotation = new Quaternion(0.23f, 0f, 0f, 0.97f).normalized;
                grabArea.localScale = new Vector3(0.7f, 0.26f, 0.17f);
            }

            if (baseScreen)
            {
                // The factory screen, lights already off, is moved down to the bottom shelf.
                baseScreen.localPosition = new Vector3(0, bottomShelfY, 0);
            }

            var thrust = root.Find("Thrust Effect");
            if (thrust)
            {
                thrust.localPosition = new Vector3(0, floorY + 0.17f, 0);
                // The thrust effect's x and y scale take the cart's two horizontal extents, with
                // 0.15 on z.
                thrust.localScale = new Vector3(cartX, cartZ, 0.15f);
            }

            var itemVolume = prefab.GetComponentInChildren<ItemVolume>(true);
            if (itemVolume)
            {
                itemVolume.transform.localPosition = new Vector3(0, 0.1f, 0);
            }

            // A marker child at y = -0.2, low in the cart. Its use is left to the TV builder's
            // components.
            TvPrefabBuilder.NewChild(root, "Center of Mass", layer, new Vector3(0, floorY + 0.3f, 0));

            // The AV mesh is authored in the model frame, so it gets the same quarter turn that R
            // applies to points. AvToCart maps (0, 0, 1) to (1, 0, 0), just as R does.
            var av = TvPrefabBuilder.NewChild(root, "AV Cart Mesh", layer, Vector3.zero);
            av.transform.localRotation = AvToCart;
            av.AddComponent<MeshFilter>().sharedMesh = UnityConvert.ToMesh(
                CartGeometry.Build(), "RepoTV AV Cart");
            av.AddComponent<MeshRenderer>().sharedMaterial = TvPrefabBuilder.BodyMat;

            // The TV is attached at the root-frame position of the model-frame offset. The two
            // nulls are passed for the last two parameters, which the flat loot fills with a
            // TvLayout and a body mesh.
            var controller = TvPrefabBuilder.AddTv(prefab, root, R(tvOffset), layer, null, null);
            // The TV is rotated by the same quarter turn as the AV mesh, so it faces the cart's
            // model-frame front.
            controller.tvRoot.localRotation = AvToCart;

            // The cart gets its own Item asset, cloned from the Medium Cart's.
            Item item = TvPrefabBuilder.CloneItem(
                baseAsset, PrefabName, "TV Cart",
                "A school AV cart with a TV strapped on top. Push it around and haul loot on the bottom shelf.",
                1f);

            // The cloned asset replaces the Medium Cart's before registration, so registration
            // sees the TV Cart's own Item.
            prefab.GetComponent<ItemAttributes>().item = item;

            // A null return from REPOLib means registration was refused.
            if (Items.RegisterItem(prefab.GetComponent<ItemAttributes>()) == null)
            {
                throw new Exception("REPOLib refused to register the TV Cart (see REPOLib errors above).");
            }

            Plugin.Log.LogInfo("Registered the TV Cart item.");
        }

        // Places a part's empty at centre; if it has the game's "Semi Box Collider" child,
        // the child owns the size and the parent stays unit-scaled, so the size is not
        // applied twice.
        static void PlaceBox(Transform part, Vector3 centre, Vector3 size)
        {
            // A part the base cart lacks is skipped silently.
            if (!part)
            {
                return;
            }

            part.localPosition = centre;
            part.localRotation = Quaternion.identity;
            // With this child, the parent stays unit-scaled and the child takes the size.
            // Otherwise the parent itself is scaled.
            Transform box = part.Find("Semi Box Collider");
            if (box)
            {
                part.localScale = Vector3.one;
                box.localPosition = Vector3.zero;
                box.localRotation = Quaternion.identity;
                box.localScale = size;
                var col = box.GetComponent<BoxCollider>();
                if (col)
                {
                    col.center = Vector3.zero;
                    // Unit collider centred on the scaled child, so the size comes only from the
                    // transform scale.
                    col.size = Vector3.one;
                }
            }
            else
            {
                part.localScale = size;
            }
        }

        /// <summary>
        /// Walks up from t to just below root. It returns true only if t or one of its ancestors is
        /// a direct child of root named childName. It returns false for root itself and for
        /// transforms outside root's hierarchy.
        /// </summary>
        static bool IsUnder(Transform t, Transform root, string childName)
        {
            for (Transform p = t; p != null && p != root; p = p.parent)
            {
                if (p.parent == root && p.name == childName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
