using System;
using System.Windows;
using System.Windows.Media;
using Analytics = QuaveBex.analytics.AnalyticsClient;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.PluginContracts;
using QuaveBex.insights;
using QuaveBex.utils;
using PluginSlack.Auth;
using PluginSlack.Messages;
using PluginSlack.UI;
using PluginSlack.Utils;
using PluginSlack.ViewModels;

namespace PluginSlack;

/// <summary>
/// Alvonix App plugin that connects to Slack.
/// </summary>
public class PluginSlack : ObservableRecipient, IPlugin, IRecipient<IncomingColorChange>, IRecipient<IncomingPresenceChange>, IRecipient<RequestColorChange>
{
    /// <summary>
    /// One token cache is shared by the event client and the panel, so tokens obtained by signing
    /// in through the panel are the ones the event client uses.
    /// </summary>
    private readonly SlackTokenCache _tokenCache = new();

    /// <inheritdoc/>
    public string Name => "Slack";

    private readonly SlackEventClient _eventClient;

    private readonly StatusColorController _statusColorController = new();

    /// <summary>
    /// Starts black, so starting before any colour message arrives turns the light black.
    /// </summary>
    private Color _lastColor = Colors.Black;

    private readonly SlackPanel _panel;

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginSlack"/> class.
    /// </summary>
    public PluginSlack()
    {
        _eventClient = new SlackEventClient(_tokenCache);

        var pageModel = new Panel(_tokenCache);
        _panel = new SlackPanel
        {
            DataContext = pageModel,
        };
    }

    /// <summary>
    /// Occurs when the plugin changes the light.
    /// </summary>
    public event EventHandler? LightChanged;

    /// <summary>
    /// Occurs when the plugin plays a pattern.
    /// </summary>
    public event EventHandler? PatternPlayed;

    /// <summary>
    /// Occurs when the plugin executes a special command, such as setting quick key settings with two colors.
    /// </summary>
    public event EventHandler? SpecialCommandExecuted;

    /// <summary>
    /// Occurs when the plugin's settings change.
    /// </summary>
    public event EventHandler? SettingsChanged;

    /// <summary>
    /// Occurs when the plugin registers a shortcut.
    /// </summary>
    public event EventHandler? RegisterShortcut;

    /// <inheritdoc/>
    public void Start()
    {
        // Setting IsActive registers this object for the colour and presence messages it
        // implements. Pause clears it, so no colour updates are received while paused.
        IsActive = true;

        Messenger.Send(new PluginStateChanged(true));

        // Re-sends the stored colour on every start, even if unchanged, so the light shows the
        // plugin's state again after a pause.
        LightChanged?.Invoke(this, new LightChangeEventArgs(_lastColor));
    }

    /// <inheritdoc/>
    public void Pause()
    {
        Messenger.Send(new PluginStateChanged(false));

        IsActive = false;
    }

    /// <inheritdoc/>
    public bool Load(PluginSettings settings)
    {
        return true;
    }

    /// <inheritdoc/>
    public void Unload()
    {
    }

    /// <inheritdoc/>
    public void DeviceConnected()
    {
    }

    /// <inheritdoc/>
    public void DeviceDisconnected()
    {
    }

    /// <inheritdoc/>
    public void SerialChanged(PluginSerialData serialdata)
    {
    }

    /// <inheritdoc/>
    public void SetCustomColor(Color customColor)
    {
    }

    /// <inheritdoc/>
    public void MuteButtonStateChanged(bool down)
    {
    }

    /// <inheritdoc/>
    public FrameworkElement Gui() => _panel;

    private void ChangeColor(Color color)
    {
        // Repeated colours are dropped, so the analytics event and LightChanged only fire on an
        // actual change.
        if (_lastColor == color)
        {
            return;
        }

        _lastColor = color;
        Analytics.Instance.SendEvent("/", "slack-color-changed").Forget();
        LightChanged?.Invoke(this, new LightChangeEventArgs(color));
    }

    /// <inheritdoc/>
    public void Receive(IncomingColorChange message) => ChangeColor(message.Color.ToMediaColor());

    /// <inheritdoc/>
    public void Receive(IncomingPresenceChange message)
    {
        ChangeColor(message.Color.ToMediaColor());
        // The presence is stored in the insights client, which the control page reads back when
        // the plugin starts.
        InsightsClient.Instance.SetPresence(message.Presence);
    }

    /// <inheritdoc/>
    public void Receive(RequestColorChange message) => ChangeColor(message.Color.ToMediaColor());
}
