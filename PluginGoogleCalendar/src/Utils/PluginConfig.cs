/*
 * Loads, holds and saves the plugin's TOML settings through a singleton ConfigModel. The
 * constructor reads the file once, or uses defaults, and rewrites the file. After that,
 * RequestSave persists changes, throttled to one Save a second after the last request. Saving
 * happens only while the user is logged in, as tracked from AuthorizationStateChangedMessage.
 * Signing out deletes the file and resets to defaults.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PluginGoogleCalendar.Messages;
using Serilog;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tomlyn;
using Tomlyn.Model;
using Tomlyn.Syntax;
using Unit = System.Reactive.Unit;

namespace PluginGoogleCalendar.Utils
{
    public class PluginConfig : ObservableRecipient, IRecipient<AuthorizationStateChangedMessage>
    {
        private static readonly ILogger Log = Serilog.Log.ForContext("Tag", "PluginGoogleCalendar:PluginConfig");
        private static readonly Lazy<PluginConfig> LazyInstance = new();
        public static PluginConfig Instance => LazyInstance.Value;
        public ConfigModel? ConfigModel { get; private set; }

        /// <summary>
        /// Under the machine-wide common application data folder, so every user account on the
        /// machine shares one file.
        /// </summary>
        private static readonly string ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ralvinix\\Luxafor\\Google");
        private static readonly string ConfigPath = Path.Combine(ApplicationDataPath, "config.toml");

        private readonly Subject<Unit> _saveRequestSubject = new();

        private readonly SemaphoreSlim _saveQueueSemaphore = new(1);

        /// <summary>
        /// Keys in the file with no matching property are skipped instead of making the whole load
        /// fail.
        /// </summary>
        private static readonly TomlModelOptions TomlOptions = new()
        {
            IgnoreMissingProperties = true
        };

        /// <summary>
        /// Stays false until an authorization message arrives, so saves requested before login are
        /// dropped.
        /// </summary>
        private bool _loggedIn = false;

        public PluginConfig()
        {
            // Bursts of save requests collapse into one write, made a second after the last
            // request.
            _saveRequestSubject.Throttle(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                Save();
            });
            ConfigModel = InitializeConfig();
            IsActive = true;
        }

        private static ConfigModel InitializeConfig()
        {
            // With no file present, defaults are returned and nothing is written at this point.
            if (File.Exists(ConfigPath) == false)
            {
                return new();
            }
            ConfigModel? model;
            try
            {
                // A parse failure is logged and falls back to defaults, which are then written
                // over the unreadable file.
                if (Toml.TryToModel(File.ReadAllText(ConfigPath), out model, out DiagnosticsBag? bag, "", TomlOptions) == false
                    || model is null)
                {
                    Log.Debug("Failed to load config: {@D}", bag);
                    model = new();
                }
            }
            catch
            {
                // Failed to load so just make a new one
                return new();
            }
            // Rewriting the file adds any keys that were missing with their default values and
            // drops keys the model does not know.
            File.WriteAllText(ConfigPath, Toml.FromModel(model, TomlOptions));
            return model;
        }

        public void RequestSave()
            {
                Log.Debug("Requesting save");
                _saveRequestSubject.OnNext(Unit.Default);
            }

        private void Save()
        {
            if (_loggedIn == false)
            {
                return;
            }
            // Serialises writes so two saves never write the file at once.
            _saveQueueSemaphore.Wait();
            try
            {
                Log.Debug("Saving");
                // Creates the folder on first save, since the constructor writes only when the
                // file already exists.
                if (Directory.Exists(ApplicationDataPath) == false)
                {
                    Directory.CreateDirectory(ApplicationDataPath);
                }
                File.WriteAllText(ConfigPath, Toml.FromModel(ConfigModel, TomlOptions));
                Log.Debug("Saved");
            }
            catch (Exception e)
            {
                // A throw here would end the process from the throttle's timer thread.
                Log.Error(e, "Failed to save config");
            }
            finally
            {
                _saveQueueSemaphore.Release();
            }
        }

        public void Receive(AuthorizationStateChangedMessage message)
        {
            // The flag is updated first, so after a sign-out any later throttled Save returns
            // without writing.
            _loggedIn = message.LoggedIn;
            if (_loggedIn == true)
            {
                return;
            }
            Log.Debug("Clearing - user signed out");
            if (File.Exists(ConfigPath))
            {
                File.Delete(ConfigPath);
            }
            // Defaults are restored whether or not a file had been written yet.
            ConfigModel = new();
        }
    }
}
