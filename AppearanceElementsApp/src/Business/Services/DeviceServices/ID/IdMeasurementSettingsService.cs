/*
 * Reads and writes the ID measurement settings as indented JSON in one fixed file under the
 * application settings folder. Load never fails: a missing, unreadable or invalid file yields a
 * fresh default settings object.
 */
using System;
using System.IO;
using AppearanceElementsApp.Business.Services.App;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.DeviceServices.ID;

public class IdMeasurementSettingsService
{
    private readonly string _settingsFilePath = Path.Combine(AppService.SettingsPath, "id-measurement-settings.json");

    public IdMeasurementSettings Load()
    {
        try
        {
            if (File.Exists(_settingsFilePath))
            {
                // A file holding only the JSON literal null deserializes to null, so defaults are
                // returned in that case too.
                return JsonConvert.DeserializeObject<IdMeasurementSettings>(File.ReadAllText(_settingsFilePath))
                       ?? new IdMeasurementSettings();
            }
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "Reading the ID measurement settings failed; using defaults.");
        }

        return new IdMeasurementSettings();
    }

    public void Save(IdMeasurementSettings settings)
    {
        // The settings folder is created first because WriteAllText does not create missing
        // directories; write errors reach the caller.
        Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath)!);
        File.WriteAllText(_settingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
    }
}
