/*
 * Keeps a bound list of selectable calendars, built from the shared cache and sorted by summary. A
 * calendars-updated message rebuilds the list. Any authorization change, whether login or logout,
 * empties it until the next rebuild.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;

namespace PluginGoogleCalendar.ViewModel;

public class SelectedCalendarPanelViewModel : ObservableRecipient,
    IRecipient<CalendarsUpdatedMessage>,
    IRecipient<AuthorizationStateChangedMessage>
{
    private readonly CombinedCache _combinedCache = CombinedCache.Instance;

    public SelectedCalendarPanelViewModel()
    {
        UpdateCalendars();
        IsActive = true;
    }

    public System.Collections.ObjectModel.ObservableCollection<SelectableCalendarViewModel> Calendars { get; } = [];

    private void UpdateCalendars()
    {
        // The list is rebuilt from scratch rather than merged, so each update creates new row view
        // models.
        Calendars.Clear();
        foreach (var calendar in _combinedCache.GetCalendars().Values.OrderBy(c => c.Summary))
        {
            Calendars.Add(new SelectableCalendarViewModel(calendar));
        }
    }

    public void Receive(CalendarsUpdatedMessage message)
    {
        // Invoke runs the rebuild on the UI thread, where the bound collection has to be changed.
        Application.Current.Dispatcher.Invoke(UpdateCalendars);
    }

    public void Receive(AuthorizationStateChangedMessage message)
    {
        Application.Current.Dispatcher.Invoke(
            () => { Calendars.Clear(); }
        );
    }
}
