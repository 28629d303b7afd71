/*
 * Unsubscribe command body that mirrors the subscribe one, with the command fixed to unsubscribe
 * and any SubscriptionDataDto subclass as its payload.
 */
using Ardalis.SmartEnum.JsonNet;
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

class UnsubscribeCommandDto
{
    public UnsubscribeCommandDto(SubscriptionDataDto data)
    {
        Command = CommandType.Unsubscribe;
        Data = data;
    }
    
    [JsonProperty("command", Required = Required.Always), JsonConverter(typeof(SmartEnumValueConverter<CommandType, string>))]
    public CommandType Command { get; }
    
    [JsonProperty("data", Required = Required.Always)]
    public SubscriptionDataDto Data { get; }
}
