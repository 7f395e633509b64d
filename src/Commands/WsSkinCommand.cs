/*
 * Spawns a vanilla rug prefab a short distance ahead of the local player, picked by a short key
 * from a fixed table, or logs the table's keys. The prefab comes from Jotunn's cache, and a
 * spawned Piece is credited to the player as its creator.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace WanderersShelter.Commands
{
    // ws_skin <deer|wolf|bear|lox|hare> — debug: place a vanilla animal trophy
    // rug in front of the player for visual preview (banner placeholder).
    internal class WsSkinCommand : ConsoleCommand
    {
        /// <summary>
        /// Maps lowercase command keys to vanilla prefab names. Run lowercases its argument before
        /// the lookup, so keys here must stay lowercase to be found.
        /// </summary>
        private static readonly Dictionary<string, string> Rugs = new Dictionary<string, string>
        {
            { "deer", "rug_deer" },
            { "wolf", "rug_wolf" },
            { "bear", "rug_Bjorn" },
            { "lox", "rug_fur" },
            { "hare", "rug_hare" },
            { "moose", "rug_moose" },
            { "seal", "rug_seal" },
            { "straw", "rug_straw" },
            { "asksvin", "rug_asksvin" },
            { "fur", "rug_bogwitch_fur" },
            { "bogdeer", "rug_bogwitch_deer" },
            { "bogwolf", "rug_bogwitch_wolf" },
        };

        public override string Name => "ws_skin";

        public override string Help =>
            "Spawn a vanilla rug preview: ws_skin list | deer | wolf | bear | lox | hare | moose | seal | straw | asksvin | fur | bogdeer | bogfur | bogwolf";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            var player = Player.m_localPlayer;
            if (player == null) return;

            // No argument, or "list" in any letter case, logs the available keys and spawns
            // nothing.
            if (args.Length == 0 || args[0].ToLowerInvariant() == "list")
            {
                Jotunn.Logger.LogInfo("[WS] Rugs: " + string.Join(", ", Rugs.Keys));
                return;
            }

            string key = args[0].ToLowerInvariant();
            string prefabName;
            if (!Rugs.TryGetValue(key, out prefabName))
            {
                Jotunn.Logger.LogWarning($"[WS] ws_skin: unknown '{key}'. Use ws_skin list.");
                return;
            }

            var prefab = PrefabManager.Cache.GetPrefab<GameObject>(prefabName);
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning($"[WS] ws_skin: vanilla prefab '{prefabName}' missing.");
                return;
            }

            // Place in front of the player, on the ground, facing them.
            Vector3 fwd = player.transform.forward;
            // Flattening the forward vector before normalizing keeps the rug level and exactly 2
            // units away horizontally. A forward of (0.6, -0.8, 0) becomes (1, 0, 0), which places
            // the rug at the player's position plus (2, 0, 0), turned to the player's heading.
            fwd.y = 0f;
            fwd.Normalize();
            Quaternion rot = Quaternion.LookRotation(fwd);
            Vector3 pos = player.transform.position + fwd * 2f;
            // The height is reset to 0.1 above the player's feet instead of being sampled from the
            // terrain.
            pos.y = player.transform.position.y + 0.1f;
            GameObject go = Object.Instantiate(prefab, pos, rot);
            if (go == null) return;

            // Only objects that carry a Piece get a creator, set from both the player ID and the
            // local platform user ID.
            Piece piece = go.GetComponent<Piece>();
            if (piece != null)
                piece.SetCreator(player.GetPlayerID(), Splatform.PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);

            Jotunn.Logger.LogInfo($"[WS] ws_skin: spawned {prefabName}.");
        }
    }
}
