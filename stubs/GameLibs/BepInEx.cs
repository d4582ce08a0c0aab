// Stand-in for the BepInEx mod loader's plugin API: the plugin attributes, the base class with its
// logger and settings file, and the settings file itself (BepInEx/config/<GUID>.cfg under the
// working folder, the game's folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// The arguments are dropped here; in BepInEx the attribute keeps the GUID and the flags,
        /// and the chainloader uses them to order plugins and to skip one whose hard dependency is
        /// missing.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string name;
        public ManualLogSource(string name) { this.name = name; }
        void Log(string level, object data) { Console.WriteLine("[" + level + ":" + name + "] " + data); }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogDebug(object data) { Log("Debug", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly Dictionary<string, string> written = new Dictionary<string, string>();
        readonly List<(string Section, string Key, string Description, Func<object> Value)> entries =
            new List<(string Section, string Key, string Description, Func<object> Value)>();
        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (equals > 0 && !line.StartsWith("#"))
                    written[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, where BepInEx hands
        /// back the one already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, defaultValue);
            if (written.TryGetValue(section + "\n" + key, out var text))
            {
                try { entry.value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            entries.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written, so a key in the file that no Bind claims is lost;
        /// BepInEx keeps such orphaned entries when it saves.
        /// </summary>
        internal void Save()
        {
            var text = new StringBuilder();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var entry in group)
                {
                    var value = entry.Value();
                    text.Append("## ").Append(entry.Description).Append('\n').Append(entry.Key).Append(" = ")
                        .Append(value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture))
                        .Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public sealed class ConfigEntry<T>
    {
        readonly ConfigFile file;
        internal T value;
        internal ConfigEntry(ConfigFile file, T value) { this.file = file; this.value = value; }

        public T Value
        {
            get => value;
            set { this.value = value; file.Save(); }
        }
    }
}
