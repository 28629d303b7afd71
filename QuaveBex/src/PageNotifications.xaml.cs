/*
 * Code-behind for the notifications page. LoadPlugins builds the plugin info list and the active
 * plugin list, then wires their events to this control. A pattern played by a plugin is resolved
 * by id and queued with its repeat count on this page's own queue. A newly added connection is
 * registered, its settings written and the list saved, only if the plugin both accepts and loads
 * its settings.
 */
using QuaveBex.BusyTagBridge.Helpers;
using QuaveBex.PluginContracts;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaveBex
{
    /// <summary>
    /// Interaction logic for PageNotifications.xaml
    /// </summary>
    public partial class PageNotifications : UserControl, INotifyPropertyChanged
    {
        private NotificationPluginsList plugins;
        NotificationPluginsInfoList pluginInfos;
        LuxPatterns? _patterns = null;

        /// <summary>
        /// Created with the page and kept for its lifetime, so every plugin notification goes to
        /// the same queue.
        /// </summary>
        LuxNotificationQueue notificationQueue = new();

        public PageNotifications()
        {
            InitializeComponent();
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event is null, and this check skips the raise instead of
            // throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private void OnConnectionAdded(object? sender, EventArgs e)
        {
            // Each added connection gets a new GUID as its key, which ties the registered plugin
            // to its stored settings.
            String Key = Guid.NewGuid().ToString();
            NotificationPluginSettings Values = new();

            // Any other EventArgs type makes this cast throw InvalidCastException.
            INotificationPlugin plugin = ((ConnectionAddedEventArgs)e).Plugin;

            // Add fills Values through ref and sets interval; nothing is stored unless both Add and
            // Load succeed.
            if (plugin.Add(Key, ref Values, App.mainForm, out int interval))
            {
                if (plugin.Load(Key, Values))
                {
                    Plugins.AddPlugin(Key, interval, 1, true, plugin);

                    LuxSettings.WriteNotificationPluginSettings(Key, Values);
                    Plugins.SavePlugins();
                }
            }
        }

        private void OnPluginNotification(object? sender, EventArgs e)
        {
            // This just occured from the plugin itself.

            int patternId = ((PatternPlayedEventArgs)e).patternId;
            LuxPatterns patterns = new LuxPatterns();
            // Returns null for an unknown id, and such notifications are dropped.
            LuxPattern? pattern = patterns.GetPatternById(patternId);

            int times = ((PatternPlayedEventArgs)e).times;

            if (pattern != null)
            {
                // In the default unchecked context the cast keeps only the low 8 bits, so a count
                // of 300 becomes 44.
                notificationQueue.AddNotification(pattern, (byte)times);
            }
        }

        public void LoadPlugins()
        {
            PluginInfos = new NotificationPluginsInfoList();
            PluginInfos.LoadPluginInfos();

            Plugins = new NotificationPluginsList();
            // Subscribed before LoadPlugins, so notifications raised while plugins load reach the
            // handler.
            Plugins.PluginNotification += OnPluginNotification;
            Plugins.LoadPlugins(PluginInfos);

            PluginInfos.ConnectionAdded += OnConnectionAdded;
        }

        public NotificationPluginsList Plugins
        {
            get { return plugins; }
            set
            {
                plugins = value;
                NotifyPropertyChanged("Plugins");
            }
        }

        public NotificationPluginsInfoList PluginInfos
        {
            get { return pluginInfos; }
            set
            {
                pluginInfos = value;
                NotifyPropertyChanged("PluginInfos");
            }
        }

        public LuxPatterns Patterns
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_patterns == null)
                {
                    _patterns = new LuxPatterns();
                }
                return _patterns;
            }
        }
    }
}
