// Stand-in for Google.Apis.Calendar.v3.Data: the response bodies of the calendar-list and events
// list calls, with the JSON fields the plug-in reads.
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data;

public class CalendarList
{
    [JsonProperty("items")] public virtual IList<CalendarListEntry> Items { get; set; } = new List<CalendarListEntry>();
    [JsonProperty("nextPageToken")] public virtual string? NextPageToken { get; set; }
}

public class CalendarListEntry
{
    [JsonProperty("id")] public virtual string Id { get; set; } = "";
    [JsonProperty("summary")] public virtual string? Summary { get; set; }
    [JsonProperty("summaryOverride")] public virtual string? SummaryOverride { get; set; }
    [JsonProperty("description")] public virtual string? Description { get; set; }
    [JsonProperty("colorId")] public virtual string? ColorId { get; set; }
}

public class Events
{
    [JsonProperty("items")] public virtual IList<Event> Items { get; set; } = new List<Event>();
    [JsonProperty("nextPageToken")] public virtual string? NextPageToken { get; set; }
}

public class Event
{
    [JsonProperty("id")] public virtual string Id { get; set; } = "";
    [JsonProperty("summary")] public virtual string? Summary { get; set; }
    [JsonProperty("description")] public virtual string? Description { get; set; }
    [JsonProperty("colorId")] public virtual string? ColorId { get; set; }
    /// <summary>"opaque" (busy, the default) or "transparent" (free).</summary>
    [JsonProperty("transparency")] public virtual string? Transparency { get; set; }
    [JsonProperty("start")] public virtual EventDateTime Start { get; set; } = new();
    [JsonProperty("end")] public virtual EventDateTime End { get; set; } = new();
}

/// <summary>An all-day event carries only Date ("yyyy-mm-dd"); a timed one only the date-time.</summary>
public class EventDateTime
{
    [JsonProperty("date")] public virtual string? Date { get; set; }
    /// <summary>The date-time as its RFC 3339 text, not parsed into a DateTime.</summary>
    [JsonProperty("dateTime")] public virtual string? DateTimeRaw { get; set; }
}
