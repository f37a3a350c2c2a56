using System;
using System.IO;
using AppearanceElementsApp.Business.Services.App;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.DeviceServices.ID;

public class IdViewSettingsService
{
    private readonly string _settingsFilePath = Path.Combine(AppService.SettingsPath, "id-view-settings.json");

    /// <summary>
    /// Null when no settings are stored yet or they cannot be read, so the
    /// caller can keep the dialog defaults.
    /// </summary>
    public IdViewSettings? Load()
    {
        try
        {
            if (File.Exists(_settingsFilePath))
            {
                // A file holding the JSON literal null also yields null here. No defaults object
                // is substituted.
                return JsonConvert.DeserializeObject<IdViewSettings>(File.ReadAllText(_settingsFilePath));
            }
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "Reading the ID view settings failed; using defaults.");
        }

        return null;
    }

    /// <summary>
    /// Write failures are not caught here and reach the caller.
    /// </summary>
    public void Save(IdViewSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath)!);
        File.WriteAllText(_settingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
    }
}
