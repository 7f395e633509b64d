/*
 * Deploys a shelter a fixed distance in front of a player, but refuses while the owner's registry
 * entry is active or on cooldown. Place takes one of two branches. With a custom tent prefab, it
 * levels and clears the site, places the shell through PlaceOne, then adds a guardian stone, two
 * rugs and a fire pit through ModuleSystem. Without one, it builds the tent from the vanilla
 * Layout pieces. Each spawned object is tagged with the tent id, owner and level, and added to the
 * TentRecord taken from the registry.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Splatform;
using UnityEngine;

namespace WanderersShelter.Systems
{
    // Spawns the campsite pieces at deploy, relative to the player, then writes tent
    // state and records the group. Pieces are plain vanilla prefabs; orientation is
    // player-based.
    internal static class TentPlacer
    {
        /// <summary>
        /// One vanilla prefab name with its offset and Euler rotation in tent-local space, where
        /// the entrance faces +Z; Place turns both by the player's yaw.
        /// </summary>
        private struct PieceSpawn
        {
            public string Prefab;
            public Vector3 LocalPos;
            public Vector3 LocalEuler;
        }

        // Local layout: entrance faces +Z (toward the player).
        private static readonly PieceSpawn[] Layout =
        {
            new PieceSpawn { Prefab = "wood_pole2", LocalPos = new Vector3(-1.9f, 1.0f, 0.0f),  LocalEuler = Vector3.zero },
            new PieceSpawn { Prefab = "wood_pole2", LocalPos = new Vector3( 1.9f, 1.0f, 0.0f),  LocalEuler = Vector3.zero },
            new PieceSpawn { Prefab = "wood_pole_log_4", LocalPos = new Vector3(0, 2, 0),       LocalEuler = new Vector3(0, 0, 90) },
            new PieceSpawn { Prefab = "wood_roof_45", LocalPos = new Vector3(-1f, 1.2f, 0.75f), LocalEuler = Vector3.zero },
            new PieceSpawn { Prefab = "wood_roof_45", LocalPos = new Vector3( 1f, 1.2f, 0.75f), LocalEuler = Vector3.zero },
            new PieceSpawn { Prefab = "wood_roof_45", LocalPos = new Vector3(-1f, 1.2f, -0.75f), LocalEuler = new Vector3(0, 180, 0) },
            new PieceSpawn { Prefab = "wood_roof_45", LocalPos = new Vector3( 1f, 1.2f, -0.75f), LocalEuler = new Vector3(0, 180, 0) },
            // Ridge pair (two half-pitch tops) meeting at the apex to seal it.
            new PieceSpawn { Prefab = "wood_roof_top_45", LocalPos = new Vector3(-1f, 2, 0f), LocalEuler = Vector3.zero },
            new PieceSpawn { Prefab = "wood_roof_top_45", LocalPos = new Vector3( 1f, 2, 0f), LocalEuler = Vector3.zero },
        };

        /// <summary>
        /// This timestamp is shared by every fire passed to EnsureStarterFire, so one replacement
        /// holds all fires off for the cooldown. MinValue lets the first dead fire be replaced at
        /// once.
        /// </summary>
        private static DateTime _lastReplaceUtc = DateTime.MinValue;
        private static readonly TimeSpan ReplaceCooldown = TimeSpan.FromSeconds(60d);

        /// <summary>
        /// Returns true when at least one object was placed. A denial (null player, active shelter
        /// or cooldown) returns false before anything spawns. In the custom branch only the shell
        /// and the leveler are counted, so a missing totem, rug or fire still counts as success.
        /// </summary>
        public static bool Place(Player player)
        {
            if (player == null)
                return false;

            long ownerId = player.GetPlayerID();
            // Both checks below read the registry, so it is rebuilt first.
            TentRegistry.Rebuild();

            if (TentRegistry.HasActive(ownerId))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_ws_tent_active");
                Jotunn.Logger.LogInfo($"[WS] Deploy denied: player {ownerId} already has an active shelter.");
                return false;
            }
            if (TentRegistry.IsOnCooldown(ownerId, out double cdLeft))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_ws_tent_cooldown");
                Jotunn.Logger.LogInfo($"[WS] Deploy denied: cooldown {cdLeft:F1}s left for player {ownerId}.");
                return false;
            }

            // Pitch is removed so looking up or down doesn't tilt the tent. Looking straight down
            // leaves a near-zero vector, which falls back to world +Z. Example: forward (0.6,
            // -0.5, 0.8) becomes (0.6, 0, 0.8), already unit length, so the custom anchor lands 6
            // along X and 8 along Z.
            Vector3 forward = player.transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude < 0.001f)
                forward = Vector3.forward;
            forward.Normalize();
            Quaternion yaw = Quaternion.LookRotation(forward);

            // Custom mesh is large; anchor far enough that it clears the player.
            float anchorDist = TentBundle.HasCustomPrefab() ? 10f : 4f;
            Vector3 origin = player.transform.position + forward * anchorDist;
            // The anchor keeps the player's own height, not the ground height at that spot, and
            // the leveler and site clearing work from this point.
            origin.y = player.transform.position.y; // ground-level anchor

            // The record is created before any spawn so every piece can be tagged with its TentId
            // and TentLevel.
            TentRecord record = TentRegistry.StartDeploy(ownerId);
            int placed = 0;

            // Switched on only while spawning; the finally turns it off again, even on an
            // exception or on the early return from the custom branch.
            TerrainModifier.SetTriggerOnPlaced(true);
            try
            {
                GameObject tent = TentBundle.GetPrefab();
                if (tent != null)
                {
                    // Invisible leveler raises/clears the site first, then the shell sits on it.
                    GameObject leveler = null;
                    if (Plugin.FlattenTerrain.Value)
                    {
                        // The leveler sits 0.3 above the anchor and is created before ClearSite
                        // and before the shell.
                        Vector3 o2 = origin; o2.y = origin.y + 0.3f;
                        leveler = TentGround.CreateLeveler(o2, yaw);
                    }
                    // Clear the footprint, then turn the door toward the player (the +180 flips the yaw).
                    TentGround.ClearSite(origin);
                    Quaternion placeYaw = yaw * Quaternion.Euler(0f, 180f, 0f);
                    if (PlaceOne(tent, origin, placeYaw, player, record) != null)
                        placed = 1;
                    if (Plugin.EnableFloor.Value) TentGround.AddFloors(origin, placeYaw, player, record);

                    // Each module is offset from the anchor in the door-facing frame placeYaw, not
                    // in the raw player yaw.
                    SpawnTotem(player, record, origin, placeYaw);
                    SpawnStarterRugs(player, record, origin, placeYaw); // both rugs inside at bed area
                    SpawnStarterFire(player, record, origin, placeYaw); // lit fire pit

                    // The leveler is tagged and recorded after the modules, and it counts toward
                    // placed just like the shell.
                    if (leveler != null)
                    {
                        TentState.Write(leveler.GetComponent<ZNetView>(), record.TentId, ownerId, record.TentLevel);
                        record.Pieces.Add(leveler);
                        placed++;
                    }
                    Jotunn.Logger.LogInfo($"[WS] Shelter deployed (custom): tent={record.TentId} tent=1 floors=integrated.");
                    return placed > 0;
                }
                else
                foreach (PieceSpawn spawn in Layout)
                {
                    // Fallback without a custom prefab: each Layout entry is spawned on its own. A
                    // missing prefab is logged and skipped so the rest still go up.
                    GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>(spawn.Prefab);
                    if (prefab == null)
                    {
                        Jotunn.Logger.LogWarning($"[WS] Tent piece missing: {spawn.Prefab}");
                        continue;
                    }

                    // Local offsets turn with the player's yaw. Example: when facing world +X (yaw
                    // 90°), the left pole at (-1.9, 1, 0) lands at origin + (0, 1, 1.9).
                    Vector3 worldPos = origin + yaw * spawn.LocalPos;
                    Quaternion worldRot = yaw * Quaternion.Euler(spawn.LocalEuler);
                    GameObject piece = UnityEngine.Object.Instantiate(prefab, worldPos, worldRot);
                    if (piece == null)
                        continue;

                    // These steps repeat PlaceOne's registration, but these pieces are not made
                    // indestructible and no TentRoot fields are set.
                    Piece pieceComponent = piece.GetComponent<Piece>();
                    if (pieceComponent != null)
                        pieceComponent.SetCreator(player.GetPlayerID(), PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);

                    WearNTear wnt = piece.GetComponent<WearNTear>();
                    if (wnt != null)
                    {
                        wnt.m_noSupportWear = false;
                        wnt.OnPlaced();
                    }

                    foreach (IPlaced placedHandler in piece.GetComponents<IPlaced>())
                        placedHandler.OnPlaced();

                    TentState.Write(piece.GetComponent<ZNetView>(), record.TentId, ownerId, record.TentLevel);
                    record.Pieces.Add(piece);
                    placed++;
                }
            }
            finally
            {
                TerrainModifier.SetTriggerOnPlaced(false);
            }

            // The denominator is the Layout length of 9. The custom branch never reaches this line
            // because it returns early.
            Jotunn.Logger.LogInfo($"[WS] Shelter deployed: tent={record.TentId} pieces={placed}/{Layout.Length}.");
            return placed > 0;
        }

        /// <summary>
        /// Places the guardian stone through ModuleSystem at local (-4.2, 0.34, 3.2) with a 90
        /// degree turn. It adds a TentTotem only if the object lacks one, then applies TotemVisual.
        /// A missing prefab skips the totem without failing the deploy.
        /// </summary>
        private static void SpawnTotem(Player player, TentRecord record, Vector3 origin, Quaternion doorYaw)
        {
            // Guardian stone at a clear front-left spot (local to the tent so it stays put).
            GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>("dverger_guardstone");
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("[WS] Totem prefab dverger_guardstone missing, menu via console only.");
                return;
            }
            GameObject go = ModuleSystem.PlaceModule(player, record, origin, doorYaw, prefab, new Vector3(-4.20f, 0.34f, 3.20f), 90f, "totem");
            if (go == null)
                return;
            if (go.GetComponent<TentTotem>() == null)
                go.AddComponent<TentTotem>();
            TotemVisual.Apply(go);
        }

        /// <summary>
        /// Each rug is placed only if its prefab exists. Only a successful placement raises
        /// DecorCount and adds its kind, so the count grows by 0 to 2. The totals are then written
        /// to the tent root's ZNetView when a root is found.
        /// </summary>
        private static void SpawnStarterRugs(Player player, TentRecord record, Vector3 origin, Quaternion doorYaw)
        {
            // Both rugs inside, side by side in the bed end (deer + wolf).
            GameObject a = PrefabManager.Cache.GetPrefab<GameObject>("rug_deer");
            GameObject b = PrefabManager.Cache.GetPrefab<GameObject>("rug_wolf");
            int n = 0;
            if (a != null && ModuleSystem.PlaceModule(player, record, origin, doorYaw, a, new Vector3(-1.2f, 0.34f, 1.0f), 0f, "decor:rug_deer") != null) { n++; record.DecorKinds.Add("rug_deer"); }
            if (b != null && ModuleSystem.PlaceModule(player, record, origin, doorYaw, b, new Vector3( 1.2f, 0.34f, 1.0f), 0f, "decor:rug_wolf") != null) { n++; record.DecorKinds.Add("rug_wolf"); }
            record.DecorCount += n;
            var r = TentRoot.FindFor(record);
            if (r != null) { TentState.WriteModule(r.GetComponent<ZNetView>(), TentState.KeyModDecor, record.DecorCount); TentBlueprint.WriteKinds(r.GetComponent<ZNetView>(), record.DecorKinds); }
        }

        /// <summary>
        /// Places a fire pit at local (4.24, 0.34, 3.53), fuels it and sets infinite fuel. It logs
        /// the ZDO fuel, with -99 meaning no ZDO could be read, then hands the fire to
        /// EnsureStarterFire for the same upkeep later checks use.
        /// </summary>
        private static void SpawnStarterFire(Player player, TentRecord record, Vector3 origin, Quaternion doorYaw)
        {
            GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>("fire_pit");
            if (prefab == null) { Jotunn.Logger.LogWarning("[WS] Starter fire: fire_pit prefab missing."); return; }
            GameObject go = ModuleSystem.PlaceModule(player, record, origin, doorYaw, prefab, new Vector3(4.24f, 0.34f, 3.53f), 0f, "starter:fire");
            if (go == null) return;
            var fp = go.GetComponent<Fireplace>();
            if (fp != null)
            {
                fp.AddFuel(100f);
                fp.m_infiniteFuel = true;
                ZNetView nview = go.GetComponent<ZNetView>();
                float fuel = nview != null && nview.GetZDO() != null ? nview.GetZDO().GetFloat(ZDOVars.s_fuel, -99f) : -99f;
                Jotunn.Logger.LogInfo($"[WS] Starter fire lit: fuel={fuel} burning={fp.IsBurning()} infinite={fp.m_infiniteFuel}.");
            }
            Jotunn.Logger.LogInfo("[WS] Starter fire lit in tent " + record.TentId + ".");
            EnsureStarterFire(go);
        }

        /// <summary>
        /// Safe to call repeatedly, since each fix-up runs and logs only when its value differs. A
        /// healthy, burning fire just has its smoke and warmth checked again.
        /// </summary>
        internal static void EnsureStarterFire(GameObject go)
        {
            if (go == null) return;
            var fp = go.GetComponent<Fireplace>();
            if (fp != null)
            {
                if (!fp.m_infiniteFuel) { fp.m_infiniteFuel = true; fp.AddFuel(100f); Jotunn.Logger.LogInfo("[WS] Starter fire: eternal flame re-asserted."); }
                if (fp.m_igniteChance != 0f) { fp.m_igniteChance = 0f; Jotunn.Logger.LogInfo("[WS] Starter fire: player ignition off."); }
            }
            StripSmoke(go);
            EnsureFireWarmth(go);
            // A fire that went out is swapped for a fresh one, at most once per cooldown.
            if (fp != null && !fp.IsBurning() && DateTime.UtcNow - _lastReplaceUtc > ReplaceCooldown)
            {
                // The timestamp is set before the attempt, so a replacement that fails or returns
                // early still waits the full cooldown.
                _lastReplaceUtc = DateTime.UtcNow;
                ReplaceDeadFire(go);
            }
        }

        /// <summary>
        /// Deactivates every active object in the hierarchy whose name contains "smok" in any
        /// letter case. Inactive objects are searched too but left as they are. Errors are logged,
        /// not thrown.
        /// </summary>
        internal static void StripSmoke(GameObject go)
        {
            if (go == null) return;
            try
            {
                foreach (Transform tr in go.GetComponentsInChildren<Transform>(true))
                {
                    if (tr != null && tr.gameObject.activeSelf && tr.name.IndexOf("smok", StringComparison.OrdinalIgnoreCase) >= 0)
                        tr.gameObject.SetActive(false);
                }
            }
            catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Smoke strip failed: " + e.Message); }
        }

        /// <summary>
        /// Returns quietly unless the dead fire carries tent state, its tent is in the registry and
        /// its owner is among the current players. The new pit is placed at the dead one's position
        /// and rotation and set up before the old one is destroyed, so a failure partway leaves the
        /// old fire standing.
        /// </summary>
        private static void ReplaceDeadFire(GameObject dead)
        {
            try
            {
                if (!TentState.TryRead(dead != null ? dead.GetComponent<ZNetView>() : null, out string tentId, out long ownerId, out int tentLevel))
                    return;
                GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>("fire_pit");
                if (prefab == null) return;

                TentRegistry.Rebuild();
                if (!TentRegistry.TryGetByTentId(tentId, out TentRecord record) || record == null)
                    return;

                Player owner = null;
                foreach (Player p in Player.GetAllPlayers())
                {
                    if (p != null && p.GetPlayerID() == ownerId)
                    {
                        owner = p;
                        break;
                    }
                }
                if (owner == null) return;

                Vector3 pos = dead.transform.position;
                Quaternion rot = dead.transform.rotation;
                GameObject fresh = ModuleSystem.PlaceModuleAt(owner, record, prefab, pos, rot, "starter:fire");
                if (fresh == null) return;

                var fp = fresh.GetComponent<Fireplace>();
                if (fp != null)
                {
                    fp.AddFuel(100f);
                    fp.m_infiniteFuel = true;
                    fp.m_igniteChance = 0f;
                }
                StripSmoke(fresh);
                EnsureFireWarmth(fresh);
                ZNetScene.instance.Destroy(dead);
                record.Pieces.Remove(dead);
                Jotunn.Logger.LogWarning("[WS] Dead starter fire replaced in tent " + tentId + ".");
            }
            catch (Exception e) { Jotunn.Logger.LogWarning("[WS] Fire replace failed: " + e.Message); }
        }

        /// <summary>
        /// Takes the first object named exactly "FireWarmth" and sets its SphereCollider radius to
        /// 8, logging only when the radius changed. With no such child or no collider, the fire is
        /// left as is.
        /// </summary>
        internal static void EnsureFireWarmth(GameObject go)
        {
            if (go == null) return;
            Transform warmth = null;
            foreach (Transform tr in go.GetComponentsInChildren<Transform>(true))
            {
                if (tr != null && tr.name == "FireWarmth")
                {
                    warmth = tr;
                    break;
                }
            }
            if (warmth == null)
            {
                Jotunn.Logger.LogWarning("[WS] FireWarmth not found on starter fire.");
                return;
            }
            SphereCollider sphere = warmth.GetComponent<SphereCollider>();
            if (sphere != null && sphere.radius != 8f)
            {
                sphere.radius = 8f;
                Jotunn.Logger.LogInfo("[WS] Starter fire warmth widened to 8m.");
            }
        }

        /// <summary>
        /// Spawns one prefab at the anchor, sets its creator, runs the placement hooks, tags it
        /// with tent state, records it and makes it indestructible. When the object has a TentRoot,
        /// that root also gets the tent id, owner and level. Returns null only when Instantiate
        /// gives null.
        /// </summary>
        private static GameObject PlaceOne(GameObject prefab, Vector3 origin, Quaternion yaw, Player player, TentRecord record)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, origin, yaw);
            if (go == null)
                return null;

            Piece pieceComponent = go.GetComponent<Piece>();
            if (pieceComponent != null)
                pieceComponent.SetCreator(player.GetPlayerID(), PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);

            WearNTear wnt = go.GetComponent<WearNTear>();
            if (wnt != null)
            {
                wnt.m_noSupportWear = false;
                wnt.OnPlaced();
            }

            foreach (IPlaced placedHandler in go.GetComponents<IPlaced>())
                placedHandler.OnPlaced();

            TentState.Write(go.GetComponent<ZNetView>(), record.TentId, player.GetPlayerID(), record.TentLevel);
            record.Pieces.Add(go);
            TentGround.MakeIndestructible(go);

            TentRoot root = go.GetComponent<TentRoot>();
            if (root != null)
            {
                root.TentId = record.TentId;
                root.OwnerId = player.GetPlayerID();
                root.TentLevel = record.TentLevel;
            }
            return go;
        }
    }
}
