/*
 * View model of the user popup; its LogOut command sends an analytics event without awaiting it,
 * closes the popup, then starts sign-out on a pool thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuaveBex.analytics;
using QuaveBex.utils;
using PluginGoogleCalendar.Auth;

namespace PluginGoogleCalendar.ViewModel;

public partial class UserPopupViewModel :
    ObservableRecipient
{
    private readonly UserAuthorization _auth;

    #region Observable Properties

    [ObservableProperty]
    private bool _isOpen;

    #endregion

    public UserPopupViewModel(
        UserAuthorization auth)
    {
        _auth = auth;
    }
    
    /// <summary>
    /// The toolkit generates LogOutCommand from this method for the view to bind.
    /// </summary>
    [RelayCommand]
    private void LogOut()
    {
        AnalyticsClient.Instance
            .SendEvent("/", "google-calendar-logout-click")
            .Forget();

        IsOpen = false;

        // Not awaited, so the popup is already closed and LogOut returns before sign-out finishes.
        Task.Run(_auth.SignOut);
    }
}
