using Newtonsoft.Json;

namespace AppearanceElementsApp.Business.Converters.JsonConverters;

/// <summary>
/// Reads a fraction (0 to 1) as a percentage (0 to 100) and writes a percentage back as a fraction.
/// </summary>
public class PercentFromDoubleJsonConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // A percentage of 45 is written as 0.45. Null stays a JSON null, so double? properties
        // round-trip as empty.
        writer.WriteValue(Convert.ToDouble(value) / 100d);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.Value == null)
        {
            return null;
        }

        // 0.45 reads back as 45, subject to double rounding.
        return Convert.ToDouble(reader.Value) * 100d;
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(double) || objectType == typeof(double?);
    }
}
