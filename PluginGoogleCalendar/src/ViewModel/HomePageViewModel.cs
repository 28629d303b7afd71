/*
 * Backs the sign-in page. A login command starts sign-in in the background, and a flag shows a
 * scope-requirements message when one is requested by message and hides it on command. Each action
 * also sends an analytics event without waiting for it to finish.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.analytics;
using QuaveBex.utils;
using PluginGoogleCalendar.Auth;
using PluginGoogleCalendar.Messages;

namespace PluginGoogleCalendar.ViewModel;

public partial class HomePageViewModel : ObservableRecipient,
    IRecipient<DisplayScopeRequirementsMessage>
{
    private readonly UserAuthorization _auth;

    [ObservableProperty]
    [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Supress message")]
    private bool _scopeRequirementsShown;

    public HomePageViewModel(UserAuthorization auth)
    {
        _auth = auth;

        IsActive = true;
    }

    [RelayCommand]
    private void LogIn()
    {
        AnalyticsClient.Instance.SendEvent("/", "google-calendar-login-click").Forget();

        // SignIn runs on the thread pool and its result is not observed here, so the command
        // returns at once.
        Task.Run(_auth.SignIn);
    }

    [RelayCommand]
    private void HideMessage()
    {
        AnalyticsClient.Instance.SendEvent("/", "google-calendar-hide-scope-requirements-click").Forget();

        ScopeRequirementsShown = false;
    }

    public void Receive(DisplayScopeRequirementsMessage message)
    {
        AnalyticsClient.Instance.SendEvent("/", "google-calendar-not-enough-scopes").Forget();

        // Set through the dispatcher so the property change is raised on the UI thread.
        Application.Current.Dispatcher.Invoke(() => ScopeRequirementsShown = true);
    }
}

/// <summary>
/// Design-time variant built on a fresh authorization object.
/// </summary>
public class DesignHomePageViewModel : HomePageViewModel
{
    public DesignHomePageViewModel() : base(new UserAuthorization())
    {
    }
}
