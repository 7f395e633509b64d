/*
 * Console command that finds the player's starter fire and bed among the tracked tent pieces by
 * their ws_mod ZDO string. It logs the fire's fuel and burning state, each FireWarmth child's
 * collider and effect area, every collider within 1 m of the bed, and the fire-to-bed distance.
 * With the argument here it instead calls MoveHere, which shifts the fire's transform to the
 * player and logs that spot in tent-local coordinates.
 */
using Jotunn.Entities;
using UnityEngine;
using WanderersShelter.Systems;

namespace WanderersShelter.Commands
{
    // Diagnostic only: reports the tent fire's state (is it burning?) and its distance to the bed,
    // so a "bed stopped resting" symptom can be checked against the fire.
    internal class WsFireCommand : ConsoleCommand
    {
        public override string Name { get { return "ws_fire"; } }
        public override string Help { get { return "ws_fire [here]: diagnose fire vs bed; 'here' moves fire to your feet."; } }
        public override bool IsCheat { get { return true; } }

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null) { Jotunn.Logger.LogWarning("[WS] ws_fire: no local player."); return; }

            TentRecord rec;
            // The registry is read as it stands here; unlike ws_info and ws_layout, this command
            // does not call Rebuild first.
            if (!TentRegistry.TryGet(player.GetPlayerID(), out rec) || rec == null)
            {
                Jotunn.Logger.LogWarning("[WS] ws_fire: no active tent.");
                return;
            }

            GameObject fire = null;
            GameObject bed = null;
            // Pieces without a network view or ZDO are skipped; if several pieces carry the same
            // tag, the last one in the list wins.
            foreach (GameObject p in rec.Pieces)
            {
                if (p == null) continue;
                ZNetView v = p.GetComponent<ZNetView>();
                if (v == null || v.GetZDO() == null) continue;
                string mod = v.GetZDO().GetString(TentState.KeyModKind, "");
                if (mod == "starter:fire") fire = p;
                else if (mod == "bed") bed = p;
            }

            // The length check keeps an empty argument list from indexing args[0]; the match
            // ignores case, and any other argument falls through to the report.
            if (args.Length != 0 && args[0].ToLowerInvariant() == "here")
            {
                // Moves the starter fire model to the player's feet; its ZDO position is not updated.
                MoveHere(player, rec, fire);
                return;
            }

            if (fire != null)
            {
                Fireplace fp = fire.GetComponent<Fireplace>();
                // fuel stays -1 when there is no Fireplace or no ZDO, and reads -99 when the ZDO
                // holds no fuel value, so the log tells the two cases apart.
                float fuel = -1f;
                bool burning = false;
                if (fp != null)
                {
                    ZNetView fv = fire.GetComponent<ZNetView>();
                    if (fv != null && fv.GetZDO() != null) fuel = fv.GetZDO().GetFloat(ZDOVars.s_fuel, -99f);
                    burning = fp.IsBurning();
                    // Each flame object is logged as its activeSelf, or as null when the Fireplace
                    // has none assigned.
                    string high = fp.m_enabledObjectHigh != null ? fp.m_enabledObjectHigh.activeSelf.ToString() : "null";
                    string low = fp.m_enabledObjectLow != null ? fp.m_enabledObjectLow.activeSelf.ToString() : "null";
                    Jotunn.Logger.LogInfo("[WS] ws_fire: wet=" + fp.m_wet + " infinite=" + fp.m_infiniteFuel + " high=" + high + " low=" + low);
                }
                Jotunn.Logger.LogInfo("[WS] ws_fire: fire at " + fire.transform.position + " fuel=" + fuel + " IsBurning=" + burning);
                // Report each FireWarmth child: collider radius, area type and state.
                Transform[] all = fire.GetComponentsInChildren<Transform>(true);
                // Passing true to GetComponentsInChildren includes inactive children, so a
                // disabled FireWarmth still appears. activeSelf true with inHierarchy false means
                // a parent is the one switched off.
                for (int i = 0; i < all.Length; i++)
                {
                    Transform t = all[i];
                    if (t == null || t.name != "FireWarmth") continue;
                    SphereCollider sc = t.GetComponent<SphereCollider>();
                    EffectArea area = t.GetComponent<EffectArea>();
                    Jotunn.Logger.LogInfo("[WS] ws_fire: FireWarmth activeSelf=" + t.gameObject.activeSelf
                        + " inHierarchy=" + t.gameObject.activeInHierarchy
                        + " radius=" + (sc != null ? sc.radius.ToString("F1") : "no-collider")
                        + " area=" + (area != null ? area.m_type.ToString() : "no-area")
                        + " areaEnabled=" + (area != null ? area.enabled.ToString() : "-"));
                }
            }
            else
            {
                Jotunn.Logger.LogWarning("[WS] ws_fire: no starter fire tracked.");
            }

            if (bed != null)
            {
                Vector3 bp = bed.transform.position;
                // Coverage dump: every collider near the bed and its EffectArea type, if any.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("[WS] ws_fire: bed at " + bp + " cover:");
                // The 1 m sphere around the bed's pivot lists every collider it touches: an effect
                // area reaching the bed shows its type, and other colliders show a dash.
                Collider[] found = UnityEngine.Physics.OverlapSphere(bp, 1.0f);
                for (int i = 0; i < found.Length; i++)
                {
                    Collider c = found[i];
                    if (c == null) continue;
                    EffectArea ea = c.GetComponent<EffectArea>();
                    sb.Append(" [" + c.name + " area=" + (ea != null ? ea.m_type.ToString() : "-") + "]");
                }
                Jotunn.Logger.LogInfo(sb.ToString());
                // Fire-to-bed distance is logged for correlation only.
                if (fire != null)
                {
                    float d = Vector3.Distance(fire.transform.position, bp);
                    Jotunn.Logger.LogInfo("[WS] ws_fire: fire-bed distance=" + d.ToString("F2") + "m");
                }
            }
            else
            {
                Jotunn.Logger.LogWarning("[WS] ws_fire: no bed tracked.");
            }
        }

        // Placement tool: move the starter fire to the player's feet without touching its ZDO, and
        // log its tent-local position.
        private static void MoveHere(Player player, TentRecord rec, GameObject fire)
        {
            if (fire == null) { Jotunn.Logger.LogWarning("[WS] ws_fire here: no starter fire tracked."); return; }
            Vector3 tentPos; Quaternion tentRot;
            // GetTentFrame supplies the root position and rotation that the local offset is
            // measured from; without them the fire is not moved.
            if (!ModuleSystem.GetTentFrame(rec, out tentPos, out tentRot)) { Jotunn.Logger.LogWarning("[WS] ws_fire here: no tent root."); return; }
            Vector3 pp = player.transform.position;
            // Keeps the player's x and z but sets the height to the tent root plus 0.34, so uneven
            // ground under the player does not change the fire's height.
            Vector3 nw = new Vector3(pp.x, tentPos.y + 0.34f, pp.z);
            fire.transform.position = nw;
            // The world offset is rotated by the inverse tent rotation into the tent's frame. For
            // example, with the tent turned 90° in yaw and the player 2 m along world +x from the
            // root, the log shows (0.00, 2.00).
            Vector3 lp = Quaternion.Inverse(tentRot) * (nw - tentPos);
            Jotunn.Logger.LogInfo(string.Format("[WS] ws_fire here: fire at ({0:F2}, {1:F2}) tent-local. Screenshot it, bake as default.", lp.x, lp.z));
        }
    }
}
