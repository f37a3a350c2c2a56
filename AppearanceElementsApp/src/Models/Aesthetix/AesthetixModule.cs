using System;
using System.Collections.ObjectModel;
using AppearanceElementsApp.Models.Enums;
using Syncfusion.UI.Xaml.Grid;

namespace AppearanceElementsApp.Models.Aesthetix;

/// <summary>
/// Represents an Aesthetix measurement module.
/// </summary>
/// <param name="guid">Unique module identifier.</param>
/// <param name="name">Technical module name.</param>
/// <param name="displayName">User-friendly display name.</param>
/// <param name="availableMetricIds">Supported Aesthetix metric IDs.</param>
/// <param name="availableCalibrations">Available calibration sets.</param>
/// <param name="availableColumns">Grid configuration.</param>
public class AesthetixModule(
    Guid guid,
    string name,
    string displayName,
    ObservableCollection<AesthetixMetricIds> availableMetricIds,
    CalibrationProperties[] availableCalibrations,
    Columns availableColumns)
    : ModuleBase(guid, name, displayName, availableCalibrations, availableColumns)
{
    /// <summary>
    /// Gets the Aesthetix metric IDs supported by the module.
    /// </summary>
    public ObservableCollection<AesthetixMetricIds> AvailableMetricIds { get; } = availableMetricIds;
}
