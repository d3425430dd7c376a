// Stand-in for the BepInEx loader: plug-in attributes, the plug-in base class, its log, its config
// file and the list of loaded plug-ins, with only what the plug-in, the example host and the tests call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// This stub drops Version, whereas BepInEx keeps it as the attribute's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    /// <summary>Where the host keeps the plug-ins' config files.</summary>
    public static class Paths
    {
        public static string ConfigPath = "config";
    }

    public class PluginInfo { }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;

        public ManualLogSource(string sourceName) => source = sourceName;

        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        void Log(string level, object data) => Console.Error.WriteLine($"[{level}:{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// One "[Section]" block of "Key = Value" lines per section; the file is read when opened and
    /// written again on every change, so values survive a restart.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> saved = new();
        readonly List<(string Section, string Key, string Description, Func<string> Value)> entries = new();

        public ConfigFile(string path)
        {
            this.path = path;
            var section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                    section = text.Substring(1, text.Length - 2);
                else if (!text.StartsWith("#") && text.Contains('='))
                    saved[(section, text.Substring(0, text.IndexOf('=')).Trim())] = text.Substring(text.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key again adds a second entry, which Save then writes
        /// twice. BepInEx returns the existing entry instead.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var value = saved.TryGetValue((section, key), out var text)
                ? (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T)))
                : defaultValue;
            var entry = new ConfigEntry<T>(this, value);
            entries.Add((section, key, description, () => $"{entry.Value}"));
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.GroupBy(e => e.Section).SelectMany(g =>
                new[] { $"[{g.Key}]" }.Concat(g.SelectMany(e => new[] { "", $"# {e.Description}", $"{e.Key} = {e.Value()}" })).Append("")));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        T value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                file.Save();
            }
        }
    }
}
