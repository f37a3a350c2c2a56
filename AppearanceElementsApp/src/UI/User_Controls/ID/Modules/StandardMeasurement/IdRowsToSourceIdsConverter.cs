using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using AppearanceElementsApp.Models.ID;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

/// <summary>
/// Turns the rows selected in the ID table into their source identifiers, the argument of
/// <c>ExportResultsCommand</c>. The first value is the selection; further values (such as its count) only make the
/// binding update when the selection changes.
/// </summary>
public sealed class IdRowsToSourceIdsConverter : IMultiValueConverter
{
    #region IMultiValueConverter

    /// <inheritdoc/>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
        (values.FirstOrDefault() as IEnumerable)?.OfType<IdCompositeResult>().Select(row => row.SourceId).ToList()
        ?? [];

    /// <inheritdoc/>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
        [DependencyProperty.UnsetValue];

    #endregion
}
