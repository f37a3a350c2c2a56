using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Windows.Aesthetix.AesthetixDeviceConfigWindow;
using AppearanceElementsApp.UI.Windows.MainWindow;
using FontAwesome6;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using AppearanceElementsApp.Backend.Data_Management;
using AppearanceElementsApp.Models.Aesthetix;
using System.Windows;
using Window = System.Windows.Window;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

/// <summary>
/// Represents the view model for a module adapting table control, providing data, state, and command support
/// for displaying and managing Aesthetix module results in a WPF application. Inherits from ObservableRecipient to
/// support MVVM binding and change notification. Manages grid summary rows, column descriptions, device information,
/// and user interactions such as recalibration and selection.
/// </summary>
/// <remarks>
/// This view model is designed to be used with a table-based UI component, supporting dynamic columns,
/// summary statistics, and device-specific actions. All public properties are bindable for MVVM scenarios.
/// The class is part of the Aesthetix module integration and is tightly coupled to Aesthetix device and service classes.
/// </remarks>
public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
{
    [Log]
    private void Create_Appropriate_Columns()
    {
        // With no configured columns VisibleColumns keeps whatever it held before; it is not
        // cleared.
        if (CurrentUserConfiguredModule?.VisibleColumns is null)
        { return; }
        VisibleColumns = CurrentUserConfiguredModule?.VisibleColumns!;
    }

    /// <summary>
    /// Only the group summary rows are cleared; VisibleColumns is left as it is.
    /// </summary>
    private void ClearExistingColumns()
    {
        // Clear existing group summary rows
        SfGridGroupSummaryRows.Clear();
    }

    private void AddSummaryRows()
    {
        // The order of these Add calls fixes the indices read in AddSummaryRowColumnsToGrid: 0 is
        // Min, 1 is Max, 2 is Average.
        var localisationService = Ioc.Resolve<ILocalizationService>();

        // Add Min, Max, and Average rows
        SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Min", localisationService.GetStringFromKey("LOC_Min_Label"), 3));
        SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Max", localisationService.GetStringFromKey("LOC_Max_Label"), 3));
        SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Average", localisationService.GetStringFromKey("LOC_Average_Label"), 3));
    }

    /// <summary>
    /// Must run after AddSummaryRows. With fewer than three summary rows the index access throws.
    /// </summary>
    private void AddSummaryRowColumnsToGrid(Columns visibleColumns)
    {
        foreach (GridColumn column in visibleColumns)
        {
            AddNumericColumnSummaryRows(SfGridGroupSummaryRows[0], column, "{Min}");
            AddNumericColumnSummaryRows(SfGridGroupSummaryRows[1], column, "{Max}");
            AddNumericColumnSummaryRows(SfGridGroupSummaryRows[2], column, "{Average}");
        }
    }

    /// <summary>
    /// Only columns whose CellType is exactly "Numeric" get a summary cell, so other columns stay
    /// blank in every summary row.
    /// </summary>
    private static void AddNumericColumnSummaryRows(GridSummaryRow gridSummaryRow, GridColumn gridColumn, string format)
    {
        if (gridColumn.CellType == "Numeric")
        {
            ((ObservableCollection<ISummaryColumn>)gridSummaryRow.SummaryColumns).Add(new GridSummaryColumn()
            {
                Name = gridColumn.MappingName,
                MappingName = gridColumn.MappingName,
                Format = format,
                SummaryType = SummaryType.DoubleAggregate
            });
        }
    }

    [RelayCommand]
    [LogCommand]
    private void RecalculateMeasurement()
    {
        // Only Texture, LinearScratch and PolishingQuality open the config window. Any other
        // module, or a null device, makes the command do nothing.
        if (CurrentUserConfiguredModule != null && CurrentUserConfiguredModule.Module != null)
        {
            if (CurrentUserConfiguredModule.Module.Name is nameof(AesthetixModuleNames.Texture) ||
                CurrentUserConfiguredModule.Module.Name is nameof(AesthetixModuleNames.LinearScratch) ||
                CurrentUserConfiguredModule.Module.Name is nameof(AesthetixModuleNames.PolishingQuality))
            {
                if (AesthetixDevice is not null)

                {
                    // The window is shown modeless, so the command returns at once. Topmost keeps
                    // it above the owner main window.
                    new AesthetixDeviceConfigWindow(AesthetixDevice, CurrentUserConfiguredModule.Module)
                    {
                        Owner = Ioc.Resolve<MainWindow>().WndMain,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Topmost = true
                    }.Show();
                }
            }
        }
    }
}
