/*
 * Represents one day cell of a month grid. It derives display flags from its date, keeps the
 * events that overlap that day as badges, and tracks selection. Badges are capped at four visible
 * slots. Clicking the cell sends a DateSelectedMessage, and the owning calendar then broadcasts
 * its new SelectedDate. Every active day instance receives that broadcast and recomputes its own
 * selected and selected-week flags on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using QuaveBex.controls.MVVMSelectableUserControl;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;
using Serilog;

namespace PluginGoogleCalendar.ViewModel;

[ObservableRecipient]
public partial class CalendarDateViewModel : SelectableViewModel, IRecipient<PropertyChangedMessage<CalendarDateViewModel>>
{
    public readonly DateTime Date;
    [ObservableProperty] private bool _isSelectedWeek;
    [ObservableProperty] private List<EventViewModel> _badges = new();
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasBadges))] private List<EventViewModel> _shownBadges = new();
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasOverflow))] private int _overflow;

    public int DayOfMonth { get; }
    public bool IsCurrentMonth { get; }
    public bool IsCurrentDate { get; }
    public bool IsWeekend { get; }
    public bool IsStartOfWeek { get; }
    public bool IsEndOfWeek { get; }
    public bool HasBadges => ShownBadges.Count > 0;
    public bool HasOverflow => Overflow != 0;

    public CalendarDateViewModel() : this(DateTime.Now, DateTime.Now)
    {
    }

    public CalendarDateViewModel(DateTime date, DateTime referenceDate)
    {
        Date = date;
        DayOfMonth = date.Day;
        IsCurrentMonth = date.EqualsWithinMonth(referenceDate);
        IsCurrentDate = date.EqualsWithinDate(DateTime.Today);
        var dayOfWeek = date.DayOfWeek.ValueOfDay();
        // Index 0 opens the week and 6 closes it, so 5 and 6 are the last two days of the week and
        // are flagged as weekend.
        IsWeekend = dayOfWeek is 5 or 6;
        IsStartOfWeek = dayOfWeek == 0;
        IsEndOfWeek = dayOfWeek == 6;

        Messenger = WeakReferenceMessenger.Default;
        // Activating registers this instance for the selection broadcasts handled in Receive.
        IsActive = true;
    }

    private IEnumerable<EventViewModel> FilterAndTransformEvents(
        IEnumerable<CalendarEvent> events, DateTime tomorrowDate)
    {
        // Keeps events that overlap the span from Date up to the next midnight and preserves their
        // input order. For example, an event running from 23:00 to 01:00 the next day lands on
        // both days.
        return events
            .Where(e => e.End > Date && e.Start < tomorrowDate)
            .Select(e => new EventViewModel(e));
    }

    /// <summary>
    /// Marks this day as the selected one, or as lying in the selected day's week.
    /// </summary>
    public void UpdateSelected(DateTime selectedDate)
    {
        IsSelected = Date.EqualsWithinDate(selectedDate);
        IsSelectedWeek = Date.FirstDayInWeek() == selectedDate.FirstDayInWeek();
    }

    public void UpdateBadges(IEnumerable<CalendarEvent> events)
    {
        Badges = FilterAndTransformEvents(events, Date.Date.AddDays(1)).ToList();
    }

    partial void OnBadgesChanged(List<EventViewModel> value)
    {
        UpdateShownBadges(value);
    }

    private void UpdateShownBadges(List<EventViewModel> value)
    {
        // With up to four events, all of them are shown. Beyond four, only three are shown so the
        // fourth slot can hold the overflow count; seven events give three badges and an Overflow
        // of 4.
        if (value.Count <= 4)
        {
            ShownBadges = value;
            Overflow = 0;
        }
        else
        {
            ShownBadges = value.Slice(0, 3);
            Overflow = value.Count - 4 + 1;
        }
    }

    [RelayCommand(CanExecute = nameof(CanExecuteSelectDate))]
    private void SelectDate()
    {
        if (IsSelected)
            return;
        Log.Debug("Selecting date");
        Messenger.Send(new DateSelectedMessage(this));
    }

    private bool CanExecuteSelectDate()
    {
        // Days that spill in from adjacent months cannot be selected.
        return IsCurrentMonth;
    }

    public void Receive(PropertyChangedMessage<CalendarDateViewModel> message)
    {
        // Only SelectedDate changes from the calendar matter; other broadcasts of this message
        // type are ignored.
        if (message.Sender is not CalendarViewModel || message.PropertyName != nameof(CalendarViewModel.SelectedDate))
            return;

        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            UpdateSelected(message.NewValue.Date);
        });
    }
}
