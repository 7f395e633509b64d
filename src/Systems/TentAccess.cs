using System;
using System.Collections.Generic;
using UnityEngine;
using WanderersShelter.L10n;

namespace WanderersShelter.Systems
{
    /// <summary>Per-module access control. Flags live on the tent's ROOT piece
    /// (ZDO key "ws_acc"); the owner always passes, others only if the flag is open.
    /// Defaults: workbench + forge OPEN, storage and bed CLOSED.</summary>
    internal static class TentAccess
    {
        public const string AccKey = "ws_acc";
        public static readonly string[] Modules = { "workbench", "forge", "storage", "bed" };
        private static readonly string[] Labels =
        {
            "$ws_m_mod_workbench", "$ws_m_mod_forge", "$ws_m_acc_chest_wardrobe", "$ws_m_mod_bed"
        };

        /// <summary>Player-facing label for a module.</summary>
        public static string Label(string module)
        {
            for (int i = 0; i < Modules.Length; i++)
                if (Modules[i] == module) return WsLoc.T(Labels[i]);
            return module ?? "";
        }

        public static bool DefaultFor(string module) =>
            module == "workbench" || module == "forge";

        public static Dictionary<string, bool> Defaults()
        {
            var d = new Dictionary<string, bool>();
            foreach (string m in Modules) d[m] = DefaultFor(m);
            return d;
        }

        /// <summary>Reads the flags from the ROOT ZDO (defaults if missing or malformed).</summary>
        public static Dictionary<string, bool> ReadAll(ZNetView rootView)
        {
            var d = Defaults();
            try
            {
                ZDO zdo = rootView != null ? rootView.GetZDO() : null;
                if (zdo == null) return d;
                string s = zdo.GetString(AccKey, "");
                if (string.IsNullOrEmpty(s)) return d;
                string[] seg = s.Split(',');
                if (seg.Length != Modules.Length) return d;
                for (int i = 0; i < Modules.Length; i++) d[Modules[i]] = seg[i].Trim() == "1";
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning($"[WS] Access read failed, defaults: {e.Message}");
            }
            return d;
        }

        public static void WriteAll(ZNetView rootView, Dictionary<string, bool> map)
        {
            if (rootView == null || map == null) return;
            try
            {
                ZDO zdo = rootView.GetZDO();
                if (zdo == null) return;
                zdo.Set(AccKey, PackFlags(map));
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning($"[WS] Access write failed: {e.Message}");
            }
        }

        /// <summary>Packs the flags into a comma-separated 1/0 string in
        /// <see cref="Modules"/> order; a null map packs the defaults.</summary>
        public static string PackFlags(Dictionary<string, bool> map)
        {
            if (map == null) map = Defaults();
            var segs = new List<string>();
            foreach (string m in Modules)
            {
                bool v; map.TryGetValue(m, out v);
                segs.Add(v ? "1" : "0");
            }
            return string.Join(",", segs.ToArray());
        }

        /// <summary>Maps a module kind to its access flag; unmapped kinds → "" (ungated).</summary>
        public static string ModuleForKind(string kind)
        {
            if (string.IsNullOrEmpty(kind)) return "";
            if (kind == "workbench" || kind.StartsWith("wbext")) return "workbench"; // extensions gate with their base
            if (kind == "forge" || kind.StartsWith("forgeext")) return "forge";
            if (kind == "blackforge" || kind.StartsWith("bfext")) return "forge"; // black forge joins the forge family
            if (kind == "storage") return "storage";
            if (kind == "bed") return "bed";
            return "";
        }

        /// <summary>True if the user may use this module: non-tent pieces, ungated
        /// kinds, ownerless and own tents always pass; otherwise the root flag decides.</summary>
        public static bool Allows(Player user, GameObject moduleGo)
        {
            try
            {
                if (user == null || moduleGo == null) return true;
                ZNetView zn = moduleGo.GetComponent<ZNetView>();
                if (!TentState.TryRead(zn, out string tid, out long pid, out _)) return true;
                ZDO moduleZdo = zn != null ? zn.GetZDO() : null;
                string mod = ModuleForKind(moduleZdo != null ? moduleZdo.GetString(TentState.KeyModKind, "") : "");
                if (string.IsNullOrEmpty(mod)) return true; // ungated kind
                if (pid == 0L) return true; // no owner recorded
                long uid = user.GetPlayerID();
                if (pid == uid) return true; // the owner is always home
                TentRegistry.Rebuild();
                if (!TentRegistry.TryGetByTentId(tid, out TentRecord member) || member == null) return true;
                TentRoot root = TentRoot.FindFor(member);
                if (root == null) return true;
                bool open = ReadAll(root.GetComponent<ZNetView>())[mod];
                if (!open) Jotunn.Logger.LogInfo($"[WS] Access: {mod} of tent {tid} closed for player {uid}.");
                return open;
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning($"[WS] Access check failed (allowed): {e.Message}");
                return true; // a check bug must not brick the tent
            }
        }

        /// <summary>Sets one flag on a tent's root; arg = "module=0/1". Owner only
        /// (or an ownerless tent). Returns true on success.</summary>
        public static bool ApplySet(Player req, string tentId, string arg)
        {
            if (req == null || string.IsNullOrEmpty(tentId) || string.IsNullOrEmpty(arg)) return false;
            string[] f = arg.Split('=');
            if (f.Length != 2) return false;
            string module = f[0].Trim().ToLowerInvariant();
            bool open = f[1].Trim() == "1";
            if (Array.IndexOf(Modules, module) < 0) return false;

            TentRegistry.Rebuild();
            if (!TentRegistry.TryGetByTentId(tentId, out TentRecord rec) || rec == null)
            {
                ModuleSystem.Say(req, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }
            TentRoot root = TentRoot.FindFor(rec);
            string rootId; long pid; int lvl;
            ZNetView rootView = root != null ? root.GetComponent<ZNetView>() : null;
            if (!TentState.TryRead(rootView, out rootId, out pid, out lvl))
            {
                ModuleSystem.Say(req, MessageHud.MessageType.Center, "$msg_ws_pack_unsafe");
                return false;
            }
            if (pid != 0L && pid != req.GetPlayerID())
            {
                ModuleSystem.Say(req, MessageHud.MessageType.Center, "$msg_ws_not_owner");
                return false;
            }
            var map = ReadAll(rootView);
            map[module] = open;
            WriteAll(rootView, map);
            Jotunn.Logger.LogInfo($"[WS] Access: {module}={(open ? "open" : "closed")} in tent {tentId}.");
            ModuleSystem.Say(req, MessageHud.MessageType.Center, "$msg_ws_acc_set");
            return true;
        }

        /// <summary>Restore-time flags: a valid kit string wins, otherwise
        /// defaults; one root write either way.</summary>
        public static void RestoreOrDefaults(TentRecord rec, string kitAcc)
        {
            if (rec == null) return;
            try
            {
                TentRoot root = TentRoot.FindFor(rec);
                ZNetView rootView = root != null ? root.GetComponent<ZNetView>() : null;
                if (rootView == null) return;
                var map = Defaults();
                if (!string.IsNullOrEmpty(kitAcc))
                {
                    string[] seg = kitAcc.Split(',');
                    if (seg.Length == Modules.Length)
                    {
                        for (int i = 0; i < Modules.Length; i++) map[Modules[i]] = seg[i].Trim() == "1";
                        Jotunn.Logger.LogInfo($"[WS] Access restored from kit: {kitAcc}.");
                    }
                }
                WriteAll(rootView, map);
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning($"[WS] Access restore failed: {e.Message}");
            }
        }
    }
}
