/*
 * Pairs the event shown in a popup with an observable flag for whether that popup is open.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PluginGoogleCalendar.ViewModel;

public partial class EventPopupViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isOpen = false;

    public EventPopupViewModel(EventViewModel contentViewModel)
    {
        ContentViewModel = contentViewModel;
    }

    public EventViewModel ContentViewModel { get; }
}
