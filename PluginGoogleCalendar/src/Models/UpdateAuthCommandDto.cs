/*
 * Builds the update-auth command, where the constructor wraps an access token in a data object
 * under the fixed update-auth command. It serializes as the command plus data.accessToken.
 */
using Ardalis.SmartEnum.JsonNet;
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

class UpdateAuthDataDto
{
    [JsonProperty("accessToken", Required = Required.Always)]
    public string? AccessToken { get; set; }
}

class UpdateAuthCommandDto
{
    public UpdateAuthCommandDto(string accessToken)
    {
        Command = CommandType.UpdateAuth;
        Data = new UpdateAuthDataDto { AccessToken = accessToken };
    }
    
    [JsonProperty("command", Required = Required.Always), JsonConverter(typeof(SmartEnumValueConverter<CommandType, string>))]
    public CommandType Command { get; }
    
    [JsonProperty("data", Required = Required.Always)]
    public UpdateAuthDataDto Data { get; }
}
