using AppearanceElementsApp.Models.Tams;

namespace AppearanceElementsApp.Business.Services.DeviceServices.Tams;

/// <summary>
/// The rows of the TAMS table as the module view models ask for them, and their deletion.
/// </summary>
public partial class TamsResultService
{
    #region Rows

    /// <summary>
    /// Returns the results shown in the table: those with the given source identifiers, or all of them when
    /// none are given; with <paramref name="selectedOnly"/> only the rows whose selector is checked.
    /// </summary>
    public IEnumerable<TamsCompositeResult> GetMeasurements(IReadOnlyCollection<string>? sourceIdentifiers, bool selectedOnly)
    {
        // A null list means all results, but an empty list matches none. ToList takes a snapshot,
        // so later cache changes do not alter what the caller enumerates.
        return CompositeResultCache.Fetch()
            .Where(result => sourceIdentifiers is null || sourceIdentifiers.Contains(result.SourceId))
            .Where(result => !selectedOnly || result.IsSelected)
            .ToList();
    }

    /// <summary>
    /// Deletes a result from the internal vault and from the table, closes its details when they are open
    /// and refreshes the table.
    /// </summary>
    public async Task DeleteResult(TamsCompositeResult compositeResult)
    {
        var internalVault = await VaultService.GetInternalVault();
        // Without an internal vault the row is still removed from the table below.
        if (internalVault?.Identifier is not null)
        {
            var meta = await VaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, compositeResult.SourceId);
            if (meta is not null)
            {
                await VaultService.DeleteMeasurement(internalVault.Identifier, meta);
            }
        }

        if (RemoveItem(compositeResult))
        {
            // The page count drops by one only when the row was actually in the table.
            UpdatePageVariables(-1);
        }

        // Compared by source identifier, so the open details close even if they hold another
        // instance of the same result.
        if (ExpandedResult?.SourceId == compositeResult.SourceId)
        {
            ExpandResult(null);
        }

        await RefreshDataCascade(CurrentModule);
    }

    #endregion
}
