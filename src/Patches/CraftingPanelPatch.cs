/*
 * Gates one vanilla UI refresh on a single flag that is read on every call.
 */
using System;
using HarmonyLib;
using WanderersShelter.Systems;

namespace WanderersShelter.Patches
{
    // The tent menu opens from a crafting station; the vanilla
    // InventoryGui.UpdateCraftingPanel would otherwise overwrite its
    // panel every frame. This prefix skips the original while
    // TentMenu is open.
    [HarmonyPatch(typeof(InventoryGui), "UpdateCraftingPanel", new Type[] { typeof(bool) })]
    internal static class CraftingPanelPatch
    {
        private static bool Prefix()
        {
            // If reading the flag throws, the warning is logged and the vanilla refresh runs as
            // usual.
            try { if (TentMenu.IsOpen) return false; }
            catch (System.Exception ex) { Jotunn.Logger.LogWarning("[WS] CraftingPanelPatch check failed: " + ex.Message); }
            return true;
        }
    }
}
