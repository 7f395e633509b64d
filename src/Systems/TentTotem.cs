/*
 * Makes the camp totem hoverable and usable. Hover text reads the totem's own ZDO tag and, when
 * the owner's current tent record has the same id, shows that record's level and module summary.
 * Plain use toggles TentMenu with the totem object; alt use upgrades the camp through TentRPC for
 * a tagged totem, or through TentLevelSystem directly for an untagged one.
 */
using UnityEngine;
using WanderersShelter.L10n;

namespace WanderersShelter.Systems
{
    // Camp totem: hover shows level and modules; use opens the tent menu,
    // alt-use upgrades the camp.
    internal class TentTotem : MonoBehaviour, Hoverable, Interactable
    {
        public string GetHoverName()
        {
            return WsLoc.T("$ws_m_camp_name");
        }

        public string GetHoverText()
        {
            string tentId;
            long ownerId;
            int level;
            // An untagged totem shows only the camp name, without hints.
            if (!TentState.TryRead(GetComponent<ZNetView>(), out tentId, out ownerId, out level))
                return WsLoc.T("$ws_m_camp_name");
            TentRegistry.Rebuild();
            TentRecord tent;
            string mods = "";
            // The id check stops a totem of a tent the owner no longer has from showing the newer
            // tent's modules; such a totem shows its stored level and no module list.
            if (TentRegistry.TryGet(ownerId, out tent) && tent != null && tent.TentId == tentId)
            {
                level = tent.TentLevel;
                // Arguments fill the format string's slots in order: workbench, extension suffix
                // such as " +2", forge, storage, bed, decor count and decor cap.
                mods = string.Format(WsLoc.T("$ws_m_hover_mods"), new object[]
                {
                    tent.WorkbenchLevel > 0 ? WsLoc.T("$ws_m_yes") : WsLoc.T("$ws_m_none"),
                    tent.WbExt > 0 ? string.Format(" +{0}", tent.WbExt) : "",
                    tent.ForgeLevel > 0 ? WsLoc.T("$ws_m_yes") : WsLoc.T("$ws_m_none"),
                    tent.StorageLevel > 0 ? WsLoc.T("$ws_m_yes") : WsLoc.T("$ws_m_none"),
                    tent.BedLevel > 0 ? WsLoc.T("$ws_m_yes") : WsLoc.T("$ws_m_none"),
                    tent.DecorCount,
                    TentLevelSystem.DecorCap(tent.TentLevel)
                });
            }
            return string.Format(WsLoc.T("$ws_m_camp_hover_fmt"), level, mods) + WsLoc.T("$ws_m_hover_hints");
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold) return false;
            Player player = user as Player;
            if (player == null) return false;
            if (alt)
            {
                string tentId;
                long ownerId;
                int level;
                if (TentState.TryRead(GetComponent<ZNetView>(), out tentId, out ownerId, out level) && !string.IsNullOrEmpty(tentId))
                {
                    // An owner ID of 0 skips this check, so any player may upgrade such a totem.
                    if (ownerId != 0L && ownerId != player.GetPlayerID())
                    {
                        ModuleSystem.Say(player, MessageHud.MessageType.Center, "$msg_ws_not_owner");
                        return true;
                    }
                    TentRPC.Op(player, tentId, TentRPC.OpUpgradeCamp, "");
                }
                else
                {
                    TentLevelSystem.Upgrade(player);
                }
                return true;
            }
            TentMenu.Toggle(player, gameObject);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}
