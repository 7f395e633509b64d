/*
 * Logs the geometry of the local player's tent for debugging floor height. It rebuilds the
 * registry, looks the tent up by player ID and resolves the record to its TentRoot. It then logs
 * the root's pose, the first child mesh renderer's bounds, every box collider, a downward ground
 * raycast and the player's foot height.
 */
using Jotunn.Entities;
using UnityEngine;
using WanderersShelter.Systems;

namespace WanderersShelter.Commands
{
    // Debug ground truth for floor problems: dumps the real mesh bounds,
    // collider bounds and a downward ground raycast of the caller's tent.
    internal class WsProbeCommand : ConsoleCommand
    {
        public override string Name => "ws_probe";
        public override string Help => "Measure tent geometry (mesh bounds, colliders, ground raycast).";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            // The registry is rebuilt before the lookup, the same order ws_tent build decor uses
            // before it reads a record.
            TentRegistry.Rebuild();
            if (!TentRegistry.TryGet(player.GetPlayerID(), out var rec) || rec == null)
            {
                Jotunn.Logger.LogWarning("[WS] probe: no tent.");
                return;
            }
            TentRoot root = TentRoot.FindFor(rec);
            if (root == null)
            {
                Jotunn.Logger.LogWarning("[WS] probe: no custom root (kitbash?).");
                return;
            }
            Vector3 p = root.transform.position;
            Jotunn.Logger.LogInfo($"[WS] probe: root pos={p} yaw={root.transform.rotation.eulerAngles.y:F1}");

            var mr = root.GetComponentInChildren<MeshRenderer>();
            if (mr != null)
            {
                var b = mr.bounds;
                Jotunn.Logger.LogInfo($"[WS] probe: mesh min={b.min} max={b.max} size={b.size}");
            }
            // Passing true includes colliders on inactive children. topY is the world-space center
            // plus half the collider's local height.
            var boxes = root.GetComponentsInChildren<BoxCollider>(true);
            foreach (var bc in boxes)
            {
                var wc = bc.transform.TransformPoint(bc.center);
                Jotunn.Logger.LogInfo(
                    $"[WS] probe: box '{bc.gameObject.name}' center={wc} size={bc.size} topY={wc.y + bc.size.y / 2f:F2}");
            }
            RaycastHit hit;
            // The ray starts 20 units above the root and runs 60 units down. It reports the first
            // hit between 20 above and 40 below the root, which can be the tent's own collider.
            if (Physics.Raycast(p + Vector3.up * 20f, Vector3.down, out hit, 60f))
                Jotunn.Logger.LogInfo($"[WS] probe: ray hit '{hit.collider.gameObject.name}' at y={hit.point.y:F2}");
            Jotunn.Logger.LogInfo($"[WS] probe: player feet y={player.transform.position.y:F2}");
        }
    }
}
