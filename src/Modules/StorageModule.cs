/*
 * Manages a player's tent storage chest as a single module that is built at tier 1, upgraded one
 * tier at a time up to tier 6, and removed. Build, Upgrade and Remove each rebuild the tent
 * registry, look up the caller's TentRecord by player ID and check its StorageLevel before doing
 * anything. Build and Upgrade check and charge materials before placing a piece, and refund the
 * charge if placement fails. The chest is found again on every call through
 * WorkbenchModule.FindModule with the storage kind. Its level is written both to the record and to
 * the tent root under ws_mod_storage. Tiers recorded in TentOwned are entered again without
 * charge.
 */
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Config;
using WanderersShelter.Systems;

namespace WanderersShelter.Modules
{
    /// <summary>
    /// Wanderer's Shelter — tiered storage: a vanilla chest placed at a
    /// fixed offset in the tent frame, persisted through the module system.
    /// It remembers which tier it is; upgrades and removal refuse to delete
    /// the items it holds.
    /// </summary>
    internal static class StorageModule
    {
        /// <summary>
        /// Kind label passed to placement and to FindModule, so Upgrade and Remove locate the same
        /// chest that Build placed.
        /// </summary>
        public const string ModKind = "storage";

        // Fixed spot in the tent frame, square on tent axes.
        private static readonly Vector3 LocalOffset = new Vector3(3.8f, 0.34f, -4.2f);
        private const float LocalYaw = 0f;    // same way as the tent

        /// <summary>Tiered storage: one module, upgraded in place.
        /// 0 none; 1 wood, 2 barrel, 3 chest, 4 blackmetal, 5 grausten,
        /// 6 warderobe.</summary>
        public const int MaxTier = 6;

        /// <summary>
        /// Maps a tier to a vanilla prefab name. Tiers 2 to 6 each have their own name, and every
        /// other value, including 0, 1 and anything above 6, gives the wooden chest.
        /// </summary>
        internal static string TierPrefabName(int tier)
        {
            switch (tier)
            {
                case 6: return "piece_chest_warderobe";
                case 5: return "piece_chest_grausten";
                case 4: return "piece_chest_blackmetal";
                case 3: return "piece_chest";
                case 2: return "piece_chest_barrel";
                default: return "piece_chest_wood";
            }
        }

        /// <summary>
        /// Resolves the live prefab for a tier. Any tier of 6 or more yields the warderobe, and
        /// tier 1 or below searches the same three names as Prefab and Build.
        /// </summary>
        internal static GameObject TierPrefab(int tier)
        {
            // Only the wooden tier has fallbacks.
            if (tier >= 6) return ModuleSystem.FindVanillaPrefab("piece_chest_warderobe");
            if (tier == 5) return ModuleSystem.FindVanillaPrefab("piece_chest_grausten");
            if (tier == 4) return ModuleSystem.FindVanillaPrefab("piece_chest_blackmetal");
            if (tier == 3) return ModuleSystem.FindVanillaPrefab("piece_chest");
            if (tier == 2) return ModuleSystem.FindVanillaPrefab("piece_chest_barrel");
            return ModuleSystem.FindVanillaPrefab("piece_chest_wood", "piece_chest", "Container");
        }

        /// <summary>Which tier a live chest prefab represents.</summary>
        internal static int TierForPrefab(string prefabName)
        {
            // Inverse of the tier names, with piece_chest_private counted as tier 4 alongside
            // blackmetal. Any name not listed gives 0, the value StorageLevel uses for no chest.
            switch (prefabName)
            {
                case "piece_chest_wood": return 1;
                case "piece_chest_barrel": return 2;
                case "piece_chest": return 3;
                case "piece_chest_private": return 4;
                case "piece_chest_blackmetal": return 4;
                case "piece_chest_grausten": return 5;
                case "piece_chest_warderobe": return 6;
                default: return 0;
            }
        }

        /// <summary>Cost to upgrade tier->tier+1: the target prefab's cost,
        /// with config rates times the new tier as the fallback.</summary>
        public static Dictionary<string, int> UpgradeCost(int tier)
        {
            // The target is the next tier's prefab, so UpgradeCost(2) prices the tier 3 chest. The
            // fallback scales with that target tier: from tier 2, with StorageWood at 10 and
            // StorageNails at 2, it is 30 Wood and 6 BronzeNails.
            var target = TierPrefab(tier + 1);
            var fallback = new Dictionary<string, int>
            {
                { "Wood", TentConfig.StorageWood.Value * (tier + 1) },
                { "BronzeNails", TentConfig.StorageNails.Value * (tier + 1) },
            };
            return ModuleSystem.PrefabCost(target, fallback);
        }

        /// <summary>Upgrade the placed chest one tier in place. Contents
        /// are moved item by item to the new chest; if something does not
        /// fit, the new chest is dropped, the cost refunded and the old
        /// chest kept. Returns true when the upgrade succeeded.</summary>
        public static bool Upgrade(Player player)
        {
            // The registry is rebuilt before the lookup. A missing or null record for the player's
            // ID ends with the nothing-here message.
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // Level 0 means no chest is standing, so there is nothing to upgrade and Build must
            // run first.
            if (rec.StorageLevel <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            if (rec.StorageLevel >= MaxTier)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_level_max");
                return false;
            }
            Vector3 worldPos; Quaternion worldRot;
            // Only the tent rotation is used below. The new chest's position comes from the old
            // chest, not from LocalOffset.
            if (!ModuleSystem.GetTentFrame(rec, out worldPos, out worldRot))
            {
                Jotunn.Logger.LogWarning("[WS] Storage upgrade: custom tent root missing.");
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }
            // The old chest is found by its storage kind among the tent's pieces. Without both the
            // piece and its inventory, the method stops before any cost is taken and only writes a
            // log entry.
            GameObject oldGo = WorkbenchModule.FindModule(rec, ModKind);
            var oldChest = oldGo != null ? oldGo.GetComponent<Container>() : null;
            Inventory oldInv = oldChest != null ? oldChest.GetInventory() : null;
            if (oldGo == null || oldInv == null)
            {
                Jotunn.Logger.LogWarning("[WS] Storage upgrade: chest piece missing.");
                return false;
            }
            var cost = UpgradeCost(rec.StorageLevel);
            // Tier already owned: free upgrade.
            bool owned = TentOwned.IsStorTier(rec, rec.StorageLevel + 1);
            if (!owned && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }
            // The prefab is resolved before Consume, so a missing prefab returns without charging
            // the player.
            var prefab = TierPrefab(rec.StorageLevel + 1);
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("[WS] Storage upgrade: tier prefab missing.");
                return false;
            }
            if (!owned && !ModuleSystem.Consume(player, cost)) return false;

            // Place the new chest first; move contents over; only then
            // delete the old piece.
            var newGo = ModuleSystem.PlaceModuleAt(
                player, rec, prefab, oldGo.transform.position,
                worldRot * Quaternion.Euler(0f, YawForTier(rec.StorageLevel + 1), 0f),
                ModKind);
            // The new chest stands at the old chest's world position, rotated by the tent rotation
            // plus YawForTier, so only tier 6 is turned by 180 degrees. A null result refunds the
            // charge and leaves the old chest in place.
            if (newGo == null)
            {
                ModuleSystem.Refund(player, owned ? null : cost);
                return false;
            }
            var newChest = newGo.GetComponent<Container>();
            // A placed piece without a Container or inventory cannot receive the contents. It is
            // destroyed and the cost refunded before any item has been moved.
            if (newChest == null || newChest.GetInventory() == null)
            {
                ZNetScene.instance.Destroy(newGo);
                ModuleSystem.Refund(player, owned ? null : cost);
                Jotunn.Logger.LogWarning("[WS] Storage upgrade: new chest has no Container.");
                return false;
            }
            // Iterates a copy of the item list, because RemoveItem changes the old inventory while
            // the loop runs. Null and empty stacks are skipped.
            foreach (var item in oldInv.GetAllItems().ToArray())
            {
                if (item == null || item.m_stack <= 0) continue;
                // The stack size is saved before removal, which empties the item, and set back on
                // it before it is added to the new chest.
                int moving = item.m_stack;
                oldInv.RemoveItem(item, moving);
                item.m_stack = moving;
                // At the first item the new chest refuses, that item and those moved before it go
                // back into the old chest. The new chest is then destroyed, the cost refunded, and
                // false returned with the old chest kept.
                if (!newChest.GetInventory().AddItem(item))
                {
                    oldInv.AddItem(item);              // nothing lost: put it back
                    foreach (var moved in newChest.GetInventory().GetAllItems()) oldInv.AddItem(moved);
                    ZNetScene.instance.Destroy(newGo);
                    ModuleSystem.Refund(player, owned ? null : cost);
                    Jotunn.Logger.LogWarning("[WS] Storage upgrade: contents did not fit, aborted intact.");
                    ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_pack_unsafe");
                    return false;
                }
            }
            // Contents safely on the new chest; remove the old piece now.
            ZNetScene.instance.Destroy(oldGo);
            // The old piece is destroyed only after every item has been added to the new chest.
            // The level then rises by one and is written to the root, and the new tier is marked
            // owned, so upgrading into it again costs nothing.
            rec.StorageLevel++;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModStorage, rec.StorageLevel);
            TentOwned.AddStorTier(rec, rec.StorageLevel);
            LogChestDims(newGo, rec.StorageLevel);
            Jotunn.Logger.LogInfo($"[WS] Storage upgraded to tier {rec.StorageLevel} in tent {rec.TentId}.");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        // Logs the placed chest's slot grid.
        internal static void LogChestDims(GameObject go, int tier)
        {
            // Returns without logging when the object is null or has no Container. The logged size
            // is the Container's width by height.
            var c = go != null ? go.GetComponent<Container>() : null;
            if (c == null) return;
            Jotunn.Logger.LogInfo($"[WS] Chest tier {tier}: {c.m_width}x{c.m_height} slots.");
        }

        /// <summary>
        /// Same three-name search that TierPrefab uses for tier 1 and that Build uses.
        /// </summary>
        internal static GameObject Prefab()
        {
            return ModuleSystem.FindVanillaPrefab("piece_chest_wood", "piece_chest", "Container");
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
        /// Tier 6 or higher gets 180 degrees. Every other tier, including 0, keeps LocalYaw, facing
        /// the same way as the tent.
        /// </summary>
        internal static float YawForTier(int tier)
        {
            return tier >= 6 ? 180f : LocalYaw;   // warderobe turned around
        }

        /// <summary>Build cost of the first tier.</summary>
        public static Dictionary<string, int> Cost()
        {
            // Tier 1 applies the two config rates once. UpgradeCost multiplies the same settings
            // by the target tier.
            return new Dictionary<string, int>
            {
                { "Wood", TentConfig.StorageWood.Value },
                { "BronzeNails", TentConfig.StorageNails.Value },
            };
        }

        /// <summary>Build the first storage tier: a plain wooden chest at
        /// its fixed spot in the tent frame, persisted through ModuleSystem.
        /// Returns true when a chest is now standing.</summary>
        public static bool Build(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // Any level above 0 refuses, so Build only ever creates tier 1 and higher tiers go
            // through Upgrade.
            if (rec.StorageLevel > 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_exists");
                return false;
            }
            Vector3 worldPos; Quaternion worldRot;
            if (!ModuleSystem.GetTentFrame(rec, out worldPos, out worldRot))
            {
                Jotunn.Logger.LogWarning("[WS] Storage: custom tent root missing.");
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }
            var cost = Cost();
            // Tier already owned: free rebuild.
            bool owned = TentOwned.IsStorTier(rec, 1);
            if (!owned && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }
            // The prefab is resolved before Consume, so a missing chest prefab returns without
            // charging.
            var go = ModuleSystem.FindVanillaPrefab("piece_chest_wood", "piece_chest", "Container");
            if (go == null)
            {
                Jotunn.Logger.LogWarning("[WS] Storage: no vanilla chest prefab found.");
                return false;
            }
            if (!owned && !ModuleSystem.Consume(player, cost)) return false;
            // Unlike Upgrade, placement is relative to the tent frame, applying LocalOffset and
            // LocalYaw from the tent's world position and rotation. A null result refunds the
            // charge unless tier 1 was owned.
            var placed = ModuleSystem.PlaceModule(player, rec, worldPos, worldRot, go, LocalOffset, LocalYaw, ModKind);
            if (placed == null)
            {
                ModuleSystem.Refund(player, owned ? null : cost);
                return false;
            }
            // Level 1 is set on the record and on the tent root, and tier 1 is marked owned.
            rec.StorageLevel = 1;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModStorage, 1);
            TentOwned.AddStorTier(rec, 1);
            LogChestDims(placed, 1);
            Jotunn.Logger.LogInfo($"[WS] Storage built in tent {rec.TentId}.");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        /// <summary>Remove the placed storage chest. Refused (nothing
        /// deleted) while it has contents. Owned tiers are kept.</summary>
        public static bool Remove(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            if (rec.StorageLevel <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // Only the chest found by the storage kind is checked. Any item in it refuses the
            // removal before anything is deleted.
            GameObject go = WorkbenchModule.FindModule(rec, ModKind);  // same inside-root re-find as upgrade
            Container chest = go != null ? go.GetComponent<Container>() : null;
            Inventory inv = chest != null ? chest.GetInventory() : null;
            if (inv != null && inv.GetAllItems().Count > 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_pack_storage");
                return false;
            }
            // If no chest piece is found, the level is still reset. Otherwise the piece is
            // destroyed and dropped from the tent's piece list.
            if (go != null)
            {
                ZNetScene.instance.Destroy(go);
                rec.Pieces.Remove(go);
            }
            // Level 0 lets Build run again. TentOwned is not touched, so the later tier 1 rebuild
            // is free.
            rec.StorageLevel = 0;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModStorage, 0);
            Jotunn.Logger.LogInfo($"[WS] Storage removed from tent {rec.TentId} (tiers kept owned).");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_decor_removed");
            return true;
        }

        /// <summary>True when the placed storage chest holds items - for
        /// callers that must not destroy it silently.</summary>
        public static bool HasItems(TentRecord rec)
        {
            // Checks every piece in the tent that has a Container, not only the one marked as
            // storage, and returns true at the first non-empty inventory. A null record gives
            // false.
            if (rec == null) return false;
            foreach (var go in rec.Pieces)
            {
                if (go == null) continue;
                var chest = go.GetComponent<Container>();
                if (chest == null) continue;
                var inv = chest.GetInventory();
                if (inv != null && inv.NrOfItems() > 0) return true;
            }
            return false;
        }
    }
}
