/*
 * Registers a craftable kit item cloned from the vanilla MeadTasty item. Its consume effect is a
 * custom status effect that raises a shelter. Register adds the English and Ukrainian strings
 * first, then the status effect, then the item with its workbench recipe and optional icon. When
 * the kit is drunk, SE_DeployTent.Setup places the shelter and reads the player's stash once. It
 * then either refunds the kit with that data or restores slot, access, blueprint and owned sets in that
 * order, looking the shelter record up afresh before each step.
 */
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using WanderersShelter.Systems;

namespace WanderersShelter.Items
{
    internal static class TentKit
    {
        /// <summary>
        /// Prefab name of the kit; the refund path looks the item up in ObjectDB by this name, so
        /// it has to match the name passed to CustomItem.
        /// </summary>
        public const string ItemName = "WS_TentKit";

        /// <summary>
        /// Stays null unless the PNG loaded; Register sets it, and it then serves as both the item
        /// icon and the deploy effect icon.
        /// </summary>
        public static Sprite KitIcon;

        /// <summary>
        /// Returns null both when the file is absent and when loading throws, so the caller has a
        /// single null test for keeping the vanilla icon.
        /// </summary>
        private static Sprite LoadKitIcon()
        {
            try
            {
                Sprite icon = Jotunn.Utils.AssetUtils.LoadSpriteFromFile("WanderersShelter/tentkit_icon.png");
                if (icon != null) { Jotunn.Logger.LogInfo("[WS] Kit icon loaded (tentkit_icon.png)."); return icon; }
                Jotunn.Logger.LogInfo("[WS] Kit icon PNG missing (vanilla icon kept).");
                return null;
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("[WS] Kit icon load failed: " + ex.Message);
                return null;
            }
        }

        public static void Register()
        {
            // The kit is cloned from MeadTasty, so without that prefab nothing is registered, not
            // even the strings or the status effect.
            if (PrefabManager.Cache.GetPrefab<GameObject>("MeadTasty") == null)
            {
                Jotunn.Logger.LogWarning("[WS] Vanilla MeadTasty prefab missing, Tent Kit skipped.");
                return;
            }

            RegisterLocalization();

            // Deploy status effect: raises the shelter and restores the stashed layout and owned sets.
            var deploy = ScriptableObject.CreateInstance<SE_DeployTent>();
            deploy.name = "SE_WS_DeployTent";
            deploy.m_name = "$se_ws_deploy";
            deploy.m_tooltip = "$se_ws_deploy_tooltip";
            // The effect lasts two seconds; everything this class does happens in Setup, when the
            // effect is applied.
            deploy.m_ttl = 2f;
            deploy.m_startMessageType = MessageHud.MessageType.Center;
            deploy.m_startMessage = "$msg_ws_tent_raised";
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(deploy, fixReference: false));

            // Max turns a zero or negative setting into 1; with a multiplier of 3 the recipe
            // becomes 24 Wood, 12 LeatherScraps and 6 Resin.
            int mult = Mathf.Max(1, Plugin.TentRecipeMult.Value);
            var kitConfig = new ItemConfig
            {
                Name = "$item_ws_tentkit",
                Description = "$item_ws_tentkit_desc",
                CraftingStation = "piece_workbench",
                MinStationLevel = 1
            };
            kitConfig.AddRequirement("Wood", 8 * mult);
            kitConfig.AddRequirement("LeatherScraps", 4 * mult);
            kitConfig.AddRequirement("Resin", 2 * mult);

            var kit = new CustomItem(ItemName, "MeadTasty", kitConfig);
            // Drinking the kit applies the deploy effect, which is what runs SE_DeployTent.Setup.
            kit.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = deploy;
            // A stack size of 1 stops kits from merging into one inventory stack.
            kit.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;
            // 'Tent kit' wood icon: optional override, vanilla fallback kept.
            KitIcon = LoadKitIcon();
            // Only a loaded PNG replaces the icons; otherwise the item keeps the MeadTasty icon
            // and no icon is set on the effect here.
            if (KitIcon != null)
            {
                kit.ItemDrop.m_itemData.m_shared.m_icons = new Sprite[] { KitIcon };
                deploy.m_icon = KitIcon;
            }
            ItemManager.Instance.AddItem(kit);
            Jotunn.Logger.LogInfo("[WS] Tent Kit registered.");
        }

        /// <summary>
        /// Both languages get the same twelve tokens, most of which this file does not use itself;
        /// Register calls this before creating the status effect and item that reference the $
        /// tokens.
        /// </summary>
        public static void RegisterLocalization()
        {
            string lang = "English";
            Plugin.Localization.AddTranslation(ref lang, new Dictionary<string, string>
            {
                { "$item_ws_tentkit", "Wanderer's Tent Kit" },
                { "$item_ws_tentkit_desc", "Poles and canvas for one cold night. Drink to make camp. Pack: press Q (or F5: ws_tent pack)." },
                { "$se_ws_deploy", "Making Camp" },
                { "$se_ws_deploy_tooltip", "Raising shelter." },
                { "$msg_ws_tent_raised", "A wanderer's shelter against the wind." },
                { "$msg_ws_tent_active", "Your shelter is already raised. Press Q to pack it first. Kit returned." },
                { "$msg_ws_tent_cooldown", "Steady... the camp is still being raised." },
                { "$msg_ws_tent_packed", "Shelter packed. The kit is back in your pack." },
                { "$msg_ws_tent_nothing", "No raised shelter to pack." },
                { "$msg_ws_pack_denied", "Only the shelter owner can pack it." },
                { "$msg_ws_pack_unsafe", "Shelter state is unreadable. Pack aborted, nothing touched." },
                { "$msg_ws_pack_sleeping", "Someone is sleeping in the shelter bed. Pack later." }
            }, true);
            string uk = "Ukrainian";
            Plugin.Localization.AddTranslation(ref uk, new Dictionary<string, string>
            {
                { "$item_ws_tentkit", "Намет мандрівника" },
                { "$item_ws_tentkit_desc", "Жердини й полотно на одну холодну ніч. Випий, щоб стати табором. Згорнути: Q (або F5 -> ws_tent pack)." },
                { "$se_ws_deploy", "Розбивка табору" },
                { "$se_ws_deploy_tooltip", "Зводимо укриття." },
                { "$msg_ws_tent_raised", "Укриття мандрівника від вітру." },
                { "$msg_ws_tent_active", "Табір уже розбито. Натисни Q щоб згорнути. Набір повернуто." },
                { "$msg_ws_tent_cooldown", "Зачекай... табір ще розбивається." },
                { "$msg_ws_tent_packed", "Табір згорнуто. Набір знову в тебе." },
                { "$msg_ws_tent_nothing", "Немає розбитого табору для згортання." },
                { "$msg_ws_pack_denied", "Згорнути табір може тільки власник." },
                { "$msg_ws_pack_unsafe", "Стан табору не читається. Згортання скасовано, нічого не чіпали." },
                { "$msg_ws_pack_sleeping", "Хтось спить у ліжку табору. Згорни пізніше." }
            }, true);
        }

        // Raises the shelter; if placement fails, refunds the kit.
        public class SE_DeployTent : StatusEffect
        {
            /// <summary>
            /// Runs when the effect is applied to a character; anything that is not a Player
            /// returns right after the base setup.
            /// </summary>
            public override void Setup(Character character)
            {
                base.Setup(character);
                Player player = character as Player;
                if (player == null) return;

                // Placement runs before the stash is read, and the stash is read whatever the
                // outcome, so a refused deploy still has the saved data to hand back.
                bool placed = TentPlacer.Place(player);

                // Single stash read for this deploy.
                string blueprint, invData, accessStr, own;
                Vector2i slotReq;
                BlueprintStash.Take(player.GetPlayerID(), out blueprint, out invData, out slotReq, out accessStr, out own);

                if (!placed)
                {
                    // Deploy refused: give the kit back.
                    GameObject kitPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(TentKit.ItemName) : null;
                    if (kitPrefab != null && player.GetInventory() != null)
                    {
                        // The stash values just read go to GiveKit together with the kit, since
                        // this deploy has already made its one read.
                        TentPacker.GiveKit(player, kitPrefab, blueprint, invData, slotReq, accessStr, own);
                        Jotunn.Logger.LogInfo("[WS] Deploy denied: kit refunded.");
                    }
                    return;
                }

                // Slot move: persist the demanded shelter slot before attachments are rebuilt.
                if (slotReq.x >= 0)
                {
                    // Each stage calls Rebuild and TryGet again instead of reusing one record, so
                    // every lookup follows the previous stage's changes; a negative slotReq.x
                    // means no slot request and skips this write.
                    TentRegistry.Rebuild();
                    TentRecord slotRec;
                    if (TentRegistry.TryGet(player.GetPlayerID(), out slotRec) && slotRec != null)
                    {
                        TentRoot slotRoot = TentRoot.FindFor(slotRec);
                        if (slotRoot != null) TentBlueprint.WriteSlot(slotRoot.GetComponent<ZNetView>(), slotReq);
                    }
                }

                TentRegistry.Rebuild();
                TentRecord rec;
                if (TentRegistry.TryGet(player.GetPlayerID(), out rec) && rec != null)
                {
                    // Access is restored from the stashed string; RestoreOrDefaults is called with
                    // it even when it is null or empty.
                    TentAccess.RestoreOrDefaults(rec, accessStr);
                }

                // Blueprint restore runs before the owned-sets write.
                int tentLevel; int wb; int stor; int bed; int forge; int wbext; int forgeext; int bf; int bfext; int cook; int cauldron; int caldext; List<string> kinds;
                // TryParse fills twelve integers and a list from the blueprint string; an empty
                // string or a failed parse skips the restore and leaves the shelter as placed, and
                // on success Apply also receives invData from the stash.
                if (!string.IsNullOrEmpty(blueprint) && TentBlueprint.TryParse(blueprint, out tentLevel, out wb, out stor, out bed, out forge, out wbext, out forgeext, out bf, out bfext, out cook, out cauldron, out caldext, out kinds))
                {
                    TentRegistry.Rebuild();
                    TentRecord brec;
                    if (TentRegistry.TryGet(player.GetPlayerID(), out brec) && brec != null)
                    {
                        TentBlueprint.Apply(player, brec, tentLevel, wb, stor, bed, forge, wbext, forgeext, bf, bfext, cook, cauldron, caldext, kinds, invData);
                    }
                }

                // The owned-sets write goes last, once the shelter is rebuilt.
                if (!string.IsNullOrEmpty(own))
                {
                    TentRegistry.Rebuild();
                    TentRecord rec2;
                    if (TentRegistry.TryGet(player.GetPlayerID(), out rec2) && rec2 != null)
                    {
                        TentRoot root = TentRoot.FindFor(rec2);
                        ZNetView view2 = root != null ? root.GetComponent<ZNetView>() : null;
                        ZDO savedZdo = view2 != null ? view2.GetZDO() : null;
                        // The stashed owned sets are stored on the root ZDO under ws_own;
                        // if the record, root, view or ZDO is missing, the write is skipped
                        // without a message.
                        if (savedZdo != null) savedZdo.Set(TentState.KeyOwn, own);
                    }
                }
            }
        }

    }
}
