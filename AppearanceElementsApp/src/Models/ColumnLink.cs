/*
 * Observable pairing of a column mapping name with a hidden flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models;

public partial class ColumnLink : ObservableObject
{
    [ObservableProperty] private string _mappingName;
    [ObservableProperty] private bool _isHidden;

    public ColumnLink(string mappingName, bool isHidden)
    {
        // Sets the fields directly, so construction raises no change notifications.
        _mappingName = mappingName;
        _isHidden = isHidden;
    }
}
