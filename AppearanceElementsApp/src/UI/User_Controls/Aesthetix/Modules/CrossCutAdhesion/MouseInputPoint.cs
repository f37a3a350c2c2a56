/*
 * A point with observable screen-space and image-space coordinates, plus the marker look used to
 * draw it: shape, rotation, pointer offset and brush, which defaults to red. IsPlaced records
 * whether a position has been assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.CrossCutAdhesion
{
    public partial class MouseInputPoint : ObservableObject
    {
        [ObservableProperty] private string _name;

        [ObservableProperty] private Point _screenSpaceCoord;

        [ObservableProperty] private Point _imageSpaceCoord;

        [ObservableProperty] private Point _mousePointerOffset;

        [ObservableProperty] private PointShape _shapeType;

        [ObservableProperty] private double _rotation;
        [ObservableProperty] private bool _debugEnabled;
        [ObservableProperty] private bool _isPlaced;
        [ObservableProperty] private SolidColorBrush _shapeBrushColor = new(Colors.Red);
    }
}
