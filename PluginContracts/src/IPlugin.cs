using System;
using System.Windows;
using System.Windows.Media;

namespace QuaveBex.PluginContracts
{
    /// <summary>
    /// A general plug-in: it drives the light while it is the active one. The host finds it by
    /// this interface's full name and creates it through a public parameterless constructor.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        event EventHandler LightChanged;
        event EventHandler PatternPlayed;
        event EventHandler SpecialCommandExecuted;
        event EventHandler SettingsChanged;
        event EventHandler RegisterShortcut;

        bool Load(PluginSettings settings);
        void Unload();
        void Start();
        void Pause();
        void DeviceConnected();
        void DeviceDisconnected();
        void SerialChanged(PluginSerialData serialdata);
        void MuteButtonStateChanged(bool down);
        void SetCustomColor(Color customColor);
        FrameworkElement Gui();
    }

    /// <summary>
    /// A notification plug-in: each connection the user adds is one instance, polled by the host,
    /// which plays a pattern when it notifies.
    /// </summary>
    public interface INotificationPlugin
    {
        string Name { get; }
        string DisplayText { get; }

        event EventHandler Notify;
        event EventHandler NotifyError;
        event EventHandler SettingsChanged;

        bool Add(string id, ref NotificationPluginSettings settings, Window owner, out int interval);
        void Configure(ref NotificationPluginSettings settings, Window owner);
        bool Load(string id, NotificationPluginSettings settings);
        bool Enable();
        void Disable();
        bool CheckNotification();
        Task<bool> CheckNotificationAsync();
    }

    public class LightChangeEventArgs : EventArgs
    {
        public Color color;

        public LightChangeEventArgs(Color color)
        {
            this.color = color;
        }
    }
}
