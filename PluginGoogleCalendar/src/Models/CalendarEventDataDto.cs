/*
 * JSON payload naming a calendar, where deserialization fails if calendarId is absent.
 */
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

class CalendarEventDataDto
{
    [JsonProperty("calendarId", Required = Required.Always)]
    public string? CalendarId { get; init; }
}
