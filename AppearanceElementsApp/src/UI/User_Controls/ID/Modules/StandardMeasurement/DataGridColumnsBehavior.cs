using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.ID;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

/// <summary>
/// Attached property <see cref="BindableColumnsProperty"/> for <see cref="DataGrid"/> intended
/// for measurements only. Regenerates columns from a <see cref="ObservableCollection{IdDeviceColumn}"/>
/// whenever the collection changes.
/// </summary>
public static class DataGridColumnsBehavior
{
    public static readonly DependencyProperty BindableColumnsProperty =
        DependencyProperty.RegisterAttached(
            "BindableColumns",
            typeof(ObservableCollection<IdDeviceColumn>),
            typeof(DataGridColumnsBehavior),
            new PropertyMetadata(null, OnBindableColumnsChanged));

    // Stores the active collection-changed handler so it can be unsubscribed when
    // BindableColumns is reset (e.g. on navigation or device switch). Prevents stale
    // handlers from firing when the old collection receives further modifications
    // after the grid has been rebound to a new collection.
    private static readonly DependencyProperty ColumnsChangedHandlerProperty =
        DependencyProperty.RegisterAttached(
            "ColumnsChangedHandler",
            typeof(NotifyCollectionChangedEventHandler),
            typeof(DataGridColumnsBehavior));

    public static void SetBindableColumns(DependencyObject element, ObservableCollection<IdDeviceColumn>? value)
        => element.SetValue(BindableColumnsProperty, value);

    public static ObservableCollection<IdDeviceColumn>? GetBindableColumns(DependencyObject element)
        => (ObservableCollection<IdDeviceColumn>?)element.GetValue(BindableColumnsProperty);

    private static void OnBindableColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On any element other than a DataGrid, the property is stored but has no effect.
        if (d is not DataGrid dataGrid) return;

        // Unsubscribe from the old collection to prevent stale handler firing on further mutations.
        if (e.OldValue is ObservableCollection<IdDeviceColumn> oldCol)
        {
            if (dataGrid.GetValue(ColumnsChangedHandlerProperty) is NotifyCollectionChangedEventHandler oldHandler)
            {
                oldCol.CollectionChanged -= oldHandler;
                dataGrid.ClearValue(ColumnsChangedHandlerProperty);
            }
        }

        // When the new value is null, the old collection is only unsubscribed and the existing
        // columns stay as they are.
        if (e.NewValue is ObservableCollection<IdDeviceColumn> newColumns)
        {
            // The grid is built once now, since the handler only reacts to later changes.
            UpdateColumns(dataGrid, newColumns);

            // The lambda captures this grid and this collection and ignores the event args, so any
            // add, remove, move, replace or reset rebuilds every column from scratch.
            NotifyCollectionChangedEventHandler handler = (_, _) => UpdateColumns(dataGrid, newColumns);
            // The exact delegate instance is kept on the grid because a newly created lambda would
            // not match it and could not be removed from the old collection later.
            dataGrid.SetValue(ColumnsChangedHandlerProperty, handler);
            newColumns.CollectionChanged += handler;
        }
    }

    /// <summary>
    /// Generates DataGridTextColumn / DataGridCheckBoxColumn / DataGridTextColumn based on
    /// <see cref="IdDeviceColumn.ColumnType"/>. For Numeric columns a StringFormat="N{DecimalPlaces}"
    /// is applied.
    /// </summary>
    private static void UpdateColumns(DataGrid dataGrid, ObservableCollection<IdDeviceColumn> columns)
    {
        // This removes every column, including any declared in XAML. An empty collection leaves
        // the grid with no columns.
        dataGrid.Columns.Clear();

        foreach (var col in columns)
        {
            DataGridColumn colEl;
            switch (col.ColumnType)
            {
                case IdDeviceColumnType.Numeric:
                    // "N" plus DecimalPlaces adds group separators and fixed decimals, e.g.
                    // DecimalPlaces 2 shows 1234.5 as "1,234.50" under en-US.
                    colEl = new DataGridTextColumn
                    {
                        Header = col.Header,
                        Binding = new Binding(col.Binding) { StringFormat = $"N{col.DecimalPlaces}" },
                        IsReadOnly = col.IsReadOnly
                    };
                    break;
                case IdDeviceColumnType.Checkbox:
                    colEl = new DataGridCheckBoxColumn
                    {
                        Header = col.Header,
                        Binding = new Binding(col.Binding),
                        IsReadOnly = col.IsReadOnly
                    };
                    break;
                case IdDeviceColumnType.Date:
                    // "d" is the short date pattern of the binding culture.
                    colEl = new DataGridTextColumn
                    {
                        Header = col.Header,
                        Binding = new Binding(col.Binding) { StringFormat = "d" },
                        IsReadOnly = col.IsReadOnly
                    };
                    break;
                // Any type not listed above falls back to a plain text column.
                default: // String
                    colEl = new DataGridTextColumn
                    {
                        Header = col.Header,
                        Binding = new Binding(col.Binding),
                        IsReadOnly = col.IsReadOnly
                    };
                    break;
            }
            dataGrid.Columns.Add(colEl);
        }
    }
}
