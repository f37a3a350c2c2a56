/*
 * Stores a percentage as an integer on a 0..maxValue scale. It reads that integer back as a float
 * percentage.
 */
using Newtonsoft.Json;

namespace AppearanceElementsApp.Business.Converters.JsonConverters;

public class PercentFromIntJsonConverter:JsonConverter
{
    private int _maxValue;

    public PercentFromIntJsonConverter(int maxValue)
    {
        _maxValue = maxValue;
    }
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        var inputValue = Convert.ToSingle(value ?? 0);
        // The cast truncates toward zero. For example, with maxValue 255, a value of 50 gives
        // 127.5 and is written as 127. A null value is written as 0.
        writer.WriteValue((int)((inputValue / 100f * _maxValue)));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var rawValue = Convert.ToInt32(reader.Value ?? 0);
        // Reading does not undo the truncation: 127 with maxValue 255 reads back as about 49.8,
        // not 50.
        return (float) ((rawValue * 100.0f)) / (float) _maxValue;
   }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(float) || objectType == typeof(double);
    }
}
