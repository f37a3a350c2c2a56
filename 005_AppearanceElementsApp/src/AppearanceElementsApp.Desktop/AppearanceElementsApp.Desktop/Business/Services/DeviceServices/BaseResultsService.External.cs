using AppearanceElementsApp.Models;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace AppearanceElementsApp.Business.Services.DeviceServices;

public partial class BaseResultsService<TResult, TModule>
{
    #region External results

    /// <summary>
    /// Adds a measurement that comes from outside the internal vault (an imported file, the local database) to the
    /// table and the internal vault, once: a measurement whose source the internal vault already holds is skipped.
    /// The row is marked as stored locally when the local vault holds it too.
    /// </summary>
    public async Task AddExternalResultToInternalDb(MeasurementMeta meta, MeasurementComponent component, TModule module)
    {
        var internalVault = await VaultService.GetInternalVault();
        if (internalVault?.Identifier is null || meta.SourceIdentifier is null
            || await VaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier, meta.SourceIdentifier, false) != null)
        {
            return;
        }

        var result = ResultConverter.ConvertToResult(meta, component);
        if (result is null)
        {
            return;
        }

        await AddResultInternally(result, module);

        var localVault = await VaultService.GetLocalVault();
        if (localVault?.Identifier is not null
            && await VaultService.GetMeasurementBySourceIdentifier(localVault.Identifier, meta.SourceIdentifier, false) != null)
        {
            result.PersistenceStatus = DataPersistenceStatus.Local;
        }
    }

    #endregion
}
