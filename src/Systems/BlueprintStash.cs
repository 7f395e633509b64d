using System.Collections.Generic;
using UnityEngine;

namespace WanderersShelter.Systems
{
    /// <summary>Per-player stash of a packed tent record (blueprint, inventory, slot,
    /// access and owner) for the player's next tent spawn.</summary>
    internal static class BlueprintStash
    {
        private class Entry
        {
            public string Blueprint = ""; public string Inv = ""; public string Acc = "";
            public string Own = ""; public Vector2i Slot = new Vector2i(-1, -1);
        }
        private static readonly Dictionary<long, Entry> Stash = new Dictionary<long, Entry>();

        public static void Set(long playerId, string blueprint, string inv, Vector2i slot,
            string acc, string own)
        {
            Stash[playerId] = new Entry { Blueprint = blueprint ?? "", Inv = inv ?? "",
                Acc = acc ?? "", Own = own ?? "", Slot = slot };
        }

        /// <summary>Takes (and removes) the stashed record for <paramref name="playerId"/>.
        /// Returns false if nothing is stashed or the player id is unknown.</summary>
        public static bool Take(long playerId, out string blueprint, out string inv,
            out Vector2i slot, out string acc, out string own)
        {
            blueprint = ""; inv = ""; acc = ""; own = ""; slot = new Vector2i(-1, -1);
            if (Stash.TryGetValue(playerId, out var e) && e != null)
            {
                Stash.Remove(playerId);
                blueprint = e.Blueprint; inv = e.Inv; acc = e.Acc; own = e.Own; slot = e.Slot;
                return true;
            }
            return false;
        }
    }
}
