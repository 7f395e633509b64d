/*
 * Builds a single vanilla workbench into the player's tent and adds up to four vanilla extensions
 * around it, one per upgrade. Build and Upgrade follow the same sequence: rebuild the registry,
 * find the player's TentRecord, check WorkbenchLevel or WbExt, check resources, resolve the
 * prefab, consume the cost, place the piece, and refund if placement returns null. The bench is
 * placed relative to the tent frame, while each extension is placed relative to the bench, found
 * again by its kind marker. The storage module also uses FindModule to locate its chest. There is
 * no owned-tier path here, so every build and extension is charged.
 */
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Config;
using WanderersShelter.Systems;

namespace WanderersShelter.Modules
{
    /// <summary>
    /// Wanderer's Shelter — workbench module: a real vanilla Workbench the
    /// player builds into the tent on demand, upgraded with up to four
    /// vanilla extensions placed beside it.
    /// </summary>
    internal static class WorkbenchModule
    {
        /// <summary>
        /// Kind label for the main bench, matched by FindModule. Extensions are placed with the
        /// labels wbext1 to wbext4 instead.
        /// </summary>
        public const string ModKind = "workbench";

        // Fixed spot in the tent frame: local -X (tent left) at mid-depth.
        private static readonly Vector3 LocalOffset = new Vector3(-2.2f, 0.34f, -4.2f);
        private const float LocalYaw = 0f;

        /// <summary>Up to 4 vanilla workbench extensions, one per side
        /// cell around the bench.</summary>
        public const int MaxExt = 4;

        /// <summary>Side cells in the bench's local frame, on local
        /// ±X and ±Z.</summary>
        private static readonly Vector3[] ExtOffsets = new Vector3[]
        {
            new Vector3(1.2f, 0f, 0.5f), new Vector3(-1.2f, 0f, 0.5f),
            new Vector3(1.2f, 0f, -0.6f), new Vector3(-1.2f, 0f, -0.6f),
        };

        /// <summary>
        /// Searches a single name, with no fallback names, unlike the storage chest.
        /// </summary>
        internal static GameObject Prefab()
        {
            return ModuleSystem.FindVanillaPrefab("piece_workbench");
        }

        internal static Vector3 Offset()
        {
            return LocalOffset;
        }

        internal static float YawDeg()
        {
            return LocalYaw;
        }

        /// <summary>
        /// Clamps the index into the four cells, so -1 gives the first cell and 5 the last. Upgrade
        /// indexes the array directly instead, relying on WbExt being below MaxExt.
        /// </summary>
        internal static Vector3 ExtOffset(int i)
        {
            return ExtOffsets[Mathf.Clamp(i, 0, ExtOffsets.Length - 1)];
        }

        /// <summary>Cost of the next extension: the extension prefab's own
        /// recipe, with config rates times the new level as the
        /// fallback.</summary>
        public static Dictionary<string, int> UpgradeCost(int built)
        {
            // The prefab name comes from the next level, so built 0 looks up piece_workbench_ext1
            // and built 3 looks up piece_workbench_ext4.
            GameObject ext = ModuleSystem.FindVanillaPrefab("piece_workbench_ext" + (built + 1));
            if (ext != null)
            {
                Piece p = ext.GetComponent<Piece>();
                if (p != null && p.m_resources != null && p.m_resources.Length > 0)
                {
                    Dictionary<string, int> fromPrefab = new Dictionary<string, int>();
                    foreach (Piece.Requirement r in p.m_resources)
                    {
                        // Requirements with no item or a non-positive amount are skipped. Each
                        // item is keyed by its GameObject name, falling back to the component
                        // name, and a repeated name keeps the last amount.
                        if (r == null || r.m_resItem == null || r.m_amount <= 0) continue;
                        string name = r.m_resItem.gameObject != null
                            ? r.m_resItem.gameObject.name
                            : r.m_resItem.name;
                        if (!string.IsNullOrEmpty(name)) fromPrefab[name] = r.m_amount;
                    }
                    // An empty result falls through to the config fallback, which scales with the
                    // new level: built 2, with WbUpWood 5 and WbUpStone 3, costs 15 Wood and 9
                    // Stone.
                    if (fromPrefab.Count > 0) return fromPrefab;
                }
            }
            int level = built + 1;
            return new Dictionary<string, int>
            {
                { "Wood", TentConfig.WbUpWood.Value * level },
                { "Stone", TentConfig.WbUpStone.Value * level },
            };
        }

        /// <summary>Add the next workbench extension at its side cell
        /// (up to 4). The count goes to the record via ws_mod_wbext.</summary>
        public static bool Upgrade(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // Extensions need a bench level above 0. The cap below keeps WbExt within 0 to 3 when
            // it indexes ExtOffsets.
            if (rec.WorkbenchLevel <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_bench");
                return false;
            }
            if (rec.WbExt >= MaxExt)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_level_max");
                return false;
            }
            // Re-find the main bench by its persisted module marker.
            GameObject bench = FindModule(rec, ModKind);  // same inside-root re-find
            // Without the bench there is no position or rotation to place against, so the upgrade
            // stops before charging.
            if (bench == null)
            {
                Jotunn.Logger.LogWarning("[WS] Workbench upgrade: bench piece missing.");
                return false;
            }
            // The cost and the extension prefab are both resolved before Consume, so a missing
            // prefab never charges the player.
            var cost = UpgradeCost(rec.WbExt);
            if (!ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }
            var part = ModuleSystem.FindVanillaPrefab("piece_workbench_ext" + (rec.WbExt + 1));
            if (part == null)
            {
                Jotunn.Logger.LogWarning("[WS] Workbench upgrade: extension prefab missing.");
                return false;
            }
            if (!ModuleSystem.Consume(player, cost)) return false;
            // Side cell in the bench's frame, same rotation as the bench.
            Vector3 pos = bench.transform.position + bench.transform.rotation * ExtOffsets[rec.WbExt];
            pos.y = bench.transform.position.y - 3f;
            GameObject go = ModuleSystem.PlaceModuleAt(player, rec, part, pos,
                bench.transform.rotation, "wbext" + (rec.WbExt + 1));
            // On failed placement the cost is refunded and WbExt is left unchanged, so the next
            // attempt targets the same cell and prefab.
            if (go == null)
            {
                ModuleSystem.Refund(player, cost);
                return false;
            }
            // The count rises only after a successful placement and is written to the tent root
            // under ws_mod_wbext.
            rec.WbExt++;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModWbExt, rec.WbExt);
            Jotunn.Logger.LogInfo($"[WS] Workbench upgraded ({rec.WbExt}/{MaxExt}) in tent {rec.TentId}.");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        /// <summary>
        /// Scans the tent's pieces in list order and returns the first whose ZDO string ws_mod
        /// equals the kind. Destroyed entries and pieces without a ZNetView or ZDO are skipped, and
        /// a null record or no match gives null.
        /// </summary>
        internal static GameObject FindModule(TentRecord rec, string kind)
        {
            if (rec == null) return null;
            foreach (var go in rec.Pieces)
            {
                if (go == null) continue;
                var nview = go.GetComponent<ZNetView>();
                if (nview == null || nview.GetZDO() == null) continue;
                if (nview.GetZDO().GetString(TentState.KeyModKind, "") == kind) return go;
            }
            return null;
        }

        /// <summary>Build cost from config: wood + stone.</summary>
        public static Dictionary<string, int> Cost()
        {
            // The bench uses WorkbenchWood and WorkbenchStone once, while extensions use the
            // separate WbUp rates scaled by level.
            return new Dictionary<string, int>
            {
                { "Wood", TentConfig.WorkbenchWood.Value },
                { "Stone", TentConfig.WorkbenchStone.Value },
            };
        }

        /// <summary>Build a Workbench into the player's tent. Returns true
        /// when one is now standing. One per tent.</summary>
        public static bool Build(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // Any level above 0 refuses, keeping one bench per tent.
            if (rec.WorkbenchLevel > 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_exists");
                return false;
            }
            Vector3 worldPos; Quaternion worldRot;
            // A tent without the custom root frame has nowhere to put the bench, so the method
            // stops before resources are checked.
            if (!ModuleSystem.GetTentFrame(rec, out worldPos, out worldRot))
            {
                Jotunn.Logger.LogWarning("[WS] Workbench: custom tent root missing (kitbash has no interior).");
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }
            var cost = Cost();
            if (!ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }
            var go = ModuleSystem.FindVanillaPrefab("piece_workbench");
            if (go == null)
            {
                Jotunn.Logger.LogWarning("[WS] Workbench: vanilla piece_workbench missing.");
                return false;
            }
            if (!ModuleSystem.Consume(player, cost)) return false;
            // The bench is placed at LocalOffset and LocalYaw within the tent frame. On failure
            // the charge is refunded and WorkbenchLevel stays 0.
            if (ModuleSystem.PlaceModule(player, rec, worldPos, worldRot, go, LocalOffset, LocalYaw, ModKind) == null)
            {
                ModuleSystem.Refund(player, cost);
                return false;
            }
            // Level 1 is set on the record and written to the root under ws_mod_workbench. WbExt
            // is not changed here.
            rec.WorkbenchLevel = 1;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModWorkbench, 1);
            Jotunn.Logger.LogInfo($"[WS] Workbench built in tent {rec.TentId}.");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }
    }
}
