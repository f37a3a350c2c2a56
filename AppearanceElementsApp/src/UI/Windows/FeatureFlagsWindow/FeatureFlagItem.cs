using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Services.FeatureFlags;

namespace AppearanceElementsApp.UI.Windows.FeatureFlagsWindow;

/// <summary>
///     Represents a single feature flag item for display in the grid.
/// </summary>
public partial class FeatureFlagItem : ObservableObject
{
    // Services
    private readonly IFeatureFlagService _service;

    /// <summary>
    ///     The name of the feature flag.
    /// </summary>
    public string Name { get; }

    /// <summary>
    ///     Gets or sets whether the feature flag is enabled.
    /// </summary>
    [ObservableProperty] private bool _enabled;

    /// <summary>
    ///     Initializes a new instance of the FeatureFlagItem.
    /// </summary>
    /// <param name="name">The name of the feature flag.</param>
    /// <param name="enabled">Whether the feature flag is enabled.</param>
    /// <param name="service">The feature flag service for persistence.</param>
    public FeatureFlagItem(string name, bool enabled, IFeatureFlagService service)
    {
        Name = name;
        // Assigns the backing field, not Enabled, so building the item does not fire
        // OnEnabledChanged and write the initial value back to the service.
        _enabled = enabled;
        _service = service;
    }

    /// <summary>
    ///     Called when the Enabled property changes.
    ///     Automatically saves the change to the feature flag service.
    /// </summary>
    /// <param name="value">The new value of the Enabled property.</param>
    partial void OnEnabledChanged(bool value)
    {
        // Runs only when the generated Enabled setter sees a different value, so each real toggle
        // is persisted once.
        _service.SetEnabled(Name, value);
    }
}
