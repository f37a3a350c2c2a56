using static AppearanceElementsApp.Backend.Data_Management.Graphing;

namespace AppearanceElementsApp.Business.Services.Plot3D;

/// <summary>
/// The 3D plot's view — camera position and rotation, slider, shader, colour scheme,
/// thresholds and viewport shape — as captured for rendering a <see cref="_3DPlotData"/> again.
/// </summary>
public sealed record Plot3DViewState
{
	/// <summary>
	/// All members are init-only, so a captured view never changes afterwards. A with-expression
	/// derives a changed copy, and members left unset keep the defaults below.
	/// </summary>
	public float XPosition { get; init; }
	public float YPosition { get; init; }

	/// <summary>The plot's initial distance from the camera.</summary>
	public float ZPosition { get; init; } = -4000;

	public float XRotation { get; init; }
	public float YRotation { get; init; } = -45;
	public float ZRotation { get; init; }

	public double ZSliderPosition { get; init; } = 30;
	public float? ZModifier { get; init; }

	public string Shader { get; init; } = "Simple";
	public string ColourScheme { get; init; } = "Rainbow";

	public bool OffsetToggle { get; init; }
	public bool ScaleLock { get; init; }
	public float LowerThreshold { get; init; }
	public float UpperThreshold { get; init; }

	/// <summary>The plot viewport's width over its height.</summary>
	public double ViewportAspect { get; init; } = 4.0 / 3;
}
