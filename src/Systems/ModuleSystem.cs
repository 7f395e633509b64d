using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using WanderersShelter.L10n;

namespace WanderersShelter.Systems
{
    /// <summary>Resource checks, consume/refund and placement of tent module pieces.</summary>
    internal static class ModuleSystem
    {
        /// <summary>Message to the actor; suppressed while the server executes a peer's action.</summary>
        public static void Say(Player player, MessageHud.MessageType type, string text)
        {
            if (player == null) return;
            if (TentRPC.ServerExecuting) return;
            try { player.Message(type, text); }
            catch (System.Exception e) { Jotunn.Logger.LogWarning("[WS] Say failed: " + e.Message); }
        }

        /// <summary>Inverse of Consume: return the resources that were consumed.</summary>
        public static void Refund(Player player, Dictionary<string, int> cost)
        {
            if (player == null || cost == null || cost.Count == 0) return;
            if (TentRPC.ServerExecuting) return;
            try
            {
                var inv = player.GetInventory();
                if (inv == null || ObjectDB.instance == null) return;
                foreach (var kv in cost)
                {
                    if (kv.Value <= 0) continue;
                    var pf = ObjectDB.instance.GetItemPrefab(kv.Key);
                    if (pf == null) { Jotunn.Logger.LogWarning($"[WS] Refund: no item prefab '{kv.Key}', skipped."); continue; }
                    inv.AddItem(pf, kv.Value);
                }
                Jotunn.Logger.LogInfo("[WS] Refunded consumed resources.");
            }
            catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Refund failed: " + e.Message); }
        }

        /// <summary>True if all costs are available (does NOT consume).</summary>
        public static bool HasResources(Player player, Dictionary<string, int> cost)
        {
            if (TentRPC.ServerExecuting) return true;
            if (player == null || cost == null) return false;
            var inv = player.GetInventory();
            if (inv == null) return false;
            foreach (var kv in cost)
                if (CountAny(inv, kv.Key) < kv.Value) return false;
            return true;
        }

        /// <summary>Consume costs. Returns false (consuming nothing) if short.</summary>
        public static bool Consume(Player player, Dictionary<string, int> cost)
        {
            if (TentRPC.ServerExecuting) return true; // server never consumes a client's resources
            if (!HasResources(player, cost)) return false;

            var inv = player.GetInventory();
            foreach (var kv in cost)
            {
                int left = kv.Value;
                var all = inv.GetAllItems().ToArray();
                foreach (var it in all)
                {
                    if (left <= 0) break;
                    if (!NameMatches(it, kv.Key)) continue;
                    int take = Math.Min(it.m_stack, left);
                    if (take <= 0) continue;
                    inv.RemoveItem(it, take);
                    left -= take;
                }
                if (left > 0) return false;
            }
            return true;
        }

        /// <summary>Total stack count of items matching <paramref name="prefabName"/>.</summary>
        public static int CountAny(Inventory inv, string prefabName)
        {
            int count = 0;
            if (inv == null) return 0;
            foreach (var it in inv.GetAllItems())
                if (NameMatches(it, prefabName)) count += it.m_stack;
            return count;
        }

        /// <summary>Match an inventory item to a prefab name: first on the
        /// drop-prefab name, then on the shared name "$item_&lt;name&gt;".</summary>
        private static bool NameMatches(ItemDrop.ItemData item, string prefabName)
        {
            if (item == null || string.IsNullOrEmpty(prefabName)) return false;
            if (item.m_dropPrefab != null && item.m_dropPrefab.name == prefabName) return true;
            var sn = item.m_shared != null ? item.m_shared.m_name : null;
            return !string.IsNullOrEmpty(sn) && sn.Equals("$item_" + prefabName.ToLowerInvariant(),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <returns>Warning text listing each short resource as have/need.</returns>
        public static string MissingText(Player player, Dictionary<string, int> cost)
        {
            var list = new List<string>();
            var inv = player.GetInventory();
            foreach (var kv in cost)
            {
                int have = inv != null ? CountAny(inv, kv.Key) : 0;
                if (have < kv.Value) list.Add($"{DisplayName(kv.Key)} {have}/{kv.Value}");
            }
            return string.Join(", ", list.ToArray());
        }

        /// <summary>Human-readable name: first through the localized display name
        /// of the item prefab (<c>m_itemData.m_shared.m_name</c> → <c>Localization</c>),
        /// fallback through <see cref="PrettyName"/>.</summary>
        public static string DisplayName(string prefabName)
        {
            try
            {
                if (ObjectDB.instance != null)
                {
                    var pf = ObjectDB.instance.GetItemPrefab(prefabName);
                    var item = pf != null ? pf.GetComponent<ItemDrop>() : null;
                    var key = item != null && item.m_itemData != null && item.m_itemData.m_shared != null
                        ? item.m_itemData.m_shared.m_name : null;
                    if (!string.IsNullOrEmpty(key) && Localization.instance != null)
                    {
                        var loc = Localization.instance.Localize(key);
                        // Empty or unchanged key -> fallback.
                        if (!string.IsNullOrEmpty(loc) && loc != key) return loc;
                    }
                }
            }
            catch { /* fallback */ }
            return PrettyName(prefabName);
        }

        /// <summary>Localized name for known resource ids (fallback only — DisplayName
        /// prefers the real localized item name). Unknown ids fall through unchanged.</summary>
        public static string PrettyName(string id)
        {
            switch (id)
            {
                case "Wood": return WsLoc.T("$ws_m_mat_wood");
                case "RoundWood": return WsLoc.T("$ws_m_mat_roundwood");
                case "FineWood": return WsLoc.T("$ws_m_mat_finewood");
                case "Stone": return WsLoc.T("$ws_m_mat_stone");
                case "BronzeNails": return WsLoc.T("$ws_m_mat_bronzenails");
                case "IronNails": return WsLoc.T("$ws_m_mat_ironnails");
                case "DeerHide": return WsLoc.T("$ws_m_mat_deerhide");
                case "LeatherScraps": return WsLoc.T("$ws_m_mat_leatherscraps");
                case "Flint": return WsLoc.T("$ws_m_mat_flint");
                case "Bronze": return WsLoc.T("$ws_m_mat_bronze");
                case "Iron": return WsLoc.T("$ws_m_mat_iron");
                case "Resin": return WsLoc.T("$ws_m_mat_resin");
                case "Coal": return WsLoc.T("$ws_m_mat_coal");
                case "Frostwood": return WsLoc.T("$ws_m_mat_sprucewood");
                default: return id;
            }
        }

        /// <summary>Recipe cost read from a piece prefab's requirements.
        /// Returns <paramref name="fallback"/> when the prefab/Piece or its
        /// requirements are missing.</summary>
        public static Dictionary<string, int> PrefabCost(GameObject prefab, Dictionary<string, int> fallback)
        {
            if (prefab != null)
            {
                var piece = prefab.GetComponent<Piece>();
                if (piece != null && piece.m_resources != null && piece.m_resources.Length > 0)
                {
                    var dict = new Dictionary<string, int>();
                    foreach (var r in piece.m_resources)
                    {
                        if (r == null || r.m_resItem == null || r.m_amount <= 0) continue;
                        var key = r.m_resItem.gameObject != null
                            ? r.m_resItem.gameObject.name : r.m_resItem.name;
                        if (!string.IsNullOrEmpty(key)) dict[key] = r.m_amount;
                    }
                    if (dict.Count > 0) return dict;
                }
            }
            return fallback;
        }

        /// <summary>First cached prefab found among <paramref name="names"/>, or null.</summary>
        public static GameObject FindVanillaPrefab(params string[] names)
        {
            foreach (string n in names)
            {
                GameObject go = PrefabManager.Cache.GetPrefab<GameObject>(n);
                if (go != null) return go;
            }
            return null;
        }

        /// <summary>Instantiate a module piece in the tent's local frame, tagging it
        /// with the tent. Returns the placed instance (or null on failure).</summary>
        public static GameObject PlaceModule(Player player, TentRecord record,
            Vector3 tentOrigin, Quaternion tentYaw, GameObject prefab,
            Vector3 localOffset, float localYawDeg, string moduleKind)
        {
            if (player == null || record == null || prefab == null) return null;

            Vector3 pos = tentOrigin + tentYaw * localOffset;
            Quaternion rot = tentYaw * Quaternion.Euler(0f, localYawDeg, 0f);

            return PlaceModuleAt(player, record, prefab, pos, rot, moduleKind);
        }

        /// <summary>Instantiate a module at an explicit world pose (no local frame
        /// transformation). Shares the tent mark/track/indestructible logic with PlaceModule.</summary>
        public static GameObject PlaceModuleAt(Player player, TentRecord record,
            GameObject prefab, Vector3 pos, Quaternion rot, string moduleKind)
        {
            if (player == null || record == null || prefab == null) return null;

            var placed = UnityEngine.Object.Instantiate(prefab, pos, rot);
            if (placed == null) return null;

            var piece = placed.GetComponent<Piece>();
            if (piece != null)
            {
                try
                {
                    piece.SetCreator(player.GetPlayerID(), Splatform.PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);
                }
                catch (Exception e)
                {
                    Jotunn.Logger.LogWarning("[WS] SetCreator fallback (creator unset): " + e.Message);
                }
            }
            var wnt = placed.GetComponent<WearNTear>();
            if (wnt != null)
            {
                wnt.m_noSupportWear = false; // no decay from missing support
                wnt.OnPlaced();
            }
            var placedInterfaces = placed.GetComponents<IPlaced>();
            if (placedInterfaces != null)
                foreach (var cb in placedInterfaces) cb.OnPlaced();
            TentState.Write(placed.GetComponent<ZNetView>(), record.TentId, player.GetPlayerID(),
                record.TentLevel);
            TentState.WriteModKind(placed.GetComponent<ZNetView>(), moduleKind);
            record.Pieces.Add(placed);

            TentGround.MakeIndestructible(placed);
            if (moduleKind != "starter:fire") TentBundle.SetPieceLayer(placed); // the starter fire keeps its vanilla layer
            return placed;
        }

        /// <summary>Persists a placed module kind and level on the tent root.</summary>
        public static void WriteRootModule(TentRecord record, string moduleKey, int level)
        {
            var root = TentRoot.FindFor(record);
            if (root == null) return;
            TentState.WriteModule(root.GetComponent<ZNetView>(), moduleKey, level);
        }

        /// <summary>Tent root position and rotation; false if the root is not found.</summary>
        public static bool GetTentFrame(TentRecord record, out Vector3 origin, out Quaternion yaw)
        {
            origin = Vector3.zero; yaw = Quaternion.identity;
            var root = TentRoot.FindFor(record);
            if (root == null) return false;
            origin = root.transform.position;
            yaw = root.transform.rotation;
            return true;
        }
    }
}
