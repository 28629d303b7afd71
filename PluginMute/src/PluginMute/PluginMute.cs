/*
 * Plugin whose only behaviour is a mute panel: Load creates it, Gui returns it to the host and
 * Unload drops it. Other callbacks are empty and the declared events are never raised here.
 */
using QuaveBex.PluginContracts;
using PluginMute.UI;
using System;
using System.Windows;
using System.Windows.Media;

namespace PluginMute
{
    public class PluginMute : IPlugin
    {
        /// <summary>
        /// Null before Load and after Unload, so Gui then returns null.
        /// </summary>
        private UI.MutePanel _panel;
        public string Name => "Mute Button";
        public event EventHandler LightChanged;
        public event EventHandler PatternPlayed;
        public event EventHandler SpecialCommandExecuted;
        public event EventHandler SettingsChanged;
        public event EventHandler RegisterShortcut;

        public void Start()
        {
        }

        public void Pause()
        {
        }

        public void Unload()
        {
            _panel = null;
        }

        public bool Load(PluginSettings settings)
        {
            // Each call builds a new panel, replacing any earlier one.
            _panel = new UI.MutePanel();
            // Always succeeds; the settings argument is not read.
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

        public void SetCustomColor(Color customColor)
        {
        }

        public void MuteButtonStateChanged(bool down)
        {
        }

        public FrameworkElement Gui()
        {
            return _panel;
        }
    }
}
