/*
 * Console command that rebuilds the tent registry, then logs the local player's id, whether a tent
 * is active and its live piece count. When a record exists it also logs the tent's level, module
 * levels with their extensions, counts, and the four access flags read from the root's network
 * view.
 */
using Jotunn.Entities;
using UnityEngine;
using WanderersShelter.Systems;

namespace WanderersShelter.Commands
{
    // Prints the mod version and the local player's shelter status.
    internal class WsInfoCommand : ConsoleCommand
    {
        public override string Name { get { return "ws_info"; } }
        public override string Help { get { return "Wanderer's Shelter: prints mod version and shelter status"; } }

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            // Stays "no player" when there is no local player, so the command still logs one line.
            string shelterInfo = "no player";
            if (player != null)
            {
                TentRegistry.Rebuild();
                long pid = player.GetPlayerID();
                int live = TentRegistry.LivePieceCount(pid);
                bool active = TentRegistry.HasActive(pid);
                string details = "";
                TentRecord rec;
                if (TentRegistry.TryGet(pid, out rec))
                {
                    // The tent id is cut to its first 8 characters to keep the line short; shorter
                    // ids print whole.
                    string tidShort = rec.TentId.Length > 8 ? rec.TentId.Substring(0, 8) : rec.TentId;
                    // Each value pair joined by + prints a level followed by its extension, e.g.
                    // workbench=2+1.
                    details = " tent=" + tidShort
                        + " owner=" + rec.OwnerId
                        + " level=" + rec.TentLevel
                        + " workbench=" + rec.WorkbenchLevel + "+" + rec.WbExt
                        + " forge=" + rec.ForgeLevel + "+" + rec.ForgeExt
                        + " storage=" + rec.StorageLevel
                        + " bed=" + rec.BedLevel
                        + " decor=" + rec.DecorCount
                        + " blackforge=" + rec.BlackforgeLevel + "+" + rec.BlackforgeExt
                        + " cook=" + rec.CookCount
                        + " cauldron=" + rec.CauldronLevel + "+" + rec.CaldExt;
                    // Access flags of the four shelter modules.
                    TentRoot root = TentRoot.FindFor(rec);
                    var perms = TentAccess.ReadAll(root != null ? root.GetComponent<ZNetView>() : null);
                    // Each flag prints as 1 or 0; ReadAll is given null when no root is found for
                    // the record.
                    details += " acc=wb:" + (perms["workbench"] ? 1 : 0) + " forge:" + (perms["forge"] ? 1 : 0)
                        + " stor:" + (perms["storage"] ? 1 : 0) + " bed:" + (perms["bed"] ? 1 : 0);
                }
                shelterInfo = "id=" + pid + " active=" + active + " pieces=" + live + details;
            }
            Jotunn.Logger.LogInfo("WanderersShelter v" + Plugin.PluginVersion + ": " + shelterInfo + ".");
        }
    }
}
