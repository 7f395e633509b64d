/*
 * Builds a cauldron at a fixed spot in the player's tent, adds up to six extension pieces one per
 * call, and can tear all of them down again. Two stores are kept apart: the tent record's
 * CauldronLevel and CaldExt describe what stands now, while TentOwned remembers what was paid for.
 * Build and Upgrade skip the resource check and the payment when TentOwned marks that piece as
 * paid. Build then calls RestoreOwnedExt to put paid extensions back at once. Remove destroys the
 * pieces and zeroes the counters but leaves TentOwned as it is, and the cauldron is refused while
 * any cooking spit stands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Systems;
using Logger = Jotunn.Logger;

namespace WanderersShelter.Modules
{
    // Cauldron (piece_cauldron) + 6 vanilla extensions
    // (Seasoning Station, Butcher Table, Boiling Pots, Mortar & Pestle,
    // Rolling Pins, Smoker).
    internal static class CauldronModule
    {
        /// <summary>
        /// Tag of the cauldron piece itself; Remove matches it together with tags that start with
        /// caldext.
        /// </summary>
        public const string ModKind = "cauldron";
        public const int MaxExt = 6;

        /// <summary>
        /// Position relative to the tent frame, close to the spit slots in CookModule, which use
        /// the same 186 degree yaw.
        /// </summary>
        private static readonly Vector3 LocalOffset = new Vector3(4.01f, 0.34f, 3.47f);
        private static readonly float LocalYaw = 186f;

        // extensions, in placement order: (1.2,0,0.5) (-1.2,0,0.5) (1.2,0,-0.6) (-1.2,0,-0.6) (0,0,1.1) (0,0,-1.1)
        private static readonly string[] ExtPrefabs = new[]
        {
            "cauldron_ext1_spice",
            "cauldron_ext3_butchertable", "cauldron_ext4_pots", "cauldron_ext5_mortarandpestle",
            "cauldron_ext6_rollingpins", "cauldron_ext7_smoker"
        };
        /// <summary>
        /// Offsets relative to the cauldron's rotation, entry n for ExtPrefabs[n]; the y value is
        /// overridden when placing.
        /// </summary>
        private static readonly Vector3[] ExtOffsets = new[]
        {
            new Vector3(1.20f, 0f, 0.50f), new Vector3(-1.20f, 0f, 0.50f),
            new Vector3(1.20f, 0f, -0.60f), new Vector3(-1.20f, 0f, -0.60f),
            new Vector3(0f, 0f, 1.10f), new Vector3(0f, 0f, -1.10f)
        };

        internal static Vector3 ExtOffset(int i)
        {
            // Clamped: i = 9 yields the last offset (0, 0, -1.1).
            return ExtOffsets[Mathf.Clamp(i, 0, ExtOffsets.Length - 1)];
        }

        internal static string ExtPrefabName(int i)
        {
            // Empty string for any index outside 0..5.
            return i >= 0 && i < ExtPrefabs.Length ? ExtPrefabs[i] : "";
        }

        internal static Vector3 Offset() { return LocalOffset; }
        internal static float YawDeg() { return LocalYaw; }

        internal static GameObject Prefab()
        {
            return ModuleSystem.FindVanillaPrefab("piece_cauldron");
        }

        public static Dictionary<string, int> Cost()
        {
            // Tin 10 is the fallback handed to PrefabCost together with the vanilla piece_cauldron
            // prefab.
            return ModuleSystem.PrefabCost(Prefab(), new Dictionary<string, int> { { "Tin", 10 } });
        }

        public static Dictionary<string, int> UpgradeCost(int built)
        {
            // built = 0 prices cauldron_ext1_spice and built = 5 prices the smoker; other indices
            // pass a null prefab with the Wood fallback.
            return ModuleSystem.PrefabCost(
                built >= 0 && built < ExtPrefabs.Length ? ModuleSystem.FindVanillaPrefab(ExtPrefabs[built]) : null,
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

            if (rec.CauldronLevel > 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_exists");
                return false;
            }

            if (rec.CookCount > 0)   // Exclusivity: spits and pot share one slot.
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_slot_busy_cauldron");
                Logger.LogInfo("[WS] Cauldron denied: spits stand in tent " + rec.TentId + ".");
                return false;
            }

            Vector3 root;
            Quaternion rot;
            if (!ModuleSystem.GetTentFrame(rec, out root, out rot))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }

            // True when TentOwned records the cauldron as paid before, which lets this build run
            // without taking materials.
            bool owned = TentOwned.IsCauldron(rec);
            var cost = Cost();
            // Owned path (after a removal): rebuilt free of charge.
            if (!owned && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }

            GameObject prefab = Prefab();
            if (prefab == null)
            {
                Logger.LogWarning("[WS] Cauldron: vanilla piece_cauldron missing.");
                return false;
            }

            // On the owned path nothing is consumed, just as the cost check above was skipped.
            if (!owned && !ModuleSystem.Consume(player, cost)) { return false; }

            GameObject piece = ModuleSystem.PlaceModule(player, rec, root, rot, prefab, LocalOffset, LocalYaw, ModKind);
            if (piece == null)
            {
                // Null instead of the cost on the owned path, because nothing was taken.
                ModuleSystem.Refund(player, owned ? null : cost);
                return false;
            }

            rec.CauldronLevel = 1;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModCauldron, 1);
            // Marks the cauldron as paid, so a rebuild after Remove takes the owned path.
            TentOwned.SetCauldron(rec);
            // Owned extension restore: cauldron extensions already paid for
            // are rebuilt together with the cauldron.
            RestoreOwnedExt(player, rec, piece);
            Logger.LogInfo("[WS] Cauldron built in tent " + rec.TentId + ".");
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

            if (rec.CauldronLevel <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_cauldron");
                return false;
            }

            // CaldExt counts built extensions and names the next index; at 6 every extension is
            // placed.
            if (rec.CaldExt >= MaxExt)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_level_max");
                return false;
            }

            GameObject pot = WorkbenchModule.FindModule(rec, ModKind);
            if (pot == null)
            {
                Logger.LogWarning("[WS] Cauldron upgrade: pot piece missing.");
                return false;
            }

            // Paid status is checked per index, so an upgrade is free only for indices that were
            // paid for before.
            bool ownedExt = TentOwned.IsCald(rec, rec.CaldExt);
            var cost = UpgradeCost(rec.CaldExt);
            // Owned extension path (after a removal): rebuilt free of charge.
            if (!ownedExt && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }

            GameObject prefab = rec.CaldExt >= 0 && rec.CaldExt < ExtPrefabs.Length
                ? ModuleSystem.FindVanillaPrefab(ExtPrefabs[rec.CaldExt])
                : null;
            if (prefab == null)
            {
                Logger.LogWarning("[WS] Cauldron upgrade: extension prefab missing.");
                return false;
            }

            if (!ownedExt && !ModuleSystem.Consume(player, cost)) { return false; }

            // 3 m below the pot's height.
            Vector3 pos = pot.transform.position + pot.transform.rotation * ExtOffsets[rec.CaldExt];
            pos.y = pot.transform.position.y - 3f;
            // The tag is zero-based, caldext0 to caldext5, which matches the prefix Remove looks
            // for.
            GameObject piece = ModuleSystem.PlaceModuleAt(player, rec, prefab, pos, pot.transform.rotation,
                "caldext" + rec.CaldExt);
            if (piece == null)
            {
                ModuleSystem.Refund(player, ownedExt ? null : cost);
                return false;
            }

            // Recorded as paid under the index just placed, before CaldExt moves on.
            TentOwned.AddCald(rec, rec.CaldExt);
            rec.CaldExt++;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModCaldExt, rec.CaldExt);
            Logger.LogInfo("[WS] Cauldron upgraded (" + rec.CaldExt + "/" + MaxExt + ") in tent " + rec.TentId + ".");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        // Teardown WITHOUT refund -- every cauldron piece is destroyed
        // (the cauldron itself + its vanilla extensions), management status flips to 0, and the
        // owned record (TentOwned) keeps each paid extension for free rebuild.
        public static bool Remove(Player player)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            // An empty tent and a tent without a cauldron give the same message.
            if (rec.CauldronLevel <= 0)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            // Pieces are collected first and destroyed in a second loop, so rec.Pieces is not
            // changed while it is being enumerated.
            var doomed = new List<GameObject>();
            foreach (GameObject piece in rec.Pieces)
            {
                if (piece == null) { continue; }
                ZNetView view = piece.GetComponent<ZNetView>();
                // Pieces without a network view or ZDO carry no ws_mod tag and are left alone.
                if (view == null || view.GetZDO() == null) { continue; }
                string kind = view.GetZDO().GetString(TentState.KeyModKind, "");
                // && binds tighter than ||, so this matches the cauldron tag or a non-null tag
                // starting with caldext; spit tags such as cook:0 do not match.
                if (kind == ModKind || kind != null && kind.StartsWith("caldext"))
                {
                    doomed.Add(piece);
                }
            }

            foreach (GameObject piece in doomed)
            {
                // Destroyed through ZNetScene, then taken out of the record's list as well.
                ZNetScene.instance.Destroy(piece);
                rec.Pieces.Remove(piece);
            }

            // Both counters return to zero, so Build and Upgrade start over, and CookModule.Build,
            // which checks CauldronLevel, allows spits again.
            rec.CauldronLevel = 0;
            rec.CaldExt = 0;
            TentRoot tentRoot = TentRoot.FindFor(rec);
            // rootView is null when no tent root is found, and is passed on as it is.
            ZNetView rootView = tentRoot != null ? tentRoot.GetComponent<ZNetView>() : null;
            TentState.WriteModule(rootView, TentState.KeyModCauldron, 0);
            TentState.WriteModule(rootView, TentState.KeyModCaldExt, 0);
            // TentOwned.SetCauldron/AddCald intentionally NOT cleared -> the rebuild is free.
            Logger.LogInfo("[WS] Cauldron removed from tent " + rec.TentId + " (owned kept).");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_decor_removed");
            return true;
        }

        /// <summary>
        /// Places every extension index that TentOwned marks as paid around the new pot, without
        /// charging. CaldExt rises to one past the highest index placed: with paid indices 0 and 2,
        /// both placed, it ends at 3. Any exception is logged and swallowed, so Build still reports
        /// success with the cauldron standing.
        /// </summary>
        private static void RestoreOwnedExt(Player player, TentRecord rec, GameObject pot)
        {
            try
            {
                // Bounded by both MaxExt and the table size, so ExtPrefabs and ExtOffsets are
                // never indexed past their end.
                for (int i = 0; i < MaxExt && i < ExtPrefabs.Length; i++)
                {
                    if (!TentOwned.IsCald(rec, i))
                    {
                        continue;
                    }

                    GameObject prefab = ModuleSystem.FindVanillaPrefab(ExtPrefabs[i]);
                    // A missing prefab skips only that index; the remaining indices are still
                    // tried.
                    if (prefab == null || pot == null)
                    {
                        continue;
                    }

                    Vector3 pos = pot.transform.position + pot.transform.rotation * ExtOffsets[i];
                    pos.y = pot.transform.position.y - 3f;
                    GameObject piece = ModuleSystem.PlaceModuleAt(player, rec, prefab, pos, pot.transform.rotation,
                        "caldext" + i);
                    // Only a placed piece raises CaldExt, and it never lowers it.
                    if (piece != null && i >= rec.CaldExt)
                    {
                        rec.CaldExt = i + 1;
                    }
                }

                // The root value is written only when at least one extension counts; otherwise
                // nothing is written here.
                if (rec.CaldExt > 0)
                {
                    TentRoot tentRoot = TentRoot.FindFor(rec);
                    TentState.WriteModule(tentRoot != null ? tentRoot.GetComponent<ZNetView>() : null, TentState.KeyModCaldExt, rec.CaldExt);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("[WS] Cauldron owned-ext restore failed: " + ex.Message);
            }
        }
    }
}
