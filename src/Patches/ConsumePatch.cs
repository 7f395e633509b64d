/*
 * Before the vanilla ConsumeItem runs, recognises a packed tent kit by its drop prefab name or its
 * shared item name. It then copies the layout, inventory, access and ownership strings from the
 * kit's custom data into BlueprintStash under the consuming player's ID, together with the item's
 * grid position.
 */
using System;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using WanderersShelter.Items;
using WanderersShelter.Systems;

namespace WanderersShelter.Patches
{
    [HarmonyPatch(typeof(Player), "ConsumeItem")]
    internal static class ConsumePatch
    {
        private static void Prefix(Player __instance, ItemDrop.ItemData item)
        {
            try
            {
                if (__instance == null || item == null || item.m_customData == null) return;
                bool isKit = false;
                if (item.m_dropPrefab != null && item.m_dropPrefab.name == TentKit.ItemName) isKit = true;
                if (item.m_shared != null && item.m_shared.m_name == "$item_ws_tentkit") isKit = true;
                if (!isKit) return;
                // TryGetValue sets its out value to null when a key is absent, so these empty
                // defaults become null for any missing key.
                string bp = "", inv = "", acc = "", own = "";
                if (item.m_customData != null)
                { item.m_customData.TryGetValue(TentBlueprint.CustomKey, out bp); item.m_customData.TryGetValue(TentBlueprint.InvKey, out inv);
                  item.m_customData.TryGetValue(TentAccess.AccKey, out acc); item.m_customData.TryGetValue(TentState.KeyOwn, out own); }
                BlueprintStash.Set(__instance.GetPlayerID(), bp, inv, item.m_gridPos, acc, own);
                if (!string.IsNullOrEmpty(bp)) Jotunn.Logger.LogInfo("[WS] Blueprint stashed from kit.");
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] ConsumePatch failed (plain deploy): " + ex.Message);
            }
        }
    }
}
