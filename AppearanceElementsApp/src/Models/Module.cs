/*
 * Describes a module that can be offered: its Guid, its names, the metric ids it offers and the
 * Syncfusion grid columns it can show. All of these are set once, in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.UI.Xaml.Grid;

namespace AppearanceElementsApp.Models;

public class Module : ObservableObject
{
    public Module(Guid guid, string name, string displayName, ObservableCollection<MetricIds> availableMetricIds, Columns availableColumns)
    {
        Guid = guid;
        Name = name;
        DisplayName = displayName;
        AvailableMetricIds = availableMetricIds;
        AvailableColumns = availableColumns;
    }

    public Guid Guid { get; }

    public string Name { get; }

    public string DisplayName { get; }

    /// <summary>
    /// The collection and the Columns are stored by reference, so later changes the caller makes to
    /// those objects show through these properties.
    /// </summary>
    public ObservableCollection<MetricIds> AvailableMetricIds { get; }

    public Columns AvailableColumns { get; }
}
