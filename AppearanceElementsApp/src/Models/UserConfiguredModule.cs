/*
 * Holds a user's settings for one module: its id, its active metrics, and column links that pair a
 * mapping name with a hidden flag. The resolved Module and its grid columns are marked JsonIgnore,
 * and each constructor rebuilds them through ModuleFactory. UpdateColumnLinks copies the grid
 * state back into ColumnLinks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AppearanceElementsApp.Business.Factories;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Syncfusion.UI.Xaml.Grid;
namespace AppearanceElementsApp.Models;

public partial class UserConfiguredModule : ObservableObject
{
    [ObservableProperty] private Guid _moduleId;

    [JsonIgnore]
    [ObservableProperty]
    private Module? _module;
    [ObservableProperty] private ObservableCollection<MetricIds> _activeMetricIds = new ObservableCollection<MetricIds>();

    [ObservableProperty]
    private List<ColumnLink> _columnLinks= new  List<ColumnLink>();

    [JsonIgnore]
    [ObservableProperty]
    private Columns _visibleColumns = new Columns();

    public UserConfiguredModule(Guid moduleId)
    {
        ModuleId = moduleId;
        Module = ModuleFactory.GetModuleById(moduleId);

        // If the factory knows no module with this id, construction stops here with empty
        // ColumnLinks and VisibleColumns.
        if (Module == null)
        {
            return;
        }
        GetDefaultColumnLinks(Module);
        GetVisibleColumnsFromColumnLinks(Module, ColumnLinks);
    }

    [JsonConstructor]
    public UserConfiguredModule(Guid moduleId, List<ColumnLink> columnLinks)
    {
        ModuleId = moduleId;
        // Assigning the field takes the passed list itself, which later steps edit in place.
        _columnLinks = columnLinks;
        Module = ModuleFactory.GetModuleById(moduleId);

        if (Module == null)
        {
            return;
        }

        // An empty saved list falls back to the module's defaults; a non-empty one is kept.
        if (ColumnLinks.Count == 0)
        {
            GetDefaultColumnLinks(Module);
        }
        GetVisibleColumnsFromColumnLinks(Module, ColumnLinks);
    }

    private void GetVisibleColumnsFromColumnLinks(Module module, List<ColumnLink> columnLinks)
    {
        // Loops over a copy because links with no matching available column are removed from the
        // real list. For example, links A, X, B with X unknown leave A and B.
        foreach (var columnLink in columnLinks.ToList())
        {
            var gridColumn = module.AvailableColumns.FirstOrDefault(c => c.MappingName == columnLink.MappingName);

            if (gridColumn == null)
            {
                columnLinks.Remove(columnLink);
                continue;
            }

            // The column object found in AvailableColumns is itself changed and added, not a copy.
            gridColumn.IsHidden = columnLink.IsHidden;
            VisibleColumns.Add(gridColumn);
        }
    }

    private void GetDefaultColumnLinks(Module module)
    {
        // Clearing first keeps repeated calls from duplicating links.
        ColumnLinks.Clear();
        foreach (var col in module.AvailableColumns)
        {
            ColumnLinks.Add(new ColumnLink(col.MappingName, col.IsHidden));
        }
    }

    public void UpdateColumnLinks()
    {
        ColumnLinks.Clear();
        // The new links follow the order of VisibleColumns.
        foreach (var col in VisibleColumns)
        {
            ColumnLinks.Add(new ColumnLink(col.MappingName, col.IsHidden));
        }
    }
}
