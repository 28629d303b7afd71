/*
 * Supplies a parameterless constructor by creating its own UserAuthorization instance.
 */
namespace PluginGoogleCalendar.ViewModel;

public class DesignContentPageViewModel : ContentPageViewModel
{
    public DesignContentPageViewModel() : base(new Auth.UserAuthorization())
    {
    }
}
