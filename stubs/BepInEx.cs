// Stand-in for BepInEx (plug-in base, logging, config file), written for SBGItems' build and example host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// Writes straight to the console, while a BepInEx log source hands its events to the
        /// registered listeners.
        /// </summary>
        void Write(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + data);
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// There is no check that the minimum is below the maximum, where BepInEx throws
        /// ArgumentException.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() => "# Acceptable value range: From " + ConfigFile.Text(MinValue) + " to " + ConfigFile.Text(MaxValue);
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; set; }
        internal ConfigFile File;
        /// Sets the value from its text in the file's form; the entry's type and acceptable range apply.
        public void SetSerializedValue(string value) => BoxedValue = ConfigFile.Parse(value, BoxedValue.GetType());
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        public event EventHandler SettingChanged;
        public T Value
        {
            get => value;
            set
            {
                var v = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                if (EqualityComparer<T>.Default.Equals(v, this.value)) return;
                this.value = v;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                File.OnChanged(this);
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        internal void Init(T v) => value = Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    /// A .cfg text file: "[Section]" headers, "Key = value" lines and "#" comments; read on creation, written on every change.
    public class ConfigFile
    {
        readonly Dictionary<(string, string), string> read = new();
        readonly List<ConfigEntryBase> entries = new();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        public ICollection<ConfigEntryBase> Values => entries;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            if (saveOnInit) Save();
        }

        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Value types are not checked here, while BepInEx throws ArgumentException for a type its
        /// converter does not support.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var old = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (old != null) return old;
            var e = new ConfigEntry<T> { Section = section, Key = key, DefaultValue = defaultValue, Description = configDescription ?? new ConfigDescription(""), File = this };
            T v = defaultValue;
            if (read.TryGetValue((section, key), out var text))
                try { v = (T)Parse(text, typeof(T)); } catch (FormatException) { } catch (OverflowException) { }
            e.Init(v);
            entries.Add(e);
            if (SaveOnConfigSet) Save();
            return e;
        }

        internal void OnChanged(ConfigEntryBase e)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(e));
            if (SaveOnConfigSet) Save();
        }

        /// <summary>
        /// No header naming the owning plug-in is written, unlike BepInEx, which opens the file
        /// with one when it knows the owner.
        /// </summary>
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var g in entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(g.Key).Append("]\n\n");
                foreach (var e in g)
                {
                    if (!string.IsNullOrEmpty(e.Description.Description)) sb.Append("## ").Append(e.Description.Description.Replace("\n", "\n## ")).Append('\n');
                    sb.Append("# Setting type: ").Append(e.BoxedValue.GetType().Name).Append('\n');
                    sb.Append("# Default value: ").Append(Text(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    sb.Append(e.Key).Append(" = ").Append(Text(e.BoxedValue)).Append("\n\n");
                }
            }
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal static string Text(object v) => v switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v?.ToString() ?? ""
        };

        internal static object Parse(string text, Type t)
        {
            if (t == typeof(bool)) return bool.Parse(text);
            if (t == typeof(string)) return text;
            if (t.IsEnum) return Enum.Parse(t, text, true);
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }
    }
}

namespace BepInEx
{
    using BepInEx.Configuration;
    using BepInEx.Logging;

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public string Location { get; set; }
    }

    /// The loader sets Logger, Config and Info (Load) before the engine runs Awake, as BepInEx's chainloader does.
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
        public PluginInfo Info { get; private set; }

        /// <summary>
        /// BepInEx has no such method; it hands the host's config directory and plug-in location to
        /// the next plug-in constructed.
        /// </summary>
        public static void Load(string configDir, string location)
        {
            Pending = (configDir, location);
        }
        internal static (string dir, string location)? Pending;

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)GetCustomAttribute(GetType());
            // A plug-in without BepInPlugin still gets a logger and config named after its type
            // here, where BepInEx's constructor throws InvalidOperationException.
            var (dir, location) = Pending ?? (".", GetType().Assembly.Location);
            Info = new PluginInfo { Metadata = meta, Location = location };
            Logger = new ManualLogSource(meta?.Name ?? GetType().Name);
            Config = new ConfigFile(Path.Combine(dir, (meta?.GUID ?? GetType().Name) + ".cfg"), false);
        }

        static Attribute GetCustomAttribute(Type t) => Attribute.GetCustomAttribute(t, typeof(BepInPlugin));
    }
}
