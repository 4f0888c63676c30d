/*
 * Stand-in for BepInEx's ConfigFile, written from the plug-in's callers: a .cfg file of
 * "[Section]" headers, "#" comment lines and "Key = Value" lines. Values read from disk wait in
 * OrphanedEntries until their key is bound; Save writes the bound entries and keeps the orphans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        /// <summary>Values read from the file whose key is not bound (yet).</summary>
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public string ConfigFilePath { get; }

        /// <summary>When true, every change of an entry's value and every new bind writes the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath))
            {
                Read();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }
            // Any T is accepted here, so a type with no text form fails only when it is saved or
            // parsed, unlike BepInEx, which rejects such a T at bind with ArgumentException.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries[definition] = entry;
            if (OrphanedEntries.TryGetValue(definition, out string saved))
            {
                OrphanedEntries.Remove(definition);
                try
                {
                    entry.SetSerializedValue(saved);
                }
                catch (Exception)
                {
                    // A saved value that does not parse leaves the default.
                }
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        /// <summary>Sections sorted; in each, the bound entries in bind order, then the orphans.</summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            IEnumerable<string> sections = entries.Keys.Concat(OrphanedEntries.Keys)
                .Select(definition => definition.Section).Distinct().OrderBy(section => section, StringComparer.Ordinal);
            using (StreamWriter writer = new StreamWriter(ConfigFilePath, false))
            {
                foreach (string section in sections.ToList())
                {
                    writer.WriteLine("[" + section + "]");
                    foreach (ConfigEntryBase entry in entries.Values.Where(e => e.Definition.Section == section))
                    {
                        writer.WriteLine();
                        string description = entry.Description.Description;
                        if (!string.IsNullOrEmpty(description))
                        {
                            foreach (string line in description.Replace("\r", "").Split('\n'))
                            {
                                writer.WriteLine("## " + line);
                            }
                        }
                        // BepInEx writes "# Setting type:" and "# Default value:" lines at this
                        // point, before the acceptable values, and this stub writes neither.
                        if (entry.Description.AcceptableValues != null)
                        {
                            writer.WriteLine(entry.Description.AcceptableValues.ToDescriptionString());
                        }
                        writer.WriteLine(entry.Definition.Key + " = " + entry.GetSerializedValue());
                    }
                    foreach (KeyValuePair<ConfigDefinition, string> orphan in OrphanedEntries.Where(o => o.Key.Section == section))
                    {
                        writer.WriteLine();
                        writer.WriteLine(orphan.Key.Key + " = " + orphan.Value);
                    }
                    writer.WriteLine();
                }
            }
        }

        void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int split = line.IndexOf('=');
                if (split <= 0)
                {
                    continue;
                }
                // Nothing is bound while the file is read, so every value starts as an orphan.
                OrphanedEntries[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
            }
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            // Handlers run before the save, so an exception from one stops both the later handlers
            // and the save, unlike BepInEx, which saves first and catches and logs each handler's
            // exception.
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet)
            {
                Save();
            }
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }

        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }
    }
}
