/*
 * Routes the ws_tent console subcommands: give puts one kit item in the inventory, and pack, claim
 * and upgrade go out through TentRPC. Clear calls TentPacker, build hands off to RunBuild, and any
 * other word or no word deploys through TentPlacer. RunBuild turns its second argument into an
 * operation string for TentRPC.OpOwn and passes an optional third argument as the kind for decor
 * operations. A decor request is checked locally against the tent level's cap before it is sent.
 */
using Jotunn.Entities;
using UnityEngine;
using WanderersShelter.Items;
using WanderersShelter.Systems;

namespace WanderersShelter.Commands
{
    internal class WsTentCommand : ConsoleCommand
    {
        public override string Name => "ws_tent";

        public override string Help =>
            "Wanderer's Shelter: ws_tent give | deploy | pack | claim | clear | build <workbench|forge|blackforge|storage|bed|cook|cauldron|decor|wbup|forgeup|storup|bedup|bfup|caldup> [kind] | unbuild <decor|cook|cauldron|bed|stor> [kind] | upgrade";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null) { Jotunn.Logger.LogWarning("[WS] ws_tent: no local player."); return; }

            // With no arguments the subcommand defaults to "deploy". That word has no case of its
            // own and reaches TentPlacer.Place through default, as does any unrecognised word.
            string sub = args.Length > 0 ? args[0].ToLowerInvariant() : "deploy";
            switch (sub)
            {
                case "give":
                    GameObject kit = ObjectDB.instance.GetItemPrefab(TentKit.ItemName);
                    // The kit is looked up in ObjectDB by prefab name. If either the prefab or the
                    // inventory is missing, only a warning is logged.
                    if (kit != null && player.GetInventory() != null)
                    {
                        player.GetInventory().AddItem(kit, 1);
                        Jotunn.Logger.LogInfo("[WS] ws_tent give: kit added.");
                    }
                    else
                        Jotunn.Logger.LogWarning("[WS] ws_tent give: kit prefab or inventory missing.");
                    break;
                case "pack":
                    TentRPC.OpOwn(player, TentRPC.OpPack, "");
                    break;
                case "claim":
                    TentRPC.OpClaimSend(player);
                    break;
                case "clear":
                    TentPacker.ClearAll(player);
                    break;
                case "build":
                    RunBuild(player, args);
                    break;
                case "unbuild":
                    RunBuild(player, args.Length > 1 && args[1].ToLowerInvariant() == "decor"
                        ? new[] { "build", "unbuild", args.Length > 2 ? args[2] : "" }
                        : new[] { "build", "unbuild" + (args.Length > 1 ? args[1] : "") });
                    break;
                case "upgrade":
                    TentRPC.OpOwn(player, TentRPC.OpUpgradeCamp, "");
                    break;
                default:
                    TentPlacer.Place(player);
                    break;
            }
        }

        /// <summary>
        /// Expects args[0] to be "build" and args[1] to name the target. Each station, upgrade and
        /// removal maps to one fixed operation string with an empty argument.
        /// </summary>
        private static void RunBuild(Player player, string[] args)
        {
            // A bare "ws_tent build" logs a short usage line and sends nothing.
            if (args.Length < 2)
            {
                Jotunn.Logger.LogInfo("[WS] ws_tent build: workbench | storage | bed | decor <kind>.");
                return;
            }
            string what = args[1].ToLowerInvariant();
            switch (what)
            {
                case "workbench":
                    TentRPC.OpOwn(player, TentRPC.OpBuildWorkbench, "");
                    break;
                case "storage":
                    TentRPC.OpOwn(player, TentRPC.OpBuildStorage, "");
                    break;
                case "forge":
                    TentRPC.OpOwn(player, TentRPC.OpBuildForge, "");
                    break;
                case "bed":
                    TentRPC.OpOwn(player, TentRPC.OpBuildBed, "");
                    break;
                case "cook":
                    TentRPC.OpOwn(player, TentRPC.OpBuildCook, "");
                    break;
                case "cauldron":
                    TentRPC.OpOwn(player, TentRPC.OpBuildCauldron, "");
                    break;
                case "blackforge":
                    TentRPC.OpOwn(player, TentRPC.OpBuildBlackforge, "");
                    break;
                case "wbup":
                    TentRPC.OpOwn(player, TentRPC.OpUpgradeWb, "");
                    break;
                case "bfup":
                    TentRPC.OpOwn(player, TentRPC.OpUpgradeBlackforge, "");
                    break;
                case "caldup":
                    TentRPC.OpOwn(player, TentRPC.OpUpgradeCauldron, "");
                    break;
                case "forgeup":
                    TentRPC.OpOwn(player, TentRPC.OpUpgradeForge, "");
                    break;
                case "storup":
                    TentRPC.OpOwn(player, TentRPC.OpUpgradeStor, "");
                    break;
                case "bedup":
                    TentRPC.OpOwn(player, TentRPC.OpUpgradeBed, "");
                    break;
                case "decor":
                    // The kind is optional; without a third argument an empty string is passed on
                    // as the operation's argument.
                    string kind = args.Length > 2 ? args[2].ToLowerInvariant() : "";
                    TentRegistry.Rebuild();
                    TentRecord mine;
                    // Decor cap = camp-level limit; upgrade grants more slots.
                    if (TentRegistry.TryGet(player.GetPlayerID(), out mine) && mine != null
                        && mine.DecorCount >= TentLevelSystem.DecorCap(mine.TentLevel))
                    {
                        player.Message(MessageHud.MessageType.Center, "$msg_ws_level_max");
                        Jotunn.Logger.LogInfo(
                            $"[WS] Decor denied: cap {mine.DecorCount}/{TentLevelSystem.DecorCap(mine.TentLevel)} at tent level {mine.TentLevel}. Upgrade first.");
                        break;
                    }
                    TentRPC.OpOwn(player, TentRPC.OpBuildDecor, kind);
                    break;
                // This case is reached as "ws_tent build unbuild <kind>" and forwards the optional
                // kind, empty if omitted, to the unbuild_decor operation.
                case "unbuild":
                    string unkind = args.Length > 2 ? args[2].ToLowerInvariant() : "";
                    TentRPC.OpOwn(player, TentRPC.OpUnbuildDecor, unkind);
                    break;

                // Station removals take no kind and are written as single words after build, such
                // as "ws_tent build unbuildbed".
                case "unbuildcook":  TentRPC.OpOwn(player, TentRPC.OpUnbuildCook, ""); break;
                case "unbuildcauldron": TentRPC.OpOwn(player, TentRPC.OpUnbuildCauldron, ""); break;
                case "unbuildbed":  TentRPC.OpOwn(player, TentRPC.OpUnbuildBed, ""); break;
                case "unbuildstor": TentRPC.OpOwn(player, TentRPC.OpUnbuildStor, ""); break;
                default:
                    Jotunn.Logger.LogWarning($"[WS] ws_tent build: unknown '{what}'.");
                    break;
            }
        }
    }
}
