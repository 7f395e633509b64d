/*
 * Runs tent operations either directly, when no remote server exists, or as a keyed request to the
 * server that is answered by an acknowledgement. Op and OpClaimSend create a key, store it in
 * Pending and send the package; HandleServerReceive checks and applies it, records the key in
 * Applied and calls SendAck; HandleClientReceive settles the matching Pending or TimedOut entry.
 * Tick must run regularly on the client so that unanswered requests are refunded and moved to
 * TimedOut. Register must succeed first, because Rpc stays null otherwise. LastSend is shared by
 * both send paths, so a claim and any other op share one two-second cooldown per player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using WanderersShelter.Items;
using WanderersShelter.Modules;
using Logger = Jotunn.Logger;

namespace WanderersShelter.Systems
{
    // Request/response for tent ops.
    // In single player or on the server an op runs directly (ExecuteLocal). A client checks
    // the op against its own registry view, consumes the cost, then sends
    // key+op+tentId+pid+arg to the server. The server answers a known key with ok again,
    // verifies that the sender owns the claimed player, resolves the tent by tentId (never
    // by a player-supplied position), checks ownership, runs the op and always responds
    // with an ack (ok + optional localized message key, plus pack data for a pack).
    // The client refunds and shows the message on a denial, a send error or a timeout; an ok
    // that arrives after the timeout is still applied, and takes back what the timeout refunded.
    internal static class TentRPC
    {
        /// <summary>
        /// Both peers register under this name, and Jotunn routes packages to the handlers by it.
        /// </summary>
        public const string RpcName = "TentOp";

        // Op codes (ASCII, safe as ZPackage strings).
        public const string OpBuildWorkbench = "build_workbench";
        public const string OpBuildForge = "build_forge";
        public const string OpBuildStorage = "build_storage";
        public const string OpBuildBed = "build_bed";
        public const string OpBuildDecor = "build_decor";
        public const string OpUpgradeCamp = "up_camp";
        public const string OpUpgradeWb = "up_wb";
        public const string OpUpgradeForge = "up_forge";
        public const string OpUpgradeStor = "up_stor";
        public const string OpUpgradeBed = "up_bed";
        public const string OpPack = "pack";
        public const string OpClaim = "claim";
        public const string OpAccSet = "acc_set";
        public const string OpUnbuildDecor = "unbuild_decor";
        public const string OpBuildCook = "build_cook";
        public const string OpUnbuildCook = "unbuild_cook";
        public const string OpBuildCauldron = "build_cauldron";
        public const string OpUpgradeCauldron = "up_cauldron";
        public const string OpUnbuildCauldron = "unbuild_cauldron";
        public const string OpBuildBlackforge = "build_blackforge";
        public const string OpUpgradeBlackforge = "up_blackforge";
        public const string OpUnbuildBed = "unbuild_bed";
        /// <summary>
        /// Every op string needs a case in ExecuteLocal to run at all. A client-sent op also needs
        /// a MirrorDeny case, because that switch's default denies unknown ops before sending, and
        /// a CostFor case if it costs anything.
        /// </summary>
        public const string OpUnbuildStor = "unbuild_stor";

        /// <summary>
        /// Stays null until Register succeeds. Op then refunds and returns false, and SendAck does
        /// nothing.
        /// </summary>
        internal static CustomRPC Rpc;

        // Set while the server executes a verified op on behalf of a client.
        internal static bool ServerExecuting;

        /// <summary>
        /// Call once at startup. If it fails, the mod runs only the local execution paths.
        /// </summary>
        public static void Register()
        {
            try
            {
                // OnServerReceive handles requests arriving at the server, and OnClientReceive
                // handles the acks coming back to the requesting client.
                Rpc = NetworkManager.Instance.AddRPC(RpcName, OnServerReceive, OnClientReceive);
                Logger.LogInfo("[WS] TentRPC registered.");
            }
            catch (Exception ex)
            {
                // Safe failure: the mod still works in SP/local mode.
                Logger.LogWarning("[WS] TentRPC registration failed (local-only mode): " + ex.Message);
            }
        }

        // ---------- op on the caller's own tent ----------
        public static bool OpOwn(Player player, string op, string arg)
        {
            if (player == null || string.IsNullOrEmpty(op)) return false;
            // Rebuilding first makes the lookup by player id see the current set of tents.
            TentRegistry.Rebuild();
            if (!TentRegistry.TryGet(player.GetPlayerID(), out TentRecord own) || own == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // Forwards the tent's id, not its position, so a remote request is resolved on the
            // server by id.
            return Op(player, own.TentId, op, arg);
        }

        /// <summary>
        /// A claim has no tent id and no cost, so this path skips the registry guards and resource
        /// checks that Op performs. Its pending entry carries a null Cost.
        /// </summary>
        public static bool OpClaimSend(Player player)
        {
            if (player == null) return false;
            try
            {
                // With no ZNet instance, or on the server itself, there is nobody to ask, so the
                // claim runs at once.
                if (ZNet.instance == null || ZNet.instance.IsServer())
                {
                    return TentPacker.ClaimNearest(player, out _);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("[WS] RPC server check failed, local fallback: " + ex.Message);
                return TentPacker.ClaimNearest(player, out _);
            }
            long pid = player.GetPlayerID();
            DateTime now = DateTime.UtcNow;
            // Uses the same LastSend entry as Op, so a claim also blocks other ops for the lock
            // period, and other ops block a claim.
            if (LastSend.TryGetValue(pid, out DateTime lockUntil) && now < lockUntil)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_cooldown");
                return false;
            }
            // The 32-hex-digit key identifies this request in Pending, TimedOut and Applied, and
            // is echoed in the ack.
            string key = Guid.NewGuid().ToString("N");
            Pending[key] = new PendingOp
            {
                Op = OpClaim,
                TentId = "",
                Cost = null,
                ExpireUtc = now + AckTimeout
            };
            // The lock is set before sending and is not cleared when the send throws, so even a
            // failed attempt waits two seconds.
            LastSend[pid] = now + SendLock;
            try
            {
                // The field order key, op, tentId, pid, arg must match the reads in
                // HandleServerReceive. A claim writes empty strings for tentId and arg.
                ZPackage pkg = new ZPackage();
                pkg.Write(key);
                pkg.Write(OpClaim);
                pkg.Write("");
                pkg.Write(pid);
                pkg.Write("");
                Rpc.SendPackage(ZRoutedRpc.instance.GetServerPeerID(), pkg);
                Logger.LogInfo("[WS] RPC sent: claim key=" + key + ".");
                // True only means the request was sent. The real outcome arrives later through
                // HandleClientReceive.
                return true;
            }
            catch (Exception ex)
            {
                Pending.Remove(key);
                Logger.LogWarning("[WS] RPC send failed: " + ex.Message);
                return false;
            }
        }

        // ---------- client entry point ----------
        public static bool Op(Player player, string tentId, string op, string arg)
        {
            if (player == null || string.IsNullOrEmpty(tentId) || string.IsNullOrEmpty(op)) return false;
            // A null arg is normalised so the package write and the string comparisons in the
            // switches always get a string.
            if (arg == null) arg = "";

            // SP/local or server: no one to ask, apply directly.
            try
            {
                // Same local shortcut as OpClaimSend: single player or the server applies the op
                // directly, without a cost step here.
                if (ZNet.instance == null || ZNet.instance.IsServer())
                    return ExecuteLocal(player, tentId, op, arg);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("[WS] RPC server check failed, local fallback: " + ex.Message);
                return ExecuteLocal(player, tentId, op, arg);
            }

            long pid = player.GetPlayerID();
            DateTime now = DateTime.UtcNow;
            if (LastSend.TryGetValue(pid, out DateTime lockUntil) && now < lockUntil)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_cooldown");
                return false;
            }

            // Guards on the client's registry view, consume here (instant feedback),
            // the ack handler refunds on failure.
            TentRegistry.Rebuild();
            if (!TentRegistry.TryGetByTentId(tentId, out TentRecord rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            // An OwnerId of 0 counts as unowned, so any player passes. The server applies the same
            // rule.
            if (rec.OwnerId != 0 && rec.OwnerId != pid)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_not_owner");
                return false;
            }
            // Null means allowed. Otherwise the value is the localised message key to show.
            string deny = MirrorDeny(rec, op, arg);
            // The server destroys the shelter before the kit comes back, so a pack needs a free slot first.
            if (deny == null && op == OpPack && !player.GetInventory().HaveEmptySlot()) deny = "$msg_ws_pack_unsafe";
            if (deny != null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, deny);
                return false;
            }

            // Null means the op has no cost, and an empty dictionary means the tier is already
            // owned. Both skip the resource check and the consume step.
            Dictionary<string, int> cost = CostFor(op, arg, rec);
            if (cost != null && cost.Count > 0)
            {
                if (!ModuleSystem.HasResources(player, cost))
                {
                    ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                    return false;
                }
                // A failed Consume returns false without showing a message.
                if (!ModuleSystem.Consume(player, cost))
                    return false;
            }

            // This check comes after consuming, so the cost has to be handed back here.
            if (Rpc == null)
            {
                Logger.LogWarning("[WS] RPC not registered; refunding.");
                ModuleSystem.Refund(player, cost);
                return false;
            }

            string key = Guid.NewGuid().ToString("N");
            // The stored Cost is exactly what was consumed, so Tick, a denial ack or a send
            // failure can refund the same amounts.
            Pending[key] = new PendingOp
            {
                Op = op,
                TentId = tentId,
                Cost = cost,
                ExpireUtc = now + AckTimeout
            };
            LastSend[pid] = now + SendLock;
            try
            {
                ZPackage pkg = new ZPackage();
                pkg.Write(key);
                pkg.Write(op);
                pkg.Write(tentId);
                pkg.Write(pid);
                pkg.Write(arg);
                // Routed to the server's OnServerReceive.
                Rpc.SendPackage(ZRoutedRpc.instance.GetServerPeerID(), pkg);
                Logger.LogInfo("[WS] RPC sent: " + op + " " + arg + " tent=" + tentId + " key=" + key + ".");
                return true;
            }
            catch (Exception ex)
            {
                // Removing the entry before refunding keeps Tick from refunding this op a second
                // time.
                Pending.Remove(key);
                ModuleSystem.Refund(player, cost);
                Logger.LogWarning("[WS] RPC send failed, refunded: " + ex.Message);
                return false;
            }
        }

        // ---------- direct execution, per op ----------
        private static bool ExecuteLocal(Player player, string tentId, string op, string arg)
        {
            // Each module call acts on the given player, and only OpAccSet uses tentId. Decor ops
            // pass arg as the decor kind, and access ops pass it as a "module=0|1" setting. On the
            // server, HandleServerReceive wraps this call with ServerExecuting.
            switch (op)
            {
                case OpBuildWorkbench: return WorkbenchModule.Build(player);
                case OpBuildForge: return ForgeModule.Build(player);
                case OpBuildStorage: return StorageModule.Build(player);
                case OpBuildBed: return BedModule.Build(player);
                case OpBuildDecor: return DecorModule.Build(player, arg);
                case OpUpgradeCamp: return TentLevelSystem.Upgrade(player);
                case OpUpgradeWb: return WorkbenchModule.Upgrade(player);
                case OpUpgradeForge: return ForgeModule.Upgrade(player);
                case OpUpgradeStor: return StorageModule.Upgrade(player);
                case OpUpgradeBed: return BedModule.Upgrade(player);
                case OpPack: return TentPacker.Pack(player);
                // The claim message is discarded here. Only the server path forwards it in the
                // ack.
                case OpClaim: return TentPacker.ClaimNearest(player, out _);
                case OpAccSet: return TentAccess.ApplySet(player, tentId, arg);
                case OpUnbuildDecor: return DecorModule.Remove(player, arg);
                case OpBuildCook: return CookModule.Build(player);
                case OpUnbuildCook: return CookModule.Remove(player);
                case OpBuildCauldron: return CauldronModule.Build(player);
                case OpUpgradeCauldron: return CauldronModule.Upgrade(player);
                case OpUnbuildCauldron: return CauldronModule.Remove(player);
                case OpBuildBlackforge: return BlackforgeModule.Build(player);
                case OpUpgradeBlackforge: return BlackforgeModule.Upgrade(player);
                case OpUnbuildBed: return BedModule.Remove(player);
                case OpUnbuildStor: return StorageModule.Remove(player);
                default:
                    Jotunn.Logger.LogWarning("[WS] RPC: unknown op '" + op + "'.");
                    return false;
            }
        }

        // ---------- client op key mirror (denial keys for instant feedback) ----------
        private static string MirrorDeny(TentRecord rec, string op, string arg)
        {
            // Gives instant feedback from the client's own view; the server decides for real. For
            // example, OpUpgradeWb with WorkbenchLevel 0 yields "$msg_ws_need_bench", and with
            // WbExt equal to WorkbenchModule.MaxExt it yields "$msg_ws_level_max".
            switch (op)
            {
                case OpBuildWorkbench: return rec.WorkbenchLevel <= 0 ? null : "$msg_ws_mod_exists";
                case OpBuildForge: return rec.ForgeLevel <= 0 ? null : "$msg_ws_mod_exists";
                case OpBuildStorage: return rec.StorageLevel <= 0 ? null : "$msg_ws_mod_exists";
                case OpBuildBed: return rec.BedLevel <= 0 ? null : "$msg_ws_mod_exists";
                case OpBuildDecor:
                    // Decor has two limits, checked in this order. The total count is checked
                    // against the cap for the tent level, then the count of this kind against that
                    // kind's limit. If the total is already at the cap, the kind does not matter.
                    if (rec.DecorCount >= TentLevelSystem.DecorCap(rec.TentLevel)) return "$msg_ws_decor_cap";
                    return DecorModule.CountKind(rec, arg) < DecorModule.LimitFor(arg) ? null : "$msg_ws_mod_exists";
                case OpUpgradeCamp: return rec.TentLevel < TentLevelSystem.MaxLevel ? null : "$msg_ws_level_max";
                case OpUpgradeWb: return rec.WorkbenchLevel <= 0 ? "$msg_ws_need_bench" : (rec.WbExt < WorkbenchModule.MaxExt ? null : "$msg_ws_level_max");
                case OpUpgradeForge: return rec.ForgeLevel <= 0 ? "$msg_ws_need_forge" : (rec.ForgeExt < ForgeModule.MaxExt ? null : "$msg_ws_level_max");
                case OpUpgradeStor: return rec.StorageLevel <= 0 ? "$msg_ws_tent_nothing" : (rec.StorageLevel < StorageModule.MaxTier ? null : "$msg_ws_level_max");
                case OpUpgradeBed: return rec.BedLevel <= 0 ? "$msg_ws_tent_nothing" : (rec.BedLevel < BedModule.MaxTier ? null : "$msg_ws_level_max");
                // Pack and claim have no registry guard. The pack free-slot check is done
                // separately in Op.
                case OpPack: return null;
                case OpClaim: return null;
                case OpAccSet: return !ValidAccArg(arg) ? "$msg_ws_rpc_denied" : null;
                case OpUnbuildDecor: return (!DecorModule.Catalog.ContainsKey(arg) || rec.DecorKinds == null || !rec.DecorKinds.Contains(arg)) ? "$msg_ws_tent_nothing" : null;
                // Cooking spits and the cauldron share one slot. Spits are refused while a
                // cauldron exists, and a cauldron is refused while any spit exists.
                case OpBuildCook: return rec.CookCount >= CookModule.MaxSpits ? "$msg_ws_cook_max" : (rec.CauldronLevel > 0 ? "$msg_ws_slot_busy_cook" : null);
                case OpUnbuildCook: return rec.CookCount > 0 ? null : "$msg_ws_tent_nothing";
                case OpBuildCauldron: return rec.CauldronLevel > 0 ? "$msg_ws_mod_exists" : (rec.CookCount > 0 ? "$msg_ws_slot_busy_cauldron" : null);
                case OpUpgradeCauldron: return rec.CauldronLevel <= 0 ? "$msg_ws_need_cauldron" : (rec.CaldExt < CauldronModule.MaxExt ? null : "$msg_ws_level_max");
                case OpUnbuildCauldron: return rec.CauldronLevel > 0 ? null : "$msg_ws_tent_nothing";
                case OpBuildBlackforge: return rec.BlackforgeLevel <= 0 ? null : "$msg_ws_mod_exists";
                case OpUpgradeBlackforge: return rec.BlackforgeLevel <= 0 ? "$msg_ws_need_blackforge" : (rec.BlackforgeExt < BlackforgeModule.MaxExt ? null : "$msg_ws_level_max");
                case OpUnbuildBed: return rec.BedLevel > 0 ? null : "$msg_ws_tent_nothing";
                case OpUnbuildStor: return rec.StorageLevel > 0 ? null : "$msg_ws_tent_nothing";
                // An unrecognised op is denied here, so it never reaches the server from a client.
                default: return "$msg_ws_rpc_denied";
            }
        }


        // Access arg grammar: "module=0|1" with a known module name.
        private static bool ValidAccArg(string arg)
        {
            // Examples: " Forge = 1 " trims and lowercases to "forge" and "1", and passes if
            // "forge" is in TentAccess.Modules. "forge=1=0" splits into three parts and fails.
            // "forge=2" fails on the value.
            if (string.IsNullOrEmpty(arg)) return false;
            string[] parts = arg.Split('=');
            if (parts.Length != 2) return false;
            string mod = parts[0].Trim().ToLowerInvariant();
            string v = parts[1].Trim();
            if (Array.IndexOf(TentAccess.Modules, mod) < 0) return false;
            return v == "0" || v == "1";
        }

        // arg-aware cost lookup (consumed on send, refunded on failure).
        private static Dictionary<string, int> CostFor(string op, string arg, TentRecord rec)
        {
            // An empty dictionary means TentOwned reports the tier as already owned, so it is
            // free. Null means the op costs nothing at all. Op treats both as nothing to consume,
            // and the refund paths receive the same value.
            switch (op)
            {
                case OpBuildWorkbench: return WorkbenchModule.Cost();
                case OpBuildForge: return ForgeModule.Cost();
                case OpBuildStorage: return TentOwned.IsStorTier(rec, 1) ? new Dictionary<string, int>() : StorageModule.Cost();
                case OpBuildBed: return TentOwned.IsBedTier(rec, 1) ? new Dictionary<string, int>() : BedModule.Cost();
                case OpBuildDecor: return TentOwned.IsDecor(rec, arg) ? new Dictionary<string, int>() : DecorModule.CostFor(arg);
                case OpUpgradeCamp: return TentLevelSystem.UpgradeCost();
                case OpUpgradeWb: return WorkbenchModule.UpgradeCost(rec.WbExt);
                case OpUpgradeForge: return ForgeModule.UpgradeCost(rec.ForgeExt);
                // The tier checked is the next one up. With StorageLevel 2, tier 3 is checked; if
                // it is not owned, StorageModule.UpgradeCost(2) is charged.
                case OpUpgradeStor: return TentOwned.IsStorTier(rec, rec.StorageLevel + 1) ? new Dictionary<string, int>() : StorageModule.UpgradeCost(rec.StorageLevel);
                case OpUpgradeBed: return TentOwned.IsBedTier(rec, rec.BedLevel + 1) ? new Dictionary<string, int>() : BedModule.UpgradeCost(rec.BedLevel);
                case OpAccSet: return null;
                case OpUnbuildDecor: return null;
                // A spit is free while TentOwned.CookMax exceeds the current count. For example, a
                // CookMax of 2 with CookCount 1 makes it free, while CookCount 2 charges
                // CookModule.Cost().
                case OpBuildCook: return (TentOwned.CookMax(rec) > rec.CookCount) ? new Dictionary<string, int>() : CookModule.Cost();
                case OpUnbuildCook: return null;
                case OpBuildCauldron: return TentOwned.IsCauldron(rec) ? new Dictionary<string, int>() : CauldronModule.Cost();
                // The current CaldExt is passed unchanged to both TentOwned.IsCald and
                // CauldronModule.UpgradeCost.
                case OpUpgradeCauldron: return TentOwned.IsCald(rec, rec.CaldExt) ? new Dictionary<string, int>() : CauldronModule.UpgradeCost(rec.CaldExt);
                case OpUnbuildCauldron: return null;
                // The blackforge, workbench and forge paths always charge, with no TentOwned
                // check.
                case OpBuildBlackforge: return BlackforgeModule.Cost();
                case OpUpgradeBlackforge: return BlackforgeModule.UpgradeCost(rec.BlackforgeExt);
                case OpUnbuildBed: return null;
                case OpUnbuildStor: return null;
                case OpClaim:
                    return null;
                default:
                    return null;
            }
        }

        // ---------- per-frame tick: refund timed-out ops ----------
        public static void Tick()
        {
            // Expected to run every frame on the client. With nothing pending, it returns at once.
            if (Pending.Count == 0) return;
            try
            {
                DateTime now = DateTime.UtcNow;
                // Keys are collected first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws.
                List<string> expired = new List<string>();
                foreach (KeyValuePair<string, PendingOp> kv in Pending)
                    if (now >= kv.Value.ExpireUtc) expired.Add(kv.Key);
                foreach (string key in expired)
                {
                    if (!Pending.TryGetValue(key, out PendingOp po)) continue;
                    Pending.Remove(key);
                    // Kept so that HandleClientReceive can still recognise a late ack. Entries
                    // leave TimedOut only when an ack for their key arrives.
                    TimedOut[key] = po; // a late ack is still applied
                    // The refund goes to the local player, which on a client is the player who
                    // sent the op.
                    Player player = Player.m_localPlayer;
                    if (player != null)
                    {
                        // Example: an op sent at time t with a 20-second AckTimeout and no ack is
                        // refunded on the first Tick at or after t+20s.
                        ModuleSystem.Refund(player, po.Cost);
                        ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_rpc_timeout");
                    }
                    Jotunn.Logger.LogWarning("[WS] RPC timeout: " + po.Op + " tent=" + po.TentId + " key=" + key + ", refunded.");
                }
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] RPC tick failed: " + ex.Message);
            }
        }

        // ---------- server handler ----------
        private static IEnumerator OnServerReceive(long sender, ZPackage package)
        {
            // Jotunn RPC handlers are coroutines, so the synchronous handler runs completely
            // before the single yield.
            HandleServerReceive(sender, package);
            yield return null;
        }

        private static void HandleServerReceive(long sender, ZPackage package)
        {
            // Declared outside the try so the catch can still ack with the key. It stays "" if
            // reading the package failed.
            string key = "";
            string op = "";
            try
            {
                // The reads follow the write order in Op and OpClaimSend exactly.
                key = package.ReadString();
                op = package.ReadString();
                string tentId = package.ReadString();
                long requester = package.ReadLong();
                string arg = package.ReadString();

                // Pruning first means a key older than ten minutes is no longer treated as a
                // duplicate.
                PruneApplied();
                if (Applied.TryGetValue(key, out DateTime doneAt))
                {
                    // Idempotent duplicate: original ack may have been lost.
                    // ok=true so a known-applied op is never refunded.
                    Jotunn.Logger.LogInfo(string.Format("[WS] RPC dup {0} key={1} from {2}: re-ACK ok.", op, key, sender));
                    // A repeated key is not executed again, and the client gets ok with no pack
                    // data.
                    SendAck(sender, key, true, "", null);
                    return;
                }

                // The claimed player id is accepted only if the sending peer owns that player's
                // network object.
                Player requesterPlayer = FindRequester(sender, requester);
                if (requesterPlayer == null)
                {
                    Jotunn.Logger.LogWarning(string.Format("[WS] RPC denied: sender {0} has no player with id {1} (op {2}).", sender, requester, op));
                    SendAck(sender, key, false, "$msg_ws_pack_denied", null);
                    return;
                }

                TentRegistry.Rebuild();
                // Claim is handled before the tent id lookup, because it carries an empty tentId.
                if (op == OpClaim)
                {
                    // Claim searches by the player's position, not a stored tent;
                    // ownership is decided inside ClaimNearest.
                    bool claimed = TentPacker.ClaimNearest(requesterPlayer, out string claimMsg);
                    // Only a successful claim is recorded, so a denied claim is never re-acked as
                    // ok.
                    if (claimed) Applied[key] = DateTime.UtcNow;
                    Jotunn.Logger.LogInfo(string.Format("[WS] RPC claim: ok={0} tent req by {1} key={2}.", claimed, requesterPlayer.GetPlayerID(), key));
                    // A successful claim forwards its own message, which may be null and is then
                    // written as "". A failed claim falls back to the generic denial when
                    // ClaimNearest gave no message.
                    SendAck(sender, key, claimed, claimed ? claimMsg : (claimMsg ?? "$msg_ws_rpc_denied"), null);
                    return;
                }
                if (!TentRegistry.TryGetByTentId(tentId, out TentRecord rec) || rec == null)
                {
                    SendAck(sender, key, false, "$msg_ws_tent_nothing", null);
                    return;
                }
                // Ownership is read from the tent's live ZNetView state rather than from the
                // registry record. The op is refused if that state cannot be read.
                TentRoot tentRoot = TentRoot.FindFor(rec);
                if (tentRoot == null ||
                    !TentState.TryRead(tentRoot.GetComponent<ZNetView>(), out _, out long ownerPid, out _))
                {
                    SendAck(sender, key, false, "$msg_ws_pack_unsafe", null);
                    return;
                }
                // Same rule as on the client: owner 0 is open to anyone.
                if (ownerPid != 0 && ownerPid != requesterPlayer.GetPlayerID())
                {
                    Jotunn.Logger.LogInfo(string.Format("[WS] RPC denied: player {0} is not owner {1} (op {2} tent={3}).", requesterPlayer.GetPlayerID(), ownerPid, op, tentId));
                    SendAck(sender, key, false, "$msg_ws_pack_denied", null);
                    return;
                }

                TentPacker.PackData packData = null;
                // The try/finally clears ServerExecuting even when an op throws, so the flag is
                // set only for the duration of this one call.
                ServerExecuting = true;
                bool ok;
                try
                {
                    // Pack goes through PackEx to get PackData, which SendAck appends to the ack
                    // so the requesting client can create the kit.
                    if (op == OpPack)
                        ok = TentPacker.PackEx(requesterPlayer, true, out packData);
                    else
                        ok = ExecuteLocal(requesterPlayer, tentId, op, arg);
                }
                finally { ServerExecuting = false; }

                if (ok)
                {
                    Applied[key] = DateTime.UtcNow;
                    Jotunn.Logger.LogInfo("[WS] RPC applied: " + op + " tent=" + tentId + " key=" + key + ".");
                    SendAck(sender, key, true, "", packData);
                }
                else
                {
                    // A failed pack may carry its own FailKey; every other failure gets the
                    // generic denial.
                    string denyKey = (packData != null && !string.IsNullOrEmpty(packData.FailKey))
                        ? packData.FailKey : "$msg_ws_rpc_denied";
                    Jotunn.Logger.LogInfo("[WS] RPC denied by guards: " + op + " tent=" + tentId + " key=" + key + ".");
                    SendAck(sender, key, false, denyKey, null);
                }
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] RPC server handler failed: " + ex.Message);
                // The nested try keeps a failing ack send from escaping the handler.
                try { SendAck(sender, key, false, "$msg_ws_rpc_denied", null); } catch { }
            }
        }

        // ---------- client ack handler ----------
        private static IEnumerator OnClientReceive(long sender, ZPackage package)
        {
            HandleClientReceive(sender, package);
            yield return null;
        }

        private static void HandleClientReceive(long sender, ZPackage package)
        {
            try
            {
                // Only these three fields are always present. The pack fields follow only for a
                // pack op whose ack is ok.
                string key = package.ReadString();
                bool ok = package.ReadBool();
                string msgKey = package.ReadString();

                // A late ack, after the timeout refunded the op, is still applied.
                bool late = !Pending.TryGetValue(key, out PendingOp po);
                // Pending is checked first, then TimedOut. A key in neither list is ignored.
                if (late && !TimedOut.TryGetValue(key, out po)) return; // unknown ack
                // Removing from both lists means each key is settled once, and a later ack with
                // the same key is dropped as unknown.
                Pending.Remove(key);
                TimedOut.Remove(key);

                Player player = Player.m_localPlayer;
                if (po.Op == OpPack && ok)
                {
                    // These reads must follow the write order in SendAck's packData block.
                    string blueprint = package.ReadString();
                    string invData = package.ReadString();
                    int slotX = package.ReadInt();
                    int slotY = package.ReadInt();
                    Vector3 bedPos = package.ReadVector3();
                    bool hasBed = package.ReadBool();
                    string acc = package.ReadString();
                    string own = package.ReadString();
                    if (player != null)
                    {
                        // If ObjectDB or the kit prefab is missing, no kit is given and nothing is
                        // logged.
                        GameObject kitPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(TentKit.ItemName) : null;
                        if (kitPrefab != null)
                        {
                            bool gave = TentPacker.GiveKit(player, kitPrefab, blueprint, invData, new Vector2i(slotX, slotY), acc, own);
                            if (gave)
                            {
                                // The spawn point at the bed position is cleared only after the
                                // kit was actually handed over.
                                if (hasBed) TentPacker.ClearSpawnIfLocal(bedPos);
                                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_packed");
                                // TentRegistry.SuppressVanishUntil is set to 30 seconds ahead,
                                // right after the server has packed the shelter.
                                TentRegistry.SuppressVanishUntil = DateTime.UtcNow + TimeSpan.FromSeconds(30);
                                Jotunn.Logger.LogInfo("[WS] RPC pack ok: key=" + key + ", kit taken.");
                            }
                            else
                                Jotunn.Logger.LogWarning("[WS] RPC pack ok but kit NOT taken (key=" + key + ").");
                        }
                    }
                }
                else if (player != null)
                {
                    // This branch also receives pack denials, since the branch above takes a pack
                    // only when ok.
                    if (!ok)
                    {
                        // A late denial is not refunded, because Tick already refunded it. For
                        // example, a timeout at 20 seconds followed by a denial at 25 seconds only
                        // shows the message.
                        if (!late) ModuleSystem.Refund(player, po.Cost);
                        ModuleSystem.Say(player, MessageHud.MessageType.Center, string.IsNullOrEmpty(msgKey) ? "$msg_ws_rpc_denied" : msgKey);
                        Jotunn.Logger.LogInfo("[WS] RPC denied: " + po.Op + " key=" + key + ", refunded.");
                    }
                    else
                    {
                        // A late success takes back the timeout's refund. The result of Consume is
                        // not checked.
                        if (late) ModuleSystem.Consume(player, po.Cost); // the timeout refunded it
                        Jotunn.Logger.LogInfo("[WS] RPC ok: " + po.Op + " key=" + key + ".");
                        if (!string.IsNullOrEmpty(msgKey))
                            ModuleSystem.Say(player, MessageHud.MessageType.Center, msgKey);
                    }
                }
                // Runs for every recognised ack, even when there is no local player.
                TentMenu.RefreshView();
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] RPC client handler failed: " + ex.Message);
            }
        }

        // Sends the ack (plus pack data, if any) back to the requesting peer.
        private static void SendAck(long target, string opKey, bool ok, string msg, TentPacker.PackData packData)
        {
            // Without a registered RPC, no ack is sent at all.
            if (Rpc == null) return;
            ZPackage pkg = new ZPackage();
            pkg.Write(opKey ?? "");
            pkg.Write(ok);
            pkg.Write(msg ?? "");
            // The pack fields are appended only when packData is non-null, which happens only for
            // a successful pack.
            if (packData != null)
            {
                pkg.Write(packData.Blueprint ?? "");
                pkg.Write(packData.InvData ?? "");
                pkg.Write(packData.Slot.x);
                pkg.Write(packData.Slot.y);
                pkg.Write(packData.BedPos);
                pkg.Write(packData.HasBed);
                pkg.Write(packData.Acc ?? "");
                pkg.Write(packData.Own ?? "");
            }
            Rpc.SendPackage(target, pkg);
        }

        /// <summary>
        /// Returns the first player whose id matches claimedPid and whose ZDO owner is the sending
        /// peer. Example: if peer 5 claims player id 9 but that player's ZDO is owned by peer 7,
        /// the loop logs a mismatch and returns null, and the request is denied.
        /// </summary>
        private static Player FindRequester(long sender, long claimedPid)
        {
            try
            {
                foreach (Player p in Player.GetAllPlayers())
                {
                    if (p == null || p.GetPlayerID() != claimedPid) continue;
                    ZNetView nview = p.GetComponent<ZNetView>();
                    ZDO zdo = nview != null ? nview.GetZDO() : null;
                    if (zdo != null && zdo.GetOwner() == sender) return p;
                    // Matching pid with a non-matching ZDO owner: log, do not trust.
                    Jotunn.Logger.LogWarning(string.Format("[WS] RPC sender mismatch: peer {0} claims player {1} (ZDO owner {2}).", sender, claimedPid, zdo));
                }
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] RPC requester lookup failed: " + ex.Message);
            }
            return null;
        }

        // Forgets applied keys older than ten minutes.
        private static void PruneApplied()
        {
            try
            {
                // Ten minutes is far longer than the 20-second AckTimeout. A key repeated after
                // this window runs as a new request.
                DateTime cutoff = DateTime.UtcNow - TimeSpan.FromMinutes(10);
                List<string> expired = new List<string>();
                foreach (KeyValuePair<string, DateTime> kv in Applied)
                {
                    if (kv.Value < cutoff) expired.Add(kv.Key);
                }
                foreach (string k in expired) Applied.Remove(k);
            }
            catch { }
        }

        /// <summary>
        /// Client side: key to op awaiting an ack, with the cost to refund.
        /// </summary>
        private static readonly Dictionary<string, PendingOp> Pending = new Dictionary<string, PendingOp>();
        /// <summary>
        /// Client side: ops that Tick has refunded, held until their ack arrives.
        /// </summary>
        private static readonly Dictionary<string, PendingOp> TimedOut = new Dictionary<string, PendingOp>();
        /// <summary>
        /// Server side: key to the time the op was applied, used to re-ack duplicates and pruned
        /// after ten minutes.
        /// </summary>
        private static readonly Dictionary<string, DateTime> Applied = new Dictionary<string, DateTime>();
        /// <summary>
        /// Player id to the time before which a new send from that player is refused.
        /// </summary>
        private static readonly Dictionary<long, DateTime> LastSend = new Dictionary<long, DateTime>();
        /// <summary>
        /// Minimum spacing between sends from one player, applied before each send regardless of
        /// its outcome.
        /// </summary>
        private static readonly TimeSpan SendLock = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Time allowed for an ack before Tick refunds the op and moves it to TimedOut.
        /// </summary>
        private static readonly TimeSpan AckTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Cost is null for ops with no cost, such as claim. TentId is "" for a claim.
        /// </summary>
        private class PendingOp
        {
            public Dictionary<string, int> Cost;
            public DateTime ExpireUtc;
            public string Op = "";
            public string TentId = "";
        }
    }
}
