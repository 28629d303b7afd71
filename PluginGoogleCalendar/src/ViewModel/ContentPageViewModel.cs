/*
 * Groups the view models that a content page binds to. Both user buttons share the given
 * authorization and differ only in the flag passed.
 */
using PluginGoogleCalendar.Auth;

namespace PluginGoogleCalendar.ViewModel;

public class ContentPageViewModel(UserAuthorization auth)
{
    public UserButtonViewModel SmallUserButtonVm { get; } = new(auth, true);
    public UserButtonViewModel UserButtonVm { get; } = new(auth, false);
    public SettingsViewModel SettingsVm { get; } = new();
    public SelectedCalendarPanelViewModel CalendarsPanelVm { get; } = new();
}
