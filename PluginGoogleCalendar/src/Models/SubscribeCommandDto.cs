/*
 * Subscribe command body built from a fixed subscribe command and a payload typed as the abstract
 * SubscriptionDataDto. Its subclasses supply the eventType and any extra fields, such as
 * calendarId.
 */
using Ardalis.SmartEnum.JsonNet;
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

abstract class SubscriptionDataDto
{
    /// <summary>
    /// Abstract, so that each subclass fixes its own event type, which the converter then writes as
    /// its string value.
    /// </summary>
    [JsonProperty("eventType", Required = Required.Always), JsonConverter(typeof(SmartEnumValueConverter<EventType, string>))]
    public abstract EventType EventType { get; }
}

class SubscribeCommandDto
{
    public SubscribeCommandDto(SubscriptionDataDto data)
    {
        Command = CommandType.Subscribe;
        Data = data;
    }
    
    [JsonProperty("command", Required = Required.Always), JsonConverter(typeof(SmartEnumValueConverter<CommandType, string>))]
    public CommandType Command { get; }
    
    [JsonProperty("data", Required = Required.Always)]
    public SubscriptionDataDto Data { get; }
}
