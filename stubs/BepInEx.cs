// Stand-in for BepInEx, the game's mod loader: the plug-in base class and attributes, its paths,
// config files, log sources and the chainloader's loading of one plug-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Marks a plug-in class with its GUID, display name and version.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    /// <summary>Names a plug-in that must (or may) be loaded before this one.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags = BepInDependency.DependencyFlags.HardDependency) : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; } = DependencyGUID;
        public DependencyFlags Flags { get; } = Flags;
    }

    /// <summary>BepInEx's folders, under the game folder that the host sets.</summary>
    public static class Paths
    {
        public static string GameRootPath { get; set; }
        public static string PluginPath => Path.Combine(GameRootPath, "BepInEx", "plugins");
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    /// <summary>Base of every plug-in: its log source and its config file (config/&lt;guid&gt;.cfg).</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
                ?? throw new InvalidOperationException(GetType() + " has no [BepInPlugin].");
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>The part of BepInEx's chainloader that puts a plug-in into the game.</summary>
    public static class Chainloader
    {
        /// <summary>Adds the plug-in to a new "BepInEx_Manager" object, so its constructor and Awake run.</summary>
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return (BaseUnityPlugin)manager.AddComponent(pluginType);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log source; each message is a "[Level: Source] message" console line.</summary>
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);

        private void Write(string level, object data) => Console.Out.WriteLine($"[{level}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A setting's description and, optionally, the values it accepts.</summary>
    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        public string Description { get; } = description ?? "";
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    /// <summary>The values a setting accepts; others are clamped in.</summary>
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    /// <summary>Accepts MinValue to MaxValue.</summary>
    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
    }

    /// <summary>One bound setting, untyped.</summary>
    public abstract class ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public object DefaultValue { get; } = defaultValue;
        public ConfigDescription Description { get; } = description ?? new ConfigDescription("");
        public abstract object BoxedValue { get; }

        internal static string ToText(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);

        internal object Clamp(object v) => Description.AcceptableValues?.Clamp(v) ?? v;
    }

    /// <summary>One bound setting. Setting Value clamps it and saves the file.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description, string saved)
            : base(section, key, defaultValue, description)
        {
            this.file = file;
            value = (T)Clamp(defaultValue);
            try { if (saved != null) value = (T)Clamp(Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture)); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { }
        }

        public T Value
        {
            get => value;
            set { this.value = (T)Clamp(value); file.Save(); }
        }

        public override object BoxedValue => value;
    }

    /// <summary>
    /// A settings file of "[Section]" and "Key = value" lines. Bind takes the saved value, clamped,
    /// and writes the file back with every bound setting and its description.
    /// </summary>
    public class ConfigFile
    {
        public string ConfigFilePath { get; }

        private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound) return bound;
            saved.TryGetValue((section, key), out var text);
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription, text);
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append($"[{section.Key}]\n\n");
                foreach (var e in section.OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    if (e.Description.Description != "") sb.Append("## " + e.Description.Description.Replace("\n", "\n## ") + "\n");
                    sb.Append($"# Default value: {ConfigEntryBase.ToText(e.DefaultValue)}\n");
                    if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString() + "\n");
                    sb.Append($"{e.Key} = {ConfigEntryBase.ToText(e.BoxedValue)}\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
