using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

/// <summary>
/// Turns the points of a graph of the ID page (edge spread, line spread, MTF) into the points of a polyline, with
/// the values growing upwards. The polyline is meant to stretch its points over its area (<c>Stretch="Fill"</c>).
/// </summary>
[ValueConversion(typeof(IEnumerable<GraphPoint>), typeof(PointCollection))]
public sealed class GraphPointsToPointCollectionConverter : IValueConverter
{
    #region IValueConverter

    /// <inheritdoc/>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IEnumerable<GraphPoint> points
            ? new PointCollection(points.Select(point => new Point(point.X, -point.Y)))
            : new PointCollection();

    /// <inheritdoc/>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        DependencyProperty.UnsetValue;

    #endregion
}
