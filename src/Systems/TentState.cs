/*
 * Reads and writes the ZDO keys that tag a networked piece as part of a tent and store its owner,
 * camp level and module levels. Write and TryRead pair up for the tent id, owner and level, the
 * module methods handle one integer key each, and Verify uses TryRead to check that a record's
 * pieces still carry its id. Each accessor does nothing, or returns its default, when the view or
 * its ZDO is missing.
 */
using UnityEngine;

namespace WanderersShelter.Systems
{
    // Tent and module data stored on each piece's ZDO.
    internal static class TentState
    {
        public const string KeyTent = "ws_tent";
        public const string KeyOwner = "ws_owner";
        public const string KeyLevel = "ws_level";
        public const string KeyModWorkbench = "ws_mod_workbench";
        public const string KeyModStorage = "ws_mod_storage";
        public const string KeyModBed = "ws_mod_bed";
        public const string KeyModDecor = "ws_mod_decor";
        public const string KeyModForge = "ws_mod_forge";
        public const string KeyModWbExt = "ws_mod_wbext";
        public const string KeyModForgeExt = "ws_mod_forgeext";
        public const string KeyModKind = "ws_mod";
        public const string KeyAcc = "ws_acc";
        public const string KeyModBlackforge = "ws_mod_blackforge";
        public const string KeyModBlackforgeExt = "ws_mod_blackforgeext";
        public const string KeyModCook = "ws_mod_cook";
        public const string KeyModCauldron = "ws_mod_cauldron";
        public const string KeyModCaldExt = "ws_mod_caldext";
        public const string KeyOwn = "ws_own";
        public const int DefaultLevel = 1;

        public static void Write(ZNetView nview, string tentId, long ownerId, int tentLevel)
        {
            if (nview == null) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;
            zdo.Set(KeyTent, tentId);
            // The owner ID is stored as a string and parsed back in TryRead.
            zdo.Set(KeyOwner, ownerId.ToString());
            zdo.Set(KeyLevel, tentLevel);
        }

        public static bool TryRead(ZNetView nview, out string tentId, out long ownerId, out int tentLevel)
        {
            tentId = "";
            ownerId = 0L;
            // Defaults are set before any return, so a failed read still yields an empty id, owner
            // 0 and level 1.
            tentLevel = DefaultLevel;
            if (nview == null) return false;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return false;
            tentId = zdo.GetString(KeyTent, "");
            // A piece without a tent id counts as untagged, even if owner or level keys are
            // present.
            if (string.IsNullOrEmpty(tentId)) return false;
            long owner;
            // A stored "12345" gives owner 12345; an unparsable string leaves it at 0 while the
            // read still succeeds.
            if (long.TryParse(zdo.GetString(KeyOwner, "0"), out owner))
                ownerId = owner;
            tentLevel = zdo.GetInt(KeyLevel, DefaultLevel);
            return true;
        }

        public static void WriteModule(ZNetView nview, string moduleKey, int level)
        {
            if (nview == null) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;
            zdo.Set(moduleKey, level);
        }

        public static int ReadModule(ZNetView nview, string moduleKey)
        {
            if (nview == null) return 0;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return 0;
            // An absent key reads as 0, the same value BedModule writes when the bed is removed.
            return zdo.GetInt(moduleKey, 0);
        }

        public static void WriteModKind(ZNetView nview, string kind)
        {
            if (nview == null) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;
            // A null kind is stored as an empty string.
            zdo.Set(KeyModKind, kind ?? "");
        }

        // True when every piece of the record still carries the record's tent id.
        public static bool Verify(TentRecord record)
        {
            // A record with no pieces fails, so an empty record is never reported as intact.
            if (record == null || record.Pieces.Count == 0) return false;
            foreach (GameObject piece in record.Pieces)
            {
                // A destroyed piece compares equal to null under Unity's equality, which also
                // fails the record.
                if (piece == null) return false;
                string tentId;
                long ownerId;
                int tentLevel;
                if (!TryRead(piece.GetComponent<ZNetView>(), out tentId, out ownerId, out tentLevel) || tentId != record.TentId)
                    return false;
            }
            return true;
        }
    }
}
