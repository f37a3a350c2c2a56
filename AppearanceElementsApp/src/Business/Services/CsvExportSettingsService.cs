/*
 * Loads and saves CsvExportSettings as indented JSON in a fixed file under
 * AppService.SettingsPath.
 */
using System;
using System.IO;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Persists the CSV export settings as JSON in the application's settings folder.
/// </summary>
public class CsvExportSettingsService
{
    private readonly string _settingsFilePath = Path.Combine(AppService.SettingsPath, "csv-export-settings.json");

    public CsvExportSettings Load()
    {
        try
        {
            if (File.Exists(_settingsFilePath))
            {
                // A file holding just a JSON null deserializes to null, which falls back to the
                // culture defaults like a missing file.
                return JsonConvert.DeserializeObject<CsvExportSettings>(File.ReadAllText(_settingsFilePath))
                       ?? CsvExportSettings.CreateCultureDefaults();
            }
        }
        catch (Exception ex)
        {
            // Read and parse errors are logged and also yield defaults, so a corrupt file does not
            // reach the caller.
            RLog.Warning(ex, "Reading the CSV export settings failed; using defaults.");
        }

        return CsvExportSettings.CreateCultureDefaults();
    }

    public void Save(CsvExportSettings settings)
    {
        // The settings folder is created first, and unlike Load, I/O errors here propagate to the
        // caller.
        Directory.CreateDirectory(Path.GetDirectoryName(_settingsFilePath)!);
        File.WriteAllText(_settingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
    }
}
