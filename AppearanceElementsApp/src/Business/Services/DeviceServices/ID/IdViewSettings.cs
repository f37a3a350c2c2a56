using System.Collections.Generic;

namespace AppearanceElementsApp.Business.Services.DeviceServices.ID;

/// <summary>
/// ID report dialog view state: column visibility and the map ROI overlays.
/// </summary>
public class IdViewSettings
{
    /// <summary>
    /// Column identifiers hidden in the grid. An empty list leaves every column visible.
    /// </summary>
    public List<string> HiddenColumns { get; set; } = new();

    // Display order of the grid columns, as column identifiers.
    public List<string> ColumnOrder { get; set; } = new();

    /// <summary>
    /// The overlay flags default to true, so every overlay shows until the user turns it off.
    /// </summary>
    public bool ShowSharpnessRois { get; set; } = true;

    public bool ShowHazeRois { get; set; } = true;

    public bool ShowTransmissionRois { get; set; } = true;

    // The measurement area fill and the vertical alignment line.
    public bool ShowMeasurementArea { get; set; } = true;

    public bool ShowAlignmentLine { get; set; } = true;

    // Rows per grid page.
    public int PageSize { get; set; } = 100;
}
