/*
 * Builds the list of events shown for one selected day. Events for the selected date's month are
 * gathered from the shared cache for every enabled calendar. They are narrowed to those
 * overlapping that day, sorted with full-day events first, and published through Events. The list
 * is rebuilt when the calendar's selected date, a month's events or the calendar selection change,
 * and it is cleared on logout; each rebuild runs on the UI dispatcher. A design-time subclass
 * feeds fixed sample events straight into the same sorting step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;

namespace PluginGoogleCalendar.ViewModel;

public partial class EventListViewModel : ObservableRecipient,
    IRecipient<PropertyChangedMessage<CalendarDateViewModel>>,
    IRecipient<MonthEventsChangedMessage>,
    IRecipient<SelectedCalendarsUpdatedMessage>,
    IRecipient<AuthorizationStateChangedMessage>
{
    /// <summary>
    /// Shared singleton cache read on every rebuild; nothing in this class writes to it.
    /// </summary>
    private readonly CombinedCache _combinedCache = CombinedCache.Instance;
    /// <summary>
    /// Day whose events are listed; the day window used for filtering is from this value up to one
    /// day later.
    /// </summary>
    private DateTime _currentDate = DateTime.Today;

    /// <summary>
    /// The list is replaced rather than changed in place, so each rebuild raises a property change
    /// for the bound view.
    /// </summary>
    [ObservableProperty]
    private List<EventViewModel> _events = [];

    /// <summary>
    /// The first load runs before activation; setting IsActive then registers for all four message
    /// types, so no message is handled before the initial list exists.
    /// </summary>
    public EventListViewModel()
    {
        UpdateFromStore();
        IsActive = true;
    }

    private void UpdateFromStore()
    {
        var firstCached = _currentDate.FirstDayOfMonth();
        var monthlyEvents = new List<CalendarEvent>();

        // Disabled calendars are skipped, so switching a calendar off removes its events on the
        // next rebuild.
        foreach (var calendar in _combinedCache.GetCalendars().Values)
        {
            if (calendar.Enabled)
            {
                monthlyEvents.AddRange(_combinedCache.GetEventsByMonth(calendar.Id, firstCached));
            }
        }

        UpdateEvents(monthlyEvents);
    }

    protected void UpdateEvents(IEnumerable<CalendarEvent> calendarEvents)
    {
        // An event from 23:00 the previous day to 01:00 passes (it ends after the window starts
        // and starts before it ends), while one ending exactly at the window start is dropped.
        // Descending on IsFullDays puts full-day events (true) first, and each group is then
        // ordered by start.
        List<EventViewModel> todaysEvents = calendarEvents
            .Filter(e => e.End > _currentDate && e.Start < _currentDate.AddDays(1))
            .OrderByDescending(e => e.IsFullDays)
            .ThenBy(e => e.Start)
            .Select(e => new EventViewModel(e))
            .ToList();

        // The separator goes on the final full-day event only when timed events follow it; with
        // only one kind present, no separator is set.
        EventViewModel? lastFullDayEvent = todaysEvents.FindLast(e => e.IsFullDays);
        bool hasOtherEvents = todaysEvents.Any(e => !e.IsFullDays);

        if (lastFullDayEvent is not null && hasOtherEvents)
        {
            lastFullDayEvent.HasSeparator = true;
        }

        Events = todaysEvents;
    }

    public void Receive(PropertyChangedMessage<CalendarDateViewModel> message)
    {
        // Only SelectedDate changes sent by the calendar view move the list; other senders and
        // properties are ignored.
        if (message.Sender is not CalendarViewModel || message.PropertyName != "SelectedDate")
        {
            return;
        }

        _currentDate = message.NewValue.Date;

        // Invoke runs the rebuild synchronously on the UI thread, so the Events change is raised
        // there whatever thread sent the message.
        Application.Current.Dispatcher.Invoke(UpdateFromStore);
    }

    public void Receive(MonthEventsChangedMessage message)
    {
        Application.Current.Dispatcher.Invoke(UpdateFromStore);
    }

    public void Receive(SelectedCalendarsUpdatedMessage message)
    {
        Application.Current.Dispatcher.Invoke(UpdateFromStore);
    }

    public void Receive(AuthorizationStateChangedMessage message)
    {
        // A login triggers nothing here; only a logout clears the list, by running the sorting
        // step on an empty sequence.
        if (message.LoggedIn)
        {
            return;
        }

        Application.Current.Dispatcher.Invoke(() => UpdateEvents([]));
    }
}

/// <summary>
/// Design-time variant: after the base constructor's cache load, it replaces the list with six
/// samples, three timed and three full-day starting today. All six overlap today, so the separator
/// lands on the last full-day one.
/// </summary>
public class DesignEventListViewModel : EventListViewModel
{
    public DesignEventListViewModel()
    {
        List<CalendarEvent> events = new()
        {
            new CalendarEvent
            {
                Id = "1",
                Summary = "Test Summary",
                Description = "Test Description",
                ColorType = ColorType.Event,
                ColorId = 1,
                Busy = true,
                IsFullDays = false,
                Start = DateTime.Now,
                End = DateTime.Today.AddDays(1)
            },
            new CalendarEvent
            {
                Id = "1",
                Summary = "Test Summary",
                Description = "Test Description",
                ColorType = ColorType.Event,
                ColorId = 2,
                Busy = true,
                IsFullDays = false,
                Start = DateTime.Now,
                End = DateTime.Today.AddMonths(1)
            },
            new CalendarEvent
            {
                Id = "1",
                Summary = "Test Summary",
                Description = "Test Description",
                ColorType = ColorType.Event,
                ColorId = 3,
                Busy = true,
                IsFullDays = false,
                Start = DateTime.Now,
                End = DateTime.Today.AddYears(1)
            },
            new CalendarEvent
            {
                Id = "2",
                ColorType = ColorType.Event,
                ColorId = 4,
                Busy = false,
                IsFullDays = true,
                Start = DateTime.Today,
                End = DateTime.Today.AddDays(1)
            },
            new CalendarEvent
            {
                Id = "2",
                ColorType = ColorType.Event,
                ColorId = 5,
                Busy = false,
                IsFullDays = true,
                Start = DateTime.Today,
                End = DateTime.Today.AddMonths(1)
            },
            new CalendarEvent
            {
                Id = "2",
                ColorType = ColorType.Event,
                ColorId = 6,
                Busy = false,
                IsFullDays = true,
                Start = DateTime.Today,
                End = DateTime.Today.AddYears(1)
            }
        };

        UpdateEvents(events);
    }
}
