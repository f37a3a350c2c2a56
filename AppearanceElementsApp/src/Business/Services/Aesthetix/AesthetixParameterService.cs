/*
 * Stores named parameter presets as an indented JSON array, with one file per user and module
 * under the app settings folder. Reading returns an empty sequence when the file is absent. Save
 * and delete each load the whole list, change it in memory and rewrite the entire file. Presets
 * are matched by their Name.
 */
using Newtonsoft.Json;
using System.IO;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Business.Services.App;

namespace AppearanceElementsApp.Business.Services.Aesthetix;

public class AesthetixParameterService : IAesthetixParameterService
{
    private static readonly JsonSerializerSettings _options = new()
    {
        Formatting = Formatting.Indented
    };

    /// <summary>
    /// Builds SettingsPath/ParameterPresets/{userId}/{moduleId}.json and creates the user folder on
    /// every call, including reads, so the folder can exist without any file in it.
    /// </summary>
    private static string GetUserFilePath(Guid userId, Guid moduleId)
    {
        var userFolder = Path.Combine(AppService.SettingsPath, "ParameterPresets", $"{userId}");
        Directory.CreateDirectory(userFolder);
        return Path.Combine(userFolder, $"{moduleId}.json");
    }

    public async Task<IEnumerable<AesthetixParameterPresetDto>> GetParameterPresetsAsync(
        Guid userId,
        Guid moduleId)
    {
        var filePath = GetUserFilePath(userId, moduleId);

        if (!File.Exists(filePath))
        {
            return Enumerable.Empty<AesthetixParameterPresetDto>();
        }

        return await Task.Run(() =>
        {
            var content = File.ReadAllText(filePath);
            var presets =
                JsonConvert.DeserializeObject<List<AesthetixParameterPresetDto>>(content, _options);

            // A file whose JSON is null gives an empty list instead of null.
            return presets ?? new List<AesthetixParameterPresetDto>();
        });
    }

    public async Task SaveParameterPresetAsync(
        Guid userId,
        Guid moduleId,
        AesthetixParameterPresetDto preset)
    {
        var filePath = GetUserFilePath(userId, moduleId);
        List<AesthetixParameterPresetDto> presets;

        if (File.Exists(filePath))
        {
            var existingContent = await File.ReadAllTextAsync(filePath);
            presets =
                JsonConvert.DeserializeObject<List<AesthetixParameterPresetDto>>(existingContent)
                ?? [];
        }
        else
        {
            presets = [];
        }

        // Only the first preset with a matching name is removed, and the new one is appended, so
        // an updated preset moves to the end of the list.
        var existingPreset = presets.FirstOrDefault(p => p.Name == preset.Name);
        if (existingPreset != null)
        {
            presets.Remove(existingPreset);
        }

        presets.Add(preset);

        var json = JsonConvert.SerializeObject(presets, _options);

        await File.WriteAllTextAsync(filePath, json);
    }

    public async Task DeleteParameterPresetAsync(Guid userId, Guid moduleId, string presetName)
    {
        var filePath = GetUserFilePath(userId, moduleId);
        if (!File.Exists(filePath))
        {
            return;
        }

        var content = await File.ReadAllTextAsync(filePath);

        var presets = JsonConvert.DeserializeObject<List<AesthetixParameterPresetDto>>(content)
                      ?? [];

        // Removes every preset with that name. The file is rewritten even when nothing matched,
        // and an empty list is written as [].
        presets.RemoveAll(p => p.Name == presetName);

        var json = JsonConvert.SerializeObject(presets, _options);

        await File.WriteAllTextAsync(filePath, json);
    }
}
