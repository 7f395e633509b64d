/*
 * Builds, upgrades and removes the bed of the calling player's tent. Every action rebuilds
 * TentRegistry and looks up the tent by player ID; Build and Upgrade also need the tent's frame
 * from ModuleSystem.GetTentFrame before placing anything. Payment is skipped when TentOwned
 * already records the target tier; otherwise resources are checked, consumed before placement and
 * refunded if placement fails. After a success the new level is set in order on tent.BedLevel, the
 * root ZDO key ws_mod_bed and TentOwned.
 */
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Config;
using WanderersShelter.Systems;

namespace WanderersShelter.Modules
{
    // Tiers: 1 = piece_bed, 2 = piece_bed02, 3 = ashwood_bed.
    // Sleeping once in the bed claims the spawn point.
    internal static class BedModule
    {
        public const string ModKind = "bed";
        private const float LocalYaw = 0f;
        public const int MaxTier = 3;

        /// <summary>
        /// Tiers 2 and 3 map to their vanilla names; any other tier, including 0, gives ModKind.
        /// </summary>
        internal static string PrefabNameFor(int tier)
        { return tier == 2 ? "piece_bed02" : tier == 3 ? "ashwood_bed" : ModKind; }
        internal static GameObject TierPrefab(int tier)
        {
            // Tiers above 3 also resolve to ashwood_bed and tiers below 2 to the basic bed, so
            // every tier value maps to one of the three beds.
            if (tier >= 3) return ModuleSystem.FindVanillaPrefab("ashwood_bed");
            if (tier == 2) return ModuleSystem.FindVanillaPrefab("piece_bed02");
            return ModuleSystem.FindVanillaPrefab(ModKind, "piece_bed");
        }
        // Tier 2 and up use their own offset from the tent root.
        internal static Vector3 OffsetFor(int tier)
        {
            // Tiers 2 and 3 sit at (1, 0.34, -3) while tier 1 uses LocalOffset (0, 0.34, -3.2), so
            // going from tier 1 to 2 moves the bed by 1 on x and 0.2 on z.
            if (tier >= 2) return new Vector3(1f, 0.34f, -3f);
            return LocalOffset;
        }
        internal static GameObject Prefab()
        {
            return ModuleSystem.FindVanillaPrefab(ModKind, "piece_bed");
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
        /// Config values are read on each call, so the dictionary reflects the current settings.
        /// </summary>
        public static Dictionary<string, int> Cost()
        {
            return new Dictionary<string, int>
            {
                { "Wood", TentConfig.BedWood.Value },
                { "DeerHide", TentConfig.BedFur.Value },
            };
        }

        public static bool Build(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord tent;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out tent) || tent == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // Any bed level above 0 stops here, so Build only ever places tier 1 into an empty
            // slot.
            if (tent.BedLevel > 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_exists");
                return false;
            }
            Vector3 pos;
            Quaternion rot;
            if (!ModuleSystem.GetTentFrame(tent, out pos, out rot))
            {
                Jotunn.Logger.LogWarning("[WS] Bed: custom tent root missing.");
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }
            Dictionary<string, int> cost = Cost();
            // A tier 1 bed that was paid for and later removed is rebuilt free, because Remove
            // keeps tiers owned.
            bool ownedBed = TentOwned.IsBedTier(tent, 1);
            if (!ownedBed && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }
            GameObject prefab = ModuleSystem.FindVanillaPrefab(ModKind, "piece_bed");
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("[WS] Bed: vanilla bed prefab missing.");
                return false;
            }
            // Resources are taken before placing, and the refund below hands them back if
            // placement fails; for an owned tier null is passed instead of the cost.
            if (!ownedBed && !ModuleSystem.Consume(player, cost)) return false;
            if (ModuleSystem.PlaceModule(player, tent, pos, rot, prefab, LocalOffset, LocalYaw, ModKind) == null)
            {
                ModuleSystem.Refund(player, ownedBed ? null : cost);
                return false;
            }
            tent.BedLevel = 1;
            ModuleSystem.WriteRootModule(tent, TentState.KeyModBed, 1);
            TentOwned.AddBedTier(tent, 1);
            Jotunn.Logger.LogInfo("[WS] Bed built in tent " + tent.TentId + ".");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        // Resource cost of the NEXT bed tier (buy target = current tier + 1).
        public static Dictionary<string, int> UpgradeCost(int tier)
        {
            // Example: with BedWood at 10 and BedFur at 4, tier 1 targets tier 2, giving baked
            // Wood 20 and DeerHide 8; these and the tier 2 prefab go to ModuleSystem.PrefabCost,
            // whose result is returned.
            GameObject p = TierPrefab(tier + 1);
            Dictionary<string, int> baked = new Dictionary<string, int>
            {
                { "Wood", TentConfig.BedWood.Value * (tier + 1) },
                { "DeerHide", TentConfig.BedFur.Value * (tier + 1) },
            };
            return ModuleSystem.PrefabCost(p, baked);
        }

        // Replace the bed with the next tier.
        public static bool Upgrade(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord tent;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out tent) || tent == null)
            { ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing"); return false; }
            if (tent.BedLevel <= 0)
            { ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing"); return false; }
            if (tent.BedLevel >= MaxTier)
            { ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_level_max"); return false; }
            Vector3 pos;
            Quaternion rot;
            if (!ModuleSystem.GetTentFrame(tent, out pos, out rot))
            { ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom"); return false; }
            Dictionary<string, int> cost = UpgradeCost(tent.BedLevel);
            // Ownership is checked for the target tier, so upgrading again to a tier bought
            // earlier costs nothing.
            bool ownedNext = TentOwned.IsBedTier(tent, tent.BedLevel + 1);
            if (!ownedNext && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }
            GameObject prefab = TierPrefab(tent.BedLevel + 1);
            if (prefab == null)
            { Jotunn.Logger.LogWarning("[WS] Bed upgrade: tier prefab missing."); return false; }
            if (!ownedNext && !ModuleSystem.Consume(player, cost)) return false;
            // Captured before placement so it refers to the existing bed rather than the one about
            // to be added.
            GameObject old = WorkbenchModule.FindModule(tent, ModKind);
            if (ModuleSystem.PlaceModule(player, tent, pos, rot, prefab,
                    OffsetFor(tent.BedLevel + 1), LocalYaw, ModKind) == null)
            { ModuleSystem.Refund(player, ownedNext ? null : cost); return false; }
            // The old bed is destroyed only after the new one is placed, so a failed placement
            // leaves the current bed standing.
            if (old != null) ZNetScene.instance.Destroy(old);
            // Example: at BedLevel 2 the ashwood_bed is placed at the tier 2+ offset, then the
            // level becomes 3 and 3 is written to ws_mod_bed and TentOwned.
            tent.BedLevel++;
            ModuleSystem.WriteRootModule(tent, TentState.KeyModBed, tent.BedLevel);
            TentOwned.AddBedTier(tent, tent.BedLevel);
            Jotunn.Logger.LogInfo("[WS] Bed upgraded to tier " + tent.BedLevel + " in tent "
                + tent.TentId + " (sleep once to claim spawn).");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        // Remove the bed.
        public static bool Remove(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord tent;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out tent) || tent == null)
            { ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing"); return false; }
            if (tent.BedLevel <= 0)
            { ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing"); return false; }
            GameObject old = WorkbenchModule.FindModule(tent, ModKind);
            Vector3 freed = Vector3.zero;
            bool hadSpawn = false;
            Bed bed = old != null ? old.GetComponent<Bed>() : null;
            // The spawn point is read before the destroy, while the Bed component still exists.
            if (bed != null) { freed = bed.GetSpawnPoint(); hadSpawn = true; }
            if (old != null)
            {
                ZNetScene.instance.Destroy(old);
                // Dropping it from tent.Pieces keeps the record from listing the destroyed object.
                tent.Pieces.Remove(old);
            }
            tent.BedLevel = 0;
            ModuleSystem.WriteRootModule(tent, TentState.KeyModBed, 0);
            // Tiers stay owned: removing an upgraded bed does not relock it.
            if (hadSpawn) TentPacker.ClearSpawnIfLocal(freed);
            Jotunn.Logger.LogInfo("[WS] Bed removed from tent " + tent.TentId + " (tiers kept owned).");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_decor_removed");
            return true;
        }

        // Local offset of the tier 1 bed from the tent root.
        private static readonly Vector3 LocalOffset = new Vector3(0f, 0.34f, -3.2f);
    }
}
