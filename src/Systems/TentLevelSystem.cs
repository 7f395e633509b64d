/*
 * Manages tent levels up to 3. Upgrade finds the player's tent record, checks the level cap, a
 * TentRoot and the configured wood cost, and then consumes the wood. Only after that does it raise
 * the level, write the level and every module value to the root's network data, and refresh the
 * level marker on each recorded piece. Every failing check returns false before any state changes;
 * all but a failed consume also show a centred message.
 */
using WanderersShelter.Config;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Logger = Jotunn.Logger;
namespace WanderersShelter.Systems
{
    internal static class TentLevelSystem
    {
        public const int MaxLevel = 3;

        // Decoration cap per tent level.
        public static int DecorCap(int tentLevel)
        {
            switch (tentLevel)
            {
                case 2: return 4;
                case 3: return 8;
                default: return 2;
            }
        }

        /// <summary>
        /// Built fresh on each call from the config entry, so a changed wood value applies to the
        /// next upgrade.
        /// </summary>
        public static Dictionary<string, int> UpgradeCost()
        {
            return new Dictionary<string, int>
            {
                { "Wood", TentConfig.UpgradeWood.Value }
            };
        }

        /// <summary>Upgrade the core to the next level (2/3): consumes wood from the inventory and
        /// refreshes the level markers on the tent and its pieces.</summary>
        public static bool Upgrade(Player player)
        {
            // The registry is rebuilt on every call before the record is looked up by player id.
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_tent_nothing");
                return false;
            }

            // With a cap of 3, a level-1 tent can be upgraded at most twice.
            if (rec.TentLevel >= MaxLevel)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_level_max");
                return false;
            }

            TentRoot root = TentRoot.FindFor(rec);
            if (root == null)
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_need_custom");
                return false;
            }

            Dictionary<string, int> cost = UpgradeCost();
            if (!ModuleSystem.HasResources(player, cost))
            {
                ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_mod_missing: " + ModuleSystem.MissingText(player, cost));
                return false;
            }

            // Resources are checked first so the missing-items message can be shown; if Consume
            // still fails, false is returned with no message.
            if (!ModuleSystem.Consume(player, cost))
            {
                return false;
            }

            // The level rises only after the wood is gone; the root's network data and its
            // TentRoot field both get the new value.
            rec.TentLevel++;
            ZNetView rz = root.GetComponent<ZNetView>();
            TentState.Write(rz, rec.TentId, rec.OwnerId, rec.TentLevel);
            root.TentLevel = rec.TentLevel;

            // Persist extension and station module levels.
            TentState.WriteModule(rz, TentState.KeyModWorkbench, rec.WorkbenchLevel);
            TentState.WriteModule(rz, TentState.KeyModStorage, rec.StorageLevel);
            TentState.WriteModule(rz, TentState.KeyModBed, rec.BedLevel);
            TentState.WriteModule(rz, TentState.KeyModDecor, rec.DecorCount);
            TentState.WriteModule(rz, TentState.KeyModForge, rec.ForgeLevel);
            TentState.WriteModule(rz, TentState.KeyModWbExt, rec.WbExt);
            TentState.WriteModule(rz, TentState.KeyModForgeExt, rec.ForgeExt);
            TentState.WriteModule(rz, TentState.KeyModBlackforge, rec.BlackforgeLevel);
            TentState.WriteModule(rz, TentState.KeyModBlackforgeExt, rec.BlackforgeExt);
            TentState.WriteModule(rz, TentState.KeyModCook, rec.CookCount);
            TentState.WriteModule(rz, TentState.KeyModCauldron, rec.CauldronLevel);
            TentState.WriteModule(rz, TentState.KeyModCaldExt, rec.CaldExt);

            // Refresh data markers on already-placed pieces.
            foreach (GameObject piece in rec.Pieces)
            {
                // Destroyed pieces (null) are skipped, and so is the root, since it was already
                // written above.
                if (piece == null || piece == root.gameObject) continue;
                TentState.Write(piece.GetComponent<ZNetView>(), rec.TentId, rec.OwnerId, rec.TentLevel);
            }

            Logger.LogInfo("[WS] Tent " + rec.TentId + " upgraded to level " + rec.TentLevel + ".");
            ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_upgraded");
            return true;
        }
    }
}
