/*
 * Names one calendar by its id, for receivers to invalidate.
 */
namespace PluginGoogleCalendar.Messages;

public class InvalidateCalendarMessage(string calendarId)
{
    public string CalendarId { get; } = calendarId;
}
