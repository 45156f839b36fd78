// Stand-in for HarmonyX's Harmony.PatchAll(Type), the one member BepInEx's Harmony has that
// Lib.Harmony (which does the patching here) lacks.
using System;

namespace HarmonyLib
{
    /// <summary>HarmonyX's PatchAll(Type) on top of Lib.Harmony.</summary>
    public static class HarmonyPatchAllExtensions
    {
        /// <summary>Applies the patches of that one class only.</summary>
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
