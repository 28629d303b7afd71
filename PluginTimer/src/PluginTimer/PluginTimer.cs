/*
 * Adapts the timer panel to the host's plugin contract. Load must come first, because it creates
 * the panel, subscribes to the timer list's ActiveChanged event and applies the saved settings.
 * Every other member uses that panel. Whenever the active timer or its color changes, the plugin
 * raises LightChanged with that timer's color, or black when no timer is active. Pause snapshots
 * the panel's settings through SettingsChanged, and Unload stops the clock and detaches from the
 * list.
 */
using System;
using QuaveBex.PluginContracts;
using System.Windows;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace PluginTimer
{
    public class PluginTimer : IPlugin
    {
        public event EventHandler RegisterShortcut = delegate { };
        public event EventHandler LightChanged;
        public event EventHandler SettingsChanged;
        public event EventHandler PatternPlayed = delegate { };
        public event EventHandler SpecialCommandExecuted = delegate { };
        private TimerPanel panel;
        /// <summary>
        /// Analytics-Suppression.
        /// </summary>
        private bool _analyticsReady;

        public string Name
        {
            get { return "Timer"; }
        }

        public void Start()
        {
            // Pushes the current color to the host before ticks are allowed. The host then gets a
            // light value right away instead of waiting for the next change.
            OnActiveTimerChanged(this, EventArgs.Empty);
            // Ticks of the panel's one-second timer do nothing until this flag is set.
            panel.IsRunning = true;
        }

        public void Pause()
        {
            PluginSettings set = panel.GetSettings();
            // Settings are captured each time the plugin pauses, not on unload.
            SettingsChanged(this, new SettingsChangedEventArgs(set));
            panel.IsRunning = false;
        }

        public void Unload()
        {
            panel.dispatcherTimer.Stop();
            panel.timers.ActiveChanged -= OnActiveTimerChanged;
            // Dropping the panel means every member that uses it must not be called again until
            // Load runs.
            panel = null;
        }

        public bool Load(PluginSettings settings)
        {
            panel = new TimerPanel();
            // Reading panel.timers here also creates the list, which the panel's own methods later
            // use through its backing field.
            panel.timers.ActiveChanged += OnActiveTimerChanged;
            LoadSettings(settings);
            // Set after settings are applied, so the light changes caused by loading send no
            // analytics event.
            _analyticsReady = true;
            return true;
        }

        public void DeviceConnected()
        {
        }

        public void DeviceDisconnected()
        {
        }

        public void SerialChanged(PluginSerialData serialdata)
        {
        }

        public void MuteButtonStateChanged(bool down)
        {
        }

        private void LoadSettings(PluginSettings settings)
        {
            panel.ApplySettings(settings);
        }

        public void SetCustomColor(Color customColor)
        {
            panel.CustomColor = customColor;
        }

        public FrameworkElement Gui()
        {
            return panel;
        }

        private void OnActiveTimerChanged(object sender, EventArgs e)
        {
            if (_analyticsReady) {
                QuaveBex.analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/timer", "timer-color-changed");
            }
            if (LightChanged != null)
            {
                LightTimer activeTimer = panel.timers.GetActiveItem();
                // Black is the color reported when no timer covers the current time.
                Color Col = Color.FromRgb(0, 0, 0);
                if (activeTimer != null)
                {
                    // When several timers are active, GetActiveItem yields the first one in list
                    // order.
                    Col = activeTimer.Light;
                }
                LightChanged(this, new LightChangeEventArgs(Col));
            }
        }

    }
}
