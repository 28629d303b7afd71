/*
 * Builds the catalogue of available notification plugin types for a WPF view. LoadPluginInfos
 * creates one prototype instance of each discovered plugin class and wraps it in a view item. Each
 * item shows the prototype's name and an embedded thumbnail. Its command creates a fresh instance
 * of the same type and raises the owning list's ConnectionAdded with it, leaving it to subscribers
 * to take it in.
 */
using QuaveBex.PluginContracts;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

namespace QuaveBex
{
    public class NotificationPluginInfoViewItem
    {
        private NotificationPluginsInfoList owner;

        public INotificationPlugin Plugin { get; set; }

        public NotificationPluginInfoViewItem(NotificationPluginsInfoList owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Creates a new object of the prototype's runtime type, so each connection gets its own
        /// instance; this needs a public parameterless constructor.
        /// </summary>
        public INotificationPlugin CreateInstance()
        {
            return (INotificationPlugin)Activator.CreateInstance(this.Plugin.GetType());
        }

        private INotificationPlugin AddConnection()
        {
            var plugin = this.CreateInstance();
            // Without an owner, the instance is created but no one is told about it.
            if (owner != null)
            {
                owner.RaiseConnectionAdded(plugin);
            }
            return plugin;
        }

        public string Name { get { return Plugin.Name; } }

        public System.Windows.Media.ImageSource Thumb 
        {
            get 
            {
                var pluginAssembly = this.Plugin.GetType().Assembly;
                // The resource name is the assembly's simple name plus ".thumb.png", so assembly
                // "PluginX" looks up "PluginX.thumb.png"; if that resource is missing, the
                // thumbnail is null.
                var manifestResourceName = pluginAssembly.GetName().Name + ".thumb.png";
                var thumbResouceStream = pluginAssembly.GetManifestResourceStream(manifestResourceName);

                if (thumbResouceStream != null)
                {
                    // A new bitmap and resource stream are made on every read of Thumb; nothing is
                    // cached.
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit();
                    bmp.StreamSource = thumbResouceStream;
                    bmp.EndInit();
                    return bmp;
                }
                else
                {
                    return null;
                }
            }
        }

        private ICommand _addConnectionCommand;
        public ICommand AddConnectionCommand
        {
            get
            {
                // Created once on first read and returned again afterward; the command parameter
                // is ignored.
                if (this._addConnectionCommand == null)
                {
                    this._addConnectionCommand = new RelayCommand(param =>
                        this.AddConnection());
                }
                return this._addConnectionCommand;
            }
        }
    }
    
    public class NotificationPluginsInfoList : ObservableCollection<NotificationPluginInfoViewItem>
    {
        private const string PluginDirectory = "./plugins/notifications";
        /// <summary>
        /// A settable delegate property rather than an event, so assigning it with "=" replaces
        /// every earlier handler.
        /// </summary>
        public EventHandler ConnectionAdded { get; set; }

        public void RaiseConnectionAdded(INotificationPlugin plugin)
        {
            if (this.ConnectionAdded != null)
            {
                this.ConnectionAdded(this, new ConnectionAddedEventArgs(plugin));
            }
        }

        public void LoadPluginInfos()
        {
            // Prefers the plugins folder next to the running assembly and falls back to the same
            // relative path under the working directory when that folder doesn't exist.
            var packagedPluginDirectory = Path.GetFullPath(Path.Combine(GenericPluginLoader<IPlugin>.AssemblyDirectory, PluginDirectory));
            var devPluginDirectory = Path.GetFullPath(PluginDirectory);
            
            var plugins = GenericPluginLoader<INotificationPlugin>.LoadPlugins(Directory.Exists(packagedPluginDirectory) ? packagedPluginDirectory : devPluginDirectory);

            foreach (INotificationPlugin plugin in plugins)
            {
                this.Add(new NotificationPluginInfoViewItem(this) { Plugin = plugin });
            }
        }
    }

    /// <summary>
    /// Carries the newly created instance to ConnectionAdded handlers.
    /// </summary>
    public class ConnectionAddedEventArgs : EventArgs
    {
        public ConnectionAddedEventArgs(INotificationPlugin plugin)
        {
            Plugin = plugin;
        }
        public INotificationPlugin Plugin { get; set; }
    }
}
