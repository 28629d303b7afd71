/*
 * Defines the data passed between the host and plug-ins: settings are string-keyed dictionaries,
 * and each EventArgs class carries its event's payload in public fields that its constructor sets.
 * NotificationPluginSettings derives from PluginSettings, so a connection's settings can go
 * wherever the general type is accepted. The EventArgs fields are public and writable, so a
 * handler can change them after construction.
 */
using System;
using System.Collections.Generic;

namespace QuaveBex.PluginContracts
{
    /// <summary>A plug-in's saved settings, by name.</summary>
    public class PluginSettings : Dictionary<string, object>
    {
    }

    /// <summary>A notification connection's saved settings.</summary>
    public class NotificationPluginSettings : PluginSettings
    {
    }

    /// <summary>What the host knows of the connected light.</summary>
    public class PluginSerialData
    {
        public bool IsBluetooth { get; set; }
        public bool IsMuteButton { get; set; }
    }

    public class PatternPlayedEventArgs : EventArgs
    {
        public int patternId;
        public int times;

        public PatternPlayedEventArgs(int patternId, int times)
        {
            this.patternId = patternId;
            this.times = times;
        }
    }

    public class SpecialCommandEventArgs : EventArgs
    {
        public string command;
        /// <summary>
        /// Typed as object, so the receiver must cast it to whatever shape the given command uses.
        /// </summary>
        public object parameters;

        public SpecialCommandEventArgs(string command, object parameters)
        {
            this.command = command;
            this.parameters = parameters;
        }
    }

    public class SettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The dictionary passed in is stored itself, not a copy, so later edits to it are visible
        /// through this field.
        /// </summary>
        public PluginSettings settings;

        public SettingsChangedEventArgs(PluginSettings settings)
        {
            this.settings = settings;
        }
    }

    public class RegisterShortcutEventArgs : EventArgs
    {
        public string shortcut;
        public string id;
        /// <summary>
        /// Stored as given with no null check, so a receiver must allow for a missing handler
        /// before invoking it.
        /// </summary>
        public EventHandler callmethod;

        public RegisterShortcutEventArgs(string shortcut, string id, EventHandler callmethod)
        {
            this.shortcut = shortcut;
            this.id = id;
            this.callmethod = callmethod;
        }
    }

    public class NotifyErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Plain text with no fixed format, set once by the constructor below.
        /// </summary>
        public string errorDescription;

        public NotifyErrorEventArgs(string errorDescription)
        {
            this.errorDescription = errorDescription;
        }
    }

    public class NotificationSettingsChangedEventArgs : EventArgs
    {
        public NotificationPluginSettings settings;

        public NotificationSettingsChangedEventArgs(NotificationPluginSettings settings)
        {
            this.settings = settings;
        }
    }
}
