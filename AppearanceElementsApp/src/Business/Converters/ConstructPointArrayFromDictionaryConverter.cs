/*
 * Reads a JSON object with dx, dy, ux and uy numbers into a two-element Point array for
 * Newtonsoft.Json, and applies only to Point[] targets.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AppearanceElementsApp.Business.Converters
{
    internal class ConstructPointArrayFromDictionaryConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);

            // Index 0 is (dx, dy) and index 1 is (ux, uy); a missing key counts as 0, so {"dx":1}
            // gives (1,0) and (0,0).
            var points = new List<Point>
            {
                new((double)(jObject.GetValue("dx") ?? 0), (double)(jObject.GetValue("dy") ?? 0)),
                new((double)(jObject.GetValue("ux") ?? 0), (double)(jObject.GetValue("uy") ?? 0))
            };

            return points.ToArray();
        }

        /// <summary>
        /// With CanWrite false the serializer does not use this converter when writing.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();

        public override bool CanConvert(Type objectType) => objectType == typeof(Point[]);
    }
}
