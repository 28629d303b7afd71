/*
 * Drives the account button, showing the signed-in user's email and picture. These are filled from
 * the authorization object on login and reset on logout. Its command opens a user popup positioned
 * against the button. A frozen empty bitmap stands in whenever there is no picture, and HasPicture
 * tells the view which case applies.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LanguageExt;
using QuaveBex.analytics;
using QuaveBex.utils;
using PluginGoogleCalendar.Auth;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.UI;

namespace PluginGoogleCalendar.ViewModel;

public partial class UserButtonViewModel : ObservableRecipient, IRecipient<AuthorizationStateChangedMessage>
{
    private readonly UserAuthorization _auth;

    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private BitmapImage _picture;
    [ObservableProperty] private bool _hasPicture;

    public UserButtonViewModel(UserAuthorization auth, bool isSmall = false)
    {
        _auth = auth;
        _picture = CreateEmptyPicture();
        IsSmall = isSmall;

        IsActive = true;
    }

    public bool IsSmall { get; }

    private async Task ProcessUserInfo(UserInfo userInfo)
    {
        Email = userInfo.Email;
        // Email is set before the picture is awaited, so the address can appear while the picture
        // is still loading.
        var picture = await userInfo.GetPicture();
        HasPicture = picture.IsSome;
        Picture = picture.IfNone(CreateEmptyPicture);
    }

    private static BitmapImage CreateEmptyPicture()
    {
        BitmapImage image = new();
        // Freezing makes the placeholder immutable and usable across threads.
        image.Freeze();
        return image;
    }

    [RelayCommand]
    private void OpenPopup(UserButton button)
    {
        AnalyticsClient.Instance.SendEvent("/", "google-calendar-user-icon-click").Forget();
        UserPopupViewModel viewModel = new(_auth);

        UserPopup popup = new()
        {
            DataContext = viewModel,
            PlacementTarget = button
        };
        // For a button 40 wide and a popup 300 wide, the offset is 40 - (300 - 24) = -236. This
        // places the popup's right edge 24 beyond the button's right edge.
        popup.HorizontalOffset = button.ActualWidth - (popup.Width - 24);
        popup.VerticalOffset = button.ActualHeight;
        viewModel.IsOpen = true;
    }

    public async void Receive(AuthorizationStateChangedMessage message)
    {
        // Invoke returns the lambda's task, which is awaited, so the property updates run on the
        // UI thread.
        await Application.Current.Dispatcher.Invoke(async () =>
        {
            if (message.LoggedIn)
            {
                // If no user info is present, the email and picture are left unchanged.
                await _auth.UserInfo.IfSomeAsync(async u => await ProcessUserInfo(u));
            }
            else
            {
                Email = string.Empty;
                HasPicture = false;
                Picture = CreateEmptyPicture();
            }
        });
    }
}

public class DesignUserButtonViewModel : UserButtonViewModel
{
    /// <summary>
    /// It has no parameters, builds a fresh authorization object and shows a fixed sample email.
    /// </summary>
    public DesignUserButtonViewModel() : base(new UserAuthorization())
    {
        Email = "test.example@example.com";
    }
}
