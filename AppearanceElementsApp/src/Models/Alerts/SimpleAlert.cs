/*
 * Holds an alert's header, description and read flag as observable properties. Each constructor
 * treats a header or description starting with "LOC" as a key into the WPF application resources,
 * and uses any other text as given.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.Models.Alerts;
public partial class SimpleAlert : ObservableObject
{
    [ObservableProperty]
    private string _header;
    [ObservableProperty]
    private string _description;
    [ObservableProperty]
    private bool _isRead;

    public SimpleAlert (string headerKey, string descriptionKey)
    {
        // A "LOC" key needs a running WPF Application. A key with no resource gives a null value
        // rather than an exception.
        Header = headerKey.StartsWith("LOC") ? System.Windows.Application.Current.Resources[headerKey]?.ToString() : headerKey;
        Description = descriptionKey.StartsWith("LOC") ? System.Windows.Application.Current.Resources[descriptionKey]?.ToString() : descriptionKey;
    }

    public SimpleAlert(string headerKey, string descriptionKey, object arg)
    {
        Header = headerKey.StartsWith("LOC") ? System.Windows.Application.Current.Resources[headerKey]?.ToString() : headerKey;
        // The resource text is used as a format string, so a resource "Saved {0}" with arg 3 gives
        // "Saved 3". A plain description is kept unformatted, and arg is ignored.
        Description = descriptionKey.StartsWith("LOC") ? string.Format((string)System.Windows.Application.Current.Resources[descriptionKey], arg) : descriptionKey;
    }

    public SimpleAlert(string headerKey, string descriptionKey, object[] args)
    {
        Header = headerKey.StartsWith("LOC") ? System.Windows.Application.Current.Resources[headerKey]?.ToString() : headerKey;
        // The array elements fill {0}, {1} and so on, in order.
        Description = descriptionKey.StartsWith("LOC") ? string.Format((string)System.Windows.Application.Current.Resources[descriptionKey], args) : descriptionKey;
    }
}
