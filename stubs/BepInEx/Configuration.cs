// Stand-in for BepInEx's configuration: a ConfigFile is saved as an INI-style .cfg file in which
// each bound setting is written with its description, type, default and range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
        public override bool Equals(object obj) => obj is ConfigDefinition d && d.Section == Section && d.Key == Key;
        public override int GetHashCode() => HashCode.Combine(Section, Key);
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Neither bound is checked here, whereas BepInEx throws when a bound is null or the
        /// minimum is not below the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {ConfigFile.ToText(MinValue)} to {ConfigFile.ToText(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            m_value = Clamp(defaultValue);
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => m_value;
            set
            {
                value = Clamp(value);
                if (Equals(m_value, value)) return;
                m_value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        internal void Load(T value) => m_value = Clamp(value);

        private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new();
        private readonly Dictionary<ConfigDefinition, string> m_orphans = new();
        private readonly BepInPlugin m_owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            m_owner = ownerMetadata;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        /// <summary>Binds a setting: a value saved in the file is read back, a missing one is written with its default.</summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (m_entries.TryGetValue(configDefinition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            if (m_orphans.Remove(configDefinition, out var saved))
            {
                // A saved value that cannot be parsed is dropped without a word and the default
                // stays; BepInEx also keeps the default but logs a warning that the value was
                // ignored.
                try { entry.Load((T)FromText(saved, typeof(T))); }
                catch (Exception) { }
            }
            m_entries[configDefinition] = entry;
            Save();
            return entry;
        }

        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("#") || line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                var text = line.Substring(eq + 1).Trim();
                if (m_entries.TryGetValue(def, out var entry)) entry.BoxedValue = FromText(text, entry.SettingType);
                else m_orphans[def] = text;
            }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (m_owner != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {m_owner.Name} v{m_owner.Version}");
                sb.AppendLine($"## Plugin GUID: {m_owner.GUID}");
                sb.AppendLine();
            }
            var sections = m_entries.Keys.Select(k => k.Section).Concat(m_orphans.Keys.Select(k => k.Section)).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (var section in sections)
            {
                sb.AppendLine($"[{section}]");
                sb.AppendLine();
                foreach (var entry in m_entries.Values.Where(e => e.Definition.Section == section).OrderBy(e => e.Definition.Key, StringComparer.Ordinal))
                {
                    if (!string.IsNullOrEmpty(entry.Description.Description)) sb.AppendLine("## " + entry.Description.Description.Replace("\n", "\n## "));
                    sb.AppendLine($"# Setting type: {entry.SettingType.Name}");
                    sb.AppendLine($"# Default value: {ToText(entry.DefaultValue)}");
                    // A [Flags] enum gets only the list of names, without the note BepInEx writes
                    // that several values may be combined with commas.
                    if (entry.Description.AcceptableValues != null) sb.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    else if (entry.SettingType.IsEnum) sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                    sb.AppendLine($"{entry.Definition.Key} = {ToText(entry.BoxedValue)}");
                    sb.AppendLine();
                }
                foreach (var orphan in m_orphans.Where(o => o.Key.Section == section))
                {
                    sb.AppendLine($"{orphan.Key.Key} = {orphan.Value}");
                    sb.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        /// <summary>
        /// Strings are written as they stand, without the escaping of backslashes and line breaks
        /// that BepInEx's TOML converter applies, and FromText does not unescape them either; a
        /// type BepInEx cannot convert would make its Bind throw, while here it falls back to
        /// ToString.
        /// </summary>
        internal static string ToText(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? "",
        };

        private static object FromText(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(string)) return text;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
