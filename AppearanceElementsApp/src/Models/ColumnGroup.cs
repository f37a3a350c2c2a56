/*
 * Observable named group of column mapping names with a visibility flag, built either empty or
 * from given values.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models;

public partial class ColumnGroup : ObservableObject
{
    [ObservableProperty] private string _groupName =string.Empty;
    [ObservableProperty] private List<string> _columnMappingNames =new();
    [ObservableProperty] private bool _isVisible = true;

    public ColumnGroup()
    {
    }

    public ColumnGroup(string groupName, List<string> columnMappingNames, bool isVisible = true)
    {
        GroupName = groupName;
        // Keeps the caller's list instance, not a copy.
        ColumnMappingNames = columnMappingNames;
        IsVisible = isVisible;
    }
}
