using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

/// <summary>
/// What the database viewer tells the TAMS module (registered with the other messages while the module is active):
/// measurements copied from the local vault into the table, measurements deleted there, and metas edited there.
/// </summary>
public abstract partial class TamsModuleBaseViewModel : IRecipient<TamsDbResultAddedMessage>,
    IRecipient<TamsDbResultRemovedMessage>, IRecipient<TamsExternalDbResultUpdatedMessage>
{
    #region Database viewer messages

    /// <summary>
    /// Adds a measurement of the local vault to the table and the internal vault. The viewer sends the selected
    /// measurements one after the other from its worker thread, which waits here, so they are added in order.
    /// </summary>
    public void Receive(TamsDbResultAddedMessage message)
    {
        try
        {
            // Blocks until the measurement is stored, so the viewer's next message is handled only
            // after this one. GetResult rethrows the original exception unwrapped, and the catch
            // logs it.
            _resultsService.AddExternalResultToInternalDb(message.Value.Meta, message.Value.Component, _resultsService.CurrentModule)
                .GetAwaiter().GetResult();
        }
        catch (Exception exception)
        {
            // Meta may be null here, so the log reads it conditionally.
            RLog.Error(exception, "Adding the database measurement {SourceIdentifier} to the table failed.", message.Value.Meta?.SourceIdentifier);
        }
    }

    /// <summary>Marks the table's row of a measurement deleted from the local vault as kept only here.</summary>
    public void Receive(TamsDbResultRemovedMessage message)
    {
        // A row that is not in the table is ignored.
        if (_resultsService.FindItem(result => result.SourceId == message.Value) is { } result)
        {
            // The row stays in the table but no longer has a vault copy behind it.
            result.PersistenceStatus = DataPersistenceStatus.Volatile;
        }
    }

    /// <summary>Puts a meta edited in the local vault into the table's row and the internal vault.</summary>
    public void Receive(TamsExternalDbResultUpdatedMessage message)
    {
        // Not awaited, so the sender is not held up. UpdateFromDatabase catches and logs its own
        // failures.
        AsyncHelper.RunAndForget(UpdateFromDatabase(message.Value));
    }

    /// <summary>Stores the edited meta in the internal vault and reloads the table's batches and pages.</summary>
    private async Task UpdateFromDatabase(TamsCompositeResult result)
    {
        try
        {
            await _resultsService.UpdateResultMetaInInternalDb(result);
            // Runs after the vault write so the reloaded batches and pages show the edited meta.
            await _resultsService.RefreshDataCascade(_resultsService.CurrentModule, true, false, false);
        }
        catch (Exception exception)
        {
            RLog.Error(exception, "Updating the table from the database measurement {SourceId} failed.", result.SourceId);
        }
    }

    #endregion
}
