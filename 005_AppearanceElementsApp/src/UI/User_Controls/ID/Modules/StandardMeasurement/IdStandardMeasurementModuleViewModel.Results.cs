namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

public partial class IdStandardMeasurementModuleViewModel
{
    /// <summary>Whether the table holds results that can be exported.</summary>
    private bool HasResults => _resultsService.CachedCompositeResults.Count > 0;
}
