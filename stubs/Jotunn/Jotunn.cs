// Stand-in for Jotunn, the modding library: small working replacements written from the
// plug-in's calls. Commands are registered into the game's console, translations feed the game's
// Localization, items and prefabs go into ObjectDB/ZNetScene, and an RPC sent on one machine is
// delivered straight to the registered handler (loopback).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        public static void LogInfo(object data) => Debug.Log("[Info   :Jotunn] " + data);
        public static void LogWarning(object data) => Debug.LogWarning("[Warning:Jotunn] " + data);
        public static void LogError(object data) => Debug.LogError("[Error  :Jotunn] " + data);
        public static void LogDebug(object data) => Debug.Log("[Debug  :Jotunn] " + data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    /// <summary>
    /// Only stores the two levels. Nothing here compares peers, whereas Jotunn checks the mod lists
    /// and versions when a client connects and can refuse the connection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) { EnforceModOnClients = level; EnforceSameVersion = strictness; }
    }

    public static class AssetUtils
    {
        /// <summary>Loads a PNG (path relative to the plug-ins folder) as a sprite; null when absent.</summary>
        public static Sprite LoadSpriteFromFile(string spritePath)
        {
            string path = Path.IsPathRooted(spritePath) ? spritePath : Path.Combine(BepInEx.Paths.PluginPath, spritePath);
            if (!File.Exists(path)) return null;
            byte[] head = File.ReadAllBytes(path).Take(8).ToArray();
            if (head.Length < 8 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G') throw new InvalidDataException("not a PNG: " + spritePath);
            // No texture is loaded: the sprite carries only the file name. Jotunn reads the image
            // into a texture and builds the sprite from it.
            return new Sprite { name = Path.GetFileNameWithoutExtension(path) };
        }
    }
}

namespace Jotunn.Extensions
{
    public static class ConfigFileExtensions
    {
        /// <summary>
        /// The synced argument is ignored, so the entry is bound as a plain BepInEx setting. Jotunn
        /// uses that flag to mark the entry as admin-only, so the server syncs it to clients.
        /// </summary>
        public static ConfigEntry<T> BindConfig<T>(this ConfigFile cfg, string section, string key, T defaultValue, string description, bool synced = true) =>
            cfg.Bind(section, key, defaultValue, new ConfigDescription(description));
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public RequirementConfig(string item, int amount) { Item = item; Amount = amount; }
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public int MinStationLevel = 1;
        public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();
        public void AddRequirement(string item, int amount) => Requirements.Add(new RequirementConfig(item, amount));
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
    }

    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, Dictionary<string, string> map)
        {
            if (!Tables.TryGetValue(language, out var table)) Tables[language] = table = new Dictionary<string, string>();
            foreach (var kv in map) table[kv.Key] = kv.Value;
        }

        public void AddTranslation(ref string language, Dictionary<string, string> map) => AddTranslation(language, map);
        public void AddTranslation(ref string language, Dictionary<string, string> map, bool overwrite) => AddTranslation(language, map);

        public bool TryTranslate(string language, string key, out string text)
        {
            text = null;
            return Tables.TryGetValue(language, out var table) && table.TryGetValue(key, out text);
        }
    }

    public class CustomPrefab
    {
        public GameObject Prefab { get; }
        /// <summary>
        /// fixReference is ignored, so any mock references inside the prefab stay as they are.
        /// Jotunn would replace them with the vanilla objects they name.
        /// </summary>
        public CustomPrefab(GameObject prefab, bool fixReference) { Prefab = prefab; }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }
        /// <summary>
        /// fixReference is ignored here too; Jotunn would resolve mock references in the status
        /// effect to vanilla objects.
        /// </summary>
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; }
    }

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public Recipe Recipe { get; }

        public CustomItem(string name, string basePrefabName, ItemConfig config)
        {
            ItemPrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            if (config.Name != null) ItemDrop.m_itemData.m_shared.m_name = config.Name;
            if (config.Description != null) ItemDrop.m_itemData.m_shared.m_description = config.Description;
            Recipe = ScriptableObject.CreateInstance<Recipe>();
            Recipe.name = "Recipe_" + name;
            Recipe.m_item = ItemDrop;
            Recipe.m_minStationLevel = config.MinStationLevel;
            Recipe.m_craftingStationName = config.CraftingStation;
            Recipe.m_resources = config.Requirements.Select(r => new Piece.Requirement { m_resItem = Managers.PrefabManager.Cache.GetPrefab<ItemDrop>(r.Item), m_amount = r.Amount }).ToArray();
        }
    }

    public class CustomRPC
    {
        public string Name { get; }
        private readonly Func<long, ZPackage, IEnumerator> _server, _client;
        internal CustomRPC(string name, Func<long, ZPackage, IEnumerator> server, Func<long, ZPackage, IEnumerator> client) { Name = name; _server = server; _client = client; }

        /// <summary>Loopback: a package for the server peer runs the server handler, with this
        /// peer as sender; any other target runs the client handler, with the server as sender.</summary>
        public void SendPackage(long target, ZPackage package)
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null) throw new InvalidOperationException("no network");
            var copy = new ZPackage(package.GetArray());
            bool toServer = target == rpc.GetServerPeerID() && (ZNet.instance == null || !ZNet.instance.IsServer() || target != rpc.m_id || _client == null);
            IEnumerator run = toServer ? _server(rpc.m_id, copy) : _client(rpc.GetServerPeerID(), copy);
            // The handler runs to its end at once, inside this call. Each yielded value is
            // skipped, so a wait or a nested coroutine it yields is never waited on or run. Jotunn
            // starts the handler as a Unity coroutine on the receiving peer, so there it spreads
            // over frames.
            while (run != null && run.MoveNext()) { }
        }
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();
        internal readonly List<ConsoleCommand> Commands = new List<ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            Commands.Add(cmd);
            new Terminal.ConsoleCommand(cmd.Name, cmd.Help, args => cmd.Run(args.Args.Skip(1).ToArray()), cmd.IsCheat);
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        internal readonly List<CustomLocalization> Localizations = new List<CustomLocalization>();

        public CustomLocalization GetLocalization()
        {
            var loc = new CustomLocalization();
            Localizations.Add(loc);
            return loc;
        }

        internal static bool TryTranslate(string language, string key, out string text)
        {
            foreach (CustomLocalization loc in Instance.Localizations)
                if (loc.TryTranslate(language, key, out text)) return true;
            text = null;
            return false;
        }
    }

    public class NetworkManager
    {
        public static NetworkManager Instance { get; } = new NetworkManager();
        private readonly Dictionary<string, CustomRPC> _rpcs = new Dictionary<string, CustomRPC>();

        public CustomRPC AddRPC(string name, Func<long, ZPackage, IEnumerator> serverReceive, Func<long, ZPackage, IEnumerator> clientReceive)
        {
            if (_rpcs.ContainsKey(name)) throw new ArgumentException("RPC already registered: " + name);
            return _rpcs[name] = new CustomRPC(name, serverReceive, clientReceive);
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        internal readonly List<CustomItem> Items = new List<CustomItem>();
        internal readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();

        /// <summary>
        /// Registers at once, and only into an ObjectDB that already exists. Jotunn instead adds
        /// its custom items every time the game's ObjectDB is set up.
        /// </summary>
        public bool AddItem(CustomItem item) { Items.Add(item); ObjectDB.instance?.Register(item.ItemPrefab, item.Recipe); return true; }
        public bool AddStatusEffect(CustomStatusEffect se) { StatusEffects.Add(se); ObjectDB.instance?.m_StatusEffects.Add(se.StatusEffect); return true; }
    }

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private readonly GameObject _container;
        internal readonly List<GameObject> Prefabs = new List<GameObject>();

        private PrefabManager() { _container = new GameObject("_JotunnPrefabContainer"); _container.SetActive(false); }

        /// <summary>Host side: raised as the game does once ZNetScene and ObjectDB hold their prefabs.</summary>
        public static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public void AddPrefab(CustomPrefab prefab)
        {
            Prefabs.Add(prefab.Prefab);
            if (ZNetScene.instance != null && !ZNetScene.instance.m_prefabs.Contains(prefab.Prefab)) ZNetScene.instance.m_prefabs.Add(prefab.Prefab);
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject source = Cache.GetPrefab<GameObject>(baseName);
            if (source == null) throw new ArgumentException("base prefab not found: " + baseName);
            GameObject clone = Object.Instantiate(source);
            clone.transform.SetParent(_container.transform, false);
            clone.name = name;
            return clone;
        }

        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : Object =>
                GetPrefabs(typeof(T)).TryGetValue(name, out Object o) ? o as T : null;

            /// <summary>Every prefab the game and the plug-ins hold, by name.</summary>
            public static Dictionary<string, Object> GetPrefabs(Type type)
            {
                var all = new Dictionary<string, Object>();
                // Only three sources are searched: the scene prefabs, the ObjectDB items and the
                // prefabs added through AddPrefab, and the first object found under a name wins.
                // Jotunn's cache is built from every loaded object of the type.
                IEnumerable<GameObject> sources = (ZNetScene.instance?.m_prefabs ?? new List<GameObject>())
                    .Concat(ObjectDB.instance?.m_items ?? new List<GameObject>()).Concat(Instance.Prefabs);
                foreach (GameObject go in sources)
                {
                    if (go == null) continue;
                    Object o = type == typeof(GameObject) ? go : go.GetComponent(type);
                    if (o != null && !all.ContainsKey(go.name)) all[go.name] = o;
                }
                if (type == typeof(StatusEffect) && ObjectDB.instance != null)
                    foreach (StatusEffect se in ObjectDB.instance.m_StatusEffects) all[se.name] = se;
                return all;
            }
        }
    }
}
