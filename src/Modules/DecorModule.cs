/*
 * Lets a player add rugs, a table and a chair to their tent and take them out again. Build and
 * Remove both rebuild the tent registry and look up the player's TentRecord by player ID. They
 * keep DecorCount, DecorKinds, the root value ws_mod_decor and the root's blueprint kind list
 * matched to the pieces that were placed. Build checks, in order, the key, the per-kind limit, the
 * level cap, the tent frame, the cost and the prefab before it charges anything, so a refusal at
 * any of those steps takes nothing from the inventory. Each kind sets its own spot and turn: three
 * kinds have fixed spots, and the others cycle through eight slots.
 */
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Config;
using WanderersShelter.Systems;

namespace WanderersShelter.Modules
{
    internal static class DecorModule
    {
        public const string ModKind = "decor";

        // Catalog key -> vanilla prefab name
        public static readonly Dictionary<string, string> Catalog = new Dictionary<string, string>
        {
            { "deer", "rug_deer" },
            { "wolf", "rug_wolf" },
            { "bear", "rug_Bjorn" },
            { "lox", "rug_fur" },
            { "hare", "rug_hare" },
            { "straw", "rug_straw" },
            { "chair", "piece_chair02" },
            { "table", "piece_table" },
        };

        // fixed placement slots for the single-instance pieces
        private static readonly Vector3 TableOffset = new Vector3(3.9f, 0.34f, 1.6f);
        private static readonly Vector3 ChairOffset = new Vector3(2.7f, 0.34f, 1.6f);
        private static readonly Vector3 BearOffset = new Vector3(-3.22f, 0.34f, -3.4f);

        /// <summary>
        /// Any key other than the three single-instance kinds gets 2, even one that is not in
        /// Catalog, but Build rejects unknown keys before it reads the limit.
        /// </summary>
        public static int LimitFor(string key)
        {
            if (key == "table" || key == "chair" || key == "bear") return 1;
            return 2; // other rugs: up to 2 each
        }

        /// <summary>
        /// Counts exact, case-sensitive matches, so a tent holding deer, deer, wolf gives 2 for
        /// "deer"; a null record, a null list or an empty key counts as 0.
        /// </summary>
        public static int CountKind(TentRecord rec, string key)
        {
            if (rec == null || rec.DecorKinds == null || string.IsNullOrEmpty(key)) return 0;
            int n = 0;
            foreach (var k in rec.DecorKinds) if (k == key) n++;
            return n;
        }

        /// <summary>
        /// The index wraps over the eight x/z pairs, so index 9 gives 9 % 8 = 1, the point (0,
        /// 0.34, 1.5), and shares that slot with index 1.
        /// </summary>
        private static Vector3 SlotOffset(int index)
        {
            var xs = new[] { -2.2f, 0f, 2.2f, -2.2f, 2.2f, -1.1f, 1.1f, 0f };
            var zs = new[] { 1.5f, 1.5f, 1.5f, 3.2f, 3.2f, -1.5f, -1.5f, 0f };
            int i = index % xs.Length;
            return new Vector3(xs[i], 0.34f, zs[i]);
        }

        internal static Vector3 SlotFor(int index) { return SlotOffset(index); }

        /// <summary>
        /// Table, chair and bear rug ignore the index and always get their own spot, which works
        /// because LimitFor allows one of each; every other kind falls through to the cycling
        /// slots.
        /// </summary>
        internal static Vector3 SlotForKind(string kind, int index)
        {
            if (kind == "table") return TableOffset;
            if (kind == "chair") return ChairOffset;
            if (kind == "bear") return BearOffset;
            return SlotOffset(index);
        }

        // table, chair and bear rug are rotated a quarter turn
        internal static float YawForKind(string kind)
        {
            if (kind == "table" || kind == "chair" || kind == "bear") return 90f;
            return 0f;
        }

        /// <summary>
        /// Keys whose prefab cost has already been logged; HashSet.Add returns true only the first
        /// time, so each key is logged at most once.
        /// </summary>
        private static readonly HashSet<string> _costLogged = new HashSet<string>();

        /// <summary>Cost mirrors the vanilla prefab's own Piece costs (config only as fallback).</summary>
        public static Dictionary<string, int> CostFor(string key)
        {
            string prefabName;
            if (key != null && Catalog.TryGetValue(key, out prefabName))
            {
                var p = ModuleSystem.FindVanillaPrefab(prefabName);
                var piece = p != null ? p.GetComponent<Piece>() : null;
                if (piece != null && piece.m_resources != null && piece.m_resources.Length > 0)
                {
                    var c = new Dictionary<string, int>();
                    // Entries are keyed by the resource item's GameObject name, or by the item's
                    // own name when that is null. A later entry with the same name overwrites the
                    // amount, and null or non-positive entries are skipped.
                    foreach (var r in piece.m_resources)
                        if (r != null && r.m_resItem != null && r.m_amount > 0)
                        {
                            string n = r.m_resItem.gameObject != null
                                ? r.m_resItem.gameObject.name : r.m_resItem.name;
                            if (!string.IsNullOrEmpty(n)) c[n] = r.m_amount;
                        }
                    if (c.Count > 0)
                    {
                        if (_costLogged.Add(key))
                        {
                            var parts = new List<string>();
                            foreach (var kv in c) parts.Add(kv.Key + " x" + kv.Value);
                            Jotunn.Logger.LogInfo("[WS] Decor cost '" + key + "': " + string.Join(", ", parts.ToArray()));
                        }
                        return c;
                    }
                }
            }
            // This fallback is reached when the key is unknown, when the prefab or its Piece is
            // missing, when it lists no resources or when every entry was filtered out; the
            // amounts are read from config on each call.
            return new Dictionary<string, int>
            {
                { "Wood", TentConfig.DecorWood.Value },
                { "Resin", TentConfig.DecorResin.Value }
            };
        }

        public static bool Build(Player player, string key)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            // An unknown key shows the player no message and only logs the valid keys.
            if (string.IsNullOrEmpty(key) || !Catalog.ContainsKey(key))
            {
                Jotunn.Logger.LogInfo("[WS] Decor catalog: " + string.Join(", ", Catalog.Keys));
                return false;
            }
            // The per-kind limit is checked before the overall cap, so a second table is refused
            // with the exists message even when the tent still has room.
            if (CountKind(rec, key) >= LimitFor(key))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_exists");
                Jotunn.Logger.LogInfo("[WS] Decor denied: '" + key + "' at limit in tent " + rec.TentId + ".");
                return false;
            }
            if (rec.DecorCount >= TentLevelSystem.DecorCap(rec.TentLevel))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_decor_cap");
                Jotunn.Logger.LogInfo("[WS] Decor denied: cap " + rec.DecorCount + "/" +
                    TentLevelSystem.DecorCap(rec.TentLevel) + " at tent level " + rec.TentLevel + ". Upgrade first.");
                return false;
            }

            Vector3 rootPos; Quaternion rootRot;
            if (!ModuleSystem.GetTentFrame(rec, out rootPos, out rootRot))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }

            var cost = CostFor(key);
            // When this is true, the inventory check and the charge are both skipped, and a failed
            // placement passes null to Refund instead of the cost.
            bool owned = TentOwned.IsDecor(rec, key); // already owned: no cost
            if (!owned && !ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center,
                    "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }

            // The prefab is confirmed before Consume, so a missing prefab ends the build without
            // taking materials.
            var prefab = ModuleSystem.FindVanillaPrefab(Catalog[key]);
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("[WS] Decor: vanilla '" + Catalog[key] + "' missing.");
                return false;
            }

            if (!owned && !ModuleSystem.Consume(player, cost)) return false;

            // The slot index is the count before this piece is added, so the first rug uses slot 0
            // and the third uses slot 2.
            int slotIndex = rec.DecorCount;
            var go = ModuleSystem.PlaceModule(player, rec, rootPos, rootRot, prefab,
                SlotForKind(key, slotIndex), YawForKind(key), "decor:" + key);
            if (go == null)
            {
                ModuleSystem.Refund(player, owned ? null : cost);
                return false;
            }

            // The record changes only after placement succeeds: first the count and kind list,
            // then the root module value, the ownership and, if a root is found, the blueprint
            // kind list on its ZNetView.
            rec.DecorCount++;
            rec.DecorKinds.Add(key);
            ModuleSystem.WriteRootModule(rec, TentState.KeyModDecor, rec.DecorCount);
            TentOwned.AddDecor(rec, key);
            var dRoot = TentRoot.FindFor(rec); if (dRoot != null) TentBlueprint.WriteKinds(dRoot.GetComponent<ZNetView>(), rec.DecorKinds);
            Jotunn.Logger.LogInfo("[WS] Decor '" + key + "' built in tent " + rec.TentId + " (total " + rec.DecorCount + ").");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_built");
            return true;
        }

        public static bool Remove(Player player, string key)
        {
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            if (string.IsNullOrEmpty(key) || !Catalog.ContainsKey(key)) return false;

            // The first tracked piece whose ws_mod value equals "decor:" + key is taken, and null
            // entries in Pieces are skipped.
            GameObject target = null;
            for (int i = 0; i < rec.Pieces.Count; i++)
            {
                var go = rec.Pieces[i];
                if (go == null) continue;
                var net = go.GetComponent<ZNetView>();
                if (net != null && net.GetZDO() != null &&
                    net.GetZDO().GetString(TentState.KeyModKind, "") == "decor:" + key)
                {
                    target = go; break;
                }
            }
            if (target == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            ZNetScene.instance.Destroy(target);
            rec.Pieces.Remove(target);
            // List.Remove drops only the first matching entry, so removing one of two deer rugs
            // leaves one "deer" entry. The guard on the next line keeps the count from going below
            // zero.
            rec.DecorKinds.Remove(key);
            if (rec.DecorCount > 0) rec.DecorCount--;
            ModuleSystem.WriteRootModule(rec, TentState.KeyModDecor, rec.DecorCount);
            var rRoot = TentRoot.FindFor(rec);
            if (rRoot != null) TentBlueprint.WriteKinds(rRoot.GetComponent<ZNetView>(), rec.DecorKinds);
            Jotunn.Logger.LogInfo("[WS] Decor '" + key + "' removed from tent " + rec.TentId + " (total " + rec.DecorCount + ").");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_decor_removed");
            return true;
        }
    }
}
