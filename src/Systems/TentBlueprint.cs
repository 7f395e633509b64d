/*
 * Turns a tent's module levels, decor kinds and chest contents into compact strings and back, and
 * rebuilds a tent from them. Save and SaveInv produce the layout and inventory strings. TryParse
 * and LoadInv decode them, and Apply takes the decoded values, places modules on the tent frame,
 * refills or spills chest items and writes the new levels to the tent's root ZDO.
 * WriteSlot/ReadSlot and WriteKinds/ReadKinds store the grid cell and decor list on that ZDO as
 * plain comma strings. Esc, SplitEsc and Unesc form the escaping scheme the inventory string
 * relies on, so the three must change together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Jotunn.Managers;
using UnityEngine;

namespace WanderersShelter.Systems
{
    /// <summary>Player-saved tent layout: save/load of modules, decor and chest contents.</summary>
    internal static class TentBlueprint
    {
        /// <summary>
        /// ZDO and data key names; values already stored under these strings are only found again
        /// while the strings stay the same.
        /// </summary>
        public const string CustomKey = "ws_bp";
        public const string InvKey = "ws_inv";
        public const string DecorListKey = "ws_mod_decorlist";
        public const string SlotKey = "ws_slot"; // grid cell this tent occupies, "col,row"

        /// <summary>
        /// Stores the cell as "col,row", so (3,5) becomes "3,5"; with no view or no ZDO nothing is
        /// written.
        /// </summary>
        public static void WriteSlot(ZNetView rootView, Vector2i slot)
        {
            if (rootView == null) return;
            ZDO z = rootView.GetZDO();
            if (z == null) return;
            z.Set(SlotKey, slot.x + "," + slot.y);
        }

        /// <summary>
        /// Returns (-1,-1) whenever the cell cannot be read: no view, no ZDO, no stored value, a
        /// non-numeric part or a negative coordinate.
        /// </summary>
        public static Vector2i ReadSlot(ZNetView rootView)
        {
            Vector2i none = new Vector2i(-1, -1);
            if (rootView == null) return none;
            ZDO z = rootView.GetZDO();
            if (z == null) return none;
            // An unset key gives "", which splits into one part and so fails the length check;
            // "3,5" yields (3,5) while "-1,2" or "3,5,7" yields (-1,-1).
            string[] parts = z.GetString(SlotKey, "").Split(',');
            int cx, cy;
            return (parts.Length == 2 && int.TryParse(parts[0], out cx)
                    && int.TryParse(parts[1], out cy) && cx >= 0 && cy >= 0)
                ? new Vector2i(cx, cy) : none;
        }

        /// <summary>Encode the tent's module levels (+ decor kinds) to a string; "" if it is
        ///  an unmodified base tent.</summary>
        public static string Save(TentRecord rec)
        {
            if (rec == null) return "";
            // The tent counts as modified when its level is above the base level 1 or when any
            // value tested here is above zero or the decor list is non-empty; a base tent encodes
            // to "" so callers can tell there is nothing to save.
            bool any = rec.TentLevel > 1 || rec.WorkbenchLevel > 0 || rec.StorageLevel > 0
                       || rec.BedLevel > 0 || rec.ForgeLevel > 0 || rec.WbExt > 0
                       || rec.BlackforgeLevel > 0
                       || rec.CookCount > 0 || rec.CauldronLevel > 0
                       || (rec.DecorKinds != null && rec.DecorKinds.Count > 0);
            if (!any) return "";
            string kinds = rec.DecorKinds != null ? string.Join(",", rec.DecorKinds.ToArray()) : "";
            // Version 4 layout has 14 '|'-separated fields, in order: version, tent level,
            // workbench, storage, bed, forge, workbench ext, forge ext, blackforge, blackforge
            // ext, cook count, cauldron, cauldron ext, then the comma-joined decor kinds; TryParse
            // reads them back by these positions.
            return "4|" + rec.TentLevel + "|" + rec.WorkbenchLevel + "|" + rec.StorageLevel
                   + "|" + rec.BedLevel + "|" + rec.ForgeLevel + "|" + rec.WbExt
                   + "|" + rec.ForgeExt + "|" + rec.BlackforgeLevel + "|" + rec.BlackforgeExt
                   + "|" + rec.CookCount + "|" + rec.CauldronLevel + "|" + rec.CaldExt
                   + "|" + kinds;
        }

        /// <summary>Decode a saved layout; older format versions 1-3 are still accepted.</summary>
        public static bool TryParse(string s, out int tentLevel, out int wb, out int stor,
            out int bed, out int forge, out int wbext, out int forgeext,
            out int bf, out int bfext,
            out int cook, out int cauldron, out int caldext,
            out List<string> kinds)
        {
            // Every out value gets its base-tent default first, so a false return or a short older
            // string still leaves usable zeros and tent level 1.
            tentLevel = 1; wb = 0; stor = 0; bed = 0; forge = 0; wbext = 0; forgeext = 0;
            bf = 0; bfext = 0;
            cook = 0; cauldron = 0; caldext = 0;
            kinds = new List<string>();
            if (string.IsNullOrEmpty(s)) return false;
            string[] f = s.Split('|');
            // Needs at least six fields and a known version tag; anything else, including an
            // unknown version number, is rejected.
            if (f.Length < 6 || (f[0] != "1" && f[0] != "2" && f[0] != "3" && f[0] != "4")) return false;
            // A field that is not a number makes int.TryParse store 0 instead of keeping the
            // default; for the tent level that 0 is raised back to 1 by the clamp below.
            int.TryParse(f[1], out tentLevel);
            int.TryParse(f[2], out wb);
            int.TryParse(f[3], out stor);
            int.TryParse(f[4], out bed);
            string kindsStr = "";
            // Only a full 14-field version 4 string reads the blackforge, cook and cauldron
            // fields; a version 4 string with fewer fields falls through to the branches below,
            // which then read by field count alone.
            if (f[0] == "4" && f.Length >= 14)
            {
                int.TryParse(f[5], out forge);
                int.TryParse(f[6], out wbext);
                int.TryParse(f[7], out forgeext);
                int.TryParse(f[8], out bf);
                int.TryParse(f[9], out bfext);
                int.TryParse(f[10], out cook);
                int.TryParse(f[11], out cauldron);
                int.TryParse(f[12], out caldext);
                kindsStr = f[13];
            }
            else if (f[0] == "3" && f.Length >= 9)
            {
                // Versions 3 and 2 (below) read the same nine-field layout: forge, workbench ext
                // and forge ext, then the decor list in field 8.
                int.TryParse(f[5], out forge);
                int.TryParse(f[6], out wbext);
                int.TryParse(f[7], out forgeext);
                kindsStr = f[8];
            }
            else if (f[0] == "2" && f.Length >= 9)
            {
                int.TryParse(f[5], out forge);
                int.TryParse(f[6], out wbext);
                int.TryParse(f[7], out forgeext);
                kindsStr = f[8];
            }
            else if (f.Length >= 8) // older 8-field layout
            {
                // Eight or more fields not matched above: forge and workbench ext, with the decor
                // list in field 7.
                int.TryParse(f[5], out forge);
                int.TryParse(f[6], out wbext);
                kindsStr = f[7];
            }
            else
            {
                // Six or seven fields: only the first four levels are read, with field 5 as the
                // decor list.
                kindsStr = f[5];
            }
            if (f[0] == "1" || f[0] == "2") // older versions: shift the chest level
            {
                // Remaps the old storage numbering, so a saved 2 becomes tier 3 and a saved 3
                // becomes tier 4; 0, 1 and higher values pass through unchanged.
                if (stor == 2) stor = 3;
                else if (stor == 3) stor = 4;
            }
            // Keeps the level within 1..TentLevelSystem.MaxLevel, so a bad or out-of-range field
            // cannot yield a level below base.
            tentLevel = Mathf.Clamp(tentLevel, 1, TentLevelSystem.MaxLevel);
            foreach (string raw in kindsStr.Split(','))
            {
                // Kinds are trimmed and lowercased before the catalog lookup, so " Rug_Deer "
                // would match a catalog key "rug_deer"; unknown or empty kinds are dropped without
                // a warning.
                string k = raw.Trim().ToLowerInvariant();
                if (!string.IsNullOrEmpty(k) && Modules.DecorModule.Catalog.ContainsKey(k))
                    kinds.Add(k);
            }
            return true;
        }

        /// <summary>
        /// Stores the decor list as one comma-joined string; a null list writes "", which clears
        /// any kinds stored before.
        /// </summary>
        public static void WriteKinds(ZNetView rootView, List<string> kinds)
        {
            if (rootView == null) return;
            ZDO z = rootView.GetZDO();
            if (z == null) return;
            z.Set(DecorListKey, kinds != null ? string.Join(",", kinds.ToArray()) : "");
        }

        /// <summary>
        /// Reverse of WriteKinds: splits on commas, trims and lowercases, and skips empty parts;
        /// unlike TryParse it does not check the decor catalog, and it returns an empty list when
        /// there is no view or ZDO.
        /// </summary>
        public static List<string> ReadKinds(ZNetView rootView)
        {
            List<string> list = new List<string>();
            if (rootView == null) return list;
            ZDO z = rootView.GetZDO();
            if (z == null) return list;
            foreach (string raw
                     in z.GetString(DecorListKey, "").Split(','))
            {
                string k = raw.Trim().ToLowerInvariant();
                if (!string.IsNullOrEmpty(k)) list.Add(k);
            }
            return list;
        }

        /// <summary>Place the blueprint's content onto the player's tent: raise the tent level,
        ///  place the listed modules and extensions, restore chest contents and add decor.</summary>
        public static void Apply(Player player, TentRecord rec, int tentLevel, int wb, int stor,
            int bed, int forge, int wbext, int forgeext, int bf, int bfext, int cook, int cauldron, int caldext,
            List<string> kinds, string invData)
        {
            // Does nothing and logs nothing without a player or record.
            if (player == null || rec == null) return;
            Vector3 o; Quaternion yaw;
            // All free placements below are relative to this origin and yaw, so without a tent
            // frame nothing is placed and no record field changes.
            if (!ModuleSystem.GetTentFrame(rec, out o, out yaw))
            {
                Jotunn.Logger.LogWarning("[WS] Blueprint: no custom root, modules skipped.");
                return;
            }

            // Tent-level ceiling comes from the blueprint - advance the tent record.
            if (tentLevel > rec.TentLevel)
            {
                // Only ever raises the level: a blueprint with a lower level leaves the current
                // one, and the new level reaches the root's state only when the root is found.
                rec.TentLevel = tentLevel;
                TentRoot root = TentRoot.FindFor(rec);
                if (root != null)
                    TentState.Write(root.GetComponent<ZNetView>(), rec.TentId, rec.OwnerId,
                        rec.TentLevel);
            }

            if (wb > 0) // free fit; the root module record keeps the tier.
            {
                PlaceFree(player, rec, o, yaw, Modules.WorkbenchModule.Prefab(),
                    Modules.WorkbenchModule.Offset(), Modules.WorkbenchModule.YawDeg(), "workbench");
                // The record holds the fixed workbench value 1 whatever the blueprint's wb value
                // was.
                rec.WorkbenchLevel = 1;
                ModuleSystem.WriteRootModule(rec, TentState.KeyModWorkbench,
                    rec.WorkbenchLevel);
            }
            if (stor > 0)
            {
                // The tier is clamped into 1..MaxTier so the prefab and yaw lookups get a valid
                // tier.
                int stier = Mathf.Clamp(stor, 1, Modules.StorageModule.MaxTier);
                PlaceFree(player, rec, o, yaw, Modules.StorageModule.TierPrefab(stier),
                    Modules.StorageModule.Offset(), Modules.StorageModule.YawForTier(stier),
                    "storage");
                rec.StorageLevel = stier;
                ModuleSystem.WriteRootModule(rec, TentState.KeyModStorage, stier);
                try
                {
                    // Runs after the storage piece is placed so rec.Pieces can already contain the
                    // new chest; a parse or fill exception is logged and the rest of Apply
                    // continues.
                    List<List<ItemSpec>> chests = LoadInv(invData);
                    if (chests.Count > 0) // restore the first saved chest into the first chest piece
                    {
                        // Only the first piece with a Container receives items, and only the first
                        // saved chest is used; any further saved chests are not restored here.
                        foreach (GameObject m in rec.Pieces)
                        {
                            if (m == null) continue;
                            Container c = m.GetComponent<Container>();
                            if (c != null) { FillChest(c, chests[0]); break; }
                        }
                    }
                }
                catch (Exception e)
                {
                    Jotunn.Logger.LogWarning("[WS] Chest restore failed: " + e.Message);
                }
            }
            if (bed > 0)
            {
                // Clamped like storage; here the placement offset also depends on the tier.
                int btier = Mathf.Clamp(bed, 1, Modules.BedModule.MaxTier);
                PlaceFree(player, rec, o, yaw, Modules.BedModule.TierPrefab(btier),
                    Modules.BedModule.OffsetFor(btier), Modules.BedModule.YawDeg(), "bed");
                rec.BedLevel = btier;
                ModuleSystem.WriteRootModule(rec, TentState.KeyModBed, btier);
            }
            if (forge > 0)
            {
                PlaceFree(player, rec, o, yaw, Modules.ForgeModule.Prefab(),
                    Modules.ForgeModule.Offset(), Modules.ForgeModule.YawDeg(), "forge");
                rec.ForgeLevel = 1;
                ModuleSystem.WriteRootModule(rec, TentState.KeyModForge, rec.ForgeLevel);
            }
            if (stor <= 0 && !string.IsNullOrEmpty(invData)) // no chest module: saved contents go to the player's pack; what doesn't fit is lost
            {
                try
                {
                    int moved = 0, lost = 0;
                    Inventory pack = player.GetInventory();
                    foreach (List<ItemSpec> stack in LoadInv(invData))
                    {
                        foreach (ItemSpec s in stack)
                        {
                            // Each saved item is added by name; a null result, or a missing pack,
                            // counts the item as lost and leaves it out.
                            ItemDrop.ItemData d = pack != null ? pack.AddItem(s.Name, s.Stack, s.Quality, s.Variant) : null;
                            if (d == null) { lost++; Jotunn.Logger.LogWarning("[WS] Chest spill lost: '" + s.Name + "' x" + s.Stack + " (pack full)."); continue; }
                            // Durability and custom data are copied after AddItem because this
                            // overload does not take them; saved custom keys overwrite keys the
                            // new item already has.
                            d.m_durability = s.Durability;
                            if (s.Custom != null) { if (d.m_customData == null) d.m_customData = new Dictionary<string, string>(); foreach (KeyValuePair<string, string> kv in s.Custom) d.m_customData[kv.Key] = kv.Value; }
                            moved++;
                        }
                    }
                    Jotunn.Logger.LogInfo("[WS] Chest spill: " + moved + " stacks to pack, " + lost + " lost (no chest rebuilt).");
                    if (moved > 0) player.Message(MessageHud.MessageType.Center, "$msg_ws_chest_spilled");
                }
                catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Chest spill failed: " + e.Message); }
            }
            // Extensions need the module placed above, so this lookup must follow the workbench
            // placement; if no module is found every extension is skipped.
            GameObject wbMod = Modules.WorkbenchModule.FindModule(rec, "workbench");
            // Places at most MaxExt extensions, using prefabs named piece_workbench_ext1,
            // piece_workbench_ext2 and so on.
            for (int i = 0; i < wbext && i < Modules.WorkbenchModule.MaxExt; i++)
            {
                GameObject extPrefab =
                    ModuleSystem.FindVanillaPrefab("piece_workbench_ext" + (i + 1));
                if (extPrefab == null || wbMod == null) continue;
                // The position is the module-local ExtOffset rotated by the module's rotation,
                // then the height is forced to 3 units below the module, so a module at y=40 gets
                // extensions at y=37.
                Vector3 p = wbMod.transform.position
                            + wbMod.transform.rotation * Modules.WorkbenchModule.ExtOffset(i);
                p.y = wbMod.transform.position.y - 3f;
                ModuleSystem.PlaceModuleAt(player, rec, extPrefab, p,
                    wbMod.transform.rotation, "wbext" + (i + 1));
            }

            if (wbext > 0)
            {
                // The record stores the requested count capped at MaxExt, even when some
                // extensions were skipped.
                rec.WbExt = Math.Min(wbext, Modules.WorkbenchModule.MaxExt);
                ModuleSystem.WriteRootModule(rec, TentState.KeyModWbExt, rec.WbExt);
            }

            // Forge extensions.
            GameObject forgeMod = Modules.WorkbenchModule.FindModule(rec, "forge");
            // Same pattern as the workbench extensions, anchored to the forge module returned by
            // the FindModule lookup just above.
            for (int i = 0; i < forgeext && i < Modules.ForgeModule.MaxExt; i++)
            {
                GameObject extPrefab = ModuleSystem.FindVanillaPrefab("forge_ext" + (i + 1));
                if (extPrefab == null || forgeMod == null) continue;
                Vector3 p = forgeMod.transform.position
                            + forgeMod.transform.rotation * Modules.ForgeModule.ExtOffset(i);
                p.y = forgeMod.transform.position.y - 3f;
                ModuleSystem.PlaceModuleAt(player, rec, extPrefab, p,
                    forgeMod.transform.rotation, "forgeext" + (i + 1));
            }

            if (forgeext > 0)
            {
                rec.ForgeExt = Math.Min(forgeext, Modules.ForgeModule.MaxExt);
                ModuleSystem.WriteRootModule(rec, TentState.KeyModForgeExt, rec.ForgeExt);
            }

            if (bf > 0)
            {
                PlaceFree(player, rec, o, yaw, Modules.BlackforgeModule.Prefab(),
                    Modules.BlackforgeModule.Offset(), Modules.BlackforgeModule.YawDeg(), "blackforge");
                rec.BlackforgeLevel = 1;
                ModuleSystem.WriteRootModule(rec, TentState.KeyModBlackforge,
                    rec.BlackforgeLevel);
            }
            // Looked up after the blackforge placement so a freshly placed blackforge is found.
            GameObject bfMod = Modules.WorkbenchModule.FindModule(rec, "blackforge");
            for (int i = 0; i < bfext && i < Modules.BlackforgeModule.MaxExt; i++)
            {
                // Extension prefab names come from BlackforgeModule.ExtPrefabName by index rather
                // than from a numbered name pattern.
                GameObject extPrefab = ModuleSystem.FindVanillaPrefab(Modules.BlackforgeModule.ExtPrefabName(i));
                if (extPrefab == null || bfMod == null) continue;
                Vector3 p = bfMod.transform.position
                            + bfMod.transform.rotation * Modules.BlackforgeModule.ExtOffset(i);
                p.y = bfMod.transform.position.y - 3f;
                ModuleSystem.PlaceModuleAt(player, rec, extPrefab, p,
                    bfMod.transform.rotation, "bfext" + (i + 1));
            }
            if (bfext > 0)
            {
                rec.BlackforgeExt = Math.Min(bfext, Modules.BlackforgeModule.MaxExt);
                ModuleSystem.WriteRootModule(rec, TentState.KeyModBlackforgeExt,
                    rec.BlackforgeExt);
            }

            // Cooking stations: each goes to its fixed spot (soft - collisions skip).
            if (cook > 0)
            {
                GameObject cookPrefab =
                    ModuleSystem.FindVanillaPrefab("piece_cookingstation");
                if (cookPrefab != null)
                {
                    // Tries at most MaxSpits stations, one per fixed slot index; rec.CookCount
                    // grows only for stations actually placed, on top of its current value.
                    for (int c = 0; c < cook && c < Modules.CookModule.MaxSpits; c++)
                    {
                        if (ModuleSystem.PlaceModule(player, rec, o, yaw, cookPrefab,
                                Modules.CookModule.SlotFor(c), Modules.CookModule.SlotYaw,
                                "cook:" + c) != null)
                            rec.CookCount++;
                    }
                    // The root state is updated only when at least one station is counted.
                    if (rec.CookCount > 0)
                        ModuleSystem.WriteRootModule(rec, TentState.KeyModCook,
                            rec.CookCount);
                }
            }

            // Cauldron and its extensions.
            if (cauldron > 0)
            {
                PlaceFree(player, rec, o, yaw, Modules.CauldronModule.Prefab(),
                    Modules.CauldronModule.Offset(), Modules.CauldronModule.YawDeg(), "cauldron");
                rec.CauldronLevel = 1;
                ModuleSystem.WriteRootModule(rec, TentState.KeyModCauldron,
                    rec.CauldronLevel);
            }
            // Found after the cauldron placement; its extensions use the same rotated offset and
            // 3-unit drop as the other modules.
            GameObject caldMod = Modules.WorkbenchModule.FindModule(rec, "cauldron");
            for (int i = 0; i < caldext && i < Modules.CauldronModule.MaxExt; i++)
            {
                GameObject extPrefab = ModuleSystem.FindVanillaPrefab(
                    Modules.CauldronModule.ExtPrefabName(i));
                if (extPrefab == null || caldMod == null) continue;
                Vector3 p = caldMod.transform.position
                            + caldMod.transform.rotation
                                * Modules.CauldronModule.ExtOffset(i);
                p.y = caldMod.transform.position.y - 3f;
                ModuleSystem.PlaceModuleAt(player, rec, extPrefab, p,
                    caldMod.transform.rotation, "caldext" + i);
            }
            if (caldext > 0)
            {
                rec.CaldExt = Math.Min(caldext, Modules.CauldronModule.MaxExt);
                ModuleSystem.WriteRootModule(rec, TentState.KeyModCaldExt,
                    rec.CaldExt);
            }

            // Decor - only missing ones; count stands for how many are in place.
            int already = rec.DecorCount;
            // idx is the position in the blueprint's kind list; together with already it decides
            // which starter decor is treated as present.
            int idx = 0;
            if (kinds != null)
            {
                foreach (string k in kinds)
                {
                    // A kind is skipped only when its position is below the count already placed
                    // and it is the matching starter rug, so already=2 with kinds [rug_deer,
                    // rug_wolf, x] skips both rugs and places only x.
                    if (idx < already && IsStarterKind(k, idx)) { idx++; continue; }
                    string prefabName;
                    // A kind not in the catalog, or one whose prefab is missing, is skipped
                    // without advancing idx.
                    if (!Modules.DecorModule.Catalog.TryGetValue(k, out prefabName)) continue;
                    GameObject prefab = ModuleSystem.FindVanillaPrefab(prefabName);
                    if (prefab == null) continue;
                    // The slot uses the current DecorCount, so each successful placement moves the
                    // next decor to the next slot; after two starter rugs the first new decor gets
                    // slot 2.
                    if (ModuleSystem.PlaceModule(player, rec, o, yaw, prefab,
                            Modules.DecorModule.SlotForKind(k, rec.DecorCount),
                            Modules.DecorModule.YawForKind(k), "decor:" + k) != null)
                    {
                        rec.DecorCount++;
                        rec.DecorKinds.Add(k);
                    }
                    idx++;
                }
            }
            // Writes the final decor count and kind list to the root ZDO, so ReadKinds later
            // returns what was actually placed.
            TentRoot tr = TentRoot.FindFor(rec);
            if (tr != null)
            {
                ZNetView rootView = tr.GetComponent<ZNetView>();
                TentState.WriteModule(rootView, TentState.KeyModDecor, rec.DecorCount);
                WriteKinds(rootView, rec.DecorKinds);
            }
            Jotunn.Logger.LogInfo("[WS] Blueprint applied: tent=" + rec.TentId
                + " level=" + rec.TentLevel + " wb=" + rec.WorkbenchLevel
                + " stor=" + rec.StorageLevel + " bed=" + rec.BedLevel
                + " forge=" + rec.ForgeLevel + "+" + rec.ForgeExt
                + " decor=" + rec.DecorCount + ".");
        }

        /// <summary>Is this blueprint kind already in its starter-tent spot?</summary>
        private static bool IsStarterKind(string kind, int idx)
            => (idx == 0 && kind == "rug_deer") || (idx == 1 && kind == "rug_wolf");

        /// <summary>Place a module at its saved offset; a missing prefab is skipped with a warning.</summary>
        private static void PlaceFree(Player player, TentRecord rec, Vector3 origin,
            Quaternion yaw, GameObject prefab, Vector3 offset, float yawDeg, string kind)
        {
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("[WS] Blueprint: prefab missing for '" + kind + "', skipped.");
                return;
            }
            ModuleSystem.PlaceModule(player, rec, origin, yaw, prefab, offset, yawDeg, kind);
        }
        /// <summary>Escape |;~= so the payload survives the layout encoding.</summary>
        private static string Esc(string s)
        {
            // Backslash is escaped first so the escape sequences added after it are not escaped
            // again; "a|b=c" becomes "a\pb\ec" and a null string becomes "".
            return (s ?? "").Replace("\\", "\\\\").Replace("|", "\\p").Replace(";", "\\s")
                .Replace("~", "\\t").Replace("=", "\\e");
        }

        /// <summary>Split on an unescaped delimiter ('\x' stays as it is, for Unesc).</summary>
        private static List<string> SplitEsc(string s, char sep)
        {
            List<string> outp = new List<string>();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // An escape pair is copied whole and never treated as a separator, so an escaped
                // '|' or ';' inside a name survives the split; a trailing lone backslash is kept
                // as a plain character.
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    sb.Append(s[i]).Append(s[i + 1]);
                    i++;
                    continue;
                }
                if (s[i] == sep) { outp.Add(sb.ToString()); sb.Length = 0; continue; }
                sb.Append(s[i]);
            }
            // The last segment is always added, so "" yields one empty part and "a;" yields ["a",
            // ""].
            outp.Add(sb.ToString());
            return outp;
        }

        /// <summary>Undo Esc ('\x' keeps the x).</summary>
        private static string Unesc(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char e = s[i + 1];
                    // Maps the escapes written by Esc back; any other pair, such as "\x", keeps
                    // both characters.
                    if (e == 'p') sb.Append('|');
                    else if (e == 's') sb.Append(';');
                    else if (e == 't') sb.Append('~');
                    else if (e == 'e') sb.Append('=');
                    else if (e == '\\') sb.Append('\\');
                    else { sb.Append('\\'); sb.Append(e); }
                    i++;
                    continue;
                }
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>One item inside a chest: id, quantity, quality, variant, durability.</summary>
        internal class ItemSpec
        {
            public string Name;
            /// <summary>
            /// Defaults are 1, but a field that fails int.TryParse in LoadInv becomes 0, and a
            /// stack of 0 is then dropped.
            /// </summary>
            public int Stack = 1;
            public int Quality = 1;
            public int Variant;
            public float Durability;
            public Dictionary<string, string> Custom = new Dictionary<string, string>(); // item custom data
        }

        /// <summary>Snapshot of every chest piece: chests joined by ';',
        ///  items '~'-joined as 'id|stack|quality|variant|durability[|key=value...]'.</summary>
        public static string SaveInv(TentRecord rec)
        {
            List<string> chestStrings = new List<string>();
            if (rec == null) return "";
            foreach (GameObject piece in rec.Pieces)
            {
                if (piece == null) continue;
                Container cont = piece.GetComponent<Container>();
                if (cont == null) continue;
                Inventory inv = cont.GetInventory();
                // A chest without an inventory still adds an empty entry, so saved chest positions
                // line up with the container pieces in rec.Pieces order.
                if (inv == null) { chestStrings.Add(""); continue; }
                List<string> items = new List<string>();
                foreach (ItemDrop.ItemData it in inv.GetAllItems())
                {
                    if (it == null || it.m_stack <= 0) continue;
                    string pname = it.m_dropPrefab != null ? it.m_dropPrefab.name : ""; // save by PREFAB name: localization differences don't break it
                    // Items without a drop prefab cannot be restored by name and are left out.
                    if (string.IsNullOrEmpty(pname)) continue;
                    // Only the name and custom data are escaped, since the numeric fields contain
                    // no separators; durability uses invariant culture so LoadInv parses it with
                    // the same decimal point.
                    List<string> fields = new List<string> { Esc(pname),
                        it.m_stack.ToString(), it.m_quality.ToString(),
                        it.m_variant.ToString(),
                        it.m_durability.ToString(CultureInfo.InvariantCulture) };
                    if (it.m_customData != null) // custom data, escaped
                        foreach (KeyValuePair<string, string> kv in it.m_customData)
                            fields.Add(Esc(kv.Key) + "=" + Esc(kv.Value));
                    items.Add(string.Join("|", fields.ToArray()));
                }
                chestStrings.Add(string.Join("~", items.ToArray()));
            }
            // No containers, or a single empty chest, both give "", which LoadInv turns into an
            // empty chest list.
            return string.Join(";", chestStrings.ToArray());
        }

        /// <summary>Per-chest item lists - a string without ';' yields a single chest.</summary>
        public static List<List<ItemSpec>> LoadInv(string s)
        {
            List<List<ItemSpec>> chests = new List<List<ItemSpec>>();
            if (string.IsNullOrEmpty(s)) return chests;
            // Splitting respects escapes, so a ';' inside an escaped name does not start a new
            // chest; an empty chest string still adds an empty list to keep chest positions.
            foreach (string ch in SplitEsc(s, ';'))
            {
                List<ItemSpec> items = new List<ItemSpec>();
                if (!string.IsNullOrEmpty(ch))
                {
                    foreach (string raw in SplitEsc(ch, '~'))
                    {
                        List<string> p = SplitEsc(raw, '|');
                        // Entries with fewer than the five fixed fields are skipped.
                        if (p.Count < 5) continue;
                        ItemSpec sp = new ItemSpec { Name = Unesc(p[0]) };
                        int.TryParse(p[1], out sp.Stack);
                        int.TryParse(p[2], out sp.Quality);
                        int.TryParse(p[3], out sp.Variant);
                        float.TryParse(p[4], NumberStyles.Float, CultureInfo.InvariantCulture, out sp.Durability);
                        for (int i = 5; i < p.Count; i++) // optional key=value fields (custom data)
                        {
                            // The first raw '=' separates key and value because Esc turned every
                            // '=' inside them into "\e"; fields with no '=' or with an empty key
                            // (eq 0) are ignored.
                            int eq = p[i].IndexOf('=');
                            if (eq > 0) sp.Custom[Unesc(p[i].Substring(0, eq))] = Unesc(p[i].Substring(eq + 1));
                        }
                        // Stacks of 0 or less, including an unparsable count, are discarded.
                        if (sp.Stack > 0) items.Add(sp);
                    }
                }
                chests.Add(items);
            }
            return chests;
        }

        /// <summary>Put items back in; items that do not fit are logged and dropped.</summary>
        public static void FillChest(Container c, List<ItemSpec> items)
        {
            // Returns without logging when there is no container, no list or no inventory.
            if (c == null || items == null) return;
            Inventory inv = c.GetInventory();
            if (inv == null) return;
            int done = 0;
            foreach (ItemSpec sp in items)
            {
                // A null result from AddItem is treated as not fitting; such items are only logged
                // and nothing else is done with them.
                ItemDrop.ItemData d = inv.AddItem(sp.Name, sp.Stack, sp.Quality, sp.Variant);
                if (d == null) // did not fit into the chest
                {
                    Jotunn.Logger.LogWarning("[WS] Chest restore: '" + sp.Name + "' x" + sp.Stack + " did not fit, dropped.");
                    continue;
                }
                // Durability and custom data are set after adding, as in the pack spill in Apply.
                d.m_durability = sp.Durability;
                if (sp.Custom != null) // custom data back
                {
                    if (d.m_customData == null) d.m_customData = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> kv in sp.Custom) d.m_customData[kv.Key] = kv.Value;
                }
                done++;
            }
            // The count covers only items actually added, not the ones that did not fit.
            Jotunn.Logger.LogInfo("[WS] Chest restore: " + done + " stacks back in.");
        }
    }
}
