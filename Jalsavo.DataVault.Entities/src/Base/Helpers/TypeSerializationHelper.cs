using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalsavo.DataVault.Entities.Base.Helpers
{
    /// <summary>
    /// Static helper class for handling complex object serialization and deserialization
    /// using Newtonsoft.Json
    /// </summary>
    public static class TypeSerializationHelper
    {
        /// <summary>
        /// Dictionary of custom serialization methods for complex types
        /// </summary>
        private static readonly Dictionary<string, Func<object, string>> _customSerializers = new Dictionary<string, Func<object, string>>();
        /// <summary>
        /// The short-name tables are keyed by CleanTypeString's form. A generic type then still
        /// matches when its type arguments name other assembly versions.
        /// </summary>
        private static readonly Dictionary<string, Func<object, string>> _customSerializersShortNames = new Dictionary<string, Func<object, string>>();

        /// <summary>
        /// Dictionary of custom deserialization methods for complex types
        /// </summary>
        private static readonly Dictionary<string, Func<string, object>> _customDeserializers = new Dictionary<string, Func<string, object>>();
        private static readonly Dictionary<string, Func<string, object>> _customDeserializersShortNames = new Dictionary<string, Func<string, object>>();

        /// <summary>
        /// Set on the first AddCustomSerialization. AddCustomSerializationByTypeName never calls
        /// Initialize.
        /// </summary>
        private static bool _initialized = false;

        private static void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            // Touch only calls GetType, so what counts is constructing these two instances.
            CSharpHelpers.Touch(new List<double>());
            CSharpHelpers.Touch(new Dictionary<string, object>());
        }


        /// <summary>
        /// Registers a custom serialization mechanism for a specific type
        /// </summary>
        /// <typeparam name="TValue">The type to register</typeparam>
        /// <param name="serializeFunction">Function that serializes objects to string</param>
        /// <param name="deserializeFunction">Function that deserializes strings to objects</param>
        public static void AddCustomSerialization<TValue>(Func<object, string> serializeFunction, Func<string, object> deserializeFunction)
        {
            Initialize();
            string typeName = typeof(TValue).FullName ?? typeof(TValue).Name;
            string shortName = CleanTypeString(typeName);
            // Dictionary.Add throws on a duplicate, so registering a type twice throws. Two names
            // that clean to the same short name throw at the short-name Add, after both full-name
            // entries are already in.
            _customSerializers.Add(typeName, serializeFunction);
            _customDeserializers.Add(typeName, deserializeFunction);
            _customSerializersShortNames.Add(shortName, serializeFunction);
            _customDeserializersShortNames.Add(shortName, deserializeFunction);
        }

        /// <summary>
        /// Registers a custom serialization mechanism for a specific type
        /// </summary>
        /// <param name="typeName">The name of the type</param>
        /// <param name="serializeFunction">Function that serializes objects to string</param>
        /// <param name="deserializeFunction">Function that deserializes strings to objects</param>
        public static void AddCustomSerializationByTypeName(string typeName, Func<object, string> serializeFunction, Func<string, object> deserializeFunction)
        {
            string shortName = CleanTypeString(typeName);
            _customSerializers.Add(typeName, serializeFunction);
            _customDeserializers.Add(typeName, deserializeFunction);
            _customSerializersShortNames.Add(shortName, serializeFunction);
            _customDeserializersShortNames.Add(shortName, deserializeFunction);

        }

        /// <summary>
        /// Checks if a type has custom serialization
        /// </summary>
        public static bool HasCustomSerialization(Type type)
        {
            string typeName = type.FullName ?? type.Name;
            if (_customSerializers.ContainsKey(typeName))
            {
                return true;
            }

            // The exact name is tried first. The cleaned name then catches the same type written
            // with different assembly details.
            string shortName = CleanTypeString(typeName);
            return _customSerializersShortNames.ContainsKey(shortName);
        }

        /// <summary>
        /// Checks if a type has custom deserialization
        /// </summary>
        public static bool HasCustomDeserialization(Type type)
        {
            string typeName = type.FullName ?? type.Name;
            if (_customDeserializers.ContainsKey(typeName))
            {
                return true;
            }

            string shortName = CleanTypeString(typeName);
            return _customDeserializersShortNames.ContainsKey(shortName);
        }

        private static string CleanTypeString(string input)
        {

            // 1. Strip out assembly names, versions and Culture from type arguments.
            // 2. Remove accidental repeated Types in paths
            string pattern = @", [^,\[\]]+, Version=[^,\]]+, Culture=[^,\]]+(, PublicKeyToken=[^,\]]+)?";
            string cleaned = Regex.Replace(input, pattern, "");

            // Second pass over repeated type references
            string duplicatePattern = @"(\[\[.*?\]\])(, \[\[.*?\]\])";
            // Each pass keeps the first of every "[[A]], [[B]]" pair and shortens the string, so
            // the loop ends. "[[A]], [[B]], [[C]]" ends as "[[A]]".
            while (Regex.IsMatch(cleaned, duplicatePattern))
            {
                cleaned = Regex.Replace(cleaned, duplicatePattern, "$1");
            }
            return cleaned;
        }

        /// <summary>
        /// Serializes a value to a string
        /// </summary>
        public static string SerializeValue(object value, JsonSerializerSettings serializerSettings)
        {
            // Null gives null, matching the null type name the caller stores for a null value.
            if (value == null)
            {
                return null;
            }
            string typeName = value.GetType().FullName ?? value.GetType().Name;
            // Check for custom serializer
            if (_customSerializers.TryGetValue(typeName, out var customSerializer))
            {
                return customSerializer(value);
            }
            typeName = CleanTypeString(typeName);
            if (_customSerializersShortNames.TryGetValue(typeName, out customSerializer))
            {
                return customSerializer(value);
            }
            else
            {
                // Without a custom serializer the value is written as JSON with the caller's
                // settings.
                return JsonConvert.SerializeObject(value, serializerSettings);
            }
        }

        /// <summary>
        /// Deserializes a string to an object
        /// </summary>
        public static object DeserializeValue(string serializedValue, string typeString)
        {
            if (serializedValue == null)
            { 
                return null;
            }
            // Handle custom deserialization
            if (typeString != null)
            {
                if (_customDeserializers.TryGetValue(typeString, out var customDeserializer))
                {
                    return customDeserializer(serializedValue);
                }
                string shortName = CleanTypeString(typeString);
                if (_customDeserializersShortNames.TryGetValue(shortName, out customDeserializer))
                {
                    return customDeserializer(serializedValue);
                }
            }
            // A name without an assembly is looked up only in the calling assembly and the core
            // library. An unresolved name gives null and the untyped read below.
            Type type = String.IsNullOrEmpty(typeString) ? null : Type.GetType(typeString);
            object value = null;
            // Handle numeric types specially to ensure they're deserialized as the exact type
            switch (typeString)
            {
                case "System.Int16":
                    value = JsonConvert.DeserializeObject<Int16>(serializedValue);
                    break;
                case "System.Int32":
                    value = JsonConvert.DeserializeObject<Int32>(serializedValue);
                    break;
                case "System.Int64":
                    value = JsonConvert.DeserializeObject<Int64>(serializedValue);
                    break;
            }
            // The untyped read returns Newtonsoft's own types, such as JObject or long, not the
            // original type.
            value = value ?? ((type != null) ? JsonConvert.DeserializeObject(serializedValue, type) : JsonConvert.DeserializeObject(serializedValue));
            return value;
        }
    }
}
