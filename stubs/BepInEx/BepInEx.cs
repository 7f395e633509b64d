// Stand-in for BepInEx (plug-in base class, plug-in attributes, in-memory configuration and
// keyboard shortcuts): only what the plug-in calls. Config entries keep their default values
// until a host sets Value.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        public BepInDependency(string guid) { DependencyGUID = guid; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
    }

    public static class Paths
    {
        /// <summary>The plug-ins folder: here the folder the host runs from.</summary>
        public static string PluginPath = AppContext.BaseDirectory;
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public object[] Tags { get; }
        /// <summary>
        /// The acceptableValues argument is dropped in this stub, so no entry is clamped or checked
        /// against it; BepInEx keeps it as AcceptableValues and clamps values set on the entry.
        /// </summary>
        public ConfigDescription(string description, object acceptableValues = null, params object[] tags) { Description = description; Tags = tags; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        public T DefaultValue { get; internal set; }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<string, ConfigEntryBase> _entries = new Dictionary<string, ConfigEntryBase>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            if (_entries.TryGetValue(section + "." + key, out ConfigEntryBase e)) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T> { Section = section, Key = key, Value = defaultValue, DefaultValue = defaultValue, Description = description };
            _entries[section + "." + key] = entry;
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyCode[] Modifiers { get; }
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers ?? new KeyCode[0]; }

        /// <summary>True in the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && (Modifiers ?? new KeyCode[0]).All(Input.GetKey);
        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers ?? new KeyCode[0]));
    }
}
