using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RepoTV
{
    // The truck only lays out slots for the volumes it normally carries, so a
    // bought wide item can end up with nowhere to spawn. Before the slots are
    // populated, spare slots of other volumes (more than this round's purchases
    // need) are turned into wide ones.
    [HarmonyPatch]
    internal static class TruckSlotPatch
    {
        // Larger volumes first, so the smallest slots are the last resort.
        private static readonly SemiFunc.itemVolume[] Donors =
        {
            SemiFunc.itemVolume.large_plus,
            SemiFunc.itemVolume.large,
            SemiFunc.itemVolume.large_high,
            SemiFunc.itemVolume.medium,
            SemiFunc.itemVolume.small,
        };

        /// <summary>
        /// First throws if no one-parameter TruckPopulateItemVolumes exists, so the patch fails at
        /// load rather than patching the wrong overload.
        /// </summary>
        static MethodBase TargetMethod()
        {
            return AccessTools.GetDeclaredMethods(typeof(PunManager))
                .First(m => m.Name == "TruckPopulateItemVolumes" && m.GetParameters().Length == 1);
        }

        static void Prefix()
        {
            // Only the master client rewrites slot volumes.
            if (SemiFunc.IsNotMasterClient())
                return;
            var items = ItemManager.instance;
            if (items == null || items.itemVolumes == null || items.purchasedItems == null)
                return;

            // The implicit bool check skips null or destroyed entries in both lists.
            int need = items.purchasedItems.Count(i => i && i.itemVolume == SemiFunc.itemVolume.large_wide);

            // Already wide enough: nothing to borrow.
            int wide = items.itemVolumes.Count(v => v && v.itemVolume == SemiFunc.itemVolume.large_wide);
            int missing = need - wide;
            if (missing <= 0)
                return;

            int freed = 0;
            foreach (var donor in Donors)
            {
                // Slots still needed by purchases of the donor's own volume are kept. For example,
                // 3 medium slots and 1 medium bought leave 2 to lend.
                int spare = items.itemVolumes.Count(v => v && v.itemVolume == donor)
                          - items.purchasedItems.Count(i => i && i.itemVolume == donor);
                if (spare <= 0)
                    continue;
                // Snapshot the matching slots before any of their volumes change.
                foreach (var v in items.itemVolumes.Where(v => v && v.itemVolume == donor).ToList())
                {
                    // Stop at the donor's spare count or once the shortfall is covered, whichever
                    // comes first.
                    if (spare <= 0 || freed >= missing)
                        break;
                    v.itemVolume = SemiFunc.itemVolume.large_wide;
                    spare--;
                    freed++;
                }
                if (freed >= missing)
                    break;
            }

            Plugin.Log.LogDebug($"Truck had {wide} wide slot(s) for {need} wide item(s); borrowed {freed} spare slot(s).");
            // For example, 3 wide purchases and 1 wide slot give missing = 2. With only 1 slot
            // freed, 1 set is reported unplaced.
            if (freed < missing)
                Plugin.Log.LogWarning($"The truck is full: {missing - freed} 8K TV(s) could not be placed this level.");
        }
    }
}
