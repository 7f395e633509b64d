/*
 * Bootstraps the mod when the game loads it. Awake binds config, applies Harmony patches, and
 * registers console commands, localization, RPC handlers and access patches. It also loads the
 * tent bundle, defers tent content until vanilla prefabs exist, and creates a persistent host for
 * the tent menu. A failure in either set of patches is logged as a warning and setup carries on.
 * Each frame, Update advances TentRPC and sends a pack request when the configured key is pressed
 * outside the console and chat.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using WanderersShelter.Commands;
using WanderersShelter.Config;
using WanderersShelter.Items;
using WanderersShelter.L10n;
using WanderersShelter.Patches;
using WanderersShelter.Systems;

namespace WanderersShelter
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.pelvemex.wanderersshelter";
        public const string PluginName = "WanderersShelter";
        public const string PluginVersion = "0.1.2";

        /// <summary>
        /// These forward to TentConfig's entries instead of holding their own, so callers always
        /// see whatever TentConfig holds after Bind.
        /// </summary>
        internal static ConfigEntry<int> TentRecipeMult => TentConfig.RecipeMult;
        internal static ConfigEntry<bool> EnableFloor => TentConfig.EnableFloor;
        internal static ConfigEntry<bool> FlattenTerrain => TentConfig.FlattenTerrain;

        /// <summary>
        /// The static initializer runs once, when the Plugin type is first initialized, and fetches
        /// the localization object that RegisterModuleLocalization fills.
        /// </summary>
        public static CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();

        private void Awake()
        {
            // Config is bound first so later setup steps, and the pack hotkey in Update, can read
            // TentConfig values.
            TentConfig.Bind(Config);
            try
            {
                // PatchAll applies every Harmony patch class in this assembly. If it throws, the
                // warning is logged and the remaining setup still runs.
                var harmony = new Harmony(PluginGUID);
                harmony.PatchAll();
                Jotunn.Logger.LogInfo("[WS] Harmony patches applied.");
            }
            catch (System.Exception e)
            {
                Jotunn.Logger.LogWarning("[WS] Harmony failed (plain camps only): " + e.Message);
            }

            CommandManager.Instance.AddConsoleCommand(new WsTentCommand());
            CommandManager.Instance.AddConsoleCommand(new WsInfoCommand());
            CommandManager.Instance.AddConsoleCommand(new WsSkinCommand());
            CommandManager.Instance.AddConsoleCommand(new WsPrefabsCommand());
            CommandManager.Instance.AddConsoleCommand(new WsProbeCommand());
            CommandManager.Instance.AddConsoleCommand(new WsFireCommand());
            CommandManager.Instance.AddConsoleCommand(new WsUiStyleCommand());
            CommandManager.Instance.AddConsoleCommand(new WsLayoutCommand());

            // The bundle is loaded before content registration, which is deferred to the
            // vanilla-prefab event below.
            TentBundle.TryLoad();

            // TentKit.Register needs vanilla prefabs, so it waits for this Jotunn event instead of
            // running inside Awake.
            PrefabManager.OnVanillaPrefabsAvailable += RegisterContent;
            TentKit.RegisterLocalization();
            RegisterModuleLocalization();
            ExtraLocalization.Register();
            MenuLocalization.Register();
            TentRPC.Register();
            // Access patches go through a separate Harmony instance with the same id. If they
            // fail, startup continues and, per the warning text, module access is left open.
            try { AccessPatches.Apply(new Harmony(PluginGUID)); }
            catch (System.Exception e) { Jotunn.Logger.LogWarning("[WS] Access patches failed (open access): " + e.Message); }

            // The host GameObject is marked DontDestroyOnLoad so the menu component survives scene
            // changes.
            var host = new GameObject("WS_TentMenuHost");
            Object.DontDestroyOnLoad(host);
            host.AddComponent<Systems.TentMenu.Host>();

            Jotunn.Logger.LogInfo($"WanderersShelter {PluginVersion} has landed");
        }

        private void RegisterContent()
        {
            TentKit.Register();
            // The handler unsubscribes itself, so tent content is registered at most once even if
            // the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterContent;
        }

        private void Update()
        {
            // Tick runs before the hotkey guard, so RPC processing continues even when there is no
            // local player or pack key.
            TentRPC.Tick();

            // Pack hotkey: picks up the local player's tent.
            if (Player.m_localPlayer == null || TentConfig.PackKey == null) return;
            // Any exception from reading or checking the key binding counts as the key not being
            // pressed.
            try { if (!TentConfig.PackKey.Value.IsDown()) return; } catch { return; }
            // The console and a focused chat are skipped so that typing the bound key into them
            // does not pack the tent.
            if (Console.IsVisible()) return;
            if (Chat.instance != null && Chat.instance.HasFocus()) return;
            // The pack operation is sent with an empty argument string.
            TentRPC.OpOwn(Player.m_localPlayer, TentRPC.OpPack, "");
        }

        /// <summary>Module messages in English and Ukrainian.</summary>
        private void RegisterModuleLocalization()
        {
            // English messages, keyed by the $msg_ws_ tokens that ModuleSystem.Say and other
            // callers pass.
            Localization.AddTranslation("English", new System.Collections.Generic.Dictionary<string, string>
            {
                { "$msg_ws_mod_built", "Built for the shelter." },
                { "$msg_ws_mod_exists", "Already built in this shelter." },
                { "$msg_ws_mod_missing", "Missing resources" },
                { "$msg_ws_need_custom", "Needs the custom tent (bundle missing?)." },
                { "$msg_ws_pack_storage", "Empty the shelter chest before packing." },
                { "$msg_ws_upgraded", "Shelter upgraded." },
                { "$msg_ws_level_max", "Shelter is already at max level." },
                { "$msg_ws_decor_cap", "Enough decor: upgrade the shelter for more." },
                { "$msg_ws_need_bench", "Build the workbench first." },
                { "$msg_ws_need_forge", "Build the forge first." },
                { "$msg_ws_chest_spilled", "No chest in the restored camp: stored items moved to your backpack." },
                { "$msg_ws_not_owner", "This is someone else's shelter." },
                { "$msg_ws_rpc_denied", "Server denied the action. Resources refunded." },
                { "$msg_ws_rpc_timeout", "Server did not answer. Resources refunded, check the camp." },
                { "$msg_ws_acc_denied", "The shelter owner closed access." },
                { "$msg_ws_acc_set", "Access updated." },
                { "$msg_ws_decor_removed", "Decor removed." },
                { "$msg_ws_cook_max", "Spits at max (2)." },
                { "$msg_ws_slot_busy_cook", "The fire spot is taken by the cauldron. Remove it to place spits." },
                { "$msg_ws_slot_busy_cauldron", "The fire spot is taken by spits. Remove them to place the cauldron." },
                { "$msg_ws_need_cauldron", "Place the cauldron first." },
                { "$msg_ws_need_blackforge", "Build the black forge first." },
            });
            // The Ukrainian table has the same 22 keys as the English one, so each message
            // resolves in both languages.
            Localization.AddTranslation("Ukrainian", new System.Collections.Generic.Dictionary<string, string>
            {
                { "$msg_ws_mod_built", "Збудовано для табору." },
                { "$msg_ws_mod_exists", "Вже збудовано в цьому таборі." },
                { "$msg_ws_mod_missing", "Бракує ресурсів" },
                { "$msg_ws_need_custom", "Потрібен кастомний намет (нема бандла?)." },
                { "$msg_ws_pack_storage", "Спочатку спорожни скриню табору." },
                { "$msg_ws_upgraded", "Табір покращено." },
                { "$msg_ws_level_max", "Табір уже максимального рівня." },
                { "$msg_ws_decor_cap", "Декору досить: покращ табір для більшого." },
                { "$msg_ws_need_bench", "Спочатку збудуй верстак." },
                { "$msg_ws_need_forge", "Спочатку збудуй кузню." },
                { "$msg_ws_chest_spilled", "У відновленому таборі нема скрині: речі зі сховища перекладено в наплічник." },
                { "$msg_ws_not_owner", "Це чужий табір." },
                { "$msg_ws_rpc_denied", "Сервер відхилив дію. Ресурси повернуто." },
                { "$msg_ws_rpc_timeout", "Сервер не відповів. Ресурси повернуто, перевір табір." },
                { "$msg_ws_acc_denied", "Власник табору закрив доступ." },
                { "$msg_ws_acc_set", "Доступ оновлено." },
                { "$msg_ws_decor_removed", "Декор прибрано." },
                { "$msg_ws_cook_max", "Рожнів максимум (2)." },
                { "$msg_ws_slot_busy_cook", "Місце над вогнем зайняте казаном. Прибери його, щоб поставити рожни." },
                { "$msg_ws_slot_busy_cauldron", "Місце над вогнем зайняте рожнями. Прибери їх, щоб поставити казан." },
                { "$msg_ws_need_cauldron", "Спочатку постав казан." },
                { "$msg_ws_need_blackforge", "Спочатку збудуй чорну кузню." },
            });
        }
    }
}
