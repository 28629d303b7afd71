/*
 * Exposes LyncPanel as a plugin. Load creates the panel and subscribes to its two events, Start
 * and Pause switch its polling on and off, and Gui hands the panel to the host. Panel colors are
 * forwarded as LightChanged, and call notices are forwarded as PatternPlayed. Load has to run
 * before any other member that touches the panel.
 */
using System;
using QuaveBex.PluginContracts;
using System.Windows;
using System.Windows.Media;

namespace PluginLync
{
    public class PluginLync : IPlugin
    {
        LyncPanel panel;

        public event EventHandler LightChanged;
        public event EventHandler SpecialCommandExecuted = (object c, EventArgs e) => { };
        public event EventHandler SettingsChanged = (object c, EventArgs e) => { };
        public event EventHandler RegisterShortcut = (object c, EventArgs e) => { };
        public event EventHandler PatternPlayed;

        public string Name
        {
            get
            {
                return "Skype Business";
            }
        }

        public void Start()
        {
            panel.IsRunning = true;
            // Polls at once instead of waiting for the next timer tick.
            panel.UpdateStatus();
        }

        public void Pause()
        {
            // The panel's timer keeps ticking, but each tick returns early.
            panel.IsRunning = false;
        }

        public void Unload()
        {
            // After Unload, calling Start, Pause or Gui fails or returns null until Load runs
            // again. The dropped panel stops polling, even if a pending delay restarts its timer,
            // and its events are unhooked.
            panel.IsRunning = false;
            panel.dispatcherTimer.Stop();
            panel.LyncStateChanged -= OnLyncStateChanged;
            panel.LyncCallPattern -= OnLyncCallPattern;
            panel = null;
        }

        public bool Load(PluginSettings settings)
        {
            panel = new LyncPanel();
            panel.LyncStateChanged += OnLyncStateChanged;
            panel.LyncCallPattern += OnLyncCallPattern;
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

        public void SetCustomColor(Color customColor)
        {
        }

        public FrameworkElement Gui()
        {
            return panel;
        }

        void OnLyncStateChanged(object sender, System.Windows.Media.Color e)
        {
            // The panel's color is passed through unchanged in the event arguments.
            LightChanged(this, new LightChangeEventArgs(e));
        }

        void OnLyncCallPattern(object sender, EventArgs e)
        {
            // Each call notice becomes a pattern event with the fixed arguments 1001 and 0.
            PatternPlayed(this, new PatternPlayedEventArgs(1001, 0));
        }
    }
}
