/*
 * Builds one forge at a fixed spot inside the player's tent and then adds up to six extensions
 * around it, one per Upgrade call. Build and Upgrade follow the same steps: rebuild the registry,
 * find the player's TentRecord, check state and materials, confirm the prefab, charge, place, and
 * refund if placement returns null. Build has to succeed first, because Upgrade needs ForgeLevel
 * above zero and the placed forge piece, whose transform anchors every extension. Progress is kept
 * in ForgeLevel and ForgeExt and copied to the root as ws_mod_forge and ws_mod_forgeext.
 */
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Config;
using WanderersShelter.Systems;

namespace WanderersShelter.Modules
{
    internal static class ForgeModule
    {
        public const string ModKind = "forge";

        // interior, back-left corner
        private static readonly Vector3 LocalOffset = new Vector3(-4.2f, 0.34f, -4.2f);
        private const float LocalYaw = 0f;

        /// <summary>
        /// Config values are read on each call, so changed settings apply to the next build.
        /// </summary>
        public static Dictionary<string, int> Cost()
        {
            return new Dictionary<string, int>
            {
                { "Stone", TentConfig.ForgeStone.Value },
                { "Coal", TentConfig.ForgeCoal.Value }
            };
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
            // Any forge level above zero counts as built, and Build only ever sets it to 1.
            if (rec.ForgeLevel > 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_exists");
                return false;
            }

            Vector3 rootPos; Quaternion rootRot;
            if (!ModuleSystem.GetTentFrame(rec, out rootPos, out rootRot))
            {
                Jotunn.Logger.LogWarning("[WS] Forge: custom tent root missing.");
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

            // The prefab is confirmed before Consume, so a missing prefab costs nothing.
            var prefab = Prefab();
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("[WS] Forge: vanilla forge prefab missing.");
                return false;
            }

            if (!ModuleSystem.Consume(player, cost)) return false;

            var go = ModuleSystem.PlaceModule(player, rec, rootPos, rootRot, prefab, LocalOffset, LocalYaw, ModKind);
            if (go == null)
            {
                ModuleSystem.Refund(player, cost);
                return false;
            }

            rec.ForgeLevel = 1;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModForge, 1);
            Jotunn.Logger.LogInfo("[WS] Forge built in tent " + rec.TentId + ".");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        // extension spots around the forge
        private static readonly Vector3[] ExtOffsets = new Vector3[]
        {
            new Vector3( 1.2f, 0f, 0f), new Vector3(-1.2f, 0f, 0f),
            new Vector3( 0f, 0f, 1.2f), new Vector3( 0f, 0f, -1.2f),
            new Vector3( 1.2f, 0f, 1.2f), new Vector3(-1.2f, 0f, -1.2f)
        };

        /// <summary>
        /// Out-of-range indices are clamped to the ends: -1 gives the first spot and 9 gives the
        /// sixth.
        /// </summary>
        internal static Vector3 ExtOffset(int i)
        {
            return ExtOffsets[Mathf.Clamp(i, 0, ExtOffsets.Length - 1)];
        }

        internal static GameObject Prefab()
        {
            return ModuleSystem.FindVanillaPrefab(ModKind); // "forge"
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
        /// This equals the six ExtOffsets entries, so Upgrade's direct index
        /// ExtOffsets[rec.ForgeExt] stays in range while ForgeExt is below it.
        /// </summary>
        public const int MaxExt = 6;

        /// <summary>
        /// built is the number of extensions already placed; with two built the next tier is 3, the
        /// prefab name is forge_ext3, and the fallback is ForgeStone × 3 and ForgeCoal × 3.
        /// </summary>
        public static Dictionary<string, int> UpgradeCost(int built)
        {
            // the extension prefab's own cost, with config values scaled by tier as the fallback
            var ext = ModuleSystem.FindVanillaPrefab("forge_ext" + (built + 1));
            var fb = new Dictionary<string, int>
            {
                { "Stone", TentConfig.ForgeStone.Value * (built + 1) },
                { "Coal", TentConfig.ForgeCoal.Value * (built + 1) }
            };
            return ModuleSystem.PrefabCost(ext, fb);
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
            if (rec.ForgeLevel <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_forge");
                return false;
            }
            if (rec.ForgeExt >= MaxExt)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_level_max");
                return false;
            }

            // Extensions are placed relative to the forge piece itself, so Upgrade stops if that
            // piece can no longer be found.
            var forge = WorkbenchModule.FindModule(rec, ModKind);
            if (forge == null)
            {
                Jotunn.Logger.LogWarning("[WS] Forge upgrade: forge piece missing.");
                return false;
            }

            var cost = UpgradeCost(rec.ForgeExt);
            if (!ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }
            // The prefab is fetched with the same name UpgradeCost used, and a null here stops the
            // upgrade before anything is charged.
            var prefab = ModuleSystem.FindVanillaPrefab("forge_ext" + (rec.ForgeExt + 1));
            if (prefab == null) { Jotunn.Logger.LogWarning("[WS] Forge upgrade: extension prefab missing."); return false; }

            if (!ModuleSystem.Consume(player, cost)) return false;

            // beside the forge, 3m below its height
            Vector3 pos = forge.transform.position + forge.transform.rotation * ExtOffsets[rec.ForgeExt];
            pos.y = forge.transform.position.y - 3f;

            // Each extension takes the forge's rotation and a numbered tag from forgeext1 to
            // forgeext6.
            var go = ModuleSystem.PlaceModuleAt(player, rec, prefab, pos, forge.transform.rotation,
                "forgeext" + (rec.ForgeExt + 1));
            if (go == null)
            {
                ModuleSystem.Refund(player, cost);
                return false;
            }

            // ForgeExt goes up only after placement succeeds, so after a refunded failure the next
            // call tries the same tier again.
            rec.ForgeExt++;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModForgeExt, rec.ForgeExt);
            Jotunn.Logger.LogInfo("[WS] Forge upgraded (" + rec.ForgeExt + "/" + MaxExt + ") in tent " + rec.TentId + ".");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }
    }
}
