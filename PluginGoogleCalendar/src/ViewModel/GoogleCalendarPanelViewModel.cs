/*
 * Top-level panel state that tracks whether the user is signed in and owns the home and content
 * page view models, which share one authorization object. Sign-in state follows authorization
 * messages. When the plugin reports it is running while unauthorized, a stored session is restored
 * if one exists.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PluginGoogleCalendar.Auth;
using PluginGoogleCalendar.Messages;
using Serilog;

namespace PluginGoogleCalendar.ViewModel;

public partial class GoogleCalendarPanelViewModel : ObservableRecipient,
    IRecipient<AuthorizationStateChangedMessage>,
    IRecipient<PluginStateChangedMessage>
{
    private readonly UserAuthorization _auth;

    private static readonly ILogger Log = Serilog.Log.ForContext("Tag", "PluginGoogleCalendar");

    [ObservableProperty]
    [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Supress message")]
    private bool _isAuthorized;

    public HomePageViewModel HomePageViewModel { get; }
    public ContentPageViewModel ContentPageViewModel { get; }

    /// <summary>
    /// Creates its own authorization object but no page view models, and it never activates, so it
    /// receives no messages.
    /// </summary>
    public GoogleCalendarPanelViewModel()
    {
        _auth = new UserAuthorization();
    }

    public GoogleCalendarPanelViewModel(UserAuthorization auth)
    {
        _auth = auth;

        HomePageViewModel = new HomePageViewModel(auth);
        ContentPageViewModel = new ContentPageViewModel(auth);

        IsActive = true;
    }

    private async Task LoadSession()
    {
        Log.Debug("Checking for existing auth sessions");

        // With no stored user there is nothing to restore, and IsAuthorized keeps its value.
        if (!await UserAuthorization.UserExists())
        {
            return;
        }

        Log.Debug("Attempting to restore session");

        IsAuthorized = await _auth.SignIn();
    }

    public void Receive(AuthorizationStateChangedMessage message)
    {
        Application.Current.Dispatcher.Invoke(() => IsAuthorized = message.LoggedIn);
    }

    public async void Receive(PluginStateChangedMessage message)
    {
        // Restoring is attempted only while the plugin is running and not yet authorized.
        if (!message.Running || IsAuthorized)
        {
            return;
        }

        // The Task from the async lambda is awaited, so LoadSession starts on the UI thread and
        // its IsAuthorized assignment resumes there.
        await Application.Current.Dispatcher.Invoke(async () => await LoadSession());
    }
}
