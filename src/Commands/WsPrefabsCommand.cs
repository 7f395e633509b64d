/*
 * Lists the names of GameObject prefabs in Jotunn's prefab cache whose names contain an optional
 * case-insensitive filter. It sorts the matches and logs the total plus the first forty.
 */
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace WanderersShelter.Commands
{
    // Debug: dump cached prefab names containing a filter, so we can discover
    // real vanilla storage/chest prefab names instead of guessing.
    internal class WsPrefabsCommand : ConsoleCommand
    {
        public override string Name => "ws_prefabs";

        public override string Help =>
            "List cached prefabs matching a filter: ws_prefabs chopp";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // With no argument the filter is empty, and the check below then accepts every cached
            // name.
            string filter = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            var matches = new List<string>();
            foreach (var kv in PrefabManager.Cache.GetPrefabs(typeof(GameObject)))
            {
                string n = kv.Key;
                if (string.IsNullOrEmpty(filter) || n.ToLowerInvariant().Contains(filter))
                    matches.Add(n);
            }
            matches.Sort();
            // Caps the logged list at forty names. For 3 matches show is 3, for 120 it is 40, and
            // with no matches GetRange(0, 0) yields an empty list.
            int show = Math.Min(matches.Count, 40);
            Jotunn.Logger.LogInfo(
                $"[WS] Prefabs matching '{filter}': {matches.Count} total, first {show}: " +
                string.Join(", ", matches.GetRange(0, show)));
        }
    }
}
