using System;
using QuaveBex.PluginContracts;
using System.Windows;
using System.Windows.Media;

namespace PluginSmartButton
{
    /// <summary>
    /// Sets the light from the colours another program sends over the pipe. The pipe raises its
    /// events on pool threads, so they are passed to the panel's dispatcher.
    /// </summary>
    public class PluginSmartButton : IPlugin
    {
        private SmartButtonPanel panel;
        private PipeServer pipeServer;
        /// <summary>
        /// Black until a colour arrives, so starting before any colour turns the light off.
        /// </summary>
        private Color lastColor = Color.FromRgb(0, 0, 0);

        public event EventHandler LightChanged;
        public event EventHandler PatternPlayed = delegate { };
        public event EventHandler SpecialCommandExecuted = delegate { };
        public event EventHandler SettingsChanged = delegate { };
        public event EventHandler RegisterShortcut = delegate { };

        public string Name
        {
            get { return "Smart Button"; }
        }

        /// <summary>
        /// Replays the last colour, so the light shows it at once.
        /// </summary>
        public void Start()
        {
            LightChanged?.Invoke(this, new LightChangeEventArgs(lastColor));
        }

        public void Pause()
        {
        }

        public void Unload()
        {
            panel = null;
        }

        public bool Load(PluginSettings settings)
        {
            panel = new SmartButtonPanel();
            pipeServer = new PipeServer();
            pipeServer.ColorSet += OnColorSet;
            pipeServer.Connected += OnConnected;
            pipeServer.Disconnected += OnDisconnected;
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

        /// <summary>
        /// Colours that arrive after Unload are dropped, since no panel's dispatcher is left.
        /// </summary>
        private void OnColorSet(object sender, Color color)
        {
            panel?.Dispatcher.BeginInvoke(new Action(() =>
            {
                lastColor = color;
                LightChanged?.Invoke(this, new LightChangeEventArgs(color));
            }));
        }

        private void OnConnected(object sender, EventArgs e)
        {
            SetConnected(true);
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            SetConnected(false);
        }

        private void SetConnected(bool connected)
        {
            SmartButtonPanel p = panel;
            p?.Dispatcher.BeginInvoke(new Action(() => { p.Connected = connected; }));
        }
    }
}
