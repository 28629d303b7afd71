/*
 * Event response payload holding an optional event name and a required resource kind, read through
 * the EventType value converter.
 */
using Ardalis.SmartEnum.JsonNet;
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

class ResponseEventDataDto
{
    [JsonProperty("event")]
    public string? Event { get; set; }
    
    [JsonProperty("resource", Required = Required.Always), JsonConverter(typeof(SmartEnumValueConverter<EventType, string>))]
    public EventType? Resource { get; set; }
}
