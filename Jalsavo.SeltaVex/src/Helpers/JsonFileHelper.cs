using System.Text.Json;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Reads and writes the small indented JSON files SeltaVex keeps in an app's settings folder.
/// </summary>
internal static class JsonFileHelper
{
    private static readonly JsonSerializerOptions _options = new() { WriteIndented = true };

    /// <summary>The file's content, or null if the file is missing or cannot be read (logged with <paramref name="failureMessage"/>).</summary>
    public static T? Read<T>(string filePath, string failureMessage) where T : class
    {
        if (!File.Exists(filePath))
            return null;

        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(filePath), _options);
        }
        catch (Exception e)
        {
            RLog.Warning(e, failureMessage);
            return null;
        }
    }

    /// <summary>Writes <paramref name="value"/> to the file, creating its folder.</summary>
    public static void Write<T>(string filePath, T value)
    {
        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        File.WriteAllText(filePath, JsonSerializer.Serialize(value, _options));
    }
}
