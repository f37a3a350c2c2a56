using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Contains configurable parameters used by the Aesthetix boring thickness module.
/// </summary>
public partial class BoringThicknessParameters : ObservableObject
{
    /// <summary>
    /// Gets or sets the drill tip angle used during thickness calculations.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("angle")]
    private float _drillAngle;

    /// <summary>
    /// Gets or sets a value indicating whether the image should be inverted before analysis.
    /// </summary>
    [ObservableProperty]
    [property: JsonProperty("invert")]
    private bool _inverted;

    /// <summary>
    /// Creates a copy of the current Boring Thickness parameters.
    /// </summary>
    /// <returns>A new <see cref="BoringThicknessParameters"/> instance containing copied values.</returns>
    public BoringThicknessParameters Clone()
    {
        // Both fields are value types, so this memberwise copy shares nothing with the source. A
        // field added later must be listed here, or the copy gets its default value.
        return new BoringThicknessParameters
        {
            DrillAngle = DrillAngle,
            Inverted = Inverted
        };
    }
}
