/*
 * Keeps the application's settings as a case-insensitive string dictionary saved as JSON under the
 * local application data folder, behind a ConfigurationManager-like surface: an AppSettings
 * indexer for reads and OpenExeConfiguration for edits. On first use, values from the legacy
 * .config appSettings are merged with the JSON file, with JSON entries winning. Missing required
 * keys then get defaults, and numeric settings below their floor are reset. The result is
 * rewritten whenever it differs from what was on disk. Every method that touches _values takes
 * SyncRoot, and the private Unsafe helpers assume that lock is already held. Editors work on a
 * copy and reach the store only through Save, which replaces the whole set.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelbeDor.Services
{
    public static class AppConfigStore
    {
        /// <summary>
        /// Guards _values and _initialized; every method ending in Unsafe expects the caller to
        /// hold it.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static readonly AppConfigReader Reader = new AppConfigReader();
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true
        };
        /// <summary>
        /// Numeric settings with a floor: a value that is missing, unparsable or below the minimum
        /// is replaced by the second item, so L_GrabValue "5" becomes "50", while "10" is kept.
        /// </summary>
        private static readonly Dictionary<string, (float Minimum, string Replacement)> MinimumSettings =
            new Dictionary<string, (float Minimum, string Replacement)>(StringComparer.OrdinalIgnoreCase)
            {
                { "L_GrabValue", (10f, "50") },
                { "R_GrabValue", (10f, "50") },
                { "L_TrackpadValue", (10f, "50") },
                { "R_TrackpadValue", (10f, "50") },
                { "L_TriggerValue_Min", (10f, "20") },
                { "R_TriggerValue_Min", (10f, "20") },
                { "L_GrabValue_Max", (10f, "100") },
                { "R_GrabValue_Max", (10f, "100") },
                { "L_TrackpadValue_Max", (10f, "100") },
                { "R_TrackpadValue_Max", (10f, "100") },
                { "L_TriggerValue", (10f, "50") },
                { "R_TriggerValue", (10f, "50") }
            };
        /// <summary>
        /// Keys added only when absent; unlike MinimumSettings, an existing value here is never
        /// checked or changed.
        /// </summary>
        private static readonly Dictionary<string, string> RequiredDefaults =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Controller_Module", "false" },
                { "IsSteamOpen", "false" },
                { "VRDefault", "false" },
                { "L_DeadZone", "0.15" },
                { "R_DeadZone", "0.15" },
                { "L_ThumbOn", "true" },
                { "R_ThumbOn", "true" },
                { "L_TrackpadOn", "true" },
                { "R_TrackpadOn", "true" },
                { "L_TriggerOn", "true" },
                { "R_TriggerOn", "true" },
                { "L_GrabOn", "true" },
                { "R_GrabOn", "true" },
                { "L_Vibartion_Enable", "true" },
                { "R_Vibartion_Enable", "true" },
                { "L_Output_Middle1_Yaw", "0" },
                { "R_Output_Middle1_Yaw", "0" }
            };

        /// <summary>
        /// Replaced as a whole on load and in SaveEditor rather than edited in place.
        /// </summary>
        private static Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static bool _initialized;

        public static AppConfigReader AppSettings => Reader;

        public static string ConfigDirectoryPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "VelbeDor");

        public static string ConfigFilePath => Path.Combine(ConfigDirectoryPath, "config.json");

        public static void Initialize()
        {
            lock (SyncRoot)
            {
                EnsureInitializedUnsafe();
            }
        }

        /// <summary>
        /// Unlike Initialize, this always re-reads both sources, even after a successful load, and
        /// may rewrite the JSON file.
        /// </summary>
        public static void Reload()
        {
            lock (SyncRoot)
            {
                LoadEffectiveSettingsUnsafe(out bool shouldPersist);
                if (shouldPersist)
                {
                    SaveCurrentValuesUnsafe();
                }

                _initialized = true;
            }
        }

        /// <summary>
        /// Only the appSettings section name, compared case-insensitively, triggers a reload; any
        /// other name is ignored.
        /// </summary>
        public static void RefreshSection(string sectionName)
        {
            if (!string.Equals(sectionName, "appSettings", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Reload();
        }

        /// <summary>
        /// userLevel is ignored; the editor gets a copy, so its changes stay invisible to readers
        /// until its Save.
        /// </summary>
        public static AppConfigEditor OpenExeConfiguration(ConfigurationUserLevel userLevel)
        {
            lock (SyncRoot)
            {
                EnsureInitializedUnsafe();
                return new AppConfigEditor(new Dictionary<string, string>(_values, StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Loads lazily on first use; a missing key yields an empty string, not null.
        /// </summary>
        internal static string GetValue(string key)
        {
            lock (SyncRoot)
            {
                EnsureInitializedUnsafe();
                return _values.TryGetValue(key, out string value) ? value : string.Empty;
            }
        }

        /// <summary>
        /// The editor's dictionary replaces every stored value; it is copied, checked against
        /// MinimumSettings and written, but RequiredDefaults are not re-applied here.
        /// </summary>
        internal static void SaveEditor(Dictionary<string, string> values)
        {
            lock (SyncRoot)
            {
                EnsureInitializedUnsafe();
                _values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
                NormalizeValuesUnsafe(_values);
                SaveCurrentValuesUnsafe();
            }
        }

        /// <summary>
        /// _initialized is set only after loading succeeds, so if loading throws, the next call
        /// tries again.
        /// </summary>
        private static void EnsureInitializedUnsafe()
        {
            if (_initialized)
            {
                return;
            }

            LoadEffectiveSettingsUnsafe(out bool shouldPersist);
            if (shouldPersist)
            {
                SaveCurrentValuesUnsafe();
            }

            _initialized = true;
        }

        private static void LoadEffectiveSettingsUnsafe(out bool shouldPersist)
        {
            Directory.CreateDirectory(ConfigDirectoryPath);

            Dictionary<string, string> legacyValues = LoadLegacyValuesUnsafe(out string legacyConfigPath);
            Dictionary<string, string> userValues = LoadUserValuesUnsafe(out bool recoveredFromCorruptJson);
            // Legacy values form the base and JSON values overwrite them key by key, so the JSON
            // file takes precedence.
            var effectiveValues = new Dictionary<string, string>(legacyValues, StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<string, string> pair in userValues)
            {
                effectiveValues[pair.Key] = pair.Value ?? string.Empty;
            }

            bool repairedRequiredDefaults = EnsureRequiredDefaultsUnsafe(effectiveValues);
            // Normalization is called on the left of the || so it runs whatever the defaults step
            // returned.
            bool repairedValues = NormalizeValuesUnsafe(effectiveValues) || repairedRequiredDefaults;
            _values = effectiveValues;

            bool hasUserConfig = File.Exists(ConfigFilePath);
            // For example, if the JSON already holds exactly the repaired set, nothing is written;
            // a legacy-only key absent from the JSON makes the dictionaries differ and forces a
            // write.
            shouldPersist = !hasUserConfig || recoveredFromCorruptJson || repairedValues || !DictionariesEqual(userValues, effectiveValues);

            // Runs on every load, overwriting the previous backup.
            BackupLegacyConfigUnsafe(legacyConfigPath);
        }

        private static Dictionary<string, string> LoadLegacyValuesUnsafe(out string legacyConfigPath)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                legacyConfigPath = FindLegacyConfigPathUnsafe();

                Configuration legacyConfiguration;
                if (!string.IsNullOrWhiteSpace(legacyConfigPath) && File.Exists(legacyConfigPath))
                {
                    legacyConfiguration = ConfigurationManager.OpenMappedExeConfiguration(
                        new ExeConfigurationFileMap { ExeConfigFilename = legacyConfigPath },
                        ConfigurationUserLevel.None);
                }
                else
                {
                    // With no candidate file found, the runtime's own exe configuration is used,
                    // and its path is kept so it can still be backed up.
                    legacyConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    legacyConfigPath = legacyConfiguration.FilePath;
                }

                foreach (KeyValueConfigurationElement setting in legacyConfiguration.AppSettings.Settings)
                {
                    values[setting.Key] = setting.Value ?? string.Empty;
                }
            }
            catch
            {
                // Any failure yields no legacy values and a null path, which also skips the
                // backup.
                legacyConfigPath = null;
            }

            return values;
        }

        /// <summary>
        /// Candidates are tried in order and the first existing file wins; for an entry assembly
        /// App.dll that is App.dll.config, then App.exe.config, then the two fixed names in the
        /// base directory.
        /// </summary>
        private static string FindLegacyConfigPathUnsafe()
        {
            string executablePath = Assembly.GetEntryAssembly()?.Location;
            string baseDirectory = AppContext.BaseDirectory;
            var candidates = new List<string>();

            if (!string.IsNullOrWhiteSpace(executablePath))
            {
                candidates.Add(executablePath + ".config");
                string extension = Path.GetExtension(executablePath);
                if (string.Equals(extension, ".exe", StringComparison.OrdinalIgnoreCase))
                {
                    candidates.Add(Path.ChangeExtension(executablePath, ".dll.config"));
                }
                else if (string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase))
                {
                    candidates.Add(Path.ChangeExtension(executablePath, ".exe.config"));
                }
            }

            candidates.Add(Path.Combine(baseDirectory, "VelbeDor.dll.config"));
            candidates.Add(Path.Combine(baseDirectory, "VelbeDor.exe.config"));

            foreach (string candidate in candidates)
            {
                if (!string.IsNullOrWhiteSpace(candidate) && File.Exists(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }

        private static Dictionary<string, string> LoadUserValuesUnsafe(out bool recoveredFromCorruptJson)
        {
            recoveredFromCorruptJson = false;
            // An absent file yields no values; the caller then persists because the file does not
            // exist.
            if (!File.Exists(ConfigFilePath))
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            try
            {
                string json = File.ReadAllText(ConfigFilePath);
                AppConfigDocument document = JsonSerializer.Deserialize<AppConfigDocument>(json, JsonOptions);
                // A null document or null Settings yields an empty set. Copying into a
                // case-insensitive dictionary throws if two keys differ only in case, and that
                // lands in the catch below like a parse error.
                return document?.Settings == null
                    ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    : new Dictionary<string, string>(document.Settings, StringComparer.OrdinalIgnoreCase);
            }
            catch
            {
                // Any read or parse failure moves the file aside under a timestamped name; the
                // names have one-second resolution, so a second failure within the same second
                // replaces the earlier backup.
                string corruptedBackup = Path.Combine(
                    ConfigDirectoryPath,
                    $"config.corrupt.{DateTime.Now:yyyyMMddHHmmss}.json");
                File.Move(ConfigFilePath, corruptedBackup, overwrite: true);
                recoveredFromCorruptJson = true;
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        private static void BackupLegacyConfigUnsafe(string legacyConfigPath)
        {
            if (string.IsNullOrWhiteSpace(legacyConfigPath) || !File.Exists(legacyConfigPath))
            {
                return;
            }

            // A fixed name, so only the most recent legacy copy is kept.
            string backupPath = Path.Combine(ConfigDirectoryPath, "legacy-dll.config.bak");
            File.Copy(legacyConfigPath, backupPath, overwrite: true);
        }

        private static bool NormalizeValuesUnsafe(Dictionary<string, string> values)
        {
            bool changed = false;
            foreach (KeyValuePair<string, (float Minimum, string Replacement)> rule in MinimumSettings)
            {
                // Values are written with a decimal point, so they are read culture-free.
                if (!values.TryGetValue(rule.Key, out string value) ||
                    !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float current) ||
                    current < rule.Value.Minimum)
                {
                    values[rule.Key] = rule.Value.Replacement;
                    changed = true;
                }
            }

            return changed;
        }

        private static bool EnsureRequiredDefaultsUnsafe(Dictionary<string, string> values)
        {
            bool changed = false;
            foreach (KeyValuePair<string, string> rule in RequiredDefaults)
            {
                // Presence alone counts, so a key stored with an empty value is left as it is.
                if (!values.ContainsKey(rule.Key))
                {
                    values[rule.Key] = rule.Value;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Keys are looked up with the right dictionary's comparer, which is case-insensitive here,
        /// while values must match exactly, so "1" and "1.0" differ.
        /// </summary>
        private static bool DictionariesEqual(Dictionary<string, string> left, Dictionary<string, string> right)
        {
            if (left.Count != right.Count)
            {
                return false;
            }

            foreach (KeyValuePair<string, string> pair in left)
            {
                if (!right.TryGetValue(pair.Key, out string value) ||
                    !string.Equals(pair.Value, value, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        private static void SaveCurrentValuesUnsafe()
        {
            var document = new AppConfigDocument
            {
                SchemaVersion = 1,
                UpdatedAtUtc = DateTimeOffset.UtcNow,
                Settings = new Dictionary<string, string>(_values, StringComparer.OrdinalIgnoreCase)
            };

            // Writing to a temporary file and then moving it over config.json means a failed write
            // leaves the previous file intact.
            string temporaryPath = ConfigFilePath + ".tmp";
            string json = JsonSerializer.Serialize(document, JsonOptions);
            File.WriteAllText(temporaryPath, json);
            File.Move(temporaryPath, ConfigFilePath, overwrite: true);
        }
    }

    public sealed class AppConfigReader
    {
        /// <summary>
        /// Lazily initializes the store; a missing key reads as an empty string.
        /// </summary>
        public string this[string key] => AppConfigStore.GetValue(key);
    }

    /// <summary>
    /// The editor, its AppSettings and its Settings all share one dictionary instance, so writes
    /// through any of them reach Save.
    /// </summary>
    public sealed class AppConfigEditor
    {
        private readonly Dictionary<string, string> _values;

        internal AppConfigEditor(Dictionary<string, string> values)
        {
            _values = values;
            AppSettings = new AppConfigEditorAppSettings(_values);
        }

        public AppConfigEditorAppSettings AppSettings { get; }

        public void Save()
        {
            AppConfigStore.SaveEditor(_values);
        }
    }

    public sealed class AppConfigEditorAppSettings
    {
        internal AppConfigEditorAppSettings(Dictionary<string, string> values)
        {
            Settings = new AppConfigEditorSettingCollection(values);
        }

        public AppConfigEditorSettingCollection Settings { get; }
    }

    public sealed class AppConfigEditorSettingCollection
    {
        private readonly Dictionary<string, string> _values;

        internal AppConfigEditorSettingCollection(Dictionary<string, string> values)
        {
            _values = values;
        }

        /// <summary>
        /// Returns a fresh wrapper bound to the key on each access; assigning its Value creates the
        /// key if it is absent.
        /// </summary>
        public AppConfigEditorSetting this[string key] => new AppConfigEditorSetting(_values, key);

        /// <summary>
        /// Overwrites an existing key instead of throwing, and stores null as an empty string.
        /// </summary>
        public void Add(string key, string value)
        {
            _values[key] = value ?? string.Empty;
        }
    }

    public sealed class AppConfigEditorSetting
    {
        private readonly Dictionary<string, string> _values;
        private readonly string _key;

        internal AppConfigEditorSetting(Dictionary<string, string> values, string key)
        {
            _values = values;
            _key = key;
        }

        public string Value
        {
            get => _values.TryGetValue(_key, out string value) ? value : string.Empty;
            set => _values[_key] = value ?? string.Empty;
        }
    }

    /// <summary>
    /// Shape of config.json; on load only Settings is read back, while SchemaVersion and
    /// UpdatedAtUtc are rewritten on every save.
    /// </summary>
    internal sealed class AppConfigDocument
    {
        public int SchemaVersion { get; set; }
        public DateTimeOffset UpdatedAtUtc { get; set; }
        public Dictionary<string, string> Settings { get; set; } =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
