/*
 * Loads an asset bundle stored beside this assembly and takes a tent prefab and an optional floor
 * prefab from it. Before registering the tent with Jotunn's prefab manager, it gives the prefab
 * networking, wear and piece-layer colliders. Loading runs at most once per process, and each
 * failure is logged and leaves the prefab fields null. Swapping the tent's shader needs ZNetScene
 * to exist, so a scene-load handler retries it until a swap succeeds and then unsubscribes.
 * PlaceFloorDisc spawns a floor prefab with the vanilla wood_floor material and a box collider on
 * the piece layer.
 */
using WanderersShelter.Config;
using System;
using System.IO;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Logger = Jotunn.Logger;
namespace WanderersShelter.Systems
{
    internal static class TentBundle
    {
        public const string BundleFileName = "wstent";
        public const string PrefabName = "WS_Tent";
        public const string FloorPrefabName = "WS_Floor";
        private static AssetBundle _bundle;
        private static GameObject _tentPrefab;
        private static GameObject _floorPrefab;
        /// <summary>
        /// Guards TryLoad so its body runs once, even when that run failed or threw.
        /// </summary>
        private static bool _tried;

        public static void TryLoad()
        {
            if (_tried)
            {
                return;
            }

            // Set before the try block, so an early return or an exception still counts as the
            // single attempt.
            _tried = true;
            try
            {
                // The bundle is a file with no extension in the same folder as this assembly, for
                // example <plugin dir>/wstent.
                string location = Assembly.GetExecutingAssembly().Location;
                string dir = Path.GetDirectoryName(location);
                string path = Path.Combine(dir, BundleFileName);
                if (!File.Exists(path))
                {
                    Logger.LogInfo("[WS] Bundle 'wstent' not found, using vanilla kitbash v1.");
                    return;
                }

                _bundle = AssetBundle.LoadFromFile(path);
                if (_bundle == null)
                {
                    Logger.LogWarning("[WS] Failed to load AssetBundle: " + path + ". Kitbash fallback.");
                    return;
                }

                _tentPrefab = _bundle.LoadAsset<GameObject>(PrefabName);
                if (_tentPrefab == null)
                {
                    Logger.LogWarning("[WS] Prefab 'WS_Tent' not in bundle. Kitbash fallback.");
                    return;
                }

                // Components are added to the prefab asset itself before registration, so each
                // instance spawned from it carries them.
                EnsureNetworking(_tentPrefab);
                try
                {
                    // Registration has its own try, so a failure here is only logged and loading
                    // still goes on to the floor prefab and the shader hook.
                    PrefabManager.Instance.AddPrefab(new CustomPrefab(_tentPrefab, fixReference: true));
                    Logger.LogInfo("[WS] Custom tent prefab registered (survives save/reload).");
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("[WS] Tent prefab registration failed (tent may vanish on rejoin): " + ex.Message);
                }

                // A missing floor prefab only logs; the tent prefab stays loaded and
                // HasCustomPrefab still returns true.
                _floorPrefab = _bundle.LoadAsset<GameObject>(FloorPrefabName);
                if (_floorPrefab == null)
                {
                    Logger.LogWarning("[WS] Prefab 'WS_Floor' not in bundle (tent still works).");
                }

                // Subscribed before the first attempt, so if this early swap fails because no
                // scene is loaded yet, the next scene load tries again.
                SceneManager.sceneLoaded += OnSceneLoadedRetry;
                // The return value is ignored here; the scene-load handler removes itself at the
                // first load where TrySwapShader returns true.
                TrySwapShader();
                Logger.LogInfo("[WS] Custom tent prefab loaded from bundle (WS_Tent).");
            }
            catch (Exception ex)
            {
                Logger.LogWarning("[WS] Bundle load failed (kitbash fallback): " + ex.Message);
            }
        }

        /// <summary>Whether the custom tent prefab was loaded from the bundle.</summary>
        public static bool HasCustomPrefab()
        {
            return _tentPrefab != null;
        }

        public static GameObject GetPrefab()
        {
            return _tentPrefab;
        }

        public static GameObject GetFloorPrefab()
        {
            return _floorPrefab;
        }

        /// <summary>Place the floor disc as a single piece.
        /// Material is copied from vanilla wood_floor at spawn and the collider is added after,
        /// to guarantee Valheim renders WITH texture instead of turning it white.</summary>
        public static GameObject PlaceFloorDisc(GameObject prefab, Vector3 origin, Quaternion yaw)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, origin, yaw);
            if (go == null)
            {
                return null;
            }

            // 1) Material: copy from vanilla wood_floor so the material already carries the
            // correct shader at creation, before Valheim composes the game object.
            GameObject vwood = PrefabManager.Cache.GetPrefab<GameObject>("wood_floor");
            // Only the first MeshRenderer found on each side is used, so any further renderers on
            // the floor prefab keep their own material.
            MeshRenderer src = vwood != null ? vwood.GetComponentInChildren<MeshRenderer>() : null;
            MeshRenderer dst = go.GetComponentInChildren<MeshRenderer>();
            if (dst != null && src != null && src.sharedMaterial != null)
            {
                // Assigning sharedMaterial makes the spawned floor use the vanilla material object
                // itself rather than a per-instance copy.
                dst.sharedMaterial = src.sharedMaterial;
            }
            else
            {
                Logger.LogWarning("[WS] Vanilla wood_floor material not found, placeholder kept.");
            }

            // 2) Collider: like any other safe piece (BoxCollider).
            BoxCollider bc = go.AddComponent<BoxCollider>();
            // 14.4 m square and 0.3 m thick, centred 0.03 m below the pivot: top face at +0.12 m
            // and bottom face at -0.18 m relative to origin.
            bc.size = new Vector3(14.4f, 0.30f, 14.4f);
            bc.center = new Vector3(0f, -0.03f, 0f);
            // Applied to the whole hierarchy, so the root that now holds the collider and every
            // child end up on the piece layer.
            SetPieceLayer(go);
            return go;
        }

        /// <summary>
        /// Edits the prefab asset in place. Components are added only when missing, so repeated
        /// calls don't duplicate them, but the persistence and WearNTear values are overwritten on
        /// every call.
        /// </summary>
        internal static void EnsureNetworking(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }

            ZNetView zv = prefab.GetComponent<ZNetView>();
            if (zv == null)
            {
                zv = prefab.AddComponent<ZNetView>();
            }

            // Persistent, so the network object for each spawned tent is kept with the world
            // instead of being dropped.
            zv.m_persistent = true;
            WearNTear wn = prefab.GetComponent<WearNTear>();
            if (wn == null)
            {
                wn = prefab.AddComponent<WearNTear>();
            }

            wn.m_noSupportWear = false;
            wn.m_noRoofWear = false;
            // Health of one billion keeps ordinary damage from destroying the tent.
            wn.m_health = 1000000000f;
            wn.m_supports = false;
            wn.m_materialType = WearNTear.MaterialType.Wood;
            // TentRoot is the component TentLevelSystem.Upgrade looks up for a record and writes
            // the new level into.
            if (prefab.GetComponent<TentRoot>() == null)
            {
                prefab.AddComponent<TentRoot>();
            }

            // The custom variant needs colliders (with layer 'piece') so the player
            // steps on floor/roof and the walls block movement.
            if (prefab.GetComponentInChildren<Collider>() == null)
            {
                AddTentColliders(prefab);
            }

            SetPieceLayer(prefab);
        }

        internal static void SetPieceLayer(GameObject root)
        {
            // NameToLayer returns -1 for an unknown layer name; in that case layers are left
            // unchanged.
            int l = LayerMask.NameToLayer("piece");
            if (l < 0)
            {
                Logger.LogWarning("[WS] Layer 'piece' missing, keeping Default.");
                return;
            }

            // includeInactive is true, so disabled children also get the layer.
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in all)
            {
                t.gameObject.layer = l;
            }
        }

        private static void AddTentColliders(GameObject prefab)
        {
            // Four solid walls (door hole), roof and a safe floor on the terrain (Y = 0.19).
            AddBox(prefab, "Wall_FrontL", new Vector3(-4.0f, 4.2f, 4.75f), new Vector3(4.0f, 8.4f, 0.4f));
            AddBox(prefab, "Wall_FrontR", new Vector3(4.0f, 4.2f, 4.75f), new Vector3(4.0f, 8.4f, 0.4f));
            AddBox(prefab, "Wall_Back", new Vector3(0.0f, 4.2f, -5.2f), new Vector3(12.0f, 8.4f, 0.4f));
            AddBox(prefab, "Wall_E", new Vector3(5.75f, 4.2f, 0f), new Vector3(0.4f, 8.4f, 12.0f));
            AddBox(prefab, "Wall_W", new Vector3(-5.75f, 4.2f, 0f), new Vector3(0.4f, 8.4f, 12.0f));
            AddBox(prefab, "Roof", new Vector3(0.0f, 9.35f, 0f), new Vector3(12.6f, 1.0f, 12.6f));
            AddBox(prefab, "Floor", new Vector3(0.0f, 0.19f, 0f), new Vector3(11.6f, 0.3f, 11.6f));
        }

        /// <summary>
        /// Each box is its own child object. Its position is applied in the prefab's local space
        /// because SetParent keeps local values, and the collider centre is zero, so `center` is
        /// the box centre.
        /// </summary>
        private static void AddBox(GameObject parent, string name, Vector3 center, Vector3 size)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = center;
            BoxCollider bc = go.AddComponent<BoxCollider>();
            bc.size = size;
            bc.center = Vector3.zero;
        }

        /// <summary>
        /// Stays subscribed through every scene load until a swap reports success.
        /// </summary>
        private static void OnSceneLoadedRetry(Scene scene, LoadSceneMode mode)
        {
            if (TrySwapShader())
            {
                SceneManager.sceneLoaded -= OnSceneLoadedRetry;
            }
        }

        /// <summary>
        /// Returns true when the tent material already uses the vanilla shader or was just switched
        /// to it. Returns false when the prefab, the material or the shader is missing, or when an
        /// exception occurs. Because the shared material is edited, every renderer using it
        /// changes.
        /// </summary>
        internal static bool TrySwapShader()
        {
            try
            {
                if (_tentPrefab == null)
                {
                    return false;
                }

                MeshRenderer mr = _tentPrefab.GetComponentInChildren<MeshRenderer>();
                Material mat = mr != null ? mr.sharedMaterial : null;
                if (mat == null)
                {
                    return false;
                }

                Shader shader = FindVanillaStandardShader();
                if (shader == null)
                {
                    return false;
                }

                // Comparing instance ids makes repeated calls a no-op that still reports success,
                // which lets the scene-load handler unsubscribe.
                if (mat.shader.GetInstanceID() == shader.GetInstanceID())
                {
                    return true;
                }

                int prev = mat.shader.GetInstanceID();
                mat.shader = shader;
                // Normal and metallic maps are cleared and metallic is set to zero. Culling is
                // turned off so faces render from both sides, including the tent's inside.
                mat.SetTexture("_BumpMap", null);
                mat.SetTexture("_MetallicGlossMap", null);
                mat.SetFloat("_Metallic", 0f);
                mat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
                Logger.LogInfo("[WS] Tent material double-sided (_Cull 0).");
                Logger.LogInfo("[WS] Tent shader adopted from vanilla (" + prev + " -> " + shader.GetInstanceID() + "), bump OFF.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning("[WS] Tent shader swap failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scans each registered prefab whose name contains "wood" (case-insensitive), checking
        /// every material on every renderer, inactive ones included. The first "Custom/Piece"
        /// shader is returned at once; otherwise the first "Standard" shader seen is returned, or
        /// null if there is none or ZNetScene is absent.
        /// </summary>
        private static Shader FindVanillaStandardShader()
        {
            ZNetScene scene = ZNetScene.s_instance;
            if (scene == null)
            {
                return null;
            }

            Shader fallback = null;
            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab == null || prefab.name.IndexOf("wood", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                MeshRenderer[] rs = prefab.GetComponentsInChildren<MeshRenderer>(true);
                foreach (MeshRenderer r in rs)
                {
                    Material[] mats = r.sharedMaterials;
                    foreach (Material m in mats)
                    {
                        if (m == null || m.shader == null)
                        {
                            continue;
                        }

                        if (m.shader.name == "Custom/Piece")
                        {
                            return m.shader;
                        }

                        if (fallback == null && m.shader.name == "Standard")
                        {
                            fallback = m.shader;
                        }
                    }
                }
            }

            return fallback;
        }
    }
}
