/*
 * Holds the configured notification plugin instances and saves them as a flat key-value map. Entry
 * i is stored under "type{i}", "id{i}", "interval{i}", "pattern{i}" and "enabled{i}", plus a
 * "count" key. LoadPlugins reads that map back, matches each stored type name against the
 * catalogue from NotificationPluginsInfoList, loads a new instance with its own settings and adds
 * it. SavePlugins rebuilds the whole map from the list each time, and OnPluginPropertyChanged
 * calls it on every change it receives.
 */
using QuaveBex.PluginContracts;
using System;
using System.Collections.ObjectModel;

namespace QuaveBex 
{
    public class NotificationPluginsList : ObservableCollection<NotificationPluginViewItem>
    {
        public void OnPluginPropertyChanged(object sender, EventArgs e)
        {
            SavePlugins();
        }

        /// <summary>
        /// Keys are numbered from 0 in list order; with two items the map holds type0 through
        /// enabled1 and count 2.
        /// </summary>
        public void SavePlugins()
        {
            var plugins = new NotificationPluginSettings();
            int id = 0;
            foreach (var plugin in this)
            {
                plugins.Add("type" + id.ToString(), plugin.Plugin.GetType().ToString());
                plugins.Add("id" + id.ToString(), plugin.ID);
                plugins.Add("interval" + id.ToString(), plugin.NotifyInterval);
                plugins.Add("pattern" + id.ToString(), plugin.PatternID);
                // Enabled is stored as 1 or 0, and LoadPlugins treats only 1 as true.
                int enabled = 0;
                if (plugin.Enabled)
                {
                    enabled = 1;
                }
                plugins.Add("enabled" + id.ToString(), enabled);

                id++;
            }
            plugins.Add("count", id);
            LuxSettings.WriteNotificationPlugins(plugins);
        }

        public event EventHandler PluginNotification;
        /// <summary>
        /// The second argument of the event args is always 0 here.
        /// </summary>
        public void RaisePluginNotification(int patternID)
        {
            if (this.PluginNotification != null)
            {
                this.PluginNotification(this, new PatternPlayedEventArgs(patternID, 0));
            }
        }

        public void LoadPlugins(NotificationPluginsInfoList info)
        {
            var plugins = LuxSettings.ReadNotificationPlugins();

            // Without a "count" key nothing is loaded, but the list is still saved at the end.
            if (plugins.TryGetValue("count", out var count))
            {
                for (int i = 0; i < (int)count; i++)
                {
                    // An entry that lacks any of its five keys is skipped without notice.
                    if (    plugins.TryGetValue("type" + i.ToString(), out var type)   &&
                            plugins.TryGetValue("id" + i.ToString(), out var id)   &&
                            plugins.TryGetValue("interval" + i.ToString(), out var interval) &&
                            plugins.TryGetValue("pattern" + i.ToString(), out var pattern) &&
                            plugins.TryGetValue("enabled" + i.ToString(), out var enabled))
                    {
                        // Matching uses the full type name, and every catalogue item whose name
                        // matches creates its own instance.
                        foreach (var element in info)
                        {
                            if (element.Plugin.GetType().ToString() == type.ToString())
                            {
                                INotificationPlugin plugin = element.CreateInstance();

                                // Each plugin's own settings are stored separately, keyed by its
                                // saved id.
                                NotificationPluginSettings settings = LuxSettings.ReadNotificationPluginSettings(id.ToString());

                                // A plugin whose Load returns false is left out, so the final save
                                // drops its entry.
                                bool loaded = plugin.Load(id.ToString(), settings);
                                if (loaded)
                                {
                                    this.AddPlugin(id.ToString(), (int)interval, (int)pattern, (((int)enabled) == 1), plugin);
                                }
                            }
                        }
                    }
                }
            }

            // AddPlugin saves before each item joins the list, and a disabled item never saves
            // again, so the full list is saved once here.
            SavePlugins();
        }


        /// <summary>
        /// ID, plugin, interval and pattern are set before the item joins the list; Enabled is set
        /// only after it has been added.
        /// </summary>
        public void AddPlugin(string id, int interval, int patternID, bool enabled, INotificationPlugin plugin)
        {
            var instance = new NotificationPluginViewItem(this);
            instance.ID = id;
            instance.Plugin = plugin;
            instance.NotifyInterval = interval;
            instance.PatternID = patternID;
            this.Add(instance);
            instance.Enabled = enabled;
        }
    }
}
