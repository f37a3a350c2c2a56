namespace AppearanceElementsApp.UI.User_Controls.Shared.ResultsDetails;

/// <summary>
/// Distinct "left-vs-right pane ratio" slots of the shared results details component.
/// </summary>
public enum SplitRatioSetting
{
	/// <summary>Results pane (left) vs the details-column container (right).</summary>
	DetailsColumns,

	/// <summary>Boring Thickness image data panel (left) vs the view panel (right).</summary>
	BoringImageData,

	/// <summary>Results preview (left) vs the results rail (right).</summary>
	PreviewResultsRail
}
