using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Services.FeatureFlags;

/// <summary>
/// Feature flags kept in <c>feature-flags.json</c> in the app's settings folder, as a map of flag name to on/off.
/// Every flag is off until it is switched on (from the Insiders dialog, which lists the flags the licences allow);
/// names the app does not know are ignored.
/// </summary>
public class FeatureFlagService : IFeatureFlagService
{
    #region Fields

    /// <summary>The file name of the flags in the settings folder.</summary>
    public const string FileName = "feature-flags.json";

    private readonly string _filePath;
    private readonly string[] _features;
    private readonly HashSet<string> _enabled = new(StringComparer.Ordinal);
    private readonly object _lock = new();

    #endregion

    #region Constructor

    /// <param name="settingsPath">The app's settings folder.</param>
    /// <param name="availableFeatures">The names of the flags the app knows.</param>
    public FeatureFlagService(string settingsPath, IEnumerable<string> availableFeatures)
    {
        _filePath = Path.Combine(settingsPath, FileName);
        // Duplicate names are dropped, so each flag is saved once.
        _features = availableFeatures.Distinct(StringComparer.Ordinal).ToArray();
        Load();
    }

    #endregion

    #region IFeatureFlagService

    public IEnumerable<string> GetFeatures() => _features;

    public bool IsEnabled(string feature)
    {
        lock (_lock)
            return _enabled.Contains(feature);
    }

    public void SetEnabled(string feature, bool enabled)
    {
        // Unknown names are refused before locking. IsEnabled gives false for them, since only
        // known names enter the set.
        if (!_features.Contains(feature, StringComparer.Ordinal))
        {
            RLog.Warning("Unknown feature flag {feature} not changed.", feature);
            return;
        }

        lock (_lock)
        {
            var changed = enabled ? _enabled.Add(feature) : _enabled.Remove(feature);
            // No change means no write and no log line.
            if (!changed)
                return;

            // Saved inside the lock so two changes cannot write the file at once.
            Save();
        }
        RLog.Info("Feature flag {feature} switched {state}.", feature, enabled ? "on" : "off");
    }

    #endregion

    #region Persistence

    private void Load()
    {
        var flags = JsonFileHelper.Read<Dictionary<string, bool>>(_filePath, "Reading the feature flags failed; every flag is off.") ?? [];
        // Only known flags set to true are taken; other names in the file are ignored.
        foreach (var feature in _features.Where(f => flags.GetValueOrDefault(f)))
            _enabled.Add(feature);
    }

    /// <summary>
    /// Every known flag is written, on or off, so unknown names read from the file disappear on the
    /// next save.
    /// </summary>
    private void Save() => JsonFileHelper.Write(_filePath, _features.ToDictionary(f => f, f => _enabled.Contains(f)));

    #endregion
}
