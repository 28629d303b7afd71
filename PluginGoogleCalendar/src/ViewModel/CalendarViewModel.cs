/*
 * Builds the month grid of day view models and feeds them events from the shared cache. A month
 * change from the controls regenerates the grid, while cache changes, calendar-selection changes
 * and logouts only refresh badges. Day clicks arrive as a DateSelectedMessage and become
 * SelectedDate, and that change is broadcast to the day cells so they mark themselves. Grid
 * rebuilds and badge updates run on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;
using Serilog;


namespace PluginGoogleCalendar.ViewModel;

public partial class CalendarViewModel : ObservableRecipient, IRecipient<PropertyChangedMessage<DateTime>>, 
    IRecipient<MonthEventsChangedMessage>, IRecipient<SelectedCalendarsUpdatedMessage>,
    IRecipient<AuthorizationStateChangedMessage>
{
    private readonly CombinedCache _combinedCache = CombinedCache.Instance;
    
    private DateTime _currentMonth = DateTime.Today.FirstDayOfMonth();
    [ObservableProperty] private List<CalendarDateViewModel> _calendarDates = new();
    /// <summary>
    /// Setting this sends a PropertyChangedMessage that every active CalendarDateViewModel handles
    /// to update its selection flags.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedRecipients] private CalendarDateViewModel _selectedDate = new();

    public CalendarViewModel()
    {
        // The grid is built before activation, and today is selected only if it falls inside the
        // generated grid.
        GenerateCalendar(_currentMonth);
        IsActive = true;
        var dataDate = CalendarDates.FirstOrDefault(calendarDate => calendarDate.Date.EqualsWithinDate(DateTime.Today));
        if (dataDate != null)
        {
            SelectedDate = dataDate;
        }
    }

    protected override void OnActivated()
    {
        base.OnActivated();
        
        Messenger.Register<DateSelectedMessage>(this, ReceiveDateSelection);
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();
        // Removes every registration, including the DateSelectedMessage handler added in
        // OnActivated.
        Messenger.UnregisterAll(this);
    }

    private void GenerateCalendar(DateTime date)
    {
        _currentMonth = date;
        var lastDayOfMonth = date.LastDayOfMonth();
        var firstDayInCalendar = _currentMonth.FirstDayInWeek();
        // The grid is padded out to whole weeks, so it usually begins and ends with days from the
        // neighbouring months.
        var lastDayInCalendar = lastDayOfMonth.LastDayInWeek();

        var daysInCalendar = firstDayInCalendar.AllDatesBetween(lastDayInCalendar).ToList();

        CalendarDates = daysInCalendar
            .Select(day =>
            {
                var dataDate = new CalendarDateViewModel(day, date);
                // New cells inherit the current selection, so after switching months the selected
                // day and its week are still marked.
                dataDate.UpdateSelected(SelectedDate.Date);
                return dataDate;
            })
            .ToList();

        UpdateDates(_currentMonth);
    }

    private void UpdateDates(DateTime monthDate)
    {
        var events = new List<CalendarEvent>();
        
        foreach (var calendarIter in _combinedCache.GetCalendars().Values)
        {
            if (!calendarIter.Enabled)
                continue;
            // Three months are loaded per calendar because the padded grid reaches into the
            // previous and next month.
            events.AddRange(_combinedCache.GetEventsByMonth(calendarIter.Id, monthDate.AddMonths(-1))); // Previous month
            events.AddRange(_combinedCache.GetEventsByMonth(calendarIter.Id, monthDate)); // Current month
            events.AddRange(_combinedCache.GetEventsByMonth(calendarIter.Id, monthDate.AddMonths(1))); // Next month
        }

        // Full-day events sort first, then by start time; each day keeps this order for its
        // badges.
        var orderedEvents = events.OrderByDescending(e => e.IsFullDays).ThenBy(e => e.Start).ToList();
        
        Application.Current.Dispatcher.Invoke(() =>
        {
            foreach (var day in CalendarDates.ToList()) 
            {
                day.UpdateBadges(orderedEvents);
            }
        });
    }

    private void ReceiveDateSelection(object recipient, DateSelectedMessage message)
    {
        SelectedDate = message.CalendarDate;
        // Replies true to the sender of the request.
        message.Reply(true);
    }

    public void Receive(PropertyChangedMessage<DateTime> message)
    {
        if (message.Sender is not CalendarControlsViewModel || message.PropertyName != nameof(CalendarControlsViewModel.Date))
            return;
        
        Application.Current.Dispatcher.Invoke(() =>
        {
            GenerateCalendar(message.NewValue);
        });
    }

    public void Receive(MonthEventsChangedMessage message)
    {
        UpdateDates(_currentMonth);
    }

    public void Receive(SelectedCalendarsUpdatedMessage message)
    {
        UpdateDates(_currentMonth);
    }

    public void Receive(AuthorizationStateChangedMessage message)
    {
        if (message.LoggedIn)
            return;

        Application.Current.Dispatcher.Invoke(() =>
        {
            foreach (var day in CalendarDates.ToList())
            {
                // On logout, every day's badges are cleared; a login leaves them unchanged here.
                day.UpdateBadges(Array.Empty<CalendarEvent>());
            }
        });
    }
}
