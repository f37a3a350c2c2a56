/*
 * View model for a database result viewer. It loads the local vaults and serves paged, filtered
 * and sorted measurement metadata to the view, which listens for DbRefresh. It also imports,
 * updates and deletes measurements, sending each change to the Aesthetix result service or, for a
 * TAMS device, out as messenger messages. Initialize must run first: until SelectedVault is set,
 * paging returns nothing and the commands do nothing. DbUpdatedMessage is received only between
 * OnActivated and OnDeactivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Models.Base;
using Jalsavo.Vault.Database.Exceptions;
using AesthetixResultService = AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix.AesthetixResultService;

namespace AppearanceElementsApp.UI.User_Controls.DbResultViewer;

public partial class DbResultViewerControlViewModel : ObservableRecipient,
    IRecipient<DbUpdatedMessage>
{
    public delegate void DbRefreshEvent();

    /// <summary>
    /// Raised when the listed metadata may be stale: when the search text changes, after a batch of
    /// deletions, and on DbUpdatedMessage. It carries no data, so handlers reload through
    /// LoadPagedMeasurementMetaDataWithPredicates.
    /// </summary>
    public event DbRefreshEvent DbRefresh;

    /// <summary>
    /// Both services are resolved while fields are initialized, so the container must be configured
    /// before this view model is constructed.
    /// </summary>
    private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();

    private readonly IAesthetixModuleService _moduleService = Ioc.Resolve<IAesthetixModuleService>();

    [ObservableProperty]
    private bool _isPopOut;

    [ObservableProperty]
    private IEnumerable<Vault> _vaults;

    [ObservableProperty]
    private int _vaultsCount;

    /// <summary>
    /// Set from a background thread whenever SelectedMeasurementMeta changes; it holds the full
    /// measurement, including its data.
    /// </summary>
    [ObservableProperty]
    private MeasurementComponent _selectedMeasurement;

    [ObservableProperty]
    private MeasurementMeta _selectedMeasurementMeta;

    /// <summary>
    /// Multi-selection used by import and delete; null or empty makes both commands return without
    /// doing anything.
    /// </summary>
    [ObservableProperty]
    private IEnumerable<MeasurementMeta> _selectedMeasurementMetas;

    [ObservableProperty]
    private Vault _selectedVault;

    /// <summary>
    /// Number of pages of MetaPageSize items that match the current search, never below 1 once
    /// computed.
    /// </summary>
    [ObservableProperty]
    private int _metaPageCount;

    /// <summary>
    /// Used only to compute MetaPageCount; the page size actually fetched is the pageCount the
    /// caller passes to the loading method.
    /// </summary>
    [ObservableProperty]
    private int _metaPageSize = 100;

    [ObservableProperty]
    private string _searchQuery;

    public DbResultViewerControlViewModel()
    {
    }

    /// <summary>
    /// Lists the vaults, materialised once with ToList, and selects the one named "default", or
    /// null if none has that name. A vault that is already open shows a warning; any other
    /// exception propagates to the caller.
    /// </summary>
    public async Task Initialize()
    {
        try
        {
            var vaultService = Ioc.Resolve<IVaultService>();

            var vaults = (await vaultService.GetVaults("local")).ToList();

            Vaults = vaults;

            VaultsCount = vaults.Count;

            SelectedVault = vaults.FirstOrDefault(v => v.Name == "default");
        }
        catch (VaultFileAccessException)
        {
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Vault_Unable_To_Open_Database_Already_Open", MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Loads the full measurement in a fire-and-forget background task so the UI thread is not
    /// blocked. A missing vault file shows an error dialog and is logged.
    /// </summary>
    partial void OnSelectedMeasurementMetaChanged(MeasurementMeta value)
    {
        AsyncHelper.RunAndForget(AsyncHelper.RunInThread(async () =>
        {
            try
            {
                var vaultService = Ioc.Resolve<IVaultService>();

                // Reads the properties rather than the value argument, so the load uses whatever
                // is selected when the task runs.
                if (SelectedVault?.Identifier != null)
                {
                    if (SelectedMeasurementMeta?.MeasurementIdentifier != null)
                    {
                        SelectedMeasurement = await vaultService.GetMeasurement(SelectedVault.Identifier,
                            SelectedMeasurementMeta.MeasurementIdentifier, true);
                    }
                }
            }
            catch (VaultFileNotFoundException fileEx)
            {
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Vault_Unable_To_Load_File", new object[] { fileEx.Filename }, MessageIcons.Critical);

                RLog.Error(fileEx, $"Unable to load {fileEx.Filename} from database.");
            }
        }));
    }

    partial void OnSearchQueryChanged(string value)
    {
        // The filter itself is not applied here; BuildSearchPredicate reads SearchQuery when the
        // view reloads.
        DbRefresh?.Invoke();
    }

    [RelayCommand]
    [LogCommand]
    private async Task AddMeasurementsToTable()
    {
        // Runs the import on a worker thread, and the command stays busy until the import
        // finishes.
        await AsyncHelper.RunInThread(ImportSelectedMeasurements);
    }

    [RelayCommand]
    [LogCommand]
    private async Task DeleteSelectedMeasurements()
    {
        // Asks for one confirmation for the whole selection, using the singular or plural text,
        // then deletes items one at a time. An exception stops the remaining deletions and is only
        // logged, and DbRefresh is not raised in that case.
        try
        {
            var vaultService = Ioc.Resolve<IVaultService>();

            if (SelectedVault?.Identifier != null && SelectedMeasurementMetas != null && SelectedMeasurementMetas.Any())
            {
                var measurementsMessageKey = SelectedMeasurementMetas.Count() == 1
                    ? "LOC_Delete_From_DB_Confirmation"
                    : "LOC_Delete_From_DB_Confirmation_Multiple";

                if (_dialogService.ShowYesNoMessageBox("LOC_Warning", measurementsMessageKey, MessageBoxImage.Warning))
                {
                    foreach (var meta in SelectedMeasurementMetas)
                    {
                        // Entries without an Identifier are skipped without notice.
                        if (meta?.Identifier != null)
                        {
                            await vaultService.DeleteMeasurement(SelectedVault.Identifier, meta);

                            // For Aesthetix, the matching in-memory result is kept but marked
                            // Volatile. For TAMS, listeners are told the source identifier that
                            // was removed.
                            if (DeviceService.Instance.CurrentDevice is AesthetixDevice)
                            {
                                var aesResult = AesthetixResultService.Instance.FindItem(m =>
                                    m.SourceId == meta.SourceIdentifier);

                                if (aesResult != null)
                                {
                                    aesResult.PersistenceStatus = DataPersistenceStatus.Volatile;
                                }
                            }
                            else if (DeviceService.Instance.CurrentDevice is TamsDeviceAdaptor)
                            {
                                StrongReferenceMessenger.Default.Send(new TamsDbResultRemovedMessage(meta.SourceIdentifier));
                            }
                        }
                    }

                    DbRefresh?.Invoke();
                }
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error deleting measurements from the database.");
        }
    }

    [RelayCommand]
    [LogCommand]
    private async Task UpdateMeasurementMeta(MeasurementMeta measurementMeta)
    {
        try
        {
            var vaultService = Ioc.Resolve<IVaultService>();

            await vaultService.UpdateMeasurementMeta(SelectedVault.Identifier, measurementMeta);

            var measurement = await vaultService.GetMeasurementBySourceIdentifier(SelectedVault?.Identifier, measurementMeta.SourceIdentifier, false);

            if (measurement != null)
            {
                if (DeviceService.Instance.CurrentDevice is AesthetixDevice)
                {
                    var resultConverter = Ioc.Resolve<IMeasurementResultConverter<AesthetixCompositeResult>>();

                    var measurementResult = resultConverter.ConvertToResult(measurementMeta, measurement, true);

                    if (measurementResult != null)
                    {
                        measurementResult.PersistenceStatus = DataPersistenceStatus.Local;

                        // Update external db

                        try
                        {
                            // The inner try lets a failure while syncing the internal result store
                            // be logged on its own, without skipping the outer steps.
                            await AesthetixResultService.Instance.UpdateResultMetaInInternalDb(measurementResult);

                            if (measurementMeta.ModuleIdentifier != null)
                            {
                                // Guid.Parse throws on a malformed identifier; the inner catch
                                // logs it.
                                var module = _moduleService.GetModuleById(Guid.Parse(measurementMeta.ModuleIdentifier));

                                if (module != null)
                                {
                                    // Both branches refresh the module cascade. A result with a
                                    // batch that differs from the selected batch link's name
                                    // (case-insensitive) is then removed from the result service.
                                    // For example, batch "B2" is removed when "b1" is selected,
                                    // while a null batch or "b1" with "B1" selected is kept.
                                    if (measurementResult.Batch == null || string.Equals(measurementResult.Batch,
                                            AesthetixResultService.Instance.SelectedBatchLink?.Name,
                                            StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        await AesthetixResultService.Instance.RefreshDataCascade(module, true, false, false);
                                    }
                                    else
                                    {
                                        await AesthetixResultService.Instance.RefreshDataCascade(module, true, false, false);

                                        AesthetixResultService.Instance.RemoveItem(measurementResult);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            RLog.Error(e, "Error updating external database result.");
                        }
                    }
                }
                else if (DeviceService.Instance.CurrentDevice is TamsDeviceAdaptor)
                {
                    var resultConverter = Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>();

                    var measurementResult = resultConverter.ConvertToResult(measurementMeta, measurement, true);

                    if (measurementResult != null)
                    {
                        measurementResult.PersistenceStatus = DataPersistenceStatus.Local;

                        StrongReferenceMessenger.Default.Send(new TamsExternalDbResultUpdatedMessage(measurementResult));
                    }
                }
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error updating measurement meta.");
        }
    }

    /// <summary>
    /// Shows a progress window whose cancellation token is checked before each item, so cancelling
    /// stops between items and never mid-item. The finally block closes the window after success,
    /// cancellation or error.
    /// </summary>
    private async Task ImportSelectedMeasurements()
    {
        if (SelectedMeasurementMetas == null || !SelectedMeasurementMetas.Any())
        {
            return;
        }

        var progressHandler = _dialogService.ShowProgressWindow("LOC_Importing", ["LOC_Importing_Measurements"]);

        progressHandler.CancellationTokenSource = new CancellationTokenSource();

        var cancellationToken = progressHandler.CancellationTokenSource.Token;

        var vaultService = Ioc.Resolve<IVaultService>();

        // A double, so the division yields fractions: with 4 items the progress goes 0.25, 0.5,
        // 0.75, 1.0. Progress advances only for measurements that were found, so a missing one
        // leaves the bar short of 1.
        double steps = SelectedMeasurementMetas.Count() * 1.0;
        var currentStep = 1;

        try
        {
            foreach (var meta in SelectedMeasurementMetas)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                var measurement =
                    await vaultService.GetMeasurement(SelectedVault.Identifier,
                        meta.MeasurementIdentifier, true);

                if (measurement != null)
                {
                    if (DeviceService.Instance.CurrentDevice is AesthetixDevice)
                    {
                        // Aesthetix items without a module identifier, or whose module is not
                        // found, are not imported and give no notice.
                        if (meta.ModuleIdentifier != null)
                        {
                            var module = _moduleService.GetModuleById(Guid.Parse(meta.ModuleIdentifier));

                            if (module != null)
                            {
                                await AesthetixResultService.Instance.AddExternalResultToInternalDb(meta, measurement,
                                    module);
                            }
                        }
                    }
                    else if (DeviceService.Instance.CurrentDevice is TamsDeviceAdaptor)
                    {
                        StrongReferenceMessenger.Default.Send(new TamsDbResultAddedMessage(new DbMeasurementContainer(meta, measurement)));
                    }

                    progressHandler.SetProgress(currentStep++ / steps, 0);
                }
            }
        }
        catch (Exception e)
        {
            RLog.Error(e, "Error importing measurements.");
        }
        finally
        {
            progressHandler.Close();
        }
    }

    /// <summary>
    /// A null or empty query matches every row. Otherwise a row matches when its Name, Batch or
    /// Project contains the query, and null or empty fields never match. The expression reads
    /// SearchQuery through this instance when it is evaluated, not when it is built.
    /// </summary>
    private Expression<Func<MeasurementMeta, bool>> BuildSearchPredicate()
    {
        return m =>
            string.IsNullOrEmpty(SearchQuery)
            || (!string.IsNullOrEmpty(m.Name) && m.Name.Contains(SearchQuery ?? ""))
            || (!string.IsNullOrEmpty(m.Batch) && m.Batch.Contains(SearchQuery ?? ""))
            || (!string.IsNullOrEmpty(m.Project) && m.Project.Contains(SearchQuery ?? ""));
    }

    protected override void OnActivated()
    {
        // The strong messenger keeps this instance alive while it is registered, so the unregister
        // in OnDeactivated is what releases it.
        StrongReferenceMessenger.Default.RegisterAll(this);

        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        StrongReferenceMessenger.Default.UnregisterAll(this);

        base.OnDeactivated();
    }

    public void Receive(DbUpdatedMessage message)
    {
        DbRefresh?.Invoke();
    }

    /// <summary>
    /// Returns an empty result when no vault is selected. Sort names that are not listed fall back
    /// to SourceTimestamp. Null text sorts as an empty string, and a missing timestamp is treated
    /// as the current time.
    /// </summary>
    public async Task<IEnumerable<MeasurementMeta>> LoadPagedMeasurementMetaDataWithPredicates(string sortColumn, bool ascending, int startIndex, int pageCount)
    {
        if (SelectedVault?.Identifier == null)
        {
            return [];
        }

        var vaultService = Ioc.Resolve<IVaultService>();

        Expression<Func<MeasurementMeta, object>> orderPredicate = sortColumn switch
        {
            "Name" => m => m.Name ?? "",
            "Batch" => m => m.Batch ?? "",
            "Project" => m => m.Project ?? "",
            "Comments" => m => m.Comments ?? "",
            "SourceTimestamp" => m => m.SourceTimestamp ?? DateTimeOffset.Now,
            _ => m => m.SourceTimestamp ?? DateTimeOffset.Now
        };

        var predicate = BuildSearchPredicate();

        // Recomputes the page count with the same predicate before fetching, so the pager and the
        // page agree on the filter.
        await GetMeasurementMetaCount(predicate);

        var result = await vaultService.GetMeasurementsMetas(SelectedVault.Identifier,
            predicate,
            orderPredicate, ascending,
            startIndex, pageCount);

        // Materialised so that the ModuleName values written below stay on the objects that are
        // returned, rather than on a fresh enumeration.
        var resultList = result.ToArray();

        // Get module name

        foreach (var measurementMeta in resultList)
        {
            // Falls back to "Unknown" when the identifier is not a GUID or no module has that
            // identifier.
            measurementMeta.ModuleName = Guid.TryParse(measurementMeta.ModuleIdentifier, out var moduleId)
                ? _moduleService.GetModuleById(moduleId)?.DisplayName ?? "Unknown"
                : "Unknown";
        }

        return resultList;
    }

    /// <summary>
    /// Leaves MetaPageCount unchanged when no vault is selected.
    /// </summary>
    public async Task GetMeasurementMetaCount(Expression<Func<MeasurementMeta, bool>> predicate = null)
    {
        var vaultService = Ioc.Resolve<IVaultService>();
        if (SelectedVault?.Identifier != null)
        {
            var count = await vaultService.GetMeasurementsMetaCount(SelectedVault.Identifier, predicate);

            // Rounds up, so 250 matches at size 100 give 3 pages. Zero matches give 0, which the
            // next check raises to 1.
            MetaPageCount = (int)Math.Ceiling(count / (float)MetaPageSize);

            if (MetaPageCount <= 0)
            {
                MetaPageCount = 1;
            }
        }
    }
}
