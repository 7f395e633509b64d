/*
 * Declares and binds every setting of the add-on: the kit recipe multiplier, floor and terrain
 * switches, per-module resource costs, tent upgrade costs, the pack hotkey and a debug logging
 * switch. Bind has to run once before any entry's Value is read, because each field stays null
 * until then.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Extensions;
using UnityEngine;

namespace WanderersShelter.Config
{
    internal static class TentConfig
    {
        /// <summary>
        /// No acceptable range is given, so any integer in the config file comes through unclamped.
        /// </summary>
        public static ConfigEntry<int> RecipeMult;
        public static ConfigEntry<bool> EnableFloor;
        public static ConfigEntry<bool> FlattenTerrain;

        // Workbench module.
        public static ConfigEntry<int> WorkbenchWood;
        public static ConfigEntry<int> WorkbenchStone;

        // Storage module.
        public static ConfigEntry<int> StorageWood;
        public static ConfigEntry<int> StorageNails;

        // Bed module.
        public static ConfigEntry<int> BedWood;
        public static ConfigEntry<int> BedFur;

        // Decor piece.
        public static ConfigEntry<int> DecorWood;
        public static ConfigEntry<int> DecorResin;
        // Forge module.
        public static ConfigEntry<int> ForgeStone;
        public static ConfigEntry<int> ForgeCoal;
        // Workbench extension tiers.
        public static ConfigEntry<int> WbUpWood;
        public static ConfigEntry<int> WbUpStone;

        // Tent upgrades.
        public static ConfigEntry<int> UpgradeWood;
        public static ConfigEntry<int> UpgradeWorkbenchLevel;

        // Pack hotkey, default Q.
        public static ConfigEntry<KeyboardShortcut> PackKey;
        // Diagnostic switch: logs a full stack trace for every ws piece destroy.
        public static ConfigEntry<bool> DebugTripwire;

        /// <summary>
        /// Section and key together identify each entry in the config file, so renaming either
        /// starts that entry over at its default. Every Jotunn-bound entry passes true as its last
        /// argument except TripwireLog, which passes false.
        /// </summary>
        public static void Bind(ConfigFile cfg)
        {
            // The three kit-level settings sit in the Wanderer Shelter section and default to 1,
            // on and on.
            RecipeMult = cfg.BindConfig<int>("Wanderer Shelter", "TentKitRecipeMultiplier", 1, "Multiplies the tent kit ingredient amounts.", true);
            EnableFloor = cfg.BindConfig<bool>("Wanderer Shelter", "EnableFloor", true, "Lay a round vanilla wood floor under the pavilion.", true);
            FlattenTerrain = cfg.BindConfig<bool>("Wanderer Shelter", "FlattenTerrain", true, "Level the ground disc under the pavilion on deploy (restores on pack).", true);

            // Defaults: workbench 10 wood and 4 stone, storage 8 wood and 4 nails, bed 8 wood and
            // 4 hide, each decor piece 2 wood and 1 resin. The descriptions name the item each
            // cost is taken in.
            WorkbenchWood = cfg.BindConfig<int>("Modules", "WorkbenchWood", 10, "Workbench module: FineWood/Wood cost.", true);
            WorkbenchStone = cfg.BindConfig<int>("Modules", "WorkbenchStone", 4, "Workbench module: Stone cost.", true);
            StorageWood = cfg.BindConfig<int>("Modules", "StorageWood", 8, "Storage module: Wood cost.", true);
            StorageNails = cfg.BindConfig<int>("Modules", "StorageNails", 4, "Storage module: BronzeNails cost.", true);
            BedWood = cfg.BindConfig<int>("Modules", "BedWood", 8, "Bed module: Wood cost.", true);
            BedFur = cfg.BindConfig<int>("Modules", "BedFur", 4, "Bed module: DeerHide cost.", true);
            DecorWood = cfg.BindConfig<int>("Modules", "DecorWood", 2, "Decor piece: Wood cost each.", true);
            DecorResin = cfg.BindConfig<int>("Modules", "DecorResin", 1, "Decor piece: Resin cost each.", true);
            // The two upgrade settings live in their own TentLevels section, while the forge and
            // workbench-extension costs that follow go back into Modules.
            UpgradeWood = cfg.BindConfig<int>("TentLevels", "UpgradeWood", 20, "Tent upgrade: Wood cost per level.", true);
            UpgradeWorkbenchLevel = cfg.BindConfig<int>("TentLevels", "UpgradeWorkbenchLevel", 2, "Tent level 3 requires a level 2 workbench nearby (vanilla rule helper, v1 informational).", true);
            ForgeStone = cfg.BindConfig<int>("Modules", "ForgeStone", 6, "Forge module: Stone cost.", true);
            ForgeCoal = cfg.BindConfig<int>("Modules", "ForgeCoal", 4, "Forge module: Coal cost.", true);
            WbUpWood = cfg.BindConfig<int>("Modules", "WbUpWood", 10, "Workbench extension: Wood per tier.", true);
            WbUpStone = cfg.BindConfig<int>("Modules", "WbUpStone", 4, "Workbench extension: Stone per tier.", true);

            // The hotkey is bound with plain Bind and a ConfigDescription rather than the Jotunn
            // helper, and defaults to Q with no modifiers.
            PackKey = cfg.Bind("Controls", "PackKey", new KeyboardShortcut(KeyCode.Q),
                new ConfigDescription("Pack the active shelter (returns the kit)."));
            // Off by default, since when on it writes a stack trace for each ws piece destroy.
            DebugTripwire = cfg.BindConfig<bool>("Debug", "TripwireLog", false, "Log a full stack for every ws piece destroy (hunt silent loss).", false);
        }
    }
}
