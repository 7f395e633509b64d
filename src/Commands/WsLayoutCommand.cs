/*
 * Console command that scans every network object in the scene for pieces that carry no tent state
 * and lie within 9.5 m of the player's tent root. It either logs each one's prefab name and
 * position in the tent's frame or, with the argument clear, destroys them. The tent frame comes
 * from GetTentFrame after a registry rebuild.
 */
using Jotunn.Entities;
using UnityEngine;
using WanderersShelter.Systems;

namespace WanderersShelter.Commands
{
    // Layout capture/cleanup for tent blueprints. "ws_layout" dumps untracked pieces within
    // 9.5 m of the user's tent in tent-local coordinates; "ws_layout clear" removes them.
    internal class WsLayoutCommand : ConsoleCommand
    {
        private const float Radius = 9.5f;

        public override string Name { get { return "ws_layout"; } }
        public override string Help { get { return "ws_layout dumps untracked pieces near your tent; ws_layout clear removes them."; } }
        public override bool IsCheat { get { return true; } }

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null) { Jotunn.Logger.LogWarning("[WS] ws_layout: no local player."); return; }
            TentRegistry.Rebuild();
            TentRecord rec;
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                Jotunn.Logger.LogWarning("[WS] ws_layout: no active tent.");
                return;
            }
            Vector3 tentPos; Quaternion tentRot;
            if (!ModuleSystem.GetTentFrame(rec, out tentPos, out tentRot)) { Jotunn.Logger.LogWarning("[WS] ws_layout: no tent root."); return; }

            bool clear = args.Length != 0 && args[0].ToLowerInvariant() == "clear";
            int found = 0;
            foreach (ZNetView v in ZNetScene.instance.m_instances.Values)
            {
                if (v == null || v.gameObject == null || v.GetComponent<Piece>() == null) continue;
                string tentId; long owner; int level;
                if (TentState.TryRead(v, out tentId, out owner, out level)) continue; // tracked: not layout debris
                Vector3 wp = v.transform.position;
                // The distance is full 3D, so a piece far above or below the root is left out;
                // e.g. root (100,30,50) and piece (103,30,46) are 5 m apart, so the piece counts.
                if (Vector3.Distance(wp, tentPos) > Radius) continue;
                found++;
                // In clear mode each match is counted and destroyed with no layout line, so the
                // summary reports how many were removed.
                if (clear) { ZNetScene.instance.Destroy(v.gameObject); continue; }
                string pn = v.gameObject.name.Replace("(Clone)", "").Trim();
                Vector3 d = wp - tentPos;
                Vector3 lp = Quaternion.Inverse(tentRot) * d;
                // localYaw is the piece's yaw relative to the tent, and worldYaw its own world yaw.
                float worldYaw = v.transform.rotation.eulerAngles.y;
                float localYaw = (Quaternion.Inverse(tentRot) * v.transform.rotation).eulerAngles.y;
                Jotunn.Logger.LogInfo(string.Format(
                    "[WS] LAYOUT prefab={0} local=({1:F2}, {2:F2}) localYaw={3:F0} world=({4:F2}, {5:F2}, {6:F2}) worldYaw={7:F0}",
                    pn, lp.x, lp.z, localYaw, wp.x, wp.y, wp.z, worldYaw));
            }
            Jotunn.Logger.LogInfo("[WS] ws_layout " + (clear ? "cleared" : "found") + ": " + found + " untracked piece(s).");
        }
    }
}
