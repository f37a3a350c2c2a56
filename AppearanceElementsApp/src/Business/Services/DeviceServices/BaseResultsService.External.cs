using AppearanceElementsApp.Models;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.DeviceServices;

public partial class BaseResultsService<TResult, TModule>
{
    #region External results

    /// <summary>
    /// Adds a measurement that comes from outside the internal vault (an imported archive, the local database) to
    /// the internal vault, numbered after the last stored one, and shows it when it belongs to the displayed batch.
    /// A measurement whose source the internal vault already holds is skipped, so importing the same archive twice
    /// adds nothing. A row the local vault holds too is marked so.
    /// </summary>
    /// <param name="meta">The measurement's meta.</param>
    /// <param name="component">The measurement's components.</param>
    /// <param name="module">The module the table shows.</param>
    public async Task AddExternalResultToInternalDb(MeasurementMeta meta, MeasurementComponent component, TModule module)
    {
        // Without a source identifier the duplicate check cannot run, so such a measurement is
        // never imported.
        if (meta?.SourceIdentifier is null || component is null)
        {
            return;
        }

        var internalVault = await VaultService.GetInternalVault();
        if (internalVault?.Identifier is null
            || await VaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, meta.SourceIdentifier) is not null)
        {
            return;
        }

        // The third argument asks for a deep copy, so the stored row shares no objects with the
        // component passed in.
        var result = ResultConverter.ConvertToResult(meta, component, true);
        if (result is null)
        {
            RLog.Warning("The measurement {SourceIdentifier} is not a {Result}; it is skipped.", meta.SourceIdentifier, typeof(TResult).Name);
            return;
        }

        await AddResultInternally(result, module);

        // This check runs after AddResultInternally, which marks the row Volatile once it is
        // stored. Setting Local any earlier would be overwritten.
        var localVault = await VaultService.GetLocalVault();
        if (localVault?.Identifier is not null
            && await VaultService.GetMeasurementMetaBySourceIdentifier(localVault.Identifier, meta.SourceIdentifier) is not null)
        {
            result.PersistenceStatus = DataPersistenceStatus.Local;
        }
    }

    #endregion
}
