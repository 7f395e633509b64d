/*
 * When the tripwire setting is on, logs each networked destroy of a tent-tagged or WS_-named
 * object with its name, tent id, position and the current stack, without ever blocking the
 * destroy.
 */
using System;
using HarmonyLib;
using UnityEngine;
using WanderersShelter.Config;
using WanderersShelter.Systems;

namespace WanderersShelter.Patches
{
    // Debug tripwire: logs every tent/module ZNetScene.Destroy with full stack.
    [HarmonyPatch(typeof(ZNetScene), "Destroy")]
    internal static class DestroyWatchPatch
    {
        private static void Prefix(GameObject go)
        {
            try
            {
                // The setting is checked first, so with it off the prefix costs one bool read per
                // destroy.
                if (!TentConfig.DebugTripwire.Value) return;
                if (go == null) return;
                ZNetView nv = go.GetComponent<ZNetView>();
                string tent = "";
                if (nv != null && nv.GetZDO() != null)
                    tent = nv.GetZDO().GetString(TentState.KeyTent, "");
                // The name match is case-sensitive: an untagged "WS_TentKit(Clone)" still logs,
                // while "ws_x" does not.
                if (string.IsNullOrEmpty(tent) && go.name.IndexOf("WS_", StringComparison.Ordinal) < 0) return;
                Jotunn.Logger.LogWarning("[WS] TRIPWIRE Destroy: '" + go.name +
                    "' tent=" + tent + " pos=" + go.transform.position + "\n" + Environment.StackTrace);
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] DestroyWatch failed: " + ex.Message);
            }
        }
    }
}
