/*
 * Keeps, per shelter, which bed tiers, storage tiers, cauldron extension indices and decor kinds
 * it owns, plus a cook cap and a cauldron flag, as one semicolon-separated string in the root's
 * ZDO. ReadSets and WriteSets round-trip that string through ParseInto and Pack. Each Is* query
 * first runs EnsureMigrated, then answers true if either the legacy TentRecord fields or the
 * stored sets hold the item. Each Add* or Set* call reads the whole string, changes one part and
 * writes the whole string back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WanderersShelter.Modules;

namespace WanderersShelter.Systems
{
    // Per-tent owned sets, stored on the tent root in the ZDO key ws_own
    // (compact enumeration, e.g. bed:1,2,3;stor:1;cald:0,1;decor:brazier).
    //
    // Levels/wares/owner stay on TentRecord/loose keys (not touched here).
    // Legacy saves without ws_own -> EnsureMigrated pours the BedLevel/
    // StorageLevel/CaldExt/CookCount/CauldronLevel/DecorKinds (now legacy
    // hydration fields).
    internal static class TentOwned
    {
        /// <summary>
        /// Bed and Stor hold tier numbers, which migration fills from 1. Cald holds indices, which
        /// migration fills from 0. Parsing keeps CookMax within 0..2.
        /// </summary>
        public class Sets { public List<int> Bed = new List<int>(); public List<int> Stor = new List<int>(); public List<int> Cald = new List<int>(); public List<string> Decor = new List<string>(); public int CookMax; public bool Cauldron; }

        /// <summary>
        /// Never returns null. A missing view or ZDO, or an exception, yields an empty Sets.
        /// </summary>
        public static Sets ReadSets(ZNetView rootView)
        {
            Sets s = new Sets();
            try { var z = rootView != null ? rootView.GetZDO() : null; if (z == null) { return s; } ParseInto(s, z.GetString(TentState.KeyOwn, "")); } catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Owned read failed: " + e.Message); }
            return s;
        }

        /// <summary>
        /// Overwrites the whole ws_own value, so callers must pass the complete Sets they read.
        /// </summary>
        public static void WriteSets(ZNetView rootView, Sets s)
        {
            if (rootView == null || s == null) { return; }
            try { var z = rootView.GetZDO(); if (z == null) { return; } z.Set(TentState.KeyOwn, Pack(s)); } catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Owned write failed: " + e.Message); }
        }

        /// <summary>
        /// Example: Bed {1,2}, CookMax 1 and Cauldron true pack to "bed:1,2;cook:1;cauldron:1".
        /// Empty lists, a zero cap and a false flag are left out, so an empty Sets packs to "".
        /// </summary>
        public static string Pack(Sets s)
        {
            if (s == null) { return ""; }
            var parts = new List<string>();
            if (s.Bed.Count > 0) { parts.Add("bed:" + Ints(s.Bed)); }
            if (s.Stor.Count > 0) { parts.Add("stor:" + Ints(s.Stor)); }
            if (s.Cald.Count > 0) { parts.Add("cald:" + Ints(s.Cald)); }
            if (s.Decor.Count > 0) { parts.Add("decor:" + string.Join(",", s.Decor.ToArray())); }
            if (s.CookMax > 0) { parts.Add("cook:" + s.CookMax); }
            if (s.Cauldron) { parts.Add("cauldron:1"); }
            return string.Join(";", parts.ToArray());
        }

        public static Sets Parse(string raw) { Sets s = new Sets(); ParseInto(s, raw ?? ""); return s; }

        private static void ParseInto(Sets s, string raw)
        {
            if (s == null || string.IsNullOrEmpty(raw)) { return; }
            try
            {
                foreach (string seg in raw.Split(';'))
                {
                    // A segment with no colon or more than one is skipped; "decor:a:b" splits into
                    // three parts and is ignored.
                    string[] kv = seg.Split(':');
                    if (kv.Length != 2) { continue; }
                    // Keys are matched case-insensitively and unknown keys are ignored. A repeated
                    // bed, stor or cald key replaces the earlier list, while repeated decor
                    // entries accumulate.
                    string k = kv[0].Trim().ToLowerInvariant(), v = kv[1].Trim();
                    if (k == "bed") { s.Bed = IntList(v); }
                    else if (k == "stor") { s.Stor = IntList(v); }
                    else if (k == "cald") { s.Cald = IntList(v); }
                    else if (k == "decor") { foreach (string d in v.Split(',')) { string e = d.Trim().ToLowerInvariant(); if (!string.IsNullOrEmpty(e) && !s.Decor.Contains(e)) { s.Decor.Add(e); } } }
                    else if (k == "cook") { int n; if (int.TryParse(v, out n)) { s.CookMax = Math.Max(0, Math.Min(n, CookModule.MaxSpits)); } }
                    else if (k == "cauldron") { s.Cauldron = (v == "1"); }
                }
            }
            catch { }
        }

        private static string Ints(List<int> xs)
        {
            var a = new List<string>();
            foreach (int i in xs) { a.Add(i.ToString()); }
            return string.Join(",", a.ToArray());
        }

        /// <summary>
        /// Non-numbers, negatives and duplicates are dropped, so "2, x,-1,2,3" becomes [2,3].
        /// </summary>
        private static List<int> IntList(string v)
        {
            var a = new List<int>();
            foreach (string seg in v.Split(','))
            {
                int n;
                if (int.TryParse(seg.Trim(), out n) && n >= 0 && !a.Contains(n)) { a.Add(n); }
            }
            return a;
        }

        // True when no owned entry of any kind is present.
        private static bool Empty(Sets s)
        {
            return s.Bed.Count == 0 && s.Stor.Count == 0 && s.Cald.Count == 0
                && s.Decor.Count == 0 && s.CookMax <= 0 && !s.Cauldron;
        }

        // Hydrate ws_own from the legacy TentRecord fields when the root has
        // no ws_own yet; an existing ws_own is left untouched. Nothing is
        // written when the legacy fields are empty as well.
        public static void EnsureMigrated(TentRecord rec, ZNetView rootView)
        {
            if (rec == null || rootView == null) { return; }
            try
            {
                ZDO z = rootView.GetZDO();
                if (z == null) { return; }
                // A non-empty ws_own means migration has already happened. Later Add* writes are
                // therefore never overwritten by the legacy values.
                if (!string.IsNullOrEmpty(z.GetString(TentState.KeyOwn, ""))) { return; }
                var s = new Sets();
                // Legacy levels expand into full ranges: BedLevel 3 gives bed 1,2,3, and CaldExt 2
                // gives cald 0,1.
                for (int i = 1; i <= rec.BedLevel; i++) { s.Bed.Add(i); }
                for (int i = 1; i <= rec.StorageLevel; i++) { s.Stor.Add(i); }
                for (int i = 0; i < rec.CaldExt; i++) { s.Cald.Add(i); }
                if (rec.CookCount > 0) { s.CookMax = Math.Min(rec.CookCount, CookModule.MaxSpits); }
                if (rec.CauldronLevel > 0) { s.Cauldron = true; }
                if (rec.DecorKinds != null) { foreach (string k in rec.DecorKinds) { if (!string.IsNullOrEmpty(k) && !s.Decor.Contains(k)) { s.Decor.Add(k); } } }
                // With nothing to store, ws_own stays empty, so the next query runs this check
                // again.
                if (!Empty(s))
                {
                    WriteSets(rootView, s);
                    Jotunn.Logger.LogInfo("[WS] Owned migrated for tent " + rec.TentId + ": " + Pack(s) + ".");
                }
            }
            catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Owned migrate failed: " + e.Message); }
        }

        private static ZNetView RootOf(TentRecord rec)
        {
            TentRoot r = TentRoot.FindFor(rec);
            return r != null ? r.GetComponent<ZNetView>() : null;
        }

        /// <summary>
        /// The legacy level and the stored set are combined. With BedLevel 2 and ws_own "bed:4",
        /// tiers 1, 2 and 4 are true and 3 is false.
        /// </summary>
        public static bool IsBedTier(TentRecord rec, int tier) { var v = RootOf(rec); EnsureMigrated(rec, v); return (tier > 0 && tier <= rec.BedLevel) || ReadSets(v).Bed.Contains(tier); }
        /// <summary>
        /// Does nothing without a root view or for a tier of 0 or below. An already-listed tier is
        /// not added twice, but the string is still rewritten.
        /// </summary>
        public static void AddBedTier(TentRecord rec, int tier) { var v = RootOf(rec); if (v == null || tier <= 0) { return; } var s = ReadSets(v); if (!s.Bed.Contains(tier)) { s.Bed.Add(tier); } WriteSets(v, s); }

        public static bool IsStorTier(TentRecord rec, int tier) { var v = RootOf(rec); EnsureMigrated(rec, v); return (tier > 0 && tier <= rec.StorageLevel) || ReadSets(v).Stor.Contains(tier); }
        public static void AddStorTier(TentRecord rec, int tier) { var v = RootOf(rec); if (v == null || tier <= 0) { return; } var s = ReadSets(v); if (!s.Stor.Contains(tier)) { s.Stor.Add(tier); } WriteSets(v, s); }

        /// <summary>
        /// A match in the record's DecorKinds returns before any root lookup or ZDO read.
        /// </summary>
        public static bool IsDecor(TentRecord rec, string key) { if (rec != null && rec.DecorKinds != null && rec.DecorKinds.Contains(key)) { return true; } var v = RootOf(rec); EnsureMigrated(rec, v); return ReadSets(v).Decor.Contains(key ?? ""); }
        public static void AddDecor(TentRecord rec, string key) { var v = RootOf(rec); if (v == null || string.IsNullOrEmpty(key)) { return; } var s = ReadSets(v); if (!s.Decor.Contains(key)) { s.Decor.Add(key); } WriteSets(v, s); }

        /// <summary>
        /// Returns the larger of the record's cook count (capped at 2) and the stored cap.
        /// CookCount 1 with stored 2 gives 2.
        /// </summary>
        public static int CookMax(TentRecord rec) { var v = RootOf(rec); EnsureMigrated(rec, v); return Math.Max(rec != null ? Math.Min(rec.CookCount, CookModule.MaxSpits) : 0, ReadSets(v).CookMax); }
        /// <summary>
        /// Only raises the stored cap. With 2 stored, n=1 leaves 2, and n=7 clamps to 2.
        /// </summary>
        public static void SetCookMax(TentRecord rec, int n) { var v = RootOf(rec); if (v == null) { return; } var s = ReadSets(v); s.CookMax = Math.Max(s.CookMax, Math.Max(0, Math.Min(n, CookModule.MaxSpits))); WriteSets(v, s); }
        public static bool IsCauldron(TentRecord rec) { if (rec != null && rec.CauldronLevel > 0) { return true; } var v = RootOf(rec); EnsureMigrated(rec, v); return ReadSets(v).Cauldron; }
        public static void SetCauldron(TentRecord rec) { var v = RootOf(rec); if (v == null) { return; } var s = ReadSets(v); s.Cauldron = true; WriteSets(v, s); }

        /// <summary>
        /// Indices start at 0: CaldExt 2 covers 0 and 1, and any further index must be in the
        /// stored set.
        /// </summary>
        public static bool IsCald(TentRecord rec, int idx) { var v = RootOf(rec); EnsureMigrated(rec, v); return (idx >= 0 && idx < rec.CaldExt) || ReadSets(v).Cald.Contains(idx); }
        public static void AddCald(TentRecord rec, int idx) { var v = RootOf(rec); if (v == null || idx < 0) { return; } var s = ReadSets(v); if (!s.Cald.Contains(idx)) { s.Cald.Add(idx); } WriteSets(v, s); }
    }
}
