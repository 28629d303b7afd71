/*
 * Wraps a Google Calendar settings panel as a host plugin and turns messenger messages into the
 * host's light and pattern events. Because it is an ObservableRecipient, its three Receive
 * handlers are registered only while IsActive is true, which Start sets and Pause clears. The last
 * color and presence status are cached, so Start can replay them to the host and a logout can
 * reset them to black and Available. The auth object is created once and shared by both clients
 * and the panel's view model.
 */
using System;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using QuaveBex.insights;
using QuaveBex.PluginContracts;
using PluginGoogleCalendar.Auth;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.UI;
using PluginGoogleCalendar.Utils;

namespace PluginGoogleCalendar;

public class PluginGoogleCalendar : ObservableRecipient,
    IPlugin,
    IRecipient<ChangeLightMessage>,
    IRecipient<PlayPatternMessage>,
    IRecipient<AuthorizationStateChangedMessage>
{
    private readonly UserAuthorization _auth = new();
    private readonly GoogleEventClient _eventClient;
    private readonly GoogleApiClient _apiClient;
    private readonly EventTimingManager _timingManager;
    private readonly GoogleCalendarPanel _panel;
    /// <summary>
    /// Cached light state that Start replays; these defaults are also the values a logout restores.
    /// </summary>
    private Color _lastColor = Colors.Black;
    private InsightsStatus _lastStatus = InsightsStatus.Available;

    public string Name => "Google Calendar";

    public event EventHandler LightChanged;
    public event EventHandler PatternPlayed;
    public event EventHandler SpecialCommandExecuted;
    public event EventHandler SettingsChanged;
    public event EventHandler RegisterShortcut;

    public PluginGoogleCalendar()
    {
        // Reading the singleton forces the config to be constructed here, when the plugin is
        // created; the returned value is discarded.
        _ = PluginConfig.Instance;

        _eventClient = new GoogleEventClient(_auth);
        _apiClient = new GoogleApiClient(_auth);
        // Stored as a reference to the shared singleton, not as a new instance.
        _timingManager = EventTimingManager.Instance;

        // Receives the same auth object as the clients, so login state set through the panel is
        // what the clients use.
        var viewModel = new ViewModel.GoogleCalendarPanelViewModel(_auth);

        _panel = new GoogleCalendarPanel
        {
            DataContext = viewModel
        };
    }

    // -------------------------------------------------------------------------
    // IPlugin lifecycle
    // -------------------------------------------------------------------------

    public void Start()
    {
        // Setting IsActive registers this instance with the messenger for each IRecipient
        // interface; while inactive, no color, pattern or auth messages reach it.
        IsActive = true;

        // Replays the cached color and status so the host shows the last known state, or the
        // defaults if none has arrived yet.
        LightChanged?.Invoke(this, new LightChangeEventArgs(_lastColor));
        InsightsClient.Instance.SetPresence(_lastStatus, null);
        Messenger.Send(new PluginStateChangedMessage(true));
    }

    public void Pause()
    {
        // Pause sends its message before deactivating, while Start sends it after activating.
        Messenger.Send(new PluginStateChangedMessage(false));
        IsActive = false;
    }

    public bool Load(PluginSettings settings) => true;

    public void Unload()
    {
    }

    public void DeviceConnected()
    {
    }

    public void DeviceDisconnected()
    {
    }

    public void SerialChanged(PluginSerialData serialData)
    {
    }

    public void SetCustomColor(Color customColor)
    {
    }

    public void MuteButtonStateChanged(bool down)
    {
    }

    // -------------------------------------------------------------------------
    // IPlugin GUI
    // -------------------------------------------------------------------------

    public FrameworkElement Gui() => _panel;

    // -------------------------------------------------------------------------
    // Messenger handlers
    // -------------------------------------------------------------------------

    /// <summary>
    /// Receives a color change.
    /// Updates cached state, fires LightChanged, and syncs insights presence.
    /// </summary>
    public void Receive(ChangeLightMessage message)
    {
        // The message carries a calendar color, which is converted to a WPF color before it is
        // cached and raised.
        _lastColor = GoogleColors.ToMediaColor(message.Color);
        _lastStatus = message.Status;
        LightChanged?.Invoke(this, new LightChangeEventArgs(_lastColor));
        InsightsClient.Instance.SetPresence(_lastStatus, null);
    }

    /// <summary>
    /// Receives a detected pattern and fires PatternPlayed.
    /// </summary>
    public void Receive(PlayPatternMessage message)
    {
        // The pattern id is passed through unchanged, with 0 as the second argument.
        PatternPlayed?.Invoke(this,
            new PatternPlayedEventArgs(message.PatternId, 0));
    }

    /// <summary>
    /// Fires when UserAuthorization logs in or out.
    /// Clears the light on logout.
    /// </summary>
    public void Receive(AuthorizationStateChangedMessage message)
    {
        // Login messages are ignored; only a logout changes state.
        if (message.LoggedIn) return;

        _lastColor = Colors.Black;
        _lastStatus = InsightsStatus.Available;
        // Presence is not pushed here; the reset status reaches insights on the next Start or
        // color change.
        LightChanged?.Invoke(this, new LightChangeEventArgs(_lastColor));
    }
}
