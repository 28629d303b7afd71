/*
 * Turns one calendar event into display values: a title, a brush from either the calendar or the
 * event palette, and start and end text formatted differently for full-day and timed events. It
 * listens for calendar updates so that events colored by their calendar can rebuild their brush.
 * Its popup command creates an event popup sized and placed against the clicked line.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QuaveBex.analytics;
using QuaveBex.utils;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;
using PluginGoogleCalendar.UI;

namespace PluginGoogleCalendar.ViewModel;

public partial class EventViewModel : ObservableRecipient,
    IRecipient<CalendarsUpdatedMessage>
{
    private readonly CalendarEvent _event;

    [ObservableProperty]
    private SolidColorBrush _color;

    public string Summary { get; }
    public string? Description => _event.Description;
    public bool HasDescription => Description is not null;
    public bool IsFullDays { get; }

    public string Start { get; }
    public string? End { get; }
    /// <summary>
    /// The constructor leaves End unset only for a full-day event whose start and adjusted end are
    /// the same day.
    /// </summary>
    public bool IsSingleDay => End is null;
    public bool HasSeparator { get; set; } = false;

    public EventViewModel(CalendarEvent calendarEvent)
    {
        _event = calendarEvent;

        Summary = calendarEvent.Summary ?? "(No title)";
        Color = ColorFromId();

        IsFullDays = calendarEvent.IsFullDays;

        if (IsFullDays)
        {
            DateTime start = calendarEvent.Start;
            // A full-day event's stored end is the day after its last day, so one day is removed.
            // For example, a start on day 3 with End on day 4 gives an end of day 3, equal to the
            // start, so only Start is filled.
            DateTime end = calendarEvent.End.AddDays(-1);

            Start = start.ToUserReadableDate(end);
            if (start != end)
            {
                End = end.ToUserReadableDate(start);
            }
        }
        else
        {
            Start = calendarEvent.Start.ToUserReadableTime(calendarEvent.End);
            End = calendarEvent.End.ToUserReadableTime(calendarEvent.Start);
        }

        IsActive = true;
    }

    private SolidColorBrush ColorFromId()
    {
        // Calendar-typed events look up their id in the calendar palette; all other types use the
        // event palette.
        return new SolidColorBrush((_event.ColorType == ColorType.Calendar
            ? CalendarColor.FromColorId(_event.ColorId).Color
            : EventColor.FromColorId(_event.ColorId).Color).ToMediaColor());
    }

    [RelayCommand]
    [SuppressMessage("Minor Code Smell", "S1481:Unused local variables should be removed",
        Justification = "Use of the variable is not flagged because of compiler directives")]
    private void OpenPopup(EventLine line)
    {
        AnalyticsClient.Instance.SendEvent("/", "google-calendar-event-click").Forget();

        EventPopupViewModel viewModel = new(this);

        // The popup is 48 wider than the line. With the offset below it extends 24 past each side:
        // for a 300-wide line, the width is 348 and the offset is 300 - (348 - 24) = -24.
        var width = line.ActualWidth + 48;

        EventPopup popup = new()
        {
            DataContext = viewModel,
            PlacementTarget = line,
            MinWidth = width,
            MaxWidth = width,
            Width = width,
        };

        popup.HorizontalOffset = line.ActualWidth - (popup.Width - 24);
        // Shifted down by the line's height relative to its placement target.
        popup.VerticalOffset = line.ActualHeight;

        // Opening goes through the view model's flag rather than through the popup object.
        viewModel.IsOpen = true;
    }

    public void Receive(CalendarsUpdatedMessage message)
    {
        // Events carrying their own event color are unaffected by calendar updates; only
        // calendar-colored ones rebuild their brush, on the UI thread.
        if (_event.ColorType == ColorType.Event)
        {
            return;
        }

        Application.Current.Dispatcher.Invoke(() => Color = ColorFromId());
    }
}

/// <summary>
/// Design-time instance wrapping one timed sample event.
/// </summary>
public class DesignEventViewModel : EventViewModel
{
    public DesignEventViewModel() : base(new CalendarEvent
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
    })
    {
    }
}
