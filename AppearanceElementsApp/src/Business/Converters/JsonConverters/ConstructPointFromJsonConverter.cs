/*
 * Reads and writes a System.Windows.Point as a JSON object with lowercase "x" and "y" number
 * properties.
 */
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppearanceElementsApp.Business.Converters.JsonConverters;

public class ConstructPointFromJsonConverter : JsonConverter
{
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Both "x" and "y" must be present and numeric. Any other properties in the object are
        // ignored.
        var obj = JObject.Load(reader);
        var x = (double) obj["x"]!;
        var y = (double) obj["y"]!;
        return new Point(x,y);
    }

    public override bool CanWrite => true;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var point = (Point) value;
        writer.WriteStartObject();
        writer.WritePropertyName("x");
        writer.WriteValue(point.X);
        writer.WritePropertyName("y");
        writer.WriteValue(point.Y);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Only exact Point types match, so subclasses and nullable Points are not handled here.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Point);
    }
}
