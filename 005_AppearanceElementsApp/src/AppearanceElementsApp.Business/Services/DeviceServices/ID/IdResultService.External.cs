using System.Threading.Tasks;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.ID;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.DeviceServices.ID;

/// <summary>
/// Measurements that come from outside the app (an imported RAA/RAE archive) into the ID table.
/// </summary>
public partial class IdResultService
{
    #region External results

    /// <summary>
    /// Stores an imported ID measurement in the internal vault, numbered after the last stored one, and shows it
    /// when it belongs to the displayed batch. A measurement whose source the internal vault already holds is
    /// skipped, so importing the same archive twice adds nothing. A row the local vault holds too is marked so.
    /// </summary>
    /// <param name="meta">The imported meta.</param>
    /// <param name="component">The imported components.</param>
    /// <param name="module">The module the table shows.</param>
    public async Task AddExternalResultToInternalDb(MeasurementMeta meta, MeasurementComponent component, IdModule module)
    {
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

        var result = ResultConverter.ConvertToResult(meta, component, true);
        if (result is null)
        {
            RLog.Warning("The imported measurement {SourceIdentifier} is not an ID result; it is skipped.", meta.SourceIdentifier);
            return;
        }

        await AddResultInternally(result, module);

        var localVault = await VaultService.GetLocalVault();
        if (localVault?.Identifier is not null
            && await VaultService.GetMeasurementMetaBySourceIdentifier(localVault.Identifier, meta.SourceIdentifier) is not null)
        {
            result.PersistenceStatus = DataPersistenceStatus.Local;
        }
    }

    #endregion
}
