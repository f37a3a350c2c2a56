namespace AppearanceElementsApp.Models.Enums;

/// <summary>
/// Lifecycle states of an Aesthetix "Multiple Measures" acquisition run.
/// </summary>
public enum MultiMeasureStates
{
	/// <summary>No Multiple Measures run is armed or in flight.</summary>
	Idle,

	/// <summary>A run is in progress.</summary>
	Running,

	/// <summary>A stop was requested and the run is winding down before returning to <see cref="Idle"/>.</summary>
	Stopping
}
