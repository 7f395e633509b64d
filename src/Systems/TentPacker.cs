/*
 * Packs a player's placed shelter back into a kit item, and also offers bulk removal of a player's
 * pieces and takeover of a nearby shelter. PackEx runs in a fixed order: rebuild the registry,
 * find the record, drop dead pieces, check ownership, verify state, refuse if someone sleeps near
 * the bed, serialize contents, check that a local pack has room for the kit, and handle the bed
 * spawn. Then it captures blueprint, slot, access flags and the ws_own string from the root,
 * destroys every piece, clears the record and gives the kit. Every refusal check runs before the
 * destroy loop. With handoff set, the captured values are returned in PackData instead of a kit
 * being given. ClearAll and ClaimNearest both scan every loaded network instance through
 * TentState.TryRead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.Items;

namespace WanderersShelter.Systems
{
    // Take-down / pack: reversal of the Place transaction, AUTHORITATIVE,
    // state-gated: destroy pieces, wipe spawn, give kit, log.

    // Hard errors: not the owner / verify state error -> world NOT touched.
    internal static class TentPacker
    {
        /// <summary>
        /// Carries everything the kit needs, so a handoff caller can deliver the kit and clear the
        /// spawn itself. Each refusal sets FailKey before returning.
        /// </summary>
        public class PackData
        {
            public bool HasBed;
            public string Blueprint = "";
            public string InvData = "";
            public string Acc = "";
            public string Own = "";
            /// <summary>
            /// (-1,-1) means no saved slot; GiveKit then skips the slot attempt.
            /// </summary>
            public Vector2i Slot = new Vector2i(-1, -1);
            public Vector3 BedPos = Vector3.zero;
            public string FailKey = "";
        }

        /// <summary>
        /// Local pack with no handoff; the captured PackData is discarded.
        /// </summary>
        public static bool Pack(Player player) { PackData d; return PackEx(player, false, out d); }

        /// <summary>
        /// Clears only the local profile's custom spawn, and only when it lies within 0.5 m of this
        /// bed's spawn point. A spawn set at another bed is kept.
        /// </summary>
        public static void ClearSpawnIfLocal(Vector3 bedPos)
        {
            try
            {
                PlayerProfile prof = Game.instance != null ? Game.instance.GetPlayerProfile() : null;
                if (prof != null && prof.HaveCustomSpawnPoint() && Vector3.Distance(prof.GetCustomSpawnPoint(), bedPos) < 0.5f)
                { prof.ClearCustomSpawnPoint(); Jotunn.Logger.LogInfo("[WS] Spawn point cleared (packed bed)."); }
            }
            catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Spawn clear failed: " + e.Message); }
        }

        public static bool PackEx(Player player, bool handoff, out PackData data)
        {
            data = new PackData();
            if (player == null) { return false; }
            long playerId = player.GetPlayerID();

            // The registry is rebuilt before the lookup so the record reflects the pieces
            // currently in the scene.
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(playerId, out rec))
            { data.FailKey = "$msg_ws_tent_nothing"; ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing"); return false; }

            // Destroyed pieces remain as null Unity references. Removing them first lets the empty
            // check detect a shelter that is already gone and drop its stale record.
            rec.Pieces.RemoveAll(delegate (GameObject go) { return go == null; });
            if (rec.Pieces.Count == 0)
            { TentRegistry.Clear(playerId); data.FailKey = "$msg_ws_tent_nothing"; ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing"); Jotunn.Logger.LogInfo("[WS] Pack: no live pieces for player " + playerId + ", record cleared."); return false; }

            // An OwnerId of 0 counts as unowned, so anyone may pack it.
            if (rec.OwnerId != 0L && rec.OwnerId != playerId)
            { data.FailKey = "$msg_ws_pack_denied"; ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_pack_denied"); Jotunn.Logger.LogInfo("[WS] Pack denied: player " + playerId + " is not owner " + rec.OwnerId + "."); return false; }

            if (!TentState.Verify(rec))
            { data.FailKey = "$msg_ws_pack_unsafe"; ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_pack_unsafe"); Jotunn.Logger.LogWarning("[WS] Pack aborted: state verify failed for tent " + rec.TentId + ", world left intact."); return false; }

            // Destruction gate: do NOT tear down the tent if someone sleeps in it.
            Vector3 bedSpawn = Vector3.zero;
            bool hasBed = false;
            // The sleep check runs only when the record has a bed level. The search centre falls
            // back from the bed module to the root and then to the packer's own position.
            if (rec.BedLevel > 0)
            {
                GameObject bedGo = WanderersShelter.Modules.WorkbenchModule.FindModule(rec, "bed");
                TentRoot bedRoot = TentRoot.FindFor(rec);
                Vector3 bedSearch = bedGo != null
                    ? bedGo.transform.position
                    : (bedRoot != null ? bedRoot.transform.position : player.transform.position);
                // Any sleeping player within 6 m of that centre blocks the pack, including the
                // packer.
                foreach (Player other in Player.GetAllPlayers())
                    if (other != null && other.IsSleeping() && Vector3.Distance(other.transform.position, bedSearch) < 6f)
                    { data.FailKey = "$msg_ws_pack_sleeping"; ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_pack_sleeping"); Jotunn.Logger.LogInfo("[WS] Pack denied: someone sleeps in tent " + rec.TentId + "."); return false; }
                Bed bed = bedGo != null ? bedGo.GetComponent<Bed>() : null;
                // The spawn is known only when the bed module carries a Bed component. Otherwise
                // hasBed stays false and no spawn is touched.
                if (bed != null) { bedSpawn = bed.GetSpawnPoint(); hasBed = true; }
            }
            // Serialize the kit BEFORE nuking: failure -> world intact, no destruction.
            string invData = "";
            // Contents are serialized before anything is destroyed, so an exception here returns
            // with all pieces still standing.
            try { invData = TentBlueprint.SaveInv(rec); }
            catch (Exception e) { data.FailKey = "$msg_ws_pack_unsafe"; ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_pack_unsafe"); Jotunn.Logger.LogWarning("[WS] Pack aborted: chest serialize failed for tent " + rec.TentId + ": " + e.Message); return false; }

            // A local pack needs the kit prefab and a free slot for the kit before anything is
            // touched.
            if (!handoff && (ObjectDB.instance.GetItemPrefab(TentKit.ItemName) == null || player.GetInventory() == null || !player.GetInventory().HaveEmptySlot()))
            { data.FailKey = "$msg_ws_pack_unsafe"; ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_pack_unsafe"); Jotunn.Logger.LogWarning("[WS] Pack aborted: no kit prefab or no free slot for the kit, tent " + rec.TentId + " left intact."); return false; }

            if (hasBed)
            {
                if (handoff) { data.BedPos = bedSpawn; data.HasBed = true; }   // owner side wipes its own profile
                else ClearSpawnIfLocal(bedSpawn);                               // pack is local: purge it right away
            }

            // Everything succeeded: read BEFORE destroying the root (its fields die with it otherwise).
            int destroyed = 0;
            // The root is among the pieces destroyed below, so its blueprint, slot, access flags
            // and ws_own must be read now.
            string bp = TentBlueprint.Save(rec);
            TentRoot tentRoot = TentRoot.FindFor(rec);
            Vector2i slot = tentRoot != null ? TentBlueprint.ReadSlot(tentRoot.GetComponent<ZNetView>()) : new Vector2i(-1, -1);
            data.Blueprint = bp; data.InvData = invData; data.Slot = slot; data.Acc = TentAccess.PackFlags(TentAccess.ReadAll(tentRoot != null ? tentRoot.GetComponent<ZNetView>() : null));
            ZNetView rootView = tentRoot != null ? tentRoot.GetComponent<ZNetView>() : null;
            ZDO rootZdo = rootView != null ? rootView.GetZDO() : null;
            data.Own = rootZdo != null ? rootZdo.GetString(TentState.KeyOwn, "") : "";
            // Pieces are removed through ZNetScene so the removal goes through the network layer;
            // destroyed counts each one.
            foreach (GameObject go in rec.Pieces)
            { if (go == null) { continue; } ZNetScene.instance.Destroy(go); destroyed++; }

            // The record is cleared after destruction so the registry keeps no references to
            // removed objects.
            TentRegistry.Clear(playerId);

            // Local pack returns the kit; on handoff the kit is returned elsewhere.
            if (!handoff)
            {
                GameObject kitPrefab = ObjectDB.instance.GetItemPrefab(TentKit.ItemName);
                if (kitPrefab != null && player.GetInventory() != null)
                {
                    if (!GiveKit(player, kitPrefab, bp, invData, slot, data.Acc, data.Own))
                    { Jotunn.Logger.LogWarning("[WS] Pack: kit NOT returned."); return false; }
                }
                else { Jotunn.Logger.LogWarning("[WS] Pack: kit prefab or inventory missing, kit NOT returned."); return false; }
            }

            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_packed");

            // Set only on the success path, 30 seconds after the current UTC time.
            TentRegistry.SuppressVanishUntil = DateTime.UtcNow + TimeSpan.FromSeconds(30);
            // An empty blueprint with five or more destroyed pieces is only logged; the pack still
            // returns true.
            if (string.IsNullOrEmpty(bp) && destroyed >= 5)
            { Jotunn.Logger.LogWarning("[WS] Pack suspicious: " + destroyed + " pieces but blueprint empty (root counters missing?) for tent " + rec.TentId + "."); }
            Jotunn.Logger.LogInfo("[WS] Shelter packed: tent=" + rec.TentId + " destroyed=" + destroyed + ", kit returned" + (string.IsNullOrEmpty(bp) ? " (plain)" : " (blueprint " + bp + ")") + ".");
            return true;
        }

        // Give kit back with custom params (blueprint = structure, invData = contents).
        // Fallback chain: original slot -> plain AddItem.
        public static bool GiveKit(Player player, GameObject kitPrefab, string blueprint, string invData, Vector2i slot, string acc = "", string own = "")
        {
            // A missing player, prefab or inventory returns false. A prefab without ItemDrop is
            // added as a plain item with no custom data.
            if (player == null || kitPrefab == null || player.GetInventory() == null) { return false; }
            ItemDrop drop = kitPrefab.GetComponent<ItemDrop>();
            // Custom keys are written onto a clone of the prefab's item data, not onto the
            // prefab's own instance.
            ItemDrop.ItemData data = drop != null ? drop.m_itemData.Clone() : null;
            if (data == null)
                return player.GetInventory().AddItem(kitPrefab, 1);
            // Each custom key is written only when its value is non-empty, so a plain pack carries
            // none of them.
            if (!string.IsNullOrEmpty(blueprint)) { data.m_customData[TentBlueprint.CustomKey] = blueprint; }
            if (!string.IsNullOrEmpty(invData)) { data.m_customData[TentBlueprint.InvKey] = invData; }
            if (!string.IsNullOrEmpty(acc)) { data.m_customData[TentAccess.AccKey] = acc; }
            if (!string.IsNullOrEmpty(own)) { data.m_customData[TentState.KeyOwn] = own; }

            // The saved slot is tried only when both coordinates are 0 or more. If that AddItem
            // fails, the plain AddItem result is returned instead.
            if (slot.x >= 0 && slot.y >= 0 && player.GetInventory().AddItem(data, slot))
            { Jotunn.Logger.LogInfo("[WS] Kit returned to slot (" + slot.x + "," + slot.y + ")."); return true; }
            return player.GetInventory().AddItem(data);
        }

        // Destroy all pieces owned by a player + clear their record.
        public static int ClearAll(Player player)
        {
            // Matching objects are collected first and destroyed after the loop, because
            // ZNetScene.Destroy removes entries from m_instances while it is being enumerated.
            if (player == null || ZNetScene.instance == null) { return 0; }
            long playerId = player.GetPlayerID();
            var doomed = new List<GameObject>();

            foreach (ZNetView view in ZNetScene.instance.m_instances.Values)
            {
                if (view == null || view.gameObject == null) { continue; }
                string tentId; long owner; int level;
                // Any piece whose stored owner matches is collected, across every tent id of that
                // player, with no distance limit.
                if (TentState.TryRead(view, out tentId, out owner, out level) && owner == playerId) { doomed.Add(view.gameObject); }
            }
            foreach (GameObject go in doomed) { ZNetScene.instance.Destroy(go); }
            TentRegistry.Clear(playerId);
            Jotunn.Logger.LogInfo("[WS] ClearAll: destroyed " + doomed.Count + " leftover pieces of player " + playerId + ".");
            return doomed.Count;
        }

        // Take over the nearest tent within 15 m from its owner.
        public static bool ClaimNearest(Player player, out string msgKey)
        {
            msgKey = "$msg_ws_rpc_denied";
            if (player == null || ZNetScene.instance == null) { return false; }
            long playerId = player.GetPlayerID();

            // Aggregate by tent id (first piece seen per tent).
            string bestId = null; long bestOwner = 0L; float bestD = 15f * 15f;
            Vector3 myPos = player.transform.position;
            var seenIds = new HashSet<string>();
            foreach (ZNetView view in ZNetScene.instance.m_instances.Values)
            {
                string tentId; long owner; int level;
                if (view == null || view.gameObject == null || !TentState.TryRead(view, out tentId, out owner, out level)) { continue; }
                // Only the first piece seen per tent id is measured. A tent whose first-seen piece
                // is 16 m away is skipped even if another of its pieces is closer.
                if (string.IsNullOrEmpty(tentId) || !seenIds.Add(tentId)) { continue; }
                float d = (view.gameObject.transform.position - myPos).sqrMagnitude;
                if (d < bestD) { bestD = d; bestId = tentId; bestOwner = owner; }
            }
            if (bestId == null) { msgKey = "$msg_ws_tent_nothing"; ModuleSystem.Say(player, MessageHud.MessageType.Center, msgKey); return false; }
            // If the requester already owns the tent, it succeeds with no writes.
            if (bestOwner == playerId) { msgKey = "$msg_ws_claimed"; ModuleSystem.Say(player, MessageHud.MessageType.Center, msgKey); Jotunn.Logger.LogInfo("[WS] Claim: tent " + bestId + " already owned by " + playerId + "."); return true; }

            // Safety: owner online => claim refused (unless running on the server).
            bool serverMode = ZNet.instance != null && ZNet.instance.IsServer();
            // Online means present in Player.GetAllPlayers. On the server this check is bypassed
            // entirely.
            bool ownerOnline = false;
            foreach (Player other in Player.GetAllPlayers()) { if (other != null && other.GetPlayerID() == bestOwner) { ownerOnline = true; break; } }
            if (!serverMode && ownerOnline) { msgKey = "$msg_ws_pack_denied"; ModuleSystem.Say(player, MessageHud.MessageType.Center, msgKey); Jotunn.Logger.LogInfo("[WS] Claim denied: tent " + bestId + " owned by live player " + bestOwner + ", requester " + playerId + "."); return false; }

            int stamped = 0;
            foreach (ZNetView view in ZNetScene.instance.m_instances.Values)
            {
                string tentId; long owner; int level;
                if (view == null || view.gameObject == null || !TentState.TryRead(view, out tentId, out owner, out level)) { continue; }
                if (tentId != bestId) { continue; }
                ZDO zdo = view.GetZDO();
                // The new owner is stored as a decimal string on every loaded piece carrying that
                // tent id. Only pieces with a ZDO are counted.
                if (zdo != null) { zdo.Set(TentState.KeyOwner, playerId.ToString()); stamped++; }
            }
            // The registry is rebuilt so it reads the newly stamped owner.
            TentRegistry.Rebuild();
            msgKey = "$msg_ws_claimed";
            ModuleSystem.Say(player, MessageHud.MessageType.Center, msgKey);
            Jotunn.Logger.LogInfo("[WS] Claim: tent " + bestId + " owner " + bestOwner + "->" + playerId + ", stamped " + stamped + " pieces.");
            return true;
        }
    }
}
