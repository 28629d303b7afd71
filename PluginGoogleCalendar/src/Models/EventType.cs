/*
 * Resource kinds used by subscriptions and event responses, written to JSON as "calendar" or
 * "calendar-list".
 */
using Ardalis.SmartEnum;

namespace PluginGoogleCalendar.Models;

public class EventType : SmartEnum<EventType, string>
{
    public static EventType Calendar = new("Calendar", "calendar");
    public static EventType CalendarList = new("CalendarList", "calendar-list");

    public EventType(string name, string value) : base(name, value) { }
}
