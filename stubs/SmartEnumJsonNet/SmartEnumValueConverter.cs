// Stand-in for Ardalis.SmartEnum.JsonNet (not served by any registry here): its
// SmartEnumValueConverter, which writes a SmartEnum as its Value and reads one back from it, on the
// served Ardalis.SmartEnum and Newtonsoft.Json.
using Ardalis.SmartEnum;
using Newtonsoft.Json;

namespace Ardalis.SmartEnum.JsonNet;

public class SmartEnumValueConverter<TEnum, TValue> : JsonConverter<TEnum>
    where TEnum : SmartEnum<TEnum, TValue>
    where TValue : IEquatable<TValue>, IComparable<TValue>
{
    public override void WriteJson(JsonWriter writer, TEnum? value, JsonSerializer serializer)
    {
        if (value is null)
            writer.WriteNull();
        else
            serializer.Serialize(writer, value.Value);
    }

    public override TEnum? ReadJson(JsonReader reader, Type objectType, TEnum? existingValue, bool hasExistingValue,
        JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;
        var value = serializer.Deserialize<TValue>(reader);
        if (value is not null && SmartEnum<TEnum, TValue>.TryFromValue(value, out var result))
            return result;
        throw new JsonSerializationException($"Error converting value '{value}' to a smart enum '{typeof(TEnum)}'.");
    }
}
