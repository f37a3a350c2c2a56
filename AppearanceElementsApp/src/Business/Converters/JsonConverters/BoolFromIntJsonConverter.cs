using Newtonsoft.Json;

namespace AppearanceElementsApp.Business.Converters.JsonConverters;

/// <summary>
/// Reads 0 / non-zero numbers as false / true and writes a flag back as 0 or 1.
/// </summary>
public class BoolFromIntJsonConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // Anything other than a boxed true, including null, is written as 0.
        writer.WriteValue(value is true ? 1 : 0);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A JSON bool passes through and null reads as false. Any other token goes through
        // Convert.ToInt64, so 2 reads as true and a non-numeric string throws.
        return reader.Value switch
        {
            bool flag => flag,
            null => false,
            var number => Convert.ToInt64(number) != 0
        };
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(bool);
    }
}
