/*
 * Presents one calendar as a selectable row whose name and brush are fixed at construction.
 * Toggling Enabled writes the flag back into the wrapped calendar model, asks the shared cache to
 * save, and broadcasts that the selection changed.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Utils;

namespace PluginGoogleCalendar.ViewModel;

public partial class SelectableCalendarViewModel : ObservableRecipient
{
    private readonly Models.Calendar _calendar;
    private readonly CombinedCache _combinedCache = CombinedCache.Instance;

    public SelectableCalendarViewModel(Models.Calendar calendar)
    {
        _calendar = calendar;
        Enabled = calendar.Enabled;
        Summary = calendar.Summary;
        Color = new SolidColorBrush(GoogleColors.ToMediaColor(calendar.GetCalendarColor().Color));
        IsActive = true;
    }

    public string Summary { get; }

    public SolidColorBrush Color { get; }

    [ObservableProperty] private bool _enabled;

    /// <summary>
    /// The model is updated first, then a save is requested, then the message is sent, so a
    /// listener reacting to the message already sees the new flag.
    /// </summary>
    partial void OnEnabledChanged(bool value)
    {
        _calendar.Enabled = value;

        _combinedCache.RequestSave();

        Messenger.Send(new SelectedCalendarsUpdatedMessage());
    }
}
