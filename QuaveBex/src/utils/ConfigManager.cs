/*
 * Keeps one lazily created ConfigManager whose ConfigModel is loaded from config.toml in the
 * user's roaming application-data folder. Loading creates the folder and file if needed. It falls
 * back to defaults when parsing fails and rewrites the file at once. SaveConfig writes the
 * in-memory model back, and callers change ConfigModel in place before calling it.
 */
using System;
using Tomlyn;
using System.IO;
using Serilog;

namespace QuaveBex.utils
{
    public class ConfigManager
    {
        /// <summary>
        /// Lazy uses the public parameterless constructor, so the file is read on the first use of
        /// Instance.
        /// </summary>
        private static readonly Lazy<ConfigManager> LazyInstance = new Lazy<ConfigManager>();
        private static readonly string ApplicationDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"Ralvinix\Luxafor");
        private static readonly string ConfigPath = Path.Combine(
            ApplicationDataPath,
            @"config.toml");

        public static ConfigManager Instance
        {
            get { return LazyInstance.Value; }
        }

        public event Action SignalControlEnabledChanged;

        /// <summary>
        /// The event fires only when this is called; saving does not raise it.
        /// </summary>
        public void RaiseSignalControlEnabledChanged()
        {
            SignalControlEnabledChanged?.Invoke();
        }

        public ConfigModel ConfigModel { get; }

        public ConfigManager()
        {
            ConfigModel = InitializeConfig();
        }

        private ConfigModel InitializeConfig()
        {
            if (!Directory.Exists(ApplicationDataPath))
            {
                Directory.CreateDirectory(ApplicationDataPath);
            }
            if (!File.Exists(ConfigPath))
            {
                using (File.Create(ConfigPath))
                {
                }
            }
            // Missing or unknown keys are tolerated, so fields left out of an older file keep
            // their defaults.
            TomlModelOptions options = new TomlModelOptions { IgnoreMissingProperties = true };
            // A parse failure or a null model yields a default model, and the diagnostics are
            // discarded.
            if (!Toml.TryToModel<ConfigModel>(File.ReadAllText(ConfigPath), out var tempModel, out var diagnostics, "", options) || tempModel == null)
            {
                tempModel = new ConfigModel();
            }
            // Writing back straight away fills the file with every current field; an empty file
            // becomes a full default config.
            File.WriteAllText(ConfigPath, Toml.FromModel(tempModel, options));
            return tempModel;
        }

        public void SaveConfig()
        {
            if (!Directory.Exists(ApplicationDataPath))
            {
                Directory.CreateDirectory(ApplicationDataPath);
            }
            if (!File.Exists(ConfigPath))
            {
                using (File.Create(ConfigPath))
                {
                }
            }
            TomlModelOptions options = new TomlModelOptions { IgnoreMissingProperties = true };
            File.WriteAllText(ConfigPath, Toml.FromModel(ConfigModel, options));
        }
    }
}
