/*
 * Prepares the ground for a tent site. It removes natural objects and grass around the site,
 * creates a persistent terrain modifier that levels, smooths and paints dirt, and lays a circular
 * grid of vanilla wood_floor pieces. Each floor piece is credited to the placing player and run
 * through its placement callbacks. It is then tagged with the tent's id, owner and level, appended
 * to the tent record's piece list, and hardened by MakeIndestructible.
 */
using WanderersShelter.Config;
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Splatform;
using UnityEngine;
using Logger = Jotunn.Logger;
namespace WanderersShelter.Systems
{
    internal static class TentGround
    {
        public const string FloorPrefab = "wood_floor";
        public const float FloorRadius = 6.5f; // 8m core (grid +-7), only safe tiles
        public const float FloorStep = 2.0f; // denser tiles: without terrain, foundation relies on continuous safe areas
        public const float ClearRadius = 14.0f;

        /// <summary>Terrain/grass smoothing: softens the site without "flattening" it like a box.
        /// Peaks drop, depressions fill and grass yields in a clear 10m radius.</summary>
        public static GameObject CreateLeveler(Vector3 origin, Quaternion yaw)
        {
            // A plain GameObject built at runtime, not from a prefab; the ZNetView and
            // TerrainModifier are attached directly.
            GameObject go = new GameObject("WS_Leveler");
            go.transform.position = origin;
            go.transform.rotation = yaw;
            ZNetView zv = go.AddComponent<ZNetView>();
            zv.m_persistent = true;

            TerrainModifier tm = go.AddComponent<TerrainModifier>();
            // Flattens a 10 m circle to the origin's height (offset 0), blends the edge out to 12
            // m, and paints dirt within 10 m; m_square false makes the area round.
            tm.m_level = true;
            tm.m_levelRadius = 10.0f;
            tm.m_square = false;
            tm.m_smooth = true;
            tm.m_smoothRadius = 12.0f;
            tm.m_smoothPower = 2.0f;
            tm.m_levelOffset = 0f;
            tm.m_playerModifiction = true;
            tm.m_paintCleared = true;
            tm.m_paintRadius = 10f;
            tm.m_paintType = TerrainModifier.PaintType.Dirt;
            // The heightmaps are asked to update right away.
            tm.PokeHeightmaps(true);

            return go;
        }

        /// <summary>Floor = safe pieces (vanilla wood_floor) on the terrain.
        /// After instantiation we set ownership, placement and the tent marker.</summary>
        public static int AddFloors(Vector3 origin, Quaternion yaw, Player player, TentRecord record)
        {
            // If the vanilla prefab can't be found, nothing is placed and 0 is returned.
            GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>(FloorPrefab);
            if (prefab == null)
            {
                Logger.LogWarning("[WS] Floor prefab missing: " + FloorPrefab);
                return 0;
            }

            // The same id is used for the piece creator and for the tent marker written below.
            long creatorId = player.GetPlayerID();
            int made = 0;
            // Steps of 2 from -7 to 7: points with dx^2+dz^2 > 6.5^2 ignored (core and 8m).
            float limit = FloorRadius;
            float limitSq = limit * limit;
            // Worked case: x and z each take -7, -5, ..., 7 (8 values, 64 points). Any point with
            // a ±7 coordinate exceeds 42.25, and so do the four (±5, ±5) points at 50. That leaves
            // 6 × 6 − 4 = 32 tiles.
            for (float x = -7f; x <= 7f; x += FloorStep)
            {
                for (float z = -7f; z <= 7f; z += FloorStep)
                {
                    if (x * x + z * z > limitSq)
                    {
                        continue;
                    }

                    // Always aligned to the site (yaw), never to the preview: identical at placement and respawn.
                    Vector3 localPos = new Vector3(x, 0f, z);
                    // The offset is rotated by yaw, so the grid turns with the tent. Every tile is
                    // then set to one height, 0.12 m above origin, whatever the terrain below it.
                    Vector3 pos = origin + (yaw * localPos);
                    pos.y = origin.y + 0.12f;
                    GameObject go = UnityEngine.Object.Instantiate(prefab, pos, yaw);
                    if (go == null) continue;
                    Piece piece = go.GetComponent<Piece>();
                    if (piece != null)
                    {
                        // The platform user id comes from the local user, not from the player
                        // argument.
                        piece.SetCreator(creatorId, PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);
                    }

                    WearNTear wnt = go.GetComponent<WearNTear>();
                    if (wnt != null)
                    {
                        wnt.m_noSupportWear = false;
                        // WearNTear.OnPlaced runs first, then OnPlaced on every IPlaced component
                        // on the object.
                        wnt.OnPlaced();
                    }

                    IPlaced[] comps = go.GetComponents<IPlaced>();
                    if (comps != null)
                    {
                        foreach (IPlaced c in comps)
                        {
                            c.OnPlaced();
                        }
                    }

                    // The marker carries the record's level at laying time;
                    // TentLevelSystem.Upgrade rewrites it on each piece in record.Pieces when the
                    // level rises.
                    TentState.Write(go.GetComponent<ZNetView>(), record.TentId, creatorId, record.TentLevel);
                    record.Pieces.Add(go);
                    MakeIndestructible(go);
                    made++;
                }
            }

            Logger.LogInfo("[WS] Floor laid: " + made + " vanilla " + FloorPrefab + " in r=" + FloorRadius + ".");
            return made;
        }

        /// <summary>Removes trees, rocks, bushes and pickables within 14m to fit the floor.</summary>
        public static int ClearSite(Vector3 origin)
        {
            // Grass is reset even when ZNetScene is missing; in that case the method returns 0
            // right after.
            int removed = 0;
            // Clear vanilla grass in the area (client side).
            if (ClutterSystem.instance != null)
            {
                ClutterSystem.instance.ResetGrass(origin, ClearRadius);
            }

            if (ZNetScene.instance == null)
            {
                return removed;
            }

            // Objects are only collected during the loop and destroyed afterwards, so the instance
            // collection isn't changed while it is enumerated.
            List<GameObject> victims = new List<GameObject>();
            foreach (ZNetView zv in ZNetScene.instance.m_instances.Values)
            {
                if (zv == null || zv.gameObject == null)
                {
                    continue;
                }

                Vector3 p = zv.gameObject.transform.position;
                float dx = p.x - origin.x;
                float dz = p.z - origin.z;
                // Horizontal distance only (height ignored), compared squared: 14 m gives 196.
                if (dx * dx + dz * dz > ClearRadius * ClearRadius)
                {
                    continue;
                }

                GameObject go = zv.gameObject;
                // Anything with a Piece component, including player builds, is never removed.
                if (go.GetComponent<Piece>() != null)
                {
                    continue;
                }

                string name = go.name;
                // Counts as natural if it has a TreeBase or MineRock component, or if its name
                // starts with one of the listed prefixes.
                bool natural = go.GetComponent<TreeBase>() != null
                            || go.GetComponent<MineRock>() != null
                            || name.StartsWith("Beech_small")
                            || name.StartsWith("Birch_small")
                            || name.StartsWith("Fir_small")
                            || name.StartsWith("Pine_small")
                            || name.StartsWith("Oak_small")
                            || name.StartsWith("Bush01")
                            || name.StartsWith("Bush02")
                            || name.StartsWith("rock", StringComparison.OrdinalIgnoreCase)
                            || name.StartsWith("RockDolmen")
                            || name.StartsWith("RockFinger")
                            || name.StartsWith("RockThumb")
                            || name.StartsWith("StoneRock")
                            || name.StartsWith("rockformation")
                            || name.StartsWith("Pickable_");
                if (!natural)
                {
                    continue;
                }

                victims.Add(go);
            }

            foreach (GameObject go in victims)
            {
                ZNetScene.instance.Destroy(go);
                removed++;
            }

            Logger.LogInfo("[WS] Site cleared: " + removed + " natural objects in r=" + ClearRadius + ".");
            return removed;
        }

        /// <summary>
        /// Turns off removal on the Piece, raises WearNTear health to one billion, and sets station
        /// reach to 15 m for crafting-station extensions. Each step is skipped when its component
        /// is absent.
        /// </summary>
        public static void MakeIndestructible(GameObject go)
        {
            Piece p = go.GetComponent<Piece>();
            if (p != null)
            {
                p.m_canBeRemoved = false;
            }

            WearNTear wnt = go.GetComponent<WearNTear>();
            if (wnt != null)
            {
                wnt.m_health = 1000000000f;
                wnt.m_noSupportWear = false;
            }

            StationExtension se = go.GetComponent<StationExtension>();
            if (se != null)
            {
                se.m_maxStationDistance = 15f;
            }
        }
    }
}
