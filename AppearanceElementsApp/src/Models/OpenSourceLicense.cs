/*
 * Third-party licence entry read from the JSON keys name, version, license and url; Name must be
 * set when the entry is created.
 */
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models;

public record OpenSourceLicense
{
    [JsonProperty("name")] public required string Name { get; init; }

    [JsonProperty("version")] public string Version { get; init; }

    [JsonProperty("license")] public string License { get; init; }

    [JsonProperty("url")] public string Url { get; init; }
}
