using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.BoringThickness;

/// <summary>
/// Represents an ellipse tracked by the boring thickness module. An ellipse may be circular
/// (<see cref="ScaleX"/> == <see cref="ScaleY"/>) or scaled differently per axis.
/// All raw positions and radii are stored in pixel coordinates so an ellipse can be overlaid
/// on the captured image using per-axis pixel scales.
/// </summary>
public partial class CircleModel : ObservableObject
{
	[ObservableProperty]
	private int _order;

	[ObservableProperty]
	private int _displayIndex;

	[ObservableProperty]
	private double _imageCenterX;

	[ObservableProperty]
	private double _imageCenterY;

	[ObservableProperty]
	private double _imageRadius;

	public bool IsLayerRow => false;


	/// <summary>Horizontal scale factor (display pixels per image pixel) used when this ellipse is shown on the current tab.</summary>
	public double ScaleX { get; set; } = 1.0D;

	/// <summary>Vertical scale factor (display pixels per image pixel) used when this ellipse is shown on the current tab.</summary>
	public double ScaleY { get; set; } = 1.0D;

	/// <summary>Millimetres per image pixel, shared between the X and Y axes.</summary>
	[ObservableProperty] private double _millimetersPerPixel = 1.0D;

	/// <summary>Horizontal centre of the ellipse in display pixels (as drawn on the current tab).</summary>
	public double CanvasCenterX => ImageCenterX * ScaleX;

	/// <summary>Vertical centre of the ellipse in display pixels (as drawn on the current tab).</summary>
	public double CanvasCenterY => ImageCenterY * ScaleY;

	/// <summary>Horizontal radius of the ellipse in display pixels (as drawn on the current tab).</summary>
	public double CanvasRadius => ImageRadius * ScaleX;

	/// <summary>
	/// Millimetre view of ImageCenterX: 200 px at 0.05 mm/px reads as 10 mm, and setting 10 mm
	/// stores 200 px.
	/// </summary>
	public double CenterX
	{
		get => ImageCenterX * MillimetersPerPixel;
		set
		{
			double value1 = value / MillimetersPerPixel;
			// The comparison is in pixel units, so a value that maps to the current pixel position
			// raises no change.
			if (!value1.Equals(ImageCenterX))
			{
				ImageCenterX = value1;
				OnPropertyChanged(nameof(CenterX));
			}
		}
	}

	public double CenterY
	{
		get => ImageCenterY * MillimetersPerPixel;
		set
		{
			double value1 = value / MillimetersPerPixel;
			if (!value1.Equals(ImageCenterY))
			{
				ImageCenterY = value1;
				OnPropertyChanged(nameof(CenterY));
			}
		}
	}

	/// <summary>
	/// Converted with the same MillimetersPerPixel as the centre, so the result is only exact when
	/// pixels are square.
	/// </summary>
	public double Radius
	{
		get => ImageRadius * MillimetersPerPixel;
		set
		{
			double value1 = value / MillimetersPerPixel;
			if (!value1.Equals(ImageRadius))
			{
				ImageRadius = value1;
				OnPropertyChanged(nameof(Radius));
			}
		}
	}

	/// <summary>
	/// Keeps the millimetre view in step when the pixel value is set directly.
	/// </summary>
	partial void OnImageCenterXChanged(double oldValue, double newValue)
	{
		OnPropertyChanged(nameof(CenterX));
	}

	partial void OnImageCenterYChanged(double oldValue, double newValue)
	{
		OnPropertyChanged(nameof(CenterY));
	}

	partial void OnImageRadiusChanged(double oldValue, double newValue)
	{
		OnPropertyChanged(nameof(Radius));
	}

	/// <summary>
	/// All three millimetre values depend on the scale, so all three are re-raised even though no
	/// pixel value changed.
	/// </summary>
	partial void OnMillimetersPerPixelChanged(double oldValue, double newValue)
	{
		OnPropertyChanged(nameof(CenterX));
		OnPropertyChanged(nameof(CenterY));
		OnPropertyChanged(nameof(Radius));
	}
}
