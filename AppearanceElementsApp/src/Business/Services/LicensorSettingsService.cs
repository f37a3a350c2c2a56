/*
 * Persists a licensor company and user as indented JSON in one file under the user's local
 * application data folder, creating that folder on construction. Both getters reread the whole
 * file through LoadSettings on every call, so nothing is cached and a missing or unreadable file
 * yields null. Saving overwrites the file with trimmed values and a UTC timestamp; blank input is
 * rejected with a warning, and write errors are logged instead of thrown.
 */
using System;
using System.IO;
using AppearanceElementsApp.Business.Services.App;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Implementation for managing licensor settings persistence
/// </summary>
public class LicensorSettingsService : ILicensorSettingsService
{
    private const string SettingsFileName = "licensor-settings.json";
    private readonly string _settingsFilePath;

    public LicensorSettingsService()
    {
        var settingsDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Jalsavo",
            "Settings");

        if (!Directory.Exists(settingsDirectory))
        {
            Directory.CreateDirectory(settingsDirectory);
        }

        _settingsFilePath = Path.Combine(settingsDirectory, SettingsFileName);
    }

    /// <summary>
    /// Gets the persisted licensor company
    /// </summary>
    public string GetLicensorCompany()
    {
        var settings = LoadSettings();
        // Null when the file is absent, fails to parse, or has no Company value.
        return settings?.Company;
    }

    /// <summary>
    /// Gets the persisted licensor user
    /// </summary>
    public string GetLicensorUser()
    {
        var settings = LoadSettings();
        return settings?.User;
    }

    /// <summary>
    /// Saves licensor settings to persistent storage
    /// </summary>
    public void SaveLicensorSettings(string company, string user)
    {
        // Both values must be non-blank; rejecting either leaves any earlier file untouched.
        if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(user))
        {
            RLog.Warning("Licensor Company and User must not be empty");
            return;
        }

        // Trimming stores " Lab A " as "Lab A"; LastUpdated is written but no method here reads
        // it.
        var settingsData = new LicensorSettingsData
        {
            Company = company.Trim(),
            User = user.Trim(),
            LastUpdated = DateTime.UtcNow
        };

        try
        {
            var json = JsonConvert.SerializeObject(settingsData, Formatting.Indented);
            // Replaces the entire file rather than merging with earlier content.
            File.WriteAllText(_settingsFilePath, json);
        }
        catch (Exception ex)
        {
            // Every exception is swallowed, so callers cannot tell a failed save from a successful
            // one.
            RLog.Error($"Failed to save licensor settings: {ex.Message}");
        }
    }

    /// <summary>
    /// Loads settings from file
    /// </summary>
    private LicensorSettingsData LoadSettings()
    {
        if (!File.Exists(_settingsFilePath))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(_settingsFilePath);
            // JSON text "null" deserializes to null, which the getters pass through.
            var settings = JsonConvert.DeserializeObject<LicensorSettingsData>(json);
            return settings;
        }
        catch (Exception ex)
        {
            RLog.Warning($"Failed to load licensor settings: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Internal data model for persistence
    /// </summary>
    private class LicensorSettingsData
    {
        public string Company { get; set; }
        public string User { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
