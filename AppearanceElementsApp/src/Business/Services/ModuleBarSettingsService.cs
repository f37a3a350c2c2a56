/*
 * Stores a list of hidden module names for each device type key in one shared JSON file under
 * AppService.SettingsPath. Both loading and saving read the whole file first, so saving one device
 * type keeps the entries of all others. A missing or unreadable file falls back to empty settings,
 * and a later save rewrites the file from those defaults.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppearanceElementsApp.Business.Services.App;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Business.Services;

public class ModuleBarSettings
{
    public Dictionary<string, List<string>> HiddenModules { get; set; } = [];
}

public class ModuleBarSettingsService
{
    private readonly string _settingsFilePath = Path.Combine(AppService.SettingsPath, "module-bar-settings.json");

    public IReadOnlyCollection<string> LoadHiddenModules(string deviceType)
    {
        var settings = Load();
        // Keys match exactly and case-sensitively, and the stored list itself is returned.
        return settings.HiddenModules.TryGetValue(deviceType, out var hiddenModules)
            ? hiddenModules
            : [];
    }

    public void SaveHiddenModules(string deviceType, IEnumerable<string> hiddenModules)
    {
        var settings = Load();
        // Replaces the device type's list; ToList copies it from the caller's sequence.
        settings.HiddenModules[deviceType] = hiddenModules.ToList();
        Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath)!);
        File.WriteAllText(_settingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
    }

    private ModuleBarSettings Load()
    {
        try
        {
            if (File.Exists(_settingsFilePath))
            {
                return JsonConvert.DeserializeObject<ModuleBarSettings>(File.ReadAllText(_settingsFilePath)) ?? new ModuleBarSettings();
            }
        }
        catch (System.Exception ex)
        {
            Jalsavo.SeltaVex.Logger.RLog.Warning(ex, "Reading the module bar settings failed; using defaults.");
        }

        return new ModuleBarSettings();
    }
}
