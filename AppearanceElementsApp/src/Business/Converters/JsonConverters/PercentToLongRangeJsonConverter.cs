/*
 * Maps a percentage linearly onto the integer range rangeStart..rangeEnd for writing, and maps a
 * stored number back to a percentage for reading.
 */
using Newtonsoft.Json;

namespace AppearanceElementsApp.Business.Converters.JsonConverters;

public class PercentToLongRangeJsonConverter:JsonConverter
{
    private int _rangeStart;
    private int _rangeEnd;

    public PercentToLongRangeJsonConverter(int rangeStart, int rangeEnd)
    {
        _rangeStart = rangeStart;
        _rangeEnd = rangeEnd;
    }
    
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        var inputValue = (float) (value ?? 0);
        // With start 1000 and end 2000, 25 gives 0.25 * 1000 + 1000 = 1250. The cast to long
        // truncates any fraction.
        var outputValue = (long) ((inputValue / 100f * (_rangeEnd - _rangeStart) + _rangeStart));
        writer.WriteValue(outputValue);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var rawValue = Convert.ToInt64(reader.Value ?? 0);
        // The inverse mapping: 1250 reads back as (1250 - 1000) / 1000 * 100 = 25. A raw value of
        // rangeStart gives 0, and rangeEnd gives 100.
        return (float) (rawValue - _rangeStart) / (float) (_rangeEnd - _rangeStart) * 100f;
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(long);
    }
}
