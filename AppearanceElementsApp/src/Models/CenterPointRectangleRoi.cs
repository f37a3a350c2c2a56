/*
 * Observable rectangular ROI given by centre point, width and height, serialised to JSON as width,
 * height and centre, with the centre handled by ConstructPointFromJsonConverter.
 */
using AppearanceElementsApp.Business.Converters.JsonConverters;
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System.Windows;

namespace AppearanceElementsApp.Models;

/// <summary>
/// This class is used to store the dimensions and centre point of a rectangular ROI.
/// </summary>
public partial class CenterPointRectangleRoi : ObservableObject
{
    [ObservableProperty]
    [property: JsonProperty("width")]
    private double _width;

    [ObservableProperty]
    [property: JsonProperty("height")]
    private double _height;

    [ObservableProperty]
    [property: JsonProperty("centre")]
    [property: JsonConverter(typeof(ConstructPointFromJsonConverter))]
    private Point _centre;

    /// <summary>
    /// Sets the backing fields directly, so constructing raises no PropertyChanged events.
    /// </summary>
    public CenterPointRectangleRoi(Point centre, double width, double height)
    {
        _width = width;
        _height = height;
        _centre = centre;
    }

    /// <summary>
    /// Point is a struct, so the copy shares no state with this instance; later edits to either do
    /// not affect the other.
    /// </summary>
    public CenterPointRectangleRoi Clone()
    {
        return new CenterPointRectangleRoi(Centre, Width, Height);
    }
}
