using System.Windows;

namespace QuaveBex.auth.ui;

/// <summary>
/// Shows who is signed in, with sign-in and sign-out. MainToolbar opens it below its right edge.
/// </summary>
public partial class UserPopup
{
    public UserPopup()
    {
        InitializeComponent();
        // Changed may be raised off the UI thread, so Refresh is marshalled to the dispatcher.
        Authentication.Instance.Changed += (_, _) => Dispatcher.Invoke(Refresh);
    }

    private void UserPopup_Opened(object? sender, EventArgs e) => Refresh();

    private void Refresh()
    {
        var auth = Authentication.Instance;
        // The configuration check comes first, so an unconfigured computer never shows the
        // signed-in text.
        UserText.Text = !auth.IsConfigured ? "Sign-in is not set up on this computer."
            : auth.IsSignedIn ? "Signed in" + (auth.UserName == null ? "" : " as " + auth.UserName)
            : "Not signed in";
        // Shown only when sign-in is configured and nobody is signed in.
        SignInButton.Visibility = auth.IsConfigured && !auth.IsSignedIn ? Visibility.Visible : Visibility.Collapsed;
        SignOutButton.Visibility = auth.IsSignedIn ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void SignIn_Click(object sender, RoutedEventArgs e)
    {
        // Disabled for the duration of the sign-in, so a second click cannot start another
        // sign-in.
        SignInButton.IsEnabled = false;
        if (!await Authentication.Instance.SignInAsync())
        {
            UserText.Text = "Sign-in failed.";
        }
        SignInButton.IsEnabled = true;
    }

    private void SignOut_Click(object sender, RoutedEventArgs e) => Authentication.Instance.SignOut();
}
