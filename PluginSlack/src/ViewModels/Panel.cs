/*
 * View model for the plugin panel, driven by messenger messages. The first plugin state change
 * starts token cache initialisation in the background. Authentication messages set IsSignedIn on
 * the UI dispatcher and send an analytics event. Each change of IsSignedIn is then passed on as
 * SlackAuthStateChanged so other view models can react.
 */
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.analytics;
using QuaveBex.utils;
using Alvonix.Security.Messages;
using PluginSlack.Auth;
using PluginSlack.Messages;
using Serilog;

namespace PluginSlack.ViewModels;

/// <summary>
/// ViewModel used for displaying the plugin panel in QuaveBex
/// </summary>
public partial class Panel : ObservableRecipient,
    IRecipient<PluginStateChanged>,
    IRecipient<AuthStateChangedMessage>,
    IRecipient<RequestReauthentication>
{
    private readonly SlackTokenCache _tokenCache;

    public HomePage HomePageViewModel { get; } = new();
    public ControlPage ControlPageViewModel { get; }
    /// <summary>
    /// Read at construction, so the panel can only be created once a WPF Application is running.
    /// </summary>
    private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

    [ObservableProperty]
    private bool _initializedCache;

    [ObservableProperty]
    private bool _isSignedIn;

    public Panel(SlackTokenCache tokenCache)
    {
        _tokenCache = tokenCache;
        ControlPageViewModel = new ControlPage(_tokenCache);
        // Activating the recipient registers its Receive handlers with the messenger; without this
        // no message arrives.
        IsActive = true;
    }

    public Panel() : this(new SlackTokenCache())
    {
        
    }
    
    partial void OnIsSignedInChanged(bool oldValue, bool newValue)
    {
        if (oldValue == newValue)
            return;
        Messenger.Send(new SlackAuthStateChanged(newValue));
    }

    /// <summary>
    /// The token cache is initialised once, on the first plugin state change; later messages return
    /// early because the flag is already set. A failed initialisation clears the flag again, so the
    /// next state change tries once more.
    /// </summary>
    public void Receive(PluginStateChanged message)
    {
        if (InitializedCache)
        {
            return;
        }

        // The flag is set before the background work starts, so messages that arrive during
        // initialisation return early.
        _dispatcher.Invoke(() => InitializedCache = true);
        Task.Run(async () =>
        {
            try
            {
                await _tokenCache.Initialize();
            }
            catch (Exception e)
            {
                Log.Warning(e, "Failed to initialise the token cache");
                _dispatcher.Invoke(() => InitializedCache = false);
            }
        });
    }

    public void Receive(AuthStateChangedMessage message)
    {
        // Going through the dispatcher runs the generated setter, and with it OnIsSignedInChanged,
        // on the UI thread.
        _dispatcher.Invoke(() => IsSignedIn = message.SignedIn);
        if (message.SignedIn)
        {
            AnalyticsClient.Instance.SendEvent("/", "slack-signed-in").Forget();
        }
        else
        {
            AnalyticsClient.Instance.SendEvent("/", "slack-signed-out").Forget();
        }
    }

    public void Receive(RequestReauthentication message)
    {
        // Signing out locally also broadcasts SlackAuthStateChanged with false, but only if the
        // panel was signed in.
        _dispatcher.Invoke(() => IsSignedIn = false);
        AnalyticsClient.Instance.SendEvent("/", "slack-requested-reauthentication").Forget();
    }
}
