using HarmonyLib;
using UnityEngine;

namespace RepoTV
{
    /// <summary>
    /// While a TV control has captured the scroll wheel or the grab key within the last
    /// frame, the game's push/pull and grab inputs read as neutral, so the TV can use
    /// them itself.
    /// </summary>
    [HarmonyPatch]
    internal static class InputPatches
    {
        /// <summary>
        /// True on the capture frame and the frame after it. A capture at frame 100 holds through
        /// frame 101 and is released at frame 102.
        /// </summary>
        internal static bool ScrollCaptured => Time.frameCount - TvController.ScrollCaptureFrame <= 1;

        [HarmonyPatch(typeof(InputManager), "KeyPullAndPush")]
        [HarmonyPostfix]
        static void KeyPullAndPush(ref float __result)
        {
            if (ScrollCaptured)
            {
                // As a postfix, this runs after the game's method and overwrites whatever that
                // method read.
                __result = 0f;
            }
        }

        [HarmonyPatch(typeof(InputManager), "KeyPullAndPushAnalog")]
        [HarmonyPostfix]
        static void KeyPullAndPushAnalog(ref bool __result, ref float axis)
        {
            if (ScrollCaptured)
            {
                // Both the return value and the out axis are cleared, so neither reports movement.
                __result = false;
                axis = 0f;
            }
        }

        // The grab key is withheld from the game while a TV control has captured it,
        // unless the controller asks to bypass this patch.
        private static bool GrabCaptured =>
            !TvController.BypassInputPatch &&
            Time.frameCount - TvController.GrabCaptureFrame <= 1;

        [HarmonyPatch(typeof(InputManager), "KeyDown")]
        [HarmonyPostfix]
        static void KeyDown(InputKey key, ref bool __result)
        {
            // Only a true result for Grab is changed; every other key passes through untouched.
            if (__result && key == InputKey.Grab && GrabCaptured)
            {
                __result = false;
            }
        }

        [HarmonyPatch(typeof(InputManager), "KeyHold")]
        [HarmonyPostfix]
        static void KeyHold(InputKey key, ref bool __result)
        {
            if (__result && key == InputKey.Grab && GrabCaptured)
            {
                __result = false;
            }
        }

        // Testing option: the run starts with one TV already purchased.
        [HarmonyPatch(typeof(ItemManager), "GetPurchasedItems")]
        [HarmonyPrefix]
        static void GiveTestTv()
        {
            // The prefix runs before the game reads the purchase list. It does nothing when the
            // option is off or before StatsManager exists.
            if (!Plugin.StartWithTV.Value || !StatsManager.instance)
            {
                return;
            }

            var purchased = StatsManager.instance.itemsPurchased;
            foreach (var name in new[] { TvPrefabBuilder.PrefabName })
            {
                // Names the game's item dictionary does not know are skipped, so a TV that failed
                // to register is never granted.
                if (!StatsManager.instance.itemDictionary.ContainsKey(name))
                {
                    continue;
                }

                // Raises the count only from missing or zero to 1. It never lowers a higher count,
                // so repeated calls are harmless.
                if (!purchased.TryGetValue(name, out int held) || held < 1)
                {
                    purchased[name] = 1;
                }
            }
        }
    }
}
