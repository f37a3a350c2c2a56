using System.Collections.Specialized;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

public partial class IdStandardMeasurementModuleViewModel
{
    /// <summary>Whether the table holds results that can be exported.</summary>
    private bool HasResults => _resultsService.CachedCompositeResults.Count > 0;

    /// <summary>The export is possible as soon as the table holds results, and no longer once it is empty.</summary>
    private void OnCachedResultsChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        ExportAndCloseCommand.NotifyCanExecuteChanged();
}
