/*
 * Tracks Slack sign-in state for the home page through the messenger. SignIn raises
 * IsAuthenticating and sends RequestSignIn, and the flag stays raised until a LoginErrorMessage or
 * SlackAuthStateChanged arrives. RequestReauthentication sets NeedsReauthentication; a successful
 * auth change or SignOut clears it. Each handler runs its changes through the captured application
 * dispatcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Alvonix.Security.Messages;
using PluginSlack.Messages;
using Analytics = QuaveBex.analytics.AnalyticsClient;
using System.Windows;
using System.Windows.Threading;
using QuaveBex.utils;

namespace PluginSlack.ViewModels;

/// <summary>
/// Viewmodel for a "home" page that is displayed to users
/// before they have connected to Slack.
/// </summary>
public partial class HomePage : ObservableRecipient, IRecipient<SlackAuthStateChanged>, IRecipient<LoginErrorMessage>, IRecipient<RequestReauthentication>
{
    private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

    /// <summary>
    /// Initializes a new instance of the <see cref="HomePage"/> class.
    /// </summary>
    public HomePage()
    {
        // Activating registers the IRecipient handlers, so messages reach this instance from
        // construction on.
        IsActive = true;
    }

    /// <summary>
    /// Both commands re-check CanExecute whenever this flag flips.
    /// </summary>
    [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
    [NotifyCanExecuteChangedFor(nameof(SignOutCommand))]
    [ObservableProperty]
    private bool _isAuthenticating;

    [ObservableProperty]
    private bool _needsReauthentication;

    private bool CanExecuteSignIn() => !IsAuthenticating;

    [RelayCommand(CanExecute = nameof(CanExecuteSignIn))]
    private void SignIn()
    {
        // Set before sending so both buttons disable at once; it only resets when a reply message
        // arrives.
        IsAuthenticating = true;
        Messenger.Send(new RequestSignIn());
        Analytics.Instance.SendEvent("/", "slack-sign-in-click").Forget();
    }

    /// <summary>
    /// Shares the sign-in guard, so sign-out is also blocked while authenticating.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteSignIn))]
    private void SignOut()
    {
        NeedsReauthentication = false;
        Messenger.Send(new RequestSignOut());
        Analytics.Instance.SendEvent("/", "slack-sign-out-click").Forget();
    }

    /// <inheritdoc/>
    public void Receive(LoginErrorMessage message) => _dispatcher.Invoke(() => IsAuthenticating = false);

    /// <inheritdoc/>
    public void Receive(SlackAuthStateChanged message) => _dispatcher.Invoke(() =>
    {
        IsAuthenticating = false;

        // An unauthenticated change leaves NeedsReauthentication as it was.
        if (message.Authenticated)
        {
            NeedsReauthentication = false;
        }
    });

    /// <inheritdoc/>
    public void Receive(RequestReauthentication message) => _dispatcher.Invoke(() => NeedsReauthentication = true);
}

public class DesignHomePage : HomePage
{
}
