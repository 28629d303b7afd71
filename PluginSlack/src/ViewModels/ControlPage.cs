using System;
using System.Diagnostics;
using System.Windows;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using System.Windows.Threading;
using Analytics = QuaveBex.analytics.AnalyticsClient;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.insights;
using QuaveBex.utils;
using Alvonix.Security.Messages;
using Microsoft.Maui.Graphics;
using PluginSlack.Auth;
using PluginSlack.Messages;
using PluginSlack.Models;
using PluginSlack.Resources;
using PluginSlack.Utils;

namespace PluginSlack.ViewModels;

/// <summary>
/// Viewmodel for a page that contains settings for plugin-slack.
/// </summary>
public partial class ControlPage : ObservableRecipient,
    IRecipient<PluginStateChanged>,
    IRecipient<SlackAuthStateChanged>,
    IRecipient<RequestReauthentication>,
    IRecipient<SlackAppAuthorized>,
    IRecipient<IncomingColorChange>,
    IRecipient<IncomingPresenceChange>,
    IRecipient<IncomingStatusChange>,
    IRecipient<RequestSendStatus>,
    IRecipient<RequestColorChange>
{
    private readonly SlackTokenCache _tokenCache;
    private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;
    /// <summary>
    /// A single five-second cooldown covers both clearing the status and sending a status from the
    /// recent list.
    /// </summary>
    private readonly CountdownService _countdownService = new(TimeSpan.FromSeconds(5));

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlPage"/> class.
    /// </summary>
    /// <param name="tokenCache">A cache of the user's Slack tokens.</param>
    public ControlPage(SlackTokenCache tokenCache)
    {
        _tokenCache = tokenCache;

        RecentStatusList = new RecentStatusList(_countdownService);
        Color = new SolidColorBrush(Colors.Black.ToMediaColor());

        _countdownService.CountdownStarted += OnCountdownStarted;
        _countdownService.CountdownFinished += OnCountdownFinished;
        _countdownService.CountdownTick += OnCountdownTick;

        IsActive = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlPage"/> class.
    /// Default constructor so <see cref="CommunityToolkit.Mvvm.ComponentModel.ObservableRecipient"/> will auto-register.
    /// </summary>
    protected ControlPage()
        : this(new())
    {
    }

    /// <summary>
    /// Countdown handlers change bound properties, so they run on the UI dispatcher. Invoke blocks
    /// the caller until the change is done.
    /// </summary>
    private void OnCountdownStarted(object? sender, EventArgs e) => _dispatcher.Invoke(() => CanSend = false);

    private void OnCountdownFinished(object? sender, EventArgs e) => _dispatcher.Invoke(() => CanSend = true);

    /// <summary>
    /// Rounds up so the label never shows 0 while time remains. For example, 4200 ms gives 4.2,
    /// shown as "5", and 1 ms gives "1".
    /// </summary>
    private void OnCountdownTick(object? sender, TimeSpan timeRemaining) =>
        _dispatcher.Invoke(() => TimeLeft = Convert.ToInt32(Math.Ceiling(timeRemaining.TotalMilliseconds / 1000)).ToString());

    private void ChangeColor(Color color)
    {
        // The brush uses the adjusted colour, while the hex text below shows the colour as
        // received.
        Color = new SolidColorBrush(color.AdjustColor().ToMediaColor());
        ColorText = color.ToHex();
    }

    /// <summary>
    /// Gets latest 5 statuses in a list.
    /// </summary>
    public RecentStatusList RecentStatusList { get; protected init; }

    /// <summary>
    /// Re-evaluates the clear command whenever CanSend flips, so the button enables and disables
    /// with the cooldown.
    /// </summary>
    [NotifyCanExecuteChangedFor(nameof(ClearStatusCommand))]
    [ObservableProperty]
    private bool _canSend = true;

    /// <summary>
    /// Matches the five-second cooldown until the first tick replaces it.
    /// </summary>
    [ObservableProperty]
    private string _timeLeft = "5";

    /// <summary>
    /// Gets or sets Slack email.
    /// </summary>
    [ObservableProperty]
    private string _email = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether or not the app needs to be authorized through Slack.
    /// We store this in a View Model becuase after Sign Out, the Home page needs
    /// to become Authorized in the Slack workspace (provided by the user).
    /// </summary>
    [ObservableProperty]
    private bool _needsAppAuthorization = true;

    [ObservableProperty]
    private SlackStatus _currentStatus = SlackStatus.Empty();

    /// <summary>
    /// Gets or sets the background color of the Text and Color boxes.
    /// </summary>
    [ObservableProperty]
    private SolidColorBrush _color;

    [ObservableProperty]
    private string _colorText = "#000000";

    [ObservableProperty]
    private InsightsStatus _presence = InsightsStatus.Offline;

    [RelayCommand]
    private void SignOut()
    {
        Messenger.Send(new RequestSignOut());

        Analytics.Instance.SendEvent("/", "slack-sign-out-click").Forget();
    }

    [RelayCommand]
    private static void OpenSlackAuthorization()
    {
        // UseShellExecute is needed so the URL opens in the default browser rather than being run
        // as an executable.
        Process.Start(new ProcessStartInfo($"https://{Variables.ServerHost}/slack/install") { UseShellExecute = true });
        Analytics.Instance.SendEvent("/", "slack-app-authorization-click").Forget();
    }

    private bool CanSendStatus() => CanSend;

    [RelayCommand(CanExecute = nameof(CanSendStatus))]
    private void ClearStatus()
    {
        // Disabled at once rather than waiting for CountdownStarted, so a second click cannot slip
        // in before the countdown raises it.
        CanSend = false;
        _countdownService.Start();
        Messenger.Send(new RequestClearStatus());
        Analytics.Instance.SendEvent("/", "slack-clear-status-click").Forget();
    }

    /// <inheritdoc/>
    public void Receive(PluginStateChanged message)
    {
        // Only a start refreshes presence. A pause leaves the last value shown.
        if (!message.Running)
        {
            return;
        }

        _dispatcher.Invoke(() => Presence = InsightsClient.Instance.PresenceStatus);
    }

    /// <inheritdoc/>
    public void Receive(SlackAuthStateChanged message)
    {
        _dispatcher.Invoke(() =>
        {
            if (message.Authenticated)
            {
                // With no stored email, an empty string is shown.
                Email = _tokenCache.GetEmail().Match(
                e => e,
                () => string.Empty);
            }
            else
            {
                // Losing authentication also requires authorizing the workspace again and clears
                // the shown status.
                NeedsAppAuthorization = true;
                CurrentStatus = SlackStatus.Empty();
                Email = string.Empty;
            }
        });
    }

    /// <inheritdoc/>
    public void Receive(RequestReauthentication message) => _dispatcher.Invoke(() => NeedsAppAuthorization = true);

    /// <inheritdoc/>
    public void Receive(SlackAppAuthorized message) => _dispatcher.Invoke(() => NeedsAppAuthorization = false);

    /// <inheritdoc/>
    public void Receive(IncomingColorChange message) => _dispatcher.Invoke(() => ChangeColor(message.Color));

    /// <inheritdoc/>
    public void Receive(IncomingPresenceChange message) => _dispatcher.Invoke(() =>
    {
        ChangeColor(message.Color);
        Presence = message.Presence;
    });

    /// <inheritdoc/>
    public void Receive(IncomingStatusChange message)
    {
        // The status is built on the calling thread; only the property assignment is marshalled to
        // the UI.
        var status = SlackStatus.FromUnicode(message.Text, message.EmojiUnicode);
        _dispatcher.Invoke(() => CurrentStatus = status);
    }

    /// <inheritdoc/>
    public void Receive(RequestSendStatus message)
    {
        // Sending a status starts the same cooldown. CanSend is changed here only through
        // CountdownStarted.
        _countdownService.Start();
    }

    /// <inheritdoc/>
    public void Receive(RequestColorChange message) => _dispatcher.Invoke(() => ChangeColor(message.Color));

    /// <summary>
    /// Every change is broadcast, including the reset to an empty status on sign-out.
    /// </summary>
    partial void OnCurrentStatusChanged(SlackStatus value) => Messenger.Send(new CurrentStatusChanged(value));
}

public class DesignControlPage : ControlPage
{
    public DesignControlPage()
    {
        Email = "test@example.com";
        CurrentStatus = SlackStatus.FromEmoji("Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Aenean commodo ligula eget dolor. Aenean m", "🚦");
        RecentStatusList = new DesignRecentStatusList();
    }
}
