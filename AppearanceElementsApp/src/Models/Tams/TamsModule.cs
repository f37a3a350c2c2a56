/*
 * Describes a TAMS module by passing its identity, calibrations and columns to ModuleBase and
 * exposing the algorithms it offers, while TamsModuleIds holds fixed GUIDs for the known modules.
 */
using System.Collections.ObjectModel;
using AppearanceElementsApp.Models.Enums;
using Syncfusion.UI.Xaml.Grid;

namespace AppearanceElementsApp.Models.Tams;

/// <summary>
/// A TAMS module together with the algorithms it makes available.
/// </summary>
public class TamsModule : ModuleBase
{
    public TamsModule(Guid guid, string name, string displayName,
        ObservableCollection<TamsAlgorithmIds> availableAlgorithmIds,
        CalibrationProperties[] availableCalibrations, Columns availableColumns) :
        base(guid, name, displayName, availableCalibrations, availableColumns)
    {
        AvailableAlgorithmIds = availableAlgorithmIds;
    }

    public ObservableCollection<TamsAlgorithmIds> AvailableAlgorithmIds { get; }
}

internal struct TamsModuleIds
{
    /// <summary>
    /// Each getter parses its GUID string anew on every access, returning an equal value each time.
    /// </summary>
    public static Guid Tams => new("d4e5f6a7-b8c9-4d5e-1f2a-3b4c5d6e7f8a");
    public static Guid HighGloss => new("5699571e-3673-46ad-86bd-8020edd3bf15");
    public static Guid LowGloss => new("ed48df68-f31a-4211-9019-efa9bbe01fd6");

    public static Guid VisualDemo => new("c979b6b9-5611-4e7c-9eda-a5aa08cecf10");
}
