/*
 * Builds and removes up to two cooking spits in the player's tent, each at its own fixed slot and
 * tagged cook:0 or cook:1 by slot index. CookCount is both the number of standing spits and the
 * slot for the next one, so spits are added and removed last-in, first-out. Build takes no
 * materials while CookCount is below TentOwned.CookMax. Spits are refused while a cauldron stands,
 * which mirrors the spit check in CauldronModule.Build.
 */
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Systems;
using Logger = Jotunn.Logger;

namespace WanderersShelter.Modules
{
    // Two independent cooking spits (piece_cookingstation, vanilla fire code).
    internal static class CookModule
    {
        public const string ModKind = "cook";
        /// <summary>
        /// Equals the two entries in Slots; Build refuses at this count.
        /// </summary>
        public const int MaxSpits = 2;
        public const float SlotYaw = 186f;

        /// <summary>
        /// Slot positions relative to the tent frame, indexed by CookCount at build time; both use
        /// SlotYaw.
        /// </summary>
        private static readonly Vector3[] Slots = new[]
        {
            new Vector3(4.12f, 0.34f, 3.28f),
            new Vector3(4.12f, 0.34f, 3.81f)
        };

        internal static Vector3 SlotFor(int i)
        {
            // Clamped: any index above 1 gets the second slot, any below 0 the first.
            return Slots[Mathf.Clamp(i, 0, Slots.Length - 1)];
        }

        public static Dictionary<string, int> Cost()
        {
            // Wood 2 is the fallback handed to PrefabCost together with the vanilla
            // piece_cookingstation prefab.
            return ModuleSystem.PrefabCost(ModuleSystem.FindVanillaPrefab("piece_cookingstation"),
                new Dictionary<string, int> { { "Wood", 2 } });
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

            if (rec.CookCount >= MaxSpits)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_cook_max");
                return false;
            }

            if (rec.CauldronLevel > 0)   // Exclusivity: pot and spits share one slot.
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_slot_busy_cook");
                Logger.LogInfo("[WS] Cook denied: cauldron stands in tent " + rec.TentId + ".");
                return false;
            }

            Vector3 root;
            Quaternion rot;
            if (!ModuleSystem.GetTentFrame(rec, out root, out rot))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }

            // With CookMax 2 and CookCount 0 the build is free; with CookMax 1 and CookCount 1 it
            // costs materials.
            bool owned = TentOwned.CookMax(rec) > rec.CookCount;
            var cost = Cost();
            // Owned path (after a removal): rebuilt free of charge.
            if (!owned && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }

            GameObject prefab = ModuleSystem.FindVanillaPrefab("piece_cookingstation");
            if (prefab == null)
            {
                Logger.LogWarning("[WS] Cook: vanilla piece_cookingstation missing.");
                return false;
            }

            // On the owned path nothing is consumed, matching the skipped cost check above.
            if (!owned && !ModuleSystem.Consume(player, cost)) { return false; }

            GameObject piece = ModuleSystem.PlaceModule(player, rec, root, rot, prefab,
                SlotFor(rec.CookCount), SlotYaw, ModKind + ":" + rec.CookCount);
            if (piece == null)
            {
                // Null instead of the cost on the owned path, because nothing was taken.
                ModuleSystem.Refund(player, owned ? null : cost);
                return false;
            }

            // Count, root value and paid record change only after the piece exists.
            rec.CookCount++;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModCook, rec.CookCount);
            TentOwned.SetCookMax(rec, rec.CookCount);
            Logger.LogInfo("[WS] Spit built in tent " + rec.TentId + " (total " + rec.CookCount + ").");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        // Management removal: no refund. TentOwned.SetCookMax is left
        // standing on purpose -> the rebuild is free.
        public static bool Remove(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            if (rec.CookCount <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            GameObject spit = null;
            // The last spit built goes first: with CookCount 2 the search is for cook:1.
            int idx = rec.CookCount - 1;
            string want = ModKind + ":" + idx;
            foreach (GameObject piece in rec.Pieces)
            {
                if (piece == null) { continue; }
                ZNetView view = piece.GetComponent<ZNetView>();
                if (view != null && view.GetZDO() != null && view.GetZDO().GetString(TentState.KeyModKind, "") == want)
                {
                    spit = piece;
                    break;
                }
            }

            // When no piece carries the tag, the count still drops by one and true is returned, so
            // the record matches the pieces that remain.
            if (spit == null)
            {
                rec.CookCount = idx;
                ModuleSystem.WriteRootModule(rec, TentState.KeyModCook, rec.CookCount);
                return true;
            }

            // Destroyed through ZNetScene, then taken out of the record's list.
            ZNetScene.instance.Destroy(spit);
            rec.Pieces.Remove(spit);
            rec.CookCount = idx;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModCook, rec.CookCount);
            Logger.LogInfo("[WS] Spit removed from tent " + rec.TentId + " (total " + rec.CookCount + ").");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_decor_removed");
            return true;
        }
    }
}
