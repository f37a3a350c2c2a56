namespace Jalsavo.SeltaVex.Services.FeatureFlags;

/// <summary>
/// The app's feature flags: which features exist, and which of them are switched on.
/// </summary>
public interface IFeatureFlagService
{
    /// <summary>The names of every feature flag the app knows.</summary>
    IEnumerable<string> GetFeatures();

    /// <summary>True if the feature is known and switched on.</summary>
    bool IsEnabled(string feature);

    /// <summary>Switches a known feature on or off and saves the choice.</summary>
    void SetEnabled(string feature, bool enabled);
}
