// Stand-in for UnityEngine's assets and rendering (AssetBundle, Sprite, Texture, Material,
// Shader, Renderer) and SceneManagement. Nothing is drawn. An asset bundle file here is a blank
// placeholder that lists the names of its prefabs, one per line; each loads as an empty inactive
// object of that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub; Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader;
        public void SetTexture(string prop, Texture t) => _props[prop] = t;
        public void SetFloat(string prop, float v) => _props[prop] = v;
        public void SetInt(string prop, int v) => _props[prop] = v;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public Material[] sharedMaterials { get => sharedMaterial != null ? new[] { sharedMaterial } : new Material[0]; set => sharedMaterial = value.FirstOrDefault(); }
        /// <summary>
        /// Bounds here come from the transform's position and local scale; Unity takes a renderer's
        /// bounds from its mesh in world space.
        /// </summary>
        public Bounds bounds => new Bounds { center = transform.position, size = transform.localScale };
    }

    public class MeshRenderer : Renderer { }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> _assets = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var holder = new GameObject("AssetBundle:" + bundle.name);
            holder.SetActive(false);
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var go = new GameObject(line);
                go.transform.SetParent(holder.transform, false);
                go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = line, shader = Shader.Find("Standard") };
                bundle._assets[line] = go;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            _assets.TryGetValue(name, out GameObject go) ? go as T : null;
    }

    namespace Rendering
    {
        public enum CullMode { Off = 0, Front = 1, Back = 2 }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host side: tells listeners a scene has loaded.</summary>
        public static void RaiseSceneLoaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
    }
}
