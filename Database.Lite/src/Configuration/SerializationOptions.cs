/*
 * Provides one shared Json.NET settings object that drops null values, keeps default values, and
 * writes enums as camel-cased names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Database.Lite.Configuration;

public static class SerializationOptions
{
    /// <summary>
    /// The same mutable instance is returned on every access, so changing it affects every caller
    /// that uses these settings.
    /// </summary>
    public static JsonSerializerSettings JsonSerializerOptions { get; } = new ()
    {
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Include,
        Converters = { new StringEnumConverter { NamingStrategy = new CamelCaseNamingStrategy() }}
    };
}
