/*
 * The camp menu opened from a camp totem. Toggle opens it for a player and a totem, or closes it
 * when it is open. The view is drawn from the tent record of the totem's tent id: the camp level
 * and, on three tabs, the modules to build or remove, the upgrades and the access flags. Every
 * button sends its operation through TentRPC with that tent id, as ws_tent does; RefreshView
 * redraws after the answer. Host draws the panel with UnityEngine.UI and closes it on Escape, when
 * the player walks away or when the totem is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WanderersShelter.L10n;
using WanderersShelter.Modules;

namespace WanderersShelter.Systems
{
    /// <summary>
    /// Holds one menu at a time in static fields shared with the Host component: Host.Awake sets
    /// _host, Toggle sets the player and the totem, and Close clears them. Until a Host has woken,
    /// Toggle does nothing.
    /// </summary>
    internal static class TentMenu
    {
        /// <summary>Farther than this from the totem, the menu closes.</summary>
        public const float MaxDistance = 10f;

        private static Host _host;
        private static Player _player;
        private static GameObject _totem;
        /// <summary>
        /// Reset to build on every open; the tab buttons change it and redraw.
        /// </summary>
        private static string _tab = "build";

        /// <summary>
        /// Open means the Host's panel is active, so with no Host it is false.
        /// </summary>
        public static bool IsOpen => _host != null && _host.Panel != null && _host.Panel.activeSelf;

        public static void Toggle(Player player, GameObject totem)
        {
            // While the menu is open, any call closes it, whatever player or totem is passed, so
            // using a second totem closes the first menu instead of switching to the second.
            if (IsOpen) { Close(); return; }
            if (_host == null || player == null || totem == null) return;
            _player = player;
            _totem = totem;
            _tab = "build";
            // The panel is activated before RefreshView because RefreshView draws nothing unless
            // the menu is open.
            _host.Panel.SetActive(true);
            RefreshView();
        }

        public static void Close()
        {
            // Close hides the panel but leaves its children in place; the next RefreshView clears
            // them before drawing.
            if (_host != null && _host.Panel != null) _host.Panel.SetActive(false);
            _player = null;
            _totem = null;
        }

        /// <summary>Redraws the open menu from the current tent record.</summary>
        public static void RefreshView()
        {
            if (!IsOpen) return;
            _host.Clear();
            _host.Line(WsLoc.T("$ws_m_title"));
            // Without a tent id on the totem, the menu shows only the title and the nothing line,
            // with no close button; Escape, distance or losing the totem still close it through
            // Host.Update.
            if (!TentState.TryRead(_totem.GetComponent<ZNetView>(), out string tentId, out _, out _)) { _host.Line(WsLoc.T("$msg_ws_tent_nothing")); return; }
            TentRegistry.Rebuild();
            // The registry is rebuilt on each redraw before the lookup, and a missing or null
            // record gives the same short view.
            if (!TentRegistry.TryGetByTentId(tentId, out TentRecord rec) || rec == null) { _host.Line(WsLoc.T("$msg_ws_tent_nothing")); return; }

            _host.Line(string.Format(WsLoc.T("$ws_m_camp_fmt"), rec.TentLevel, TentLevelSystem.MaxLevel));
            // Each tab button is named tab:build, tab:up or tab:access, and the selected tab's
            // label key gains _sel, e.g. $ws_m_tab_up_sel when _tab is up. Each lambda keeps its
            // own tab because foreach gives every pass a new variable.
            foreach (string tab in new[] { "build", "up", "access" })
                _host.Button("tab:" + tab, WsLoc.T("$ws_m_tab_" + tab + (tab == _tab ? "_sel" : "")), () => { _tab = tab; RefreshView(); });

            if (_tab == "build") DrawBuild(tentId, rec);
            else if (_tab == "up") DrawUpgrade(tentId, rec);
            else DrawAccess(tentId, rec);

            // Send redraws while the menu is still open, and then Close hides it. The pack and
            // close buttons come last on every tab.
            _host.Button(TentRPC.OpPack, WsLoc.T("$ws_m_btn_pack_q"), () => { Send(tentId, TentRPC.OpPack, ""); Close(); });
            _host.Button("close", WsLoc.T("$ws_m_btn_close_e"), Close);
        }

        /// <summary>
        /// Any level above 0 reads as yes, and 0 or below reads as none.
        /// </summary>
        private static string YesNo(int level) => WsLoc.T(level > 0 ? "$ws_m_yes" : "$ws_m_none");

        private static void Send(string tentId, string op, string arg)
        {
            // With no player, as after Close, nothing is sent and nothing is redrawn.
            if (_player == null) return;
            TentRPC.Op(_player, tentId, op, arg);
            RefreshView();
        }

        /// <summary>A module line, then its build button while absent or its remove button when one exists.</summary>
        private static void Station(string tentId, string text, int level, string buildOp, string removeOp, bool owned)
        {
            _host.Line(text);
            // A level of 0 or below shows the build button, whose label gains the free suffix when
            // owned is true; once the module is built, a null removeOp leaves only the text line.
            if (level <= 0)
                _host.Button(buildOp, WsLoc.T("$ws_m_btn_create") + (owned ? WsLoc.T("$ws_m_owned_free_suffix") : ""), () => Send(tentId, buildOp, ""));
            else if (removeOp != null)
                _host.Button(removeOp, WsLoc.T("$ws_m_btn_remove"), () => Send(tentId, removeOp, ""));
        }

        private static void DrawBuild(string tentId, TentRecord rec)
        {
            // Workbench, forge and blackforge pass no remove operation, so once they are built
            // they offer no button on this tab.
            Station(tentId, WsLoc.T("$ws_m_mod_workbench") + ": " + (rec.WorkbenchLevel > 0 ? WsLoc.T("$ws_m_built") : WsLoc.T("$ws_m_wb_desc")),
                rec.WorkbenchLevel, TentRPC.OpBuildWorkbench, null, false);
            Station(tentId, WsLoc.T("$ws_m_mod_forge") + ": " + (rec.ForgeLevel > 0 ? WsLoc.T("$ws_m_built") : WsLoc.T("$ws_m_forge_desc")),
                rec.ForgeLevel, TentRPC.OpBuildForge, null, false);
            Station(tentId, WsLoc.T("$ws_m_mod_blackforge") + ": " + (rec.BlackforgeLevel > 0 ? WsLoc.T("$ws_m_built") : WsLoc.T("$ws_m_blackforge_desc")),
                rec.BlackforgeLevel, TentRPC.OpBuildBlackforge, null, false);
            // Storage and bed count as owned when TentOwned reports their tier 1, and their lines
            // show the level against the module's MaxTier.
            Station(tentId, string.Format(WsLoc.T("$ws_m_chest_fmt"), YesNo(rec.StorageLevel), rec.StorageLevel, StorageModule.MaxTier),
                rec.StorageLevel, TentRPC.OpBuildStorage, TentRPC.OpUnbuildStor, TentOwned.IsStorTier(rec, 1));
            Station(tentId, string.Format(WsLoc.T("$ws_m_bed_fmt"), YesNo(rec.BedLevel), rec.BedLevel, BedModule.MaxTier),
                rec.BedLevel, TentRPC.OpBuildBed, TentRPC.OpUnbuildBed, TentOwned.IsBedTier(rec, 1));

            // Spits are counted, not levelled: add shows while fewer than MaxSpits are placed and
            // remove shows while any are, so both buttons can appear at once.
            _host.Line(WsLoc.T("$ws_m_mod_spit") + ": " + string.Format(WsLoc.T("$ws_m_placed_ownedmax"), rec.CookCount, CookModule.MaxSpits, TentOwned.CookMax(rec)));
            if (rec.CookCount < CookModule.MaxSpits) _host.Button(TentRPC.OpBuildCook, WsLoc.T("$ws_m_btn_add"), () => Send(tentId, TentRPC.OpBuildCook, ""));
            if (rec.CookCount > 0) _host.Button(TentRPC.OpUnbuildCook, WsLoc.T("$ws_m_btn_remove"), () => Send(tentId, TentRPC.OpUnbuildCook, ""));
            Station(tentId, string.Format(WsLoc.T("$ws_m_cauldron_fmt"), YesNo(rec.CauldronLevel), rec.CaldExt, CauldronModule.MaxExt),
                rec.CauldronLevel, TentRPC.OpBuildCauldron, TentRPC.OpUnbuildCauldron, TentOwned.IsCauldron(rec));

            _host.Line(string.Format(WsLoc.T("$ws_m_decor_fmt"), rec.DecorCount, TentLevelSystem.DecorCap(rec.TentLevel)));
            foreach (string kind in DecorModule.Catalog.Keys)
            {
                int placed = DecorModule.CountKind(rec, kind);
                _host.Line(WsLoc.T("$ws_m_skin_" + kind) + string.Format(WsLoc.T("$ws_m_placed_fmt"), placed, DecorModule.LimitFor(kind)));
                // Add shows below the kind's limit and remove shows once one is placed. Button
                // names get :kind so that each kind's buttons differ, while the argument sent is
                // the bare kind.
                if (placed < DecorModule.LimitFor(kind))
                    _host.Button(TentRPC.OpBuildDecor + ":" + kind, WsLoc.T("$ws_m_btn_add"), () => Send(tentId, TentRPC.OpBuildDecor, kind));
                if (placed > 0)
                    _host.Button(TentRPC.OpUnbuildDecor + ":" + kind, WsLoc.T("$ws_m_btn_remove"), () => Send(tentId, TentRPC.OpUnbuildDecor, kind));
            }
        }

        /// <summary>A module's level line, then its upgrade button, or why there is none.</summary>
        private static void Upgrade(string tentId, string text, string op, string label, string need, bool built, bool atMax)
        {
            _host.Line(text);
            // An unbuilt module shows its need text and a built one at its cap shows max; only the
            // remaining case gets a button.
            if (!built) _host.Line(WsLoc.T(need));
            else if (atMax) _host.Line(WsLoc.T("$ws_m_max"));
            else _host.Button(op, WsLoc.T(label), () => Send(tentId, op, ""));
        }

        private static void DrawUpgrade(string tentId, TentRecord rec)
        {
            // The camp always counts as built, so its null need key is never looked up; it tops
            // out at TentLevelSystem.MaxLevel.
            Upgrade(tentId, string.Format(WsLoc.T("$ws_m_camp_fmt"), rec.TentLevel, TentLevelSystem.MaxLevel), TentRPC.OpUpgradeCamp,
                "$ws_m_up_camp", null, true, rec.TentLevel >= TentLevelSystem.MaxLevel);
            // For the workbench, forge and blackforge, the cap is judged by the Ext counts, not by
            // the Level values.
            Upgrade(tentId, string.Format(WsLoc.T("$ws_m_wb_level_fmt"), rec.WorkbenchLevel, rec.WbExt, WorkbenchModule.MaxExt), TentRPC.OpUpgradeWb,
                "$ws_m_up_wb", "$ws_m_need_wb", rec.WorkbenchLevel > 0, rec.WbExt >= WorkbenchModule.MaxExt);
            Upgrade(tentId, string.Format(WsLoc.T("$ws_m_forge_fmt"), rec.ForgeLevel, rec.ForgeExt, ForgeModule.MaxExt), TentRPC.OpUpgradeForge,
                "$ws_m_up_forge", "$ws_m_need_forge", rec.ForgeLevel > 0, rec.ForgeExt >= ForgeModule.MaxExt);
            Upgrade(tentId, string.Format(WsLoc.T("$ws_m_blackforge_fmt"), rec.BlackforgeLevel, rec.BlackforgeExt, BlackforgeModule.MaxExt), TentRPC.OpUpgradeBlackforge,
                "$ws_m_hover_upgrade", "$ws_m_need_blackforge", rec.BlackforgeLevel > 0, rec.BlackforgeExt >= BlackforgeModule.MaxExt);
            // The label turns to $ws_m_up_owned when the next tier is owned, e.g. at StorageLevel
            // 2 IsStorTier is asked about tier 3; the bed line works the same way.
            Upgrade(tentId, string.Format(WsLoc.T("$ws_m_chest_fmt"), YesNo(rec.StorageLevel), rec.StorageLevel, StorageModule.MaxTier), TentRPC.OpUpgradeStor,
                TentOwned.IsStorTier(rec, rec.StorageLevel + 1) ? "$ws_m_up_owned" : "$ws_m_up_chest", "$ws_m_need_chest", rec.StorageLevel > 0, rec.StorageLevel >= StorageModule.MaxTier);
            Upgrade(tentId, string.Format(WsLoc.T("$ws_m_bed_fmt"), YesNo(rec.BedLevel), rec.BedLevel, BedModule.MaxTier), TentRPC.OpUpgradeBed,
                TentOwned.IsBedTier(rec, rec.BedLevel + 1) ? "$ws_m_up_owned" : "$ws_m_up_bed", "$ws_m_need_bed", rec.BedLevel > 0, rec.BedLevel >= BedModule.MaxTier);
            // The owned label is chosen by TentOwned.IsCald at the current CaldExt, and the cap
            // compares CaldExt with CauldronModule.MaxExt.
            Upgrade(tentId, string.Format(WsLoc.T("$ws_m_cauldron_fmt"), YesNo(rec.CauldronLevel), rec.CaldExt, CauldronModule.MaxExt), TentRPC.OpUpgradeCauldron,
                TentOwned.IsCald(rec, rec.CaldExt) ? "$ws_m_up_owned" : "$ws_m_up_cauldron", "$ws_m_need_cauldron", rec.CauldronLevel > 0, rec.CaldExt >= CauldronModule.MaxExt);
        }

        private static void DrawAccess(string tentId, TentRecord rec)
        {
            _host.Line(WsLoc.T("$ws_m_acc_coop"));
            _host.Line(WsLoc.T("$ws_m_acc_owner"));
            TentRoot root = TentRoot.FindFor(rec);
            // Flags come from the tent root's network view, or from ReadAll given null when
            // TentRoot.FindFor finds no root.
            Dictionary<string, bool> flags = TentAccess.ReadAll(root != null ? root.GetComponent<ZNetView>() : null);
            foreach (string module in TentAccess.Modules)
            {
                bool open = flags[module];
                // The argument asks for the opposite of the current state: an open module M sends
                // M=0, and its button is named with the op, a colon and M=0.
                string arg = module + "=" + (open ? "0" : "1");
                _host.Line(TentAccess.Label(module) + ": " + WsLoc.T(open ? "$ws_m_enabled" : "$ws_m_disabled"));
                _host.Button(TentRPC.OpAccSet + ":" + arg, WsLoc.T(open ? "$ws_m_disable" : "$ws_m_enable"), () => Send(tentId, TentRPC.OpAccSet, arg));
            }
        }

        /// <summary>Draws the menu panel and closes it on Escape, when the player walks away or the totem is gone.</summary>
        internal class Host : MonoBehaviour
        {
            internal GameObject Panel;

            private void Awake()
            {
                // The latest Host to wake becomes the one that all the static methods draw into.
                _host = this;
                Panel = new GameObject("WS_TentMenu");
                Panel.transform.SetParent(transform, false);
                Panel.AddComponent<Canvas>();
                Panel.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.8f);
                Panel.SetActive(false);
            }

            private void Update()
            {
                if (!IsOpen) return;
                // This is checked every frame while the menu is open. A distance of exactly
                // MaxDistance keeps it open; anything farther closes it.
                if (Input.GetKeyDown(KeyCode.Escape) || _player == null || _totem == null
                    || Vector3.Distance(_player.transform.position, _totem.transform.position) > MaxDistance)
                    Close();
            }

            internal void Clear()
            {
                // Only direct children of the panel are destroyed; since every line and button is
                // added directly under the panel, this empties the view.
                foreach (Transform child in Panel.transform) Object.Destroy(child.gameObject);
            }

            internal Text Line(string text)
            {
                var go = new GameObject("Line");
                go.transform.SetParent(Panel.transform, false);
                Text t = go.AddComponent<Text>();
                t.text = text;
                return t;
            }

            internal void Button(string name, string label, UnityEngine.Events.UnityAction onClick)
            {
                // The object takes the given name and its label sits in a child named Text, so a
                // click can be matched on either.
                var go = new GameObject(name);
                go.transform.SetParent(Panel.transform, false);
                go.AddComponent<Image>();
                go.AddComponent<Button>().onClick.AddListener(onClick);
                var text = new GameObject("Text");
                text.transform.SetParent(go.transform, false);
                text.AddComponent<Text>().text = label;
            }
        }
    }
}
