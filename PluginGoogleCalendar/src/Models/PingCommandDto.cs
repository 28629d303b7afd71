/*
 * Ping command body that serializes a single command field, which is fixed to "ping".
 */
using Ardalis.SmartEnum.JsonNet;
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

class PingCommandDto
{
    [JsonProperty("command", Required = Required.Always), JsonConverter(typeof(SmartEnumValueConverter<CommandType, string>))]
    public CommandType Command { get; } = CommandType.Ping;
}
