/*
 * Builds a dark forge at a fixed spot inside the player's tent, then adds its five extension
 * pieces one per call, each paid for with materials. Build and Upgrade follow the same order. Each
 * looks up the player's tent record, checks its counters, checks resources and finds the prefab,
 * consumes the cost, places the piece and refunds if placement fails. Only after that does it
 * raise the record's counter and write it to the tent root. Upgrade needs Build first, since it
 * reads BlackforgeLevel and places each extension relative to the forge piece it finds.
 * BlackforgeExt is both the number of extensions built and the index of the next one.
 */
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Systems;
using Logger = Jotunn.Logger;

namespace WanderersShelter.Modules
{
    // Blackforge + 5 vanilla extensions.
    internal static class BlackforgeModule
    {
        /// <summary>
        /// Passed as the module kind to PlaceModule, and used again by Upgrade to find the forge
        /// through WorkbenchModule.FindModule.
        /// </summary>
        public const string ModKind = "blackforge";
        /// <summary>
        /// Upper bound for BlackforgeExt; it equals the five entries in ExtPrefabs and ExtOffsets,
        /// so every index Upgrade reaches is in range.
        /// </summary>
        public const int MaxExt = 5;

        /// <summary>
        /// Forge position relative to the tent frame from GetTentFrame, with LocalYaw as its turn
        /// in degrees; both go to PlaceModule.
        /// </summary>
        private static readonly Vector3 LocalOffset = new Vector3(-4.21f, 0.34f, -0.15f);
        private static readonly float LocalYaw = 96f;

        /// <summary>
        /// Extension prefabs in build order: entry n is built when BlackforgeExt equals n.
        /// </summary>
        private static readonly string[] ExtPrefabs = new[]
        {
            "blackforge_ext1", "blackforge_ext2_vise",
            "blackforge_ext3_metalcutter", "blackforge_ext4_gemcutter",
            "blackforge_ext5_apron"
        };
        /// <summary>
        /// Offsets relative to the forge, rotated by the forge's rotation, with entry n paired with
        /// ExtPrefabs[n]; their y is unused because Upgrade sets the height separately.
        /// </summary>
        private static readonly Vector3[] ExtOffsets = new[]
        {
            new Vector3(1.20f, 0f, 0.50f), new Vector3(-1.20f, 0f, 0.50f),
            new Vector3(1.20f, 0f, -0.60f), new Vector3(-1.20f, 0f, -0.60f),
            new Vector3(0f, 0f, 1.10f)
        };

        internal static Vector3 ExtOffset(int i)
        {
            // Clamps rather than throws: i = 7 gives the last offset (0, 0, 1.1) and i = -1 the
            // first.
            return ExtOffsets[Mathf.Clamp(i, 0, ExtOffsets.Length - 1)];
        }

        internal static string ExtPrefabName(int i)
        {
            // Gives an empty string for any index outside 0..4 instead of throwing.
            return i >= 0 && i < ExtPrefabs.Length ? ExtPrefabs[i] : "";
        }

        internal static Vector3 Offset() { return LocalOffset; }
        internal static float YawDeg() { return LocalYaw; }

        internal static GameObject Prefab()
        {
            return ModuleSystem.FindVanillaPrefab(ModKind);
        }

        public static Dictionary<string, int> Cost()
        {
            // The dictionary is handed to PrefabCost as a fallback together with the vanilla forge
            // prefab, which may be null.
            return ModuleSystem.PrefabCost(Prefab(),
                new Dictionary<string, int> { { "BlackMarble", 10 }, { "YggdrasilWood", 10 }, { "BlackCore", 5 } });
        }

        public static Dictionary<string, int> UpgradeCost(int built)
        {
            // built is the count of extensions so far and also the index of the next one, so built
            // = 2 prices blackforge_ext3_metalcutter; an out-of-range index passes a null prefab
            // with the Iron and BlackMarble fallback.
            return ModuleSystem.PrefabCost(
                built >= 0 && built < ExtPrefabs.Length ? ModuleSystem.FindVanillaPrefab(ExtPrefabs[built]) : null,
                new Dictionary<string, int> { { "Iron", 5 }, { "BlackMarble", 4 } });
        }

        public static bool Build(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            // Build only ever sets the level to 1, so any positive level means the forge was
            // already built.
            if (rec.BlackforgeLevel > 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_exists");
                return false;
            }

            Vector3 root;
            Quaternion rot;
            // root and rot are the tent frame that LocalOffset and LocalYaw are applied to.
            if (!ModuleSystem.GetTentFrame(rec, out root, out rot))
            {
                Logger.LogWarning("[WS] Blackforge: custom tent root missing.");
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

            GameObject prefab = Prefab();
            if (prefab == null)
            {
                Logger.LogWarning("[WS] Blackforge: vanilla blackforge prefab missing.");
                return false;
            }

            // Materials are taken only after every check has passed, so a failed check never costs
            // anything.
            if (!ModuleSystem.Consume(player, cost))
            {
                return false;
            }

            GameObject piece = ModuleSystem.PlaceModule(player, rec, root, rot, prefab, LocalOffset, LocalYaw, ModKind);
            if (piece == null)
            {
                // Placement failed after payment, so the same cost is handed back.
                ModuleSystem.Refund(player, cost);
                return false;
            }

            // Level and root value are written only once the piece exists, which keeps the record
            // in step with what stands.
            rec.BlackforgeLevel = 1;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModBlackforge, 1);
            Logger.LogInfo("[WS] Blackforge built in tent " + rec.TentId + ".");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        public static bool Upgrade(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            if (rec.BlackforgeLevel <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_blackforge");
                return false;
            }

            // With five extensions built, no prefab remains at index 5.
            if (rec.BlackforgeExt >= MaxExt)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_level_max");
                return false;
            }

            // The extension is positioned from the live forge piece, so a missing forge stops the
            // upgrade before anything is paid.
            GameObject forge = WorkbenchModule.FindModule(rec, ModKind);
            if (forge == null)
            {
                Logger.LogWarning("[WS] Blackforge upgrade: forge piece missing.");
                return false;
            }

            var cost = UpgradeCost(rec.BlackforgeExt);
            if (!ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }

            GameObject prefab = rec.BlackforgeExt >= 0 && rec.BlackforgeExt < ExtPrefabs.Length
                ? ModuleSystem.FindVanillaPrefab(ExtPrefabs[rec.BlackforgeExt])
                : null;
            if (prefab == null)
            {
                Logger.LogWarning("[WS] Blackforge upgrade: extension prefab missing.");
                return false;
            }

            if (!ModuleSystem.Consume(player, cost))
            {
                return false;
            }

            // 3 m below the forge's height.
            Vector3 pos = forge.transform.position + forge.transform.rotation * ExtOffsets[rec.BlackforgeExt];
            pos.y = forge.transform.position.y - 3f;
            // The tag is one-based: the first extension, placed at BlackforgeExt 0, is tagged
            // bfext1.
            GameObject piece = ModuleSystem.PlaceModuleAt(player, rec, prefab, pos, forge.transform.rotation,
                "bfext" + (rec.BlackforgeExt + 1));
            if (piece == null)
            {
                ModuleSystem.Refund(player, cost);
                return false;
            }

            // Incremented only after placement, so a failed placement leaves the next upgrade on
            // the same index.
            rec.BlackforgeExt++;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModBlackforgeExt, rec.BlackforgeExt);
            Logger.LogInfo("[WS] Blackforge upgraded (" + rec.BlackforgeExt + "/" + MaxExt + ") in tent " + rec.TentId + ".");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }
    }
}
