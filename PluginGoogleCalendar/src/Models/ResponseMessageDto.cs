/*
 * Incoming message envelope made of a required type string, mapped onto ResponseType, and a data
 * object kept as a raw JObject.
 */
using System;
using Ardalis.SmartEnum.JsonNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PluginGoogleCalendar.Models;

class ResponseMessageDto
{
    [JsonProperty("type", Required = Required.Always), JsonConverter(typeof(SmartEnumValueConverter<ResponseType, string>))]
    public ResponseType? Type
    {
        get; set;
    }

    [JsonProperty("data")]
    public JObject? Data
    {
        get; set;
    }
}
