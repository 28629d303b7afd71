/*
 * Loads general plugins from assemblies and keeps them as an observable list with at most one
 * active plugin. Device and mute changes reported by LuxControl go to every loaded plugin. Light,
 * pattern and most special-command events are acted on only when they come from the active plugin.
 * Settings and shortcut events are accepted from any plugin. Changing ActivePlugin pauses the old
 * plugin, starts the new one and raises ActivePluginChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using QuaveBex.PluginContracts;
using QuaveBex.utils;
using System.IO;

namespace QuaveBex
{
    public class PluginsList : ObservableCollection<PluginViewItem>
    {
        private const string PluginDirectory = @"./plugins/general";

        private PluginViewItem _activePlugin;

        public EventHandler ActivePluginChanged;

        public PluginsList() : base()
        {
            LuxControl.Instance.DeviceChanged += OnDeviceChanged;
            LuxControl.Instance.MuteRead += OnMuteRead;
        }

        public void LoadPlugins()
        {
            // The folder is tried beside the loader's assembly first, then relative to the current
            // working directory.
            string pluginPath = Path.GetFullPath(Path.Combine(GenericPluginLoader<IPlugin>.AssemblyDirectory, PluginDirectory));
            string fallbackPluginPath = Path.GetFullPath(PluginDirectory);
            foreach (var plugin in GenericPluginLoader<IPlugin>.LoadPlugins(Directory.Exists(pluginPath) ? pluginPath : fallbackPluginPath))
            {
                // Handlers are attached before Load so events raised during loading are handled.
                // They are removed again below if Load fails.
                plugin.LightChanged += OnPluginLightChanged;
                plugin.PatternPlayed += OnPluginPatternPlayed;
                plugin.SpecialCommandExecuted += OnPluginSpecialCommand;
                plugin.SettingsChanged += OnPluginSettingsChanged;
                plugin.RegisterShortcut += OnPluginRegisterShortcut;

                PluginSettings settings = LuxSettings.ReadPluginSettings(plugin.Name);

                if (plugin.Load(settings))
                {
                    Add(new PluginViewItem { Plugin = plugin });
                    // A plugin loaded while a device is connected gets the device's capabilities
                    // now, without waiting for a device change.
                    if (LuxControl.Instance.DeviceFound())
                    {
                        PluginSerialData serialData = new PluginSerialData();
                        serialData.IsBluetooth = LuxControl.Instance.HasBluetooth();
                        serialData.IsMuteButton = LuxControl.Instance.HasMute();
                        plugin.SerialChanged(serialData);
                    }
                }
                else
                {
                    // A plugin that fails to load is unhooked from all its events.
                    plugin.LightChanged -= OnPluginLightChanged;
                    plugin.PatternPlayed -= OnPluginPatternPlayed;
                    plugin.SpecialCommandExecuted -= OnPluginSpecialCommand;
                    plugin.SettingsChanged -= OnPluginSettingsChanged;
                    plugin.RegisterShortcut -= OnPluginRegisterShortcut;
                }

            }
        }

        public void UnloadPlugins()
        {
            // The listeners are dropped first, so resetting ActivePlugin pauses the active plugin
            // without announcing the change. Each plugin is then unloaded and the list emptied.
            ActivePluginChanged = null;
            ActivePlugin = null;
            foreach (var plugin in this)
            {
                plugin.Plugin.Unload();
            }
            this.Clear();
        }

        // handlers for change events from the application that needs
        // to be passed to the plugins
        private void OnDeviceChanged()
        {
            // One capability object is shared by all plugins. Only the active plugin is told about
            // connects and disconnects.
            PluginSerialData serialData = new PluginSerialData();
            serialData.IsBluetooth = LuxControl.Instance.HasBluetooth();
            serialData.IsMuteButton = LuxControl.Instance.HasMute();
            foreach (var plugin in this)
            {
                plugin.Plugin.SerialChanged(serialData);
            }
            if (ActivePlugin != null)
            {
                if (LuxControl.Instance.DeviceFound())
                    ActivePlugin.Plugin.DeviceConnected();
                else
                    ActivePlugin.Plugin.DeviceDisconnected();
            }
        }

        private void OnMuteRead()
        {
            foreach (var plugin in this)
            {
                // The cached mute state is passed, so plugins see the state as last read.
                plugin.Plugin.MuteButtonStateChanged(LuxControl.Instance.GetCachedMuteButtonDown());
            }
        }

        // get a plugin instance from the item list by name
        public PluginViewItem GetPluginByName(string name)
        {
            // The first item whose Name matches wins, and null means no match.
            foreach (var plugin in this)
            {
                if (plugin.Name == name)
                    return plugin;
            }
            return null;
        }

        // handlers for plugin events
        private void OnPluginLightChanged(object sender, EventArgs e)
        {
            // Light changes from any plugin other than the active one are ignored.
            if (ActivePlugin == null || sender != ActivePlugin.Plugin)
                return;

            LuxLight.SetLight((e as LightChangeEventArgs).color, true, false);
        }

        private async void OnPluginPatternPlayed(object sender, EventArgs e)
        {
            if (ActivePlugin == null || sender != ActivePlugin.Plugin)
                return;

            int patternId = ((e as PatternPlayedEventArgs).patternId);
            int times = (e as PatternPlayedEventArgs).times;

            // Pattern 0 plays nothing. Ids that the lookup does not know are ignored, except 1001,
            // which always becomes a synthetic one-play "In a call" pattern.
            if (patternId != 0)
            {
                LuxPatterns patterns = new LuxPatterns();
                var pattern = patterns.GetPatternById(patternId);

                // special case: a call pattern (not visible as a normal pattern)
                if (patternId == 1001)
                {
                    pattern = new LuxPattern
                    {
                        ID = 1001,
                        Title = "In a call",
                        PlayTimes = 1
                    };
                }

                if (pattern != null)
                {
                    await LuxLight.PlayPattern(pattern, (byte)times)
                                  .ConfigureAwait(false);
                }
            }
        }

        private void OnPluginSpecialCommand(object sender, EventArgs e)
        {
            string command = (e as SpecialCommandEventArgs).command;
            // "Activate" lets a plugin make itself active by name. The active-only check below
            // then applies to every command, including this one.
            if (command == "Activate")
            {
                if (ActivePlugin == null || sender != ActivePlugin.Plugin)
                ActivePlugin = GetPluginByName((sender as IPlugin).Name);
            }
            if (ActivePlugin == null || sender != ActivePlugin.Plugin)
                return;

            var parameters = (e as SpecialCommandEventArgs).parameters;
            if (command == "Desktime Enable")
            {
                LuxControl.Instance.ChangeDesktimeEnabled(true, true);
                LuxLight.ForgetLastColor();
            }
            else if (command == "Desktime Disable")
            {
                LuxLight.ForgetLastColor();
                LuxControl.Instance.ChangeDesktimeEnabled(false, false);
            }
            else if (command == "Help")
            {
                // "Help" switches the main window's toolbar to the help tab.
                var mainWindow = (MainWindow)(Application.Current.MainWindow);
                mainWindow.Toolbar.SelectTabButton(mainWindow.Toolbar.btnHelp);
            }
            else if (command == "Extra Webhook Data")
            {
                // The parameters are cast to a string dictionary and kept until the active plugin
                // next changes.
                ExtraWebhookParams = (Dictionary<string, string>)parameters;
            }
        }

        private void OnPluginSettingsChanged(object sender, EventArgs e)
        {
            // Settings are saved under the sender's Name whether or not it is active.
            LuxSettings.WritePluginSettings((sender as IPlugin).Name,
                (e as SettingsChangedEventArgs).settings);
        }

        private void OnPluginRegisterShortcut(object sender, EventArgs e)
        {
            var args = e as RegisterShortcutEventArgs;
            // Shortcut registrations are accepted from any plugin.
            LuxSettings.HotKeysList.AddCustomAction(args.shortcut, args.id, args.callmethod);
        }

        // signal a change
        private void RaiseActivePluginChanged()
        {
            ActivePluginChanged?.Invoke(this, EventArgs.Empty);
        }

        // property changes
        public PluginViewItem ActivePlugin
        {
            get { return _activePlugin; }
            set
            {
                // do nothing if it's the same plugin
                if (_activePlugin == value)
                {
                    return;
                }

                // stop the old plugin
                _activePlugin?.Plugin.Pause();

                // reset extra webhook params as those only apply when started
                // by webhooks
                this.ExtraWebhookParams = null;

                _activePlugin = value;

                if (_activePlugin != null)
                {
                    // The new plugin gets the current custom colour before Start. The change event
                    // also fires when the value is set to null.
                    _activePlugin.Plugin.SetCustomColor(LuxCustomColorMediator.CustomColor);
                    _activePlugin.Plugin.Start();
                }
                RaiseActivePluginChanged();
            }
        }

        /// <summary>
        /// Only the "Extra Webhook Data" command sets this, and each change of active plugin resets
        /// it to null.
        /// </summary>
        public Dictionary<string, string>? ExtraWebhookParams { get; private set; } = null;
    }
}
