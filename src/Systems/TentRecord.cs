/*
 * Holds the runtime state of one deployed tent: its id, owner, the objects spawned for it, and the
 * tiers and counts of its modules.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WanderersShelter.Systems
{
    // Runtime state for one deployed tent.
    internal class TentRecord
    {
        public string TentId;
        public long OwnerId;
        public DateTime LastDeployUtc;
        /// <summary>
        /// Spawned pieces and modules of the tent; ReplaceDeadFire removes a destroyed fire from
        /// this list.
        /// </summary>
        public List<GameObject> Pieces = new List<GameObject>();

        // Workbench and storage module tiers.
        public int WorkbenchLevel;
        public int StorageLevel;

        // Bed module tier.
        public int BedLevel;

        // Decoration module (rugs): count.
        public int DecorCount;

        // Forge module tier.
        public int ForgeLevel;

        // Extender counts and tiers for the attached modules.
        public int WbExt;
        public int ForgeExt;
        public int BlackforgeLevel;
        public int BlackforgeExt;

        // Cooking module count.
        public int CookCount;
        /// <summary>
        /// One entry per rug placed, kept in step with DecorCount.
        /// </summary>
        public List<string> DecorKinds = new List<string>();

        // Cauldron module and its extenders.
        public int CauldronLevel;
        public int CaldExt;

        /// <summary>
        /// Starts at 1 and is copied into each piece's tent state when it is tagged.
        /// </summary>
        public int TentLevel = TentState.DefaultLevel;
    }
}
