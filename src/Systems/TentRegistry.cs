/*
 * Keeps one TentRecord per owner id in a static dictionary and refreshes it from scene objects.
 * Rebuild groups every networked object that TentState recognises by owner and carries the
 * previous deploy time over. It then logs sudden drops in piece count and reads module levels from
 * the piece carrying a TentRoot, falling back to per-piece ws_mod tags. It reconciles the storage
 * tier, re-buries station extensions and re-applies ground levelling. StartDeploy stamps the
 * deploy time that IsOnCooldown measures against, and the lookup and count methods prune destroyed
 * pieces before answering.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jotunn.Managers;
using Jotunn.Entities;
using Jotunn.Configs;
using WanderersShelter.Modules;

namespace WanderersShelter.Systems;

/// <summary>
/// Map of live tents per owner, rebuilt from piece ZDOs found in the scene.
/// </summary>
internal static class TentRegistry
{
    /// <summary>
    /// Keyed by owner id, so an owner has at most one record; a later scan or StartDeploy replaces
    /// the earlier entry.
    /// </summary>
    private static readonly Dictionary<long, TentRecord> Records = new Dictionary<long, TentRecord>();

    /// <summary>Minimum gap between two deploys of a tent.</summary>
    public static readonly TimeSpan DeployCooldown = TimeSpan.FromSeconds(10);

    /// <summary>Minimum gap between ground heals (tentId → Time.time).</summary>
    private const float HealMinInterval = 30f;
    /// <summary>
    /// Keyed by TentId and holding the Time.time of the last ground heal attempt, which
    /// EnsureGround compares against HealMinInterval.
    /// </summary>
    private static readonly Dictionary<string, float> LastHeal = new Dictionary<string, float>();

    /// <summary>
    /// Silences the VANISH detector for a while (until the given UTC time).
    /// </summary>
    internal static DateTime SuppressVanishUntil = DateTime.MinValue;

    /// <summary>
    /// Live piece count per owner from the previous Rebuild, used by the VANISH probe as its
    /// baseline.
    /// </summary>
    private static readonly Dictionary<long, int> LastCounts = new Dictionary<long, int>();

    /// <summary>
    /// Scene scan: groups tent pieces by ownerId and replaces the registry
    /// entries with them (keeping the last deploy time), then restores
    /// module levels, the extension layout and the levelled ground.
    /// </summary>
    public static void Rebuild()
    {
        // Without a scene there is nothing to scan, and existing records stay untouched.
        if (ZNetScene.instance == null) return;
        // Fresh records are built only from this scan; the first recognised piece of an owner
        // fixes that record's TentId.
        var byOwner = new Dictionary<long, TentRecord>();
        foreach (var zdoView in ZNetScene.instance.m_instances.Values)
        {
            if (zdoView == null || zdoView.gameObject == null) continue;
            if (!TentState.TryRead(zdoView, out var tentId, out var ownerId, out var level)) continue;
            if (!byOwner.TryGetValue(ownerId, out var rec))
            {
                rec = new TentRecord { TentId = tentId, OwnerId = ownerId, TentLevel = level };
                byOwner[ownerId] = rec;
            }
            rec.Pieces.Add(zdoView.gameObject);
            // TentLevel ends as the highest level read from any of the owner's pieces; for
            // example, pieces tagged 1, 3 and 2 give 3.
            if (level > rec.TentLevel) rec.TentLevel = level;
        }
        foreach (var kv in byOwner)
        {
            // Replacing the record without this would lose the LastDeployUtc stamped by
            // StartDeploy, which IsOnCooldown relies on.
            if (Records.TryGetValue(kv.Key, out var old)) kv.Value.LastDeployUtc = old.LastDeployUtc;
            Records[kv.Key] = kv.Value;
        }

        // VANISH probe: an owner whose live piece count dropped by >=3 since
        // the last scan is reported. Log-only diagnostics — never revert.
        bool noLocalPlayer = Player.m_localPlayer == null; // probe runs only with a local player
        foreach (var kv in byOwner)
        {
            kv.Value.Pieces.RemoveAll(go => go == null);
            int count = kv.Value.Pieces.Count;
            // For example, 12 pieces at the last scan and 9 now is a drop of 3 and is logged
            // unless SuppressVanishUntil is still in the future; a drop of 2 is not logged.
            if (!noLocalPlayer && LastCounts.TryGetValue(kv.Key, out int last) && last - count >= 3 && DateTime.UtcNow > SuppressVanishUntil)
                Jotunn.Logger.LogWarning($"[WS] VANISH: owner {kv.Key} pieces {last}->{count} with no pack (tent {kv.Value.TentId}).");
            LastCounts[kv.Key] = count;
        }
        // Owners counted last time but absent now are treated as a drop to zero, logged when they
        // had at least 3 pieces, then removed from LastCounts so they are reported once.
        var gone = new List<long>();
        foreach (var kv in LastCounts)
        {
            if (byOwner.ContainsKey(kv.Key)) continue;
            if (!noLocalPlayer && kv.Value >= 3 && DateTime.UtcNow > SuppressVanishUntil)
                Jotunn.Logger.LogWarning($"[WS] VANISH: owner {kv.Key} pieces {kv.Value}->0 with no pack.");
            gone.Add(kv.Key);
        }
        foreach (var g in gone) LastCounts.Remove(g);

        // Module levels come from the ZDO of the piece holding the TentRoot.
        foreach (var kv in byOwner)
        {
            foreach (var p in kv.Value.Pieces)
            {
                // Only the first piece carrying a TentRoot is read, and the break below stops
                // after it; if no piece carries one, the levels keep their initial values.
                if (p == null || p.GetComponent<TentRoot>() == null) continue;
                var zview = p.GetComponent<ZNetView>();
                kv.Value.WorkbenchLevel = TentState.ReadModule(zview, TentState.KeyModWorkbench);
                kv.Value.StorageLevel = TentState.ReadModule(zview, TentState.KeyModStorage);
                kv.Value.BedLevel = TentState.ReadModule(zview, TentState.KeyModBed);
                kv.Value.DecorCount = TentState.ReadModule(zview, TentState.KeyModDecor);
                kv.Value.ForgeLevel = TentState.ReadModule(zview, TentState.KeyModForge);
                kv.Value.WbExt = TentState.ReadModule(zview, TentState.KeyModWbExt);
                kv.Value.ForgeExt = TentState.ReadModule(zview, TentState.KeyModForgeExt);
                kv.Value.BlackforgeLevel = TentState.ReadModule(zview, TentState.KeyModBlackforge);
                kv.Value.BlackforgeExt = TentState.ReadModule(zview, TentState.KeyModBlackforgeExt);
                kv.Value.CookCount = TentState.ReadModule(zview, TentState.KeyModCook);
                kv.Value.CauldronLevel = TentState.ReadModule(zview, TentState.KeyModCauldron);
                kv.Value.CaldExt = TentState.ReadModule(zview, TentState.KeyModCaldExt);
                kv.Value.DecorKinds = TentBlueprint.ReadKinds(zview);
                break;
            }
        }
        foreach (var kv in byOwner)
        {
            // This second pass over piece tags raises a station level to 1 when the root read zero
            // or less, and counts extension, cooking and decor pieces; recount only decides
            // whether the summary line is logged.
            bool recount = false;
            int wbExt = 0;
            int fgExt = 0;
            int decor = 0;
            int bfExt = 0;
            int cookAlive = 0;
            int caldExt = 0;
            var decorTags = new List<string>();
            foreach (var p in kv.Value.Pieces)
            {
                if (p == null) continue;
                // Heal pieces that lost their indestructibility.
                TentGround.MakeIndestructible(p);
                var zv = p.GetComponent<ZNetView>();
                if (zv == null || zv.GetZDO() == null) continue;
                string m = zv.GetZDO().GetString(TentState.KeyModKind, "");
                if (string.IsNullOrEmpty(m)) continue;
                // A totem piece loaded without its component gets one again, and its visuals are
                // reapplied.
                if (m == "totem" && p.GetComponent<TentTotem>() == null)
                {
                    p.AddComponent<TentTotem>();
                    TotemVisual.Apply(p);
                    Jotunn.Logger.LogInfo($"[WS] Totem re-armed in tent {kv.Value.TentId}.");
                }
                if (m == "starter:fire")
                    TentPlacer.EnsureStarterFire(p);
                // Because of the else-if chain, each piece adds to at most one counter, and a
                // station tag only matters when the root reported no level.
                if (m == "workbench" && kv.Value.WorkbenchLevel <= 0) { kv.Value.WorkbenchLevel = 1; recount = true; }
                else if (m == "storage" && kv.Value.StorageLevel <= 0) { kv.Value.StorageLevel = 1; recount = true; }
                else if (m == "bed" && kv.Value.BedLevel <= 0) { kv.Value.BedLevel = 1; recount = true; }
                else if (m == "forge" && kv.Value.ForgeLevel <= 0) { kv.Value.ForgeLevel = 1; recount = true; }
                else if (m == "blackforge" && kv.Value.BlackforgeLevel <= 0) { kv.Value.BlackforgeLevel = 1; recount = true; }
                else if (m == "cauldron" && kv.Value.CauldronLevel <= 0) { kv.Value.CauldronLevel = 1; recount = true; }
                else if (m.StartsWith("wbext")) wbExt++;
                else if (m.StartsWith("forgeext")) fgExt++;
                else if (m.StartsWith("bfext")) bfExt++;
                else if (m.StartsWith("cook:")) cookAlive++;
                else if (m.StartsWith("caldext")) caldExt++;
                else if (m.StartsWith("decor:")) { decor++; decorTags.Add(m.Substring(6)); }
            }
            // Counted pieces only ever raise the stored values, capped at the same maxima that
            // EnsureExtLayout passes to RelayoutExt; for example, 5 live wbext pieces against a
            // stored 2 give 4.
            if (wbExt > kv.Value.WbExt) { kv.Value.WbExt = Math.Min(wbExt, WorkbenchModule.MaxExt); recount = true; }
            if (fgExt > kv.Value.ForgeExt) { kv.Value.ForgeExt = Math.Min(fgExt, ForgeModule.MaxExt); recount = true; }
            if (decor > kv.Value.DecorCount) { kv.Value.DecorCount = decor; recount = true; }
            if (bfExt > kv.Value.BlackforgeExt) { kv.Value.BlackforgeExt = Math.Min(bfExt, BlackforgeModule.MaxExt); recount = true; }
            if (cookAlive > kv.Value.CookCount) { kv.Value.CookCount = Math.Min(cookAlive, CookModule.MaxSpits); recount = true; }
            if (caldExt > kv.Value.CaldExt) { kv.Value.CaldExt = Math.Min(caldExt, CauldronModule.MaxExt); recount = true; }
            // Kind list: authoritative tent-root tag; fall back to piece tags.
            if (kv.Value.DecorKinds == null || kv.Value.DecorKinds.Count == 0)
            {
                if (decorTags.Count > 0)
                {
                    // Maps catalog values back to their keys case-insensitively; when two keys
                    // share a value, the first one enumerated wins.
                    var keyByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var kc in DecorModule.Catalog)
                        if (!keyByName.ContainsKey(kc.Value)) keyByName[kc.Value] = kc.Key;
                    var keys = new List<string>();
                    foreach (var t in decorTags)
                    {
                        // A tag is accepted either as a catalog value or as a catalog key, and
                        // unknown tags are dropped.
                        string low = (t ?? "").Trim().ToLowerInvariant();
                        if (keyByName.TryGetValue(low, out var k)) keys.Add(k);
                        else if (DecorModule.Catalog.ContainsKey(low)) keys.Add(low);
                    }
                    // These two keys are kept out of the fallback kind list.
                    keys.RemoveAll(k => k == "deer" || k == "wolf");
                    kv.Value.DecorKinds = keys;
                    recount = true;
                }
            }
            if (recount)
                Jotunn.Logger.LogInfo($"[WS] Rebuild fallback: tent {kv.Value.TentId} modules from piece tags (wb={kv.Value.WorkbenchLevel} stor={kv.Value.StorageLevel} bed={kv.Value.BedLevel} forge={kv.Value.ForgeLevel} ext={kv.Value.WbExt} fext={kv.Value.ForgeExt} decor={kv.Value.DecorCount}).");
            // Storage tier lives in the physical piece; reconcile the root
            // with it on every scan.
            {
                // The prefab name, minus Unity's "(Clone)" suffix, decides the tier, and a tier of
                // zero or less leaves the root value alone.
                var sg = WorkbenchModule.FindModule(kv.Value, "storage");
                if (sg != null)
                {
                    int stg = StorageModule.TierForPrefab(sg.name.Replace("(Clone)", ""));
                    if (stg > 0 && stg != kv.Value.StorageLevel)
                    {
                        Jotunn.Logger.LogInfo($"[WS] Storage tier migrated: root {kv.Value.StorageLevel} -> physical {stg}.");
                        kv.Value.StorageLevel = stg;
                    }
                }
            }
            // Both run for every scanned owner, after the levels above are settled.
            EnsureExtLayout(kv.Value);
            EnsureGround(kv.Value);
        }
        // An owner absent from this scan keeps its record only while some earlier piece object
        // still exists.
        var missing = new List<long>();
        foreach (var kv in Records)
        {
            if (byOwner.ContainsKey(kv.Key)) continue;
            // Not seen in this scan: drop it once none of its pieces is left.
            kv.Value.Pieces.RemoveAll(go => go == null);
            if (kv.Value.Pieces.Count == 0) missing.Add(kv.Key);
        }
        foreach (var m in missing) Records.Remove(m);
    }

    private static void EnsureExtLayout(TentRecord rec)
    {
        if (rec == null) return;
        RelayoutExt(rec, "workbench", "wbext", WorkbenchModule.MaxExt, i => WorkbenchModule.ExtOffset(i));
        RelayoutExt(rec, "forge", "forgeext", ForgeModule.MaxExt, i => ForgeModule.ExtOffset(i));
        RelayoutExt(rec, "blackforge", "bfext", BlackforgeModule.MaxExt, i => BlackforgeModule.ExtOffset(i));
        RelayoutExt(rec, "cauldron", "caldext", CauldronModule.MaxExt, i => CauldronModule.ExtOffset(i));
    }

    private static void EnsureGround(TentRecord rec)
    {
        // Nothing happens when the FlattenTerrain setting is off.
        if (rec == null || !Plugin.FlattenTerrain.Value) return;
        float now = Time.time;
        // Each tent gets at most one attempt every 30 seconds of game time; the stamp is written
        // before the checks below, so an attempt that exits early also waits out the interval.
        if (LastHeal.TryGetValue(rec.TentId, out float last) && now - last < HealMinInterval) return;
        LastHeal[rec.TentId] = now;

        var root = TentRoot.FindFor(rec);
        if (root == null) return;
        Vector3 c = root.transform.position;
        // The target ground height sits 0.3 above the root. A ray cast down from 20 above,
        // reaching 60 on layer mask 1, that hits within 0.3 of the target counts as level; for
        // example, a root at y 10 gives a target of 10.3, and hits from 10.0 to 10.6 stop here.
        float level = c.y + 0.3f;

        if (Physics.Raycast(c + new Vector3(0f, 20f, 0f), Vector3.down, out RaycastHit hit, 60f, 1)
            && Mathf.Abs(hit.point.y - level) <= 0.3f) return; // still level

        GameObject lv = null;
        // The leveler is recognised by its object name. A newly created one gets the tent's id,
        // owner and level written to its ZDO, so later scans group it with this tent.
        foreach (var p in rec.Pieces)
            if (p != null && p.name == "WS_Leveler") { lv = p; break; }
        if (lv == null)
        {
            var lp = c; lp.y = level;
            lv = TentGround.CreateLeveler(lp, root.transform.rotation);
            TentState.Write(lv.GetComponent<ZNetView>(), rec.TentId, rec.OwnerId, rec.TentLevel);
            rec.Pieces.Add(lv);
            Jotunn.Logger.LogInfo($"[WS] Ground heal: leveler re-created in tent {rec.TentId}.");
        }
        // Re-poke so the heightmap picks up the leveler again.
        var tm = lv != null ? lv.GetComponent<TerrainModifier>() : null;
        if (tm != null) tm.PokeHeightmaps(true);
        // Grass clutter within a radius of 14 around the root is reset to match the changed
        // height.
        if (ClutterSystem.instance != null) ClutterSystem.instance.ResetGrass(c, 14f);
        Jotunn.Logger.LogDebug($"[WS] Ground heal: re-poked in tent {rec.TentId}.");
    }

    /// <summary>
    /// Extensions are pieces whose ws_mod tag is the prefix followed by an integer index; for
    /// example, wbext2 has index 2.
    /// </summary>
    private static void RelayoutExt(TentRecord rec, string stationKind, string tagPrefix, int maxExt, Func<int, Vector3> off)
    {
        var root = WorkbenchModule.FindModule(rec, stationKind);
        var st = root != null ? root.GetComponent<CraftingStation>() : null;
        // Without a CraftingStation on the station piece, nothing is moved.
        if (st == null) return;
        var list = new List<Tuple<int, GameObject>>();
        foreach (var p in rec.Pieces)
        {
            if (p == null) continue;
            var zv = p.GetComponent<ZNetView>();
            if (zv == null || zv.GetZDO() == null) continue;
            string t = zv.GetZDO().GetString(TentState.KeyModKind, "");
            if (t != null && t.StartsWith(tagPrefix) && int.TryParse(t.Substring(tagPrefix.Length), out int n))
                list.Add(Tuple.Create(n, p));
        }
        if (list.Count == 0) return;
        // Sorting by the parsed index gives list position i offset i, whatever numbers the tags
        // carry.
        list.Sort((a, b) => a.Item1.CompareTo(b.Item1));
        // The layout is left alone when the station already reports its base level plus one per
        // extension, up to maxExt; for example, 3 forgeext pieces want 4, so a live level of 4
        // returns here while 2 triggers the move.
        int expected = st.GetLevel(true);
        int want = 1 + Math.Min(list.Count, maxExt);
        if (expected >= want) return;
        for (int i = 0; i < list.Count; i++)
        {
            // The offset is rotated with the station so the layout follows its facing, but the y
            // of the result is overwritten below.
            Vector3 pos = root.transform.position + root.transform.rotation * off(i);
            // Extensions stay buried below the station.
            pos.y = root.transform.position.y - 3f;
            list[i].Item2.transform.position = pos;
        }
        Jotunn.Logger.LogInfo($"[WS] Extensions re-buried for {stationKind} in tent {rec.TentId} (live {expected} -> want {want}).");
    }

    /// <summary>Does this player have a live tent (any piece still exists)?</summary>
    public static bool HasActive(long playerId)
    {
        if (!Records.TryGetValue(playerId, out var rec)) return false;
        // Destroyed Unity objects compare equal to null, so pruning them first makes the answer
        // reflect objects that are still alive.
        rec.Pieces.RemoveAll(go => go == null);
        return rec.Pieces.Count > 0;
    }

    /// <summary>True if the player deployed a tent within the cooldown.</summary>
    public static bool IsOnCooldown(long playerId, out double secondsLeft)
    {
        secondsLeft = 0;
        if (!Records.TryGetValue(playerId, out var rec)) return false;
        // For example, a deploy 4 seconds ago leaves 6 seconds of the 10-second cooldown; a player
        // without a record is never on cooldown.
        double elapsed = (DateTime.UtcNow - rec.LastDeployUtc).TotalSeconds;
        if (elapsed < DeployCooldown.TotalSeconds)
        {
            secondsLeft = DeployCooldown.TotalSeconds - elapsed;
            return true;
        }
        return false;
    }

    /// <summary>Reserve the player's record before the build starts.</summary>
    public static TentRecord StartDeploy(long playerId)
    {
        // Replaces any existing record for the player with a new TentId, a 32-digit hex GUID, and
        // stamps the deploy time that IsOnCooldown measures.
        var rec = new TentRecord
        {
            TentId = Guid.NewGuid().ToString("N"),
            OwnerId = playerId,
            TentLevel = TentState.DefaultLevel,
            LastDeployUtc = DateTime.UtcNow
        };
        Records[playerId] = rec;
        return rec;
    }

    /// <summary>
    /// Returns the record as stored, without pruning destroyed pieces.
    /// </summary>
    public static bool TryGet(long playerId, out TentRecord rec) => Records.TryGetValue(playerId, out rec);

    /// <summary>Find a live record by TentId.</summary>
    public static bool TryGetByTentId(string tentId, out TentRecord rec)
    {
        rec = null;
        if (string.IsNullOrEmpty(tentId)) return false;
        // Linear scan over all owners that returns the first record with a matching TentId.
        foreach (var kv in Records)
        {
            if (kv.Value != null && kv.Value.TentId == tentId) { rec = kv.Value; return true; }
        }
        return false;
    }

    /// <summary>
    /// Removing the record also drops its deploy time, so the cooldown no longer applies to that
    /// player.
    /// </summary>
    public static void Clear(long playerId) => Records.Remove(playerId);

    /// <summary>
    /// Prunes destroyed pieces before counting, and an unknown player counts as zero.
    /// </summary>
    public static int LivePieceCount(long playerId)
    {
        if (!Records.TryGetValue(playerId, out var rec)) return 0;
        rec.Pieces.RemoveAll(go => go == null);
        return rec.Pieces.Count;
    }
}
