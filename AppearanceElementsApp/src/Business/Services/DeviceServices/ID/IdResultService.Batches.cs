using System;
using System.Linq;
using System.Threading.Tasks;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.ID;

namespace AppearanceElementsApp.Business.Services.DeviceServices.ID;

/// <summary>
/// The batch and cell edits of the ID table: the ID page has one module (<see cref="IdModule.Default"/>), so these
/// name no module.
/// </summary>
public partial class IdResultService
{
    #region Batches

    /// <summary>
    /// Adds an empty batch tab and selects it.
    /// </summary>
    /// <param name="batchName">The name of the new batch.</param>
    /// <returns>False when the name is empty or a batch of that name exists (names compare case-insensitively).</returns>
    public Task<bool> AddBatch(string batchName)
    {
        // Whitespace-only names count as empty. The duplicate check ignores case, so "Lot A" is
        // rejected when "lot a" exists.
        if (string.IsNullOrWhiteSpace(batchName)
            || BatchLinks.Any(b => string.Equals(b.Name, batchName, StringComparison.OrdinalIgnoreCase)))
        {
            return Task.FromResult(false);
        }

        CreateEmptyBatch(batchName);
        return Task.FromResult(true);
    }

    /// <summary>
    /// Renames a batch and moves its stored ID measurements to the new name.
    /// </summary>
    public Task RenameBatch(string oldBatchName, string newBatchName) =>
        ChangeBatchName(oldBatchName, newBatchName, IdModule.Default);

    /// <summary>
    /// Deletes a batch with its ID measurements.
    /// </summary>
    public Task DeleteBatch(string batchName) => DeleteBatch(batchName, IdModule.Default);

    #endregion

    #region Cell edits

    /// <summary>
    /// Stores the value the user edited in one cell of a row. The batch and the comment are kept in the
    /// measurement's meta; the other editable columns (distance, user columns) in its components, in the internal
    /// vault and, when the row is stored there too, in the local one. The check box only selects rows and is not stored.
    /// </summary>
    /// <param name="row">The edited row.</param>
    /// <param name="columnName">The binding path of the edited column.</param>
    public async Task UpdateResultField(IdCompositeResult row, string columnName)
    {
        // A null row is ignored. The check box only selects rows, so its edits never reach a
        // vault.
        if (row is null || columnName == nameof(IdCompositeResult.IsChecked))
        {
            return;
        }

        // Batch and comment live in the meta. Returning here leaves the components and vaults
        // untouched for these columns.
        if (columnName is nameof(IdCompositeResult.Batch) or nameof(IdCompositeResult.Comment))
        {
            await UpdatedAllMetaData(row);
            return;
        }

        await UpdateResultInInternalDb(row);
        // The local vault is written only for rows stored there. Other rows change only in the
        // internal vault.
        if (row.PersistenceStatus == DataPersistenceStatus.Local)
        {
            await UpdateResultInExternalDb(row);
        }
    }

    #endregion
}
