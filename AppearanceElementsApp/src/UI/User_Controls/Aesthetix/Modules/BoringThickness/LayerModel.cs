using CommunityToolkit.Mvvm.ComponentModel;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.BoringThickness;

/// <summary>
/// Represents one layer, tracked as an outer/inner pair of <see cref="CircleModel"/>s
/// plus its thickness and angle.
/// </summary>
public partial class LayerModel : ObservableObject
{
	[ObservableProperty]
	private int _index;

	[ObservableProperty]
	private double _thickness;

	[ObservableProperty]
	private double _angleDegrees;

	[ObservableProperty]
	private bool _isValid = true;

	public CircleModel OuterCircle { get; set; }

	public CircleModel InnerCircle { get; set; }

	/// <summary>
	/// CircleModel returns false for this property, so code holding either type can tell which one
	/// it has.
	/// </summary>
	public bool IsLayerRow => true;
}
