using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using MemoryHelper = AppearanceElementsApp.Core.Base.Helpers.MemoryHelper;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AppearanceElementsApp.Business.Models;
using Jalsavo.SeltaVex.Logger;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using AppearanceElementsApp.Business.Services.App;

namespace AppearanceElementsApp.Business.Services.DeviceServices;

public partial class BaseResultsService<TResult, TModule>
    : ObservableObject, ICancellableResultsService
    where TResult : class, ICompositeResult, new()
    where TModule : ModuleBase
{
     
     public event EventHandler? BatchLinksUpdated;

    #region struct

    /// <summary>
    /// Null means "build again on next use". SelectedBatchLinkChanged also treats a null predicate
    /// as a batch change.
    /// </summary>
    public Expression<Func<MeasurementMeta, bool>>? SearchPredicate { get; private set; } = null;
    public Expression<Func<MeasurementMeta, bool>>? BatchPredicate { get; private set; } = null;
    
    // Vault caching to avoid repeated expensive queries
    public Jalsavo.DataVault.Entities.Business.Vaults.Vault? CachedInternalVault = null;
    public Jalsavo.DataVault.Entities.Business.Vaults.Vault? CachedLocalVault = null;
    /// <summary>
    /// One expiry serves both cached vaults. MinValue makes the next read query the vault service.
    /// </summary>
    public DateTime VaultCacheExpiry = DateTime.MinValue;
    public readonly TimeSpan VaultCacheTimeout = TimeSpan.FromMinutes(5); // Cache vaults for 5 minutes
    #endregion

    #region fields

    public TModule? CurrentModule;
    public SynchronizedObservableCollectionCache<TResult> CompositeResultCache;

    // Cascading refresh with cancellation support
    private CancellationTokenSource? _currentOperationCancellation;

    // Caller-initiated refreshes (filter changes, pagination, a module switch) may
    // arrive while another cascade is still running. They must not be dropped: this flag
    // is consumed when the running cascade finishes and re-primes the refresh.
    private volatile bool _pendingResultRefresh;

    // While a cascade is running it writes SelectedBatchLink/CurrentPage several times over.
    // Within a cascade those writes only record state; the cascade decides what runs.
    private bool _suppressCascade;
    
    // Serialises the cascading refreshes that every refresh trigger spawns as a
    // fire-and-forget task. Each run cancels whatever token is current and then claims the
    // next one; without this gate two runs interleave on that field.
    private readonly SemaphoreSlim _cascadeOperationLock = new(1, 1);

    [ObservableProperty] private TableBatchLink? _selectedBatchLink = null;
    [ObservableProperty] private PagerLink? _currentPage = null;
    [ObservableProperty] private int _currentPageButtonsOffset = 0;
    [ObservableProperty] private System.Windows.Visibility _decrementByPageLimitButtonVisibility;
    [ObservableProperty] private bool _decrementPageButtonEnabled;
    [ObservableProperty] private bool _goToFirstPageButtonEnabled;
    [ObservableProperty] private bool _goToLastPageButtonEnabled;
    [ObservableProperty] private System.Windows.Visibility _incrementByPageLimitButtonVisibility;
    [ObservableProperty] private bool _incrementPageButtonEnabled;
    [ObservableProperty] private int _pagerTotalMeasurementCount;
    [ObservableProperty] private int _sfGridFrozenRowCount = 0;

    [ObservableProperty] private bool _sortAscending;
    [ObservableProperty] private string? _sortColumnName = null;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private ObservableCollection<TableBatchLink> _batchLinks = [];
    /// <summary>
    /// Rows whose Batch is null are listed under this localized name, so the name itself never
    /// matches a stored batch.
    /// </summary>
    public readonly string DefaultBatchName = Ioc.Resolve<ILocalizationService>().GetStringFromKey("LOC_Undefined") ?? "Undefined";

    [ObservableProperty] private ObservableCollection<PagerLink> _measurementPages = [];
    [ObservableProperty] private int _measurementPageCount = 1;
    [ObservableProperty] private int _measurementPageSize = 10;
    [ObservableProperty] private int _pagerButtonLimit = 10;
    [ObservableProperty] private SuppressibleObservableCollection<TResult> _cachedCompositeResults = new();
    [ObservableProperty] private TResult? _expandedResult;

    // Set once the service has shut down. Cascade runs queued behind the service
    // operation lock can outlive the page.
    private volatile bool _shuttingDown;

    /// <summary>
    /// The batch name that SearchPredicate was built for. It is compared with the selection to
    /// detect a batch change.
    /// </summary>
    private string? _lastCachedBatchName;
    /// <summary>
    /// The Guid string of the module the batch list was loaded for. A different module forces a
    /// batch refresh.
    /// </summary>
    private string? _currentModuleId;
    /// <summary>
    /// When true, the next page recount jumps back to the first page.
    /// </summary>
    private bool _shouldResetPaging = true;

    /// <summary>
    /// Outside a cascade, a new batch selection recounts the pages, which then reloads the results.
    /// </summary>
    partial void OnSelectedBatchLinkChanged(TableBatchLink? value)
    {
        if (_suppressCascade)
            return;

        _ = RefreshDataCascade(CurrentModule, forceBatchRefresh: false, forcePageRefresh: true, forceResultRefresh: false);
    }

    partial void OnCurrentPageChanged(PagerLink? oldValue, PagerLink? newValue)
    {
        if (_suppressCascade)
        {
            // Inside a cascade the page change is only recorded; the cascade refreshes the results afterwards.
            if (newValue is not null && SelectedBatchLink is not null)
                SelectedBatchLink.LastPagerLink = newValue;

            // The finally block of the running cascade turns this flag into one more result
            // refresh after it releases the lock.
            _pendingResultRefresh = true;
            return;
        }

        // A null page counts as index 0. Moving from index 2 to index 5 gives a delta of 3.
        var delta = (newValue?.Index ?? 0) - (oldValue?.Index ?? 0);
        UpdatePageButtons(delta);

        // Page change should only refresh results, not cascade through batches and pages
        _ = RefreshDataCascade(CurrentModule, forceBatchRefresh: false, forcePageRefresh: false, forceResultRefresh: true);
    }

    /// <summary>
    /// A new page size changes the page count, so the pages are recounted before the results
    /// reload.
    /// </summary>
    partial void OnMeasurementPageSizeChanged(int value)
    {
        if (_suppressCascade)
            return;

        _ = RefreshDataCascade(CurrentModule, forceBatchRefresh: false, forcePageRefresh: true, forceResultRefresh: false);
    }

    /// <summary>
    /// Cancels in-flight cascade work and stops accepting new refreshes. Called by the
    /// result page when it leaves the screen.
    /// </summary>
    public void CancelRunningOperations()
    {
        // The flag is set first so that no new cascade starts. Cancel reaches only the token of
        // the run that holds it now.
        _shuttingDown = true;
        _currentOperationCancellation?.Cancel();
    }

    // Rows stored in the vault by others are not shown until the table refreshes. A row this
    // service stored itself, or one the table already holds, needs no refresh.
    private void VaultServiceMeasurementAdded(object? sender, string sourceIdentifier)
    {
        // TryRemove both checks and consumes the mark, so each write by this service is ignored
        // exactly once.
        if (_recentInternalAdds.TryRemove(sourceIdentifier, out _))
            return;

        if (CompositeResultCache.FirstOrDefault(result => result.SourceId == sourceIdentifier) is not null)
            return;

        // Recounts the pages and reloads the current page. The batch list is reloaded only if the
        // module changed.
        _ = RefreshDataCascade(CurrentModule, forceBatchRefresh: false, forcePageRefresh: true);
    }

    #endregion
    
    // Source identifiers this service itself just stored in the internal vault, and should
    // ignore when the vault announces them.
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte> _recentInternalAdds = new();

    public readonly IVaultService VaultService;
    protected readonly IMeasurementResultConverter<TResult> ResultConverter; 

    #region constructor

    public BaseResultsService(IVaultService vaultService,
        IMeasurementResultConverter<TResult> resultConverter)
    {
        VaultService = vaultService;
        VaultService.MeasurementAdded += VaultServiceMeasurementAdded;
        ResultConverter = resultConverter;
        ResultsServices.Register(this);
    }

    #endregion
    #region NEW: Cascading Data Refresh Methods

    /// <summary>
    /// Defers the refreshes requested through <see cref="CascadeOrDefer"/> until the returned
    /// scope is disposed. One refresh then runs for everything that was recorded.
    /// </summary>
    public System.IAsyncDisposable BeginDeferredRefresh(TModule module)
    {
        // Scopes may nest. Only disposing the outermost one runs the refresh.
        _deferredRefresh.Enter();
        return new DeferredRefreshScope(this, module);
    }

    /// <summary>
    /// The module is taken when the scope begins, and the deferred refresh runs for that module.
    /// </summary>
    private sealed class DeferredRefreshScope : System.IAsyncDisposable
    {
        private readonly BaseResultsService<TResult, TModule> _service;
        private readonly TModule _module;
        private bool _disposed;

        public DeferredRefreshScope(BaseResultsService<TResult, TModule> service, TModule module)
        {
            _service = service;
            _module = module;
        }

        public async System.Threading.Tasks.ValueTask DisposeAsync()
        {
            // Without this guard, a second dispose would leave the deferred state a second time.
            if (_disposed) return;
            _disposed = true;

            if (!_service._deferredRefresh.Leave(out var needsBatches, out var needsResults))
                return; // A nested scope is still open.

            // When nothing was recorded, disposing runs no refresh at all.
            if (needsBatches || needsResults)
                await _service.RefreshDataCascade(_module, forceBatchRefresh: needsBatches, forcePageRefresh: false, forceResultRefresh: needsResults);
        }
    }
    
    /// <summary>
    /// Centralized data refresh method that cascades through the necessary steps
    /// Batch selection → Page calculation → Grid data
    /// </summary>
    public Task RefreshDataCascade(TModule module, bool forceBatchRefresh = false, bool forcePageRefresh = false, bool forceResultRefresh = false)
    {
        // After shutdown, every refresh request returns a completed task and does nothing.
        if (_shuttingDown) return Task.CompletedTask;

        // Runs on the thread pool, so the wait on the lock and the vault queries never block the
        // caller. The property-change handlers discard the returned task.
        return Task.Run(() =>
            RunRefreshDataCascade(module, forceBatchRefresh, forcePageRefresh, forceResultRefresh));
    }

    private async Task RunRefreshDataCascade(
        TModule module, bool forceBatchRefresh, bool forcePageRefresh, bool forceResultRefresh)
    {
        // Only one run passes this point at a time. A later run waits here instead of being
        // dropped.
        await _cascadeOperationLock.WaitAsync();
        try
        {
            // While this is set, the SelectedBatchLink, CurrentPage and MeasurementPageSize
            // handlers start no cascade of their own. Otherwise each write this run makes would
            // queue another run behind the lock.
            _suppressCascade = true;

            // A forced result refresh is the cascade's own final step, so any result update being deferred collapses
            // into it.
            if (forceResultRefresh)
                _pendingResultRefresh = false;

            // Cancel any in-flight operation before starting a new one
            _currentOperationCancellation?.Cancel();
            // This token is the one CancelRunningOperations cancels.
            _currentOperationCancellation = new CancellationTokenSource();

            var cancellationToken = _currentOperationCancellation.Token;

            IsLoading = true;

            // Step 1: Check if we need to refresh batches (module change or explicit request)
            var moduleId = ((ModuleBase?)module)?.Guid.ToString();
            // A null module gives a null id, so switching from no module to a module also reloads
            // the batches.
            if (_currentModuleId != moduleId || forceBatchRefresh)
            {
                _currentModuleId = moduleId;
                // The cached predicates captured the old module id and would keep filtering by it.
                InvalidatePredicateCache();
                _shouldResetPaging = true;

                await RefreshBatches(cancellationToken);
                forcePageRefresh = true; // Always refresh pages when batches change
            }

            // Step 2: Check if we need to refresh pages (batch change or explicit request)
            if (forcePageRefresh || SelectedBatchLinkChanged())
            {
                // Only reset paging if batch actually changed, not just any batch change
                if (SelectedBatchLinkChanged())
                {
                    _shouldResetPaging = true;
                }

                // The search predicate captures the batch name as a value, so a new batch needs a
                // new predicate.
                InvalidatePredicateCache();
                await RefreshPages(cancellationToken);
                forceResultRefresh = true; // Always refresh results when pages change
            }
            else
            {
                // With no recount in this run, the next recount keeps the current page instead of
                // jumping to the first.
                _shouldResetPaging = false;
            }


            // Step 3: Always refresh results at the end (this is the actual data display)
            if (forceResultRefresh)
                await RefreshResults(cancellationToken);
        }
        finally
        {
            // The flag is cleared and the lock released before the pending refresh starts, so that
            // run can take the lock.
            IsLoading = false;
            _suppressCascade = false;
            _cascadeOperationLock.Release();

            // A result update requested while this cascade was running was deferred to here.
            if (_pendingResultRefresh)
            {
                _pendingResultRefresh = false;
                // Not awaited. The new run queues on the lock by itself, and this finally block
                // does not wait for it.
                RefreshDataCascade(CurrentModule, forceBatchRefresh: false, forcePageRefresh: false, forceResultRefresh: true);
            }
        }
    }

    /// <summary>
    /// Requests a result refresh. It runs at once when no cascade is running; otherwise the running
    /// cascade picks it up when it finishes.
    /// </summary>
    protected async Task RequestResultRefresh(TModule module)
    {
        // The flag is set before the check, so a cascade that takes the lock in between still
        // picks up the refresh when it finishes. A CurrentCount above 0 means no run holds the
        // lock; the run started here clears the flag itself.
        _pendingResultRefresh = true;
        if (_cascadeOperationLock.CurrentCount > 0)
            await RefreshDataCascade(module, forceBatchRefresh: false, forcePageRefresh: false, forceResultRefresh: true);
    }

    /// <summary>
    /// Runs a refresh, or only records it while a deferred refresh scope is open.
    /// </summary>
    private async Task CascadeOrDefer(TModule module, bool forceBatchRefresh = false, bool forceResultRefresh = false)
    {
        // Record returns true while a deferred scope is open, and the request is then only
        // remembered.
        if (_deferredRefresh.Record(forceBatchRefresh, forceResultRefresh))
            return;

        await RefreshDataCascade(module, forceBatchRefresh, forcePageRefresh: false, forceResultRefresh);
    }

    private readonly object _itemsLock = new object(); // Thread safety for batch updates
    private readonly DeferredRefreshState _deferredRefresh = new();
    /// <summary>
    /// Serialises every vault write of a row: adds, component rewrites and metadata rewrites.
    /// SemaphoreSlim is not reentrant, so a method holding the gate must not call another method
    /// that takes it.
    /// </summary>
    private readonly SemaphoreSlim _rowWriteGate = new(1, 1);

    /// <summary>
    /// Check if the selected batch link has actually changed
    /// </summary>
    private bool SelectedBatchLinkChanged()
    {
        // A null predicate has not been built since the last invalidation, so the pages are
        // recounted as if the batch had changed.
        if (SearchPredicate is null) return true;

        var currentBatchName = SelectedBatchLink?.Name;
        return _lastCachedBatchName != currentBatchName;
    }

    /// <summary>
    /// Refreshes batch links (thread-safe). The default batch is placed at the top of the list.
    /// </summary>
    private async Task RefreshBatches(CancellationToken cancellationToken)
    {
        // Filters by module only, so the list covers every batch of the module.
        var searchPredicate = GetOrCreateBatchPredicate();
        var batches = await GetBatches(searchPredicate, cancellationToken);

        // On cancellation or a failed query, the previous list stays.
        if (cancellationToken.IsCancellationRequested || batches is null)
            return;

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            // Builds a new collection with the default batch first. UpdateBatchLinksCollection
            // skips the default name, so it is listed once. The old selected link is not in the
            // new collection, so UpdateBatchLinksCollection selects the link with the same name
            // again.
            BatchLinks = [new TableBatchLink(DefaultBatchName)];
            UpdateBatchLinksCollection(batches);
        });
    }

    /// <summary>
    /// Refreshes pages (optimized vault queries)
    /// </summary>
    private async Task RefreshPages(CancellationToken cancellationToken)
    {
        var searchPredicate = GetOrCreateSearchPredicate();
        var internalVault = await GetCachedInternalVault();
        if (internalVault?.Identifier is null || cancellationToken.IsCancellationRequested)
            return;

        // The total counts only rows of the current module and the selected batch.
        var totalCount = await VaultService.GetMeasurementsMetaCount(internalVault.Identifier, searchPredicate);

        if (cancellationToken.IsCancellationRequested)
            return;

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            UpdatePageVariablesOptimized(totalCount);
        });
    }

    /// <summary>
    /// Refreshes results
    /// </summary>
    private async Task RefreshResults(CancellationToken cancellationToken)
    {
        var searchPredicate = GetOrCreateSearchPredicate();
        // Before any page is set, page index 0 is loaded.
        var currentPage = CurrentPage ?? new PagerLink("1", 0);

        // Page index 2 with a page size of 10 loads rows 20 to 29.
        await LoadMeasurementData(
            startIndex: currentPage.Index * MeasurementPageSize,
            measurementCount: MeasurementPageSize,
            SortAscending,
            SortColumnName,
            searchPredicate: searchPredicate,
            cancellationToken);
    }

    /// <summary>
    /// Loads one page of results from the internal vault and shows it in the grid
    /// </summary>
    private async Task LoadMeasurementData(
        int startIndex,
        int measurementCount,
        bool orderAscending,
        string? orderColumn,
        Expression<Func<MeasurementMeta, bool>> searchPredicate,
        CancellationToken cancellationToken)
    {
        try
        {
            var internalVault = await GetCachedInternalVault();
            if (internalVault?.Identifier is null || cancellationToken.IsCancellationRequested)
                return;

            Expression<Func<MeasurementMeta, object>> orderBy;
            // Any other column name, or none, sorts by SourceTimestamp. Null text sorts as an
            // empty string, and a null timestamp sorts as the time the query runs.
            switch (orderColumn)
            {
                case "Name":
                    orderBy = m => m.Name ?? "";
                    break;
                case "Batch":
                    orderBy = m => m.Batch ?? "";
                    break;
                case "Project":
                    orderBy = m => m.Project ?? "";
                    break;
                case "SourceTimestamp":
                default:
                    orderBy = m => m.SourceTimestamp ?? DateTimeOffset.Now;
                    break;
            }

            var metas = (await VaultService.GetMeasurementsMetas(
                internalVault.Identifier,
                searchPredicate,
                orderBy,
                orderAscending,
                startIndex,
                measurementCount)).ToList();

            // A superseded run leaves the grid showing the rows it already had.
            if (cancellationToken.IsCancellationRequested)
                return;

            var compositeResults = await LoadMeasurementComponentsBatch(internalVault.Identifier, metas, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
                return;

            // The grid's collection is changed only on the UI thread.
            await Application.Current.Dispatcher.InvokeAsync(() => UpdateResultsCollection(compositeResults));
        }
        catch (OperationCanceledException ex)
        {
            RLog.Info(ex, "Loading the results was cancelled.");
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "LoadMeasurementDataOptimized has failed");
        }
    }

    /// <summary>
    /// Cached predicate invalidation
    /// </summary>
    private void InvalidatePredicateCache()
    {
        SearchPredicate = null;
        BatchPredicate = null;
    }

    /// <summary>
    /// Get or create cached batch predicate
    /// </summary>
    private Expression<Func<MeasurementMeta, bool>> GetOrCreateBatchPredicate()
    {
        if (BatchPredicate is null)
        {
            // Copied to a local, so the expression captures the value now rather than the field as
            // it stands when the vault evaluates it.
            var moduleId = _currentModuleId;
            BatchPredicate = m =>
                m.ModuleIdentifier == moduleId;
        }
        return BatchPredicate;
    }

    /// <summary>
    /// Identifies the batch whose rows are on screen — module plus batch.
    /// </summary>
    public string? CurrentViewSignature => $"{_currentModuleId}|{SelectedBatchLink?.Name}";

    /// <summary>
    /// Builds the predicate for the rows of the current module and selected batch, the same
    /// condition the grid is loaded with.
    /// </summary>
    public Expression<Func<MeasurementMeta, bool>>? BuildCurrentViewPredicate()
    {
        var moduleId = _currentModuleId;
        if (moduleId is null) return null;

        if (SelectedBatchLink is null)
            return m => m.ModuleIdentifier == moduleId;

        // The default batch name stands for rows with a null batch and is never matched as a
        // literal name.
        if (SelectedBatchLink.Name != DefaultBatchName)
        {
            var batchName = SelectedBatchLink.Name;
            return m => m.ModuleIdentifier == moduleId && m.Batch == batchName;
        }

        return m => m.ModuleIdentifier == moduleId && m.Batch == null;
    }

    /// <summary>
    /// Get or create cached search predicate (optimized for indexed queries)
    /// </summary>
    private Expression<Func<MeasurementMeta, bool>> GetOrCreateSearchPredicate()
    {
        if (SearchPredicate is null)
        {
            var moduleId = _currentModuleId;
            // Remembered so SelectedBatchLinkChanged can tell when the predicate belongs to
            // another batch.
            _lastCachedBatchName = SelectedBatchLink?.Name;

            if (SelectedBatchLink is null)
            {
                SearchPredicate = m =>
                    m.ModuleIdentifier == moduleId;
            }
            else if (SelectedBatchLink.Name != DefaultBatchName)
            {
                var batchName = SelectedBatchLink.Name;
                SearchPredicate = m =>
                    m.ModuleIdentifier == moduleId &&
                    m.Batch == batchName;
            }
            else
            {
                SearchPredicate = m =>
                    m.ModuleIdentifier == moduleId &&
                    m.Batch == null;
            }
        }
        return SearchPredicate;
    }


    // Batch and Page handling
      private int GetMeasurementPageCount(int measurementCount, int measurementPageSize)
    {
        // 25 measurements with a page size of 10 give 3 pages. 0 measurements give 0, which
        // callers raise to 1.
        return (int)Math.Ceiling((float)measurementCount / (float)measurementPageSize);
    }
    
    #endregion
    /// <summary>
    /// The batch exists only in the list; nothing is stored. The next batch reload drops it unless
    /// some row has been given that batch. Names are compared ignoring case. Selecting the new
    /// batch starts a page refresh when no cascade is running.
    /// </summary>
    public void CreateEmptyBatch(string batchName)
    {
        // Don't create invalid batch names
        if (string.IsNullOrWhiteSpace(batchName))
            return;
            
        // Check if batch already exists
        if (BatchLinks.Any(b => string.Equals(b.Name, batchName, StringComparison.OrdinalIgnoreCase)))
            return;
            
        // Create and add new batch
        var newBatch = new TableBatchLink(batchName);
        BatchLinks.Add(newBatch);
        
        // Select the new batch
        SelectedBatchLink = newBatch;
        
        // Notify listeners
        OnBatchLinksUpdated();
    }
    
    public async Task ChangeBatchName(string oldBatchName, string newBatchName, TModule module)
    {
        // Update manage rows batch name
        var matchingOldBatches = BatchLinks.Where(bl =>
            string.Equals(bl.Name, oldBatchName, StringComparison.OrdinalIgnoreCase));
        
        // Prevent duplicate batch names (case-insensitive)
        if (BatchLinks.Any(bl =>
            string.Equals(bl.Name, newBatchName, StringComparison.OrdinalIgnoreCase)))
        {
            var existingBatch = BatchLinks.First(b => b.Name == oldBatchName);
            BatchLinks.Remove(existingBatch);
        }
        
        foreach (var batchLink in matchingOldBatches)
        {
            batchLink.Name = newBatchName;
        }

        // Collect the vault items of the old batch
        var internalVault = await VaultService.GetInternalVault();
        var itemsToRename = new List<TResult>();
        if (internalVault?.Identifier is not null)
        {
            var batchItems = await VaultService.GetMeasurementsMetas(
                internalVault.Identifier,
                m => m.Batch == oldBatchName,
                m => m.SourceTimestamp ?? DateTimeOffset.Now,
                true, 0, 0);

            foreach (var meta in batchItems)
            {
                if (meta.MeasurementIdentifier == null) continue;
                
                // Get the full measurement and convert 
                var measurement = await VaultService.GetMeasurement(
                    internalVault.Identifier,
                    meta.MeasurementIdentifier,
                    false);
                    
                var gridItem = ResultConverter.ConvertToResult(meta, measurement, asDeepCopy: true);
                if (gridItem is not null)
                {
                    itemsToRename.Add(gridItem);
                }
            }
        }

        // The default batch is stored as an empty batch name
        var targetBatchName = newBatchName.Equals(DefaultBatchName, StringComparison.OrdinalIgnoreCase)
            ? ""
            : newBatchName;
        
        var ownsMeasurements = false;
        foreach (var item in itemsToRename)
        {
            // Rows already in the target batch are not rewritten.
            if (item.Batch != targetBatchName)
            {
                item.Batch = targetBatchName;
                await UpdatedAllMetaData(item);
                ownsMeasurements = true;
            }
        }

        // The batch list and the pager are stale after a rename that changed data.
        if (ownsMeasurements)
            await RefreshDataCascade(module, forceBatchRefresh: true);
        
        // The list change is announced even when no stored row was renamed.
        BatchLinksUpdated?.Invoke(this, EventArgs.Empty);
    }

public async Task DeleteBatch(string batchName, TModule module)
{
    if (string.IsNullOrWhiteSpace(batchName))
        return;

    var isDefaultBatch = string.Equals(batchName, DefaultBatchName, StringComparison.OrdinalIgnoreCase);

    // Remove items when possible without modifying our collection
    var itemsToRemove = CachedCompositeResults
        .Where(r => r.ModuleId == _currentModuleId &&
            (isDefaultBatch
                ? string.IsNullOrWhiteSpace(r.Batch) ||
                  string.Equals(r.Batch, DefaultBatchName, StringComparison.OrdinalIgnoreCase)
                : string.Equals(r.Batch, batchName, StringComparison.OrdinalIgnoreCase)))
        .ToList();

    // Rows leave the grid before the vault delete runs.
    foreach (var item in itemsToRemove)
        RemoveItem(item);

    // Delete from vault
    var vault = await GetCachedInternalVault();
    if (vault?.Identifier is not null)
    {
        // Matches what the grid shows for this module — see GetOrCreateSearchPredicate.
        Expression<Func<MeasurementMeta, bool>> deletePredicate = isDefaultBatch
            ? m => m.Batch == null && m.ModuleIdentifier == _currentModuleId
            : m => m.Batch == batchName && m.ModuleIdentifier == _currentModuleId;

        await VaultService.DeleteMeasurements(vault.Identifier, deletePredicate);
    }

    // Remove batch from UI
    var batchToRemove = BatchLinks.FirstOrDefault(b => string.Equals(b.Name, batchName, StringComparison.OrdinalIgnoreCase));
    if (batchToRemove is not null)
    {
        // If the removed link was selected, the first link is selected instead. That setter starts
        // its own page refresh, which waits on the cascade lock like the full refresh below.
        BatchLinks.Remove(batchToRemove);

        // Only reassign if selected was removed
        if (SelectedBatchLink == batchToRemove)
            SelectedBatchLink = BatchLinks.FirstOrDefault();
    }

    // Trigger a complete refresh cascade
    await RefreshDataCascade(module, forceBatchRefresh: true);
}

    #region methods

    /// <summary>
    /// Adds the batches that are not in the list yet and keeps the selection valid.
    /// The default batch is never added from the new list.
    /// </summary>
    public void UpdateBatchLinksCollection(List<TableBatchLink> newBatches)
    {
        // Only add what is truly new. Re-adding an existing link would hand the grid
        // the same entry twice.
        var toAdd = newBatches
            .Where(p => BatchLinks.All(l => !string.Equals(p.Name, l.Name, StringComparison.OrdinalIgnoreCase)
                                         && p.Name != DefaultBatchName))
            .ToList();
        // Names are compared ignoring case, so "batch a" is not added beside an existing "Batch
        // A". The default name is compared exactly.
        foreach (var batch in toAdd)
            BatchLinks.Add(batch);

        // The selected link is missing after BatchLinks was replaced. A link with the same name is
        // preferred, then the first link.
        if (SelectedBatchLink is not null && !BatchLinks.Contains(SelectedBatchLink))
        {
            // Prefer a link with the same name over recreating the same batch manually.
            var previousName = SelectedBatchLink.Name;
            SelectedBatchLink = BatchLinks.FirstOrDefault(link => string.Equals(link.Name, previousName, StringComparison.OrdinalIgnoreCase))
                                 ?? BatchLinks.FirstOrDefault();
        }
        else if (SelectedBatchLink is null && BatchLinks.Any())
        {
            // After RefreshBatches, the first link is the default batch.
            SelectedBatchLink = BatchLinks.First();
        }

        OnBatchLinksUpdated();
    }
    
#region smart method

    /// <summary>
    /// OPTIMIZED: Batch discovery using targeted queries instead of loading all vault data
    /// </summary>
    private async Task<List<TableBatchLink>?> GetBatches(Expression<Func<MeasurementMeta, bool>> searchPredicate, CancellationToken cancellationToken)
    {
        try
        {
            var internalVault = await GetCachedInternalVault();
            if (internalVault?.Identifier is null || cancellationToken.IsCancellationRequested)
                return null;

            // OPTIMIZED: Use smaller batches for batch discovery (we only need distinct values)
            var batchSize = 500; // Smaller batches since we're just collecting batch names
            // Case is ignored, so "Line1" and "line1" are listed once, spelled as first met.
            var distinctBatches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var offset = 0;
            var hasMore = true;

            // Reads pages of 500 rows, at most 10 queries or 5000 rows. After the fifth query the
            // offset is 2500; if 10 or fewer distinct batches have been found by then, the scan
            // stops. A batch found only in later rows is not listed.
            while (hasMore && offset < 5000) // Reduced max iterations
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;

                  var metaBatch = (await VaultService.GetMeasurementsMetas(
                    internalVault.Identifier,
                    searchPredicate,
                    m => m.SourceTimestamp ?? DateTimeOffset.Now,
                    true,
                    offset,
                    batchSize)).ToList();

                // A page shorter than 500 rows means the vault has no more rows.
                hasMore = metaBatch.Count == batchSize;

                // Extract batch values and build distinct set
                foreach (var meta in metaBatch)
                {
                    // A null batch is kept as one entry and becomes the default link below.
                    distinctBatches.Add(meta.Batch);
                }

                offset += batchSize;

                // OPTIMIZATION: If we have found many batches already and recent batches are empty,
                // we can likely stop early since batches are usually sorted by most recent
                if (offset > 2000 && distinctBatches.Count <= 10)
                {
                    // We likely have the main batches, continue for a bit more to be safe
                    // but stop after 5000 records max for performance
                    break;
                }
            }

            if (cancellationToken.IsCancellationRequested)
                return null;

            // Convert to sorted UI objects
            var sortedBatches = distinctBatches.OrderBy(x => x).ToList();
            
            var batchLinks = new List<TableBatchLink>();
            if (sortedBatches.Count > 0)
            {
                batchLinks.AddRange(sortedBatches.Select(batchName =>
                    batchName is not null ? new TableBatchLink(batchName) : new TableBatchLink(DefaultBatchName)));
            }
            else
            {
                // An empty vault still lists the default batch.
                batchLinks.Add(new TableBatchLink(DefaultBatchName));
            }
            
            return batchLinks;
        }
        catch (OperationCanceledException ex)
        {
            RLog.Info(ex, "Loading the table batch links was cancelled.");
            return null;
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "GetBatchesOptimized failed");
            return null;
        }
    }

    private void UpdatePageVariablesOptimized(int totalCount)
    {
        PagerTotalMeasurementCount = totalCount;
        // 25 rows with a page size of 10 give 3 pages, and no rows still give 1 page. Unless
        // paging is reset, the current page is kept, so saving an edit does not jump back to page
        // 1. The page is moved only when it no longer exists: index 4 with 3 pages left becomes
        // index 2, labelled "3".
        MeasurementPageCount = totalCount > 0 ? GetMeasurementPageCount(totalCount, MeasurementPageSize) : 1;
        
        // Preserve paging state during refresh cycles (like from dialog saves)
        if (CurrentPage is null || _shouldResetPaging)
        {
            CurrentPageButtonsOffset = 0; // Start buttons from beginning
            CurrentPage = new PagerLink("1", 0); // Reset to first page and update button visuals
            _shouldResetPaging = false; // Reset the flag
        }
        else if (CurrentPage.Index >= MeasurementPageCount)
        {
            // Only force to last page if current page is no longer valid
            CurrentPage = new PagerLink((MeasurementPageCount).ToString(), Math.Max(0, MeasurementPageCount - 1));
        }
        
        // Always update pager button states after data changes
        UpdatePageButtons(delta: 0);
    }

    /// <summary>
    /// Invoke blocks the calling thread until the update has run on the UI thread.
    /// </summary>
    public void UpdatePageButtons(int delta)
    {
        // Marshal to dispatcher thread
        Application.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                var startIndex = CurrentPageButtonsOffset;
                DecrementByPageLimitButtonVisibility = startIndex == 0 ? Visibility.Collapsed : Visibility.Visible;

                // The visible window: offset 10, limit 10 and 25 pages give indices 10 to 19, with
                // both arrows shown. With 15 pages the window is 10 to 14 and the forward arrow
                // collapses.
                var endIndex = startIndex + (PagerButtonLimit - 1);
                if (endIndex > MeasurementPageCount - 1)
                    endIndex = MeasurementPageCount - 1;

                IncrementByPageLimitButtonVisibility = endIndex == MeasurementPageCount - 1 ? Visibility.Collapsed : Visibility.Visible;

                // Add the missing pages of the visible range, keeping the collection ordered by page index
                for (var pageIndex = startIndex; pageIndex < endIndex + 1; pageIndex++)
                {
                    if (MeasurementPages.All(e => e.Index != pageIndex))
                        MeasurementPages.Insert(MeasurementPages.Count(e => e.Index < pageIndex), new PagerLink($"{(pageIndex + 1)}", pageIndex));
                }

                // Create visible range
                var newRange = MeasurementPages.Where(e => e.Index >= startIndex && e.Index <= endIndex).ToList();

                // Find items to remove
                var removed = MeasurementPages.Where(e => e.Index < startIndex || e.Index > endIndex).ToList();

                PagerLink? nextPage;

                // Chooses the batch's last page moved by delta. Past the window it clamps to the
                // last visible page, and before the window to the first. With a window of 0 to 9,
                // last page 9 and delta 1, page 9 stays selected.
                if (SelectedBatchLink?.LastPagerLink != null && SelectedBatchLink.LastPagerLink.Index + delta > endIndex)
                    nextPage = newRange.LastOrDefault(e => e.Index <= endIndex);
                else if (SelectedBatchLink?.LastPagerLink != null && SelectedBatchLink.LastPagerLink.Index + delta < startIndex)
                    nextPage = newRange.FirstOrDefault(e => e.Index >= startIndex);
                else
                    nextPage = newRange.FirstOrDefault(e => 
                        SelectedBatchLink?.LastPagerLink != null && 
                        e.Index == (SelectedBatchLink.LastPagerLink.Index + delta));

                // The fallbacks are the first visible page, then a new first page.
                CurrentPage = nextPage ?? newRange.FirstOrDefault() ?? new PagerLink("1", 0);
                if (SelectedBatchLink is not null)
                    SelectedBatchLink.LastPagerLink = CurrentPage;

                foreach (var item in removed)
                    MeasurementPages.Remove(item);

                // Notify UI that collection changed
                OnPropertyChanged(nameof(MeasurementPages));

                var index = CurrentPage?.Index ?? 0;

                DecrementPageButtonEnabled = index != 0;
                GoToFirstPageButtonEnabled = index != 0;

                // With a single page, index 0 is also the last index, so all four buttons are
                // disabled.
                IncrementPageButtonEnabled = index != MeasurementPageCount - 1;
                GoToLastPageButtonEnabled = index != MeasurementPageCount - 1;
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "UpdatePageButtons failed.");
            }
        });
    }

    /// <summary>
    /// delta is the change in stored rows. 30 rows with a page size of 10 become 31 after an add,
    /// giving 4 pages.
    /// </summary>
    public void UpdatePageVariables(int delta)
    {
        PagerTotalMeasurementCount += delta;

        var count = GetMeasurementPageCount(PagerTotalMeasurementCount, MeasurementPageSize);
        MeasurementPageCount = count < 1 ? 1 : count;

        // UpdatePageButtons now handles its own dispatcher marshaling
        UpdatePageButtons(delta: 0);
    }

    /// <summary>
    /// Loads the measurement links in small concurrent batches and converts each measurement to a grid item
    /// </summary>
    private async Task<List<TResult>> LoadMeasurementComponentsBatch(
        string vaultId,
        List<MeasurementMeta> metas,
        CancellationToken cancellationToken)
    {
        var compositeResults = new List<TResult>();

        if (!metas.Any() || cancellationToken.IsCancellationRequested)
            return compositeResults;

        // Links are fetched 10 at a time in parallel, and each group is awaited before the next
        // starts. Components are then loaded one at a time.
        const int concurrentLinkQueries = 10;            // Sensible: 10 concurrent queries for speed

        // Create lookup dictionary - each database meta item gets a unique entry
        var measurementLinksDict = new Dictionary<string, List<DbLink>>();

        // Load DB links in batches
        var sourceIdentifiers = metas.Where(m => m.SourceIdentifier is not null).Select(m => m.SourceIdentifier).ToList();
        if (sourceIdentifiers.Any())
        {
            for (var i = 0; i < sourceIdentifiers.Count; i += concurrentLinkQueries)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;

                var batch = sourceIdentifiers.Skip(i).Take(concurrentLinkQueries);
                var linkTasks = batch.Select(async sourceId =>
                {
                    try
                    {
                        var links = await VaultService.GetMeasurementLinks(sourceId);
                        return new { SourceId = sourceId, Links = links?.ToList() };
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup leaves that row's status Unknown; the other rows still
                        // load.
                        RLog.Warning(ex, "Loading the measurement links of {SourceId} failed.", sourceId);
                        return new { SourceId = sourceId, Links = (List<DbLink>?)null };
                    }
                });

                var linkResults = await Task.WhenAll(linkTasks);
                foreach (var result in linkResults)
                {
                    if (result.Links is not null)
                    {
                        measurementLinksDict[result.SourceId] = result.Links;
                    }
                }
            }
        }

        // Load measurement components
        foreach (var meta in metas)
        {
            if (cancellationToken.IsCancellationRequested)
                break;
                
            if (meta.MeasurementIdentifier is null)
                continue;

            try
            {
                var component = await VaultService.GetMeasurement(
                    vaultId: vaultId,
                    measurementIdentifier: meta.MeasurementIdentifier!,
                    loadFiles: false);

                // Convert to grid item
                var gridItem = ResultConverter.ConvertToResult(meta, component, asDeepCopy: true);
                if (gridItem is not null)
                {
                    // Each database meta item gets its own lookup in the dictionary
                    if (meta.SourceIdentifier is not null && measurementLinksDict.TryGetValue(meta.SourceIdentifier, out var dbLinks))
                    {
                        SetPersistenceStatusFromLinks(gridItem, dbLinks);
                    }
                    else
                    {
                        gridItem.PersistenceStatus = DataPersistenceStatus.Unknown;
                    }

                    // Set expansion state for selected item
                    if (gridItem.SourceId == ExpandedResult?.SourceId)
                    {
                        // Every load creates new row instances, so the expansion is carried over
                        // by source id.
                        gridItem.IsDetailsOpen = true;
                    }

                    compositeResults.Add(gridItem);
                }
            }
            catch (Exception ex)
            {
                // Continue with other measurements rather than failing completely
                RLog.Warning(ex, $"Failed to load measurement {meta.MeasurementIdentifier}");
            }
        }

        return compositeResults;
    }

    /// <summary>
    /// Sets persistence status based on database links
    /// </summary>
    private static void SetPersistenceStatusFromLinks(TResult measurement, List<DbLink> dbLinks)
    {
        // Remote storage wins over local storage; otherwise it's volatile (internal storage only)
        if (dbLinks.Any(dbLink => dbLink.VaultLocationType == VaultLocationType.Remote))
        {
            measurement.PersistenceStatus = DataPersistenceStatus.Remote;
            return;
        }

        if (dbLinks.Any(dbLink => dbLink.VaultLocationType == VaultLocationType.Local))
        {
            measurement.PersistenceStatus = DataPersistenceStatus.Local;
            return;
        }

        // An empty link list also ends here.
        measurement.PersistenceStatus = DataPersistenceStatus.Volatile;
    }

    /// <summary>
    /// Updates the results collection (thread-safe)
    /// </summary>
    private void UpdateResultsCollection(List<TResult> compositeResults)
    {
        // Clear expansion state if selected item is no longer visible
        if (compositeResults.All(m => m.SourceId != ExpandedResult?.SourceId))
        {
            // The expanded row is not on the new page, so the expansion and its frozen row are
            // dropped.
            ExpandResult(default);
        }

        // Update the cache - SuppressibleObservableCollection handles batching automatically
        CompositeResultCache.ReplaceRange(compositeResults);

        // Move expanded item to first for better UX
        if (ExpandedResult is not null)
        {
            var expandedItem = CompositeResultCache.FirstOrDefault(r => r.SourceId == ExpandedResult.SourceId);
            if (expandedItem != null)
            {
                var currentIndex = CompositeResultCache.IndexOf(expandedItem);
                if (currentIndex > 0)
                {
                    // The expanded row is kept at index 0, the single frozen row of the grid.
                    CompositeResultCache.Move(currentIndex, 0);
                }
            }
        }

        // Ensure UI updates happen
        CompositeResultCache.UpdateTarget();
    }

    #endregion


    private async Task<Jalsavo.DataVault.Entities.Business.Vaults.Vault?> GetCachedInternalVault()
    {
        // The internal vault is fetched again after 5 minutes, or after InvalidateVaultCache.
        if (CachedInternalVault == null || DateTime.Now > VaultCacheExpiry)
        {
            CachedInternalVault = await VaultService.GetInternalVault();
            VaultCacheExpiry = DateTime.Now.Add(VaultCacheTimeout);
        }
        return CachedInternalVault;
    }
    
    private async Task<Jalsavo.DataVault.Entities.Business.Vaults.Vault?> GetCachedLocalVault()
    {
        if (CachedLocalVault == null || DateTime.Now > VaultCacheExpiry)
        {
            CachedLocalVault = await VaultService.GetLocalVault();
        }
        return CachedLocalVault;
    }
    
    private void InvalidateVaultCache()
    {
        // Called after each add, so the next read fetches the internal vault again.
        CachedInternalVault = null;
        CachedLocalVault = null;
        VaultCacheExpiry = DateTime.MinValue;
    }

    /// <summary>
    /// Notifies that BatchLinks has been updated programmatically (renaming etc)
    /// </summary>
    public void OnBatchLinksUpdated()
    {
        BatchLinksUpdated?.Invoke(this, EventArgs.Empty);
    }
    
    /// <summary>
    /// Expands a result item in the UI, managing event subscriptions and state cleanup
    /// </summary>
    public void ExpandResult(TResult? compositeResult)
    {
        // Clean up the previously expanded item (if any)
        if (compositeResult is not null)
        {
            if (ExpandedResult is INotifyPropertyChanged previousNotifyItem)
                previousNotifyItem.PropertyChanged -= ExpandedResultUpdated;
        }

        // Update the selected item
        ExpandedResult = compositeResult;
        // Subscribing is what makes a SampleImage change on the expanded row write to both vaults.
        if (ExpandedResult is not null)
            ((INotifyPropertyChanged)ExpandedResult).PropertyChanged += ExpandedResultUpdated;
        
        // One frozen row holds the expanded result at the top of the grid.
        SfGridFrozenRowCount = compositeResult != null ? 1 : 0;

        // Move new selected item to first place only if it exists
        if (compositeResult == null) 
            return;

        lock (_itemsLock)
        {
            var currentIndex = CompositeResultCache.IndexOf(compositeResult);
            if (currentIndex > 0)
            {
                CompositeResultCache.Move(currentIndex, 0);
            }
        }

        // Allow derived services to perform additional expansion-specific cleanup
        OnExpandedResultChangedValue(compositeResult);
    }
    
    protected virtual void OnExpandedResultChangedValue(TResult compositeResult) { }
    
    /// <summary>
    /// Releases memory-heavy resources for a specific result item
    /// </summary>
    public void ReleaseResultResources(TResult? compositeResult)
    {
        if (compositeResult is null) return;

        // Use the centralized memory helper
        MemoryHelper.ClearImageSources(compositeResult);
        
        // Reset loaded flags
        compositeResult.FilesLoaded = false;
    }
    
    /// <summary>
    /// Thread-safe atomic add operation for the result cache
    /// </summary>
    public void AddItem(TResult compositeResult)
    {
        lock (_itemsLock)
        {
            // Add new item and remove last if page is full
            if (CompositeResultCache.Count == MeasurementPageSize)
            {
                // Sorting newest first and taking the last item picks the earliest-created row on
                // the page.
                var item = CompositeResultCache.Fetch().OrderByDescending(e => e.DateCreated).LastOrDefault();

                if (item is not null)
                {
                    CompositeResultCache.Remove(item);
                }
            }

            // Insert at 2nd position if cached item exists, otherwise at first position
            if (ExpandedResult is not null && CompositeResultCache.Count > 1)
            {
                // The new row goes below the expanded row, which stays pinned at index 0.
                CompositeResultCache.Insert(1, compositeResult);
            }
            else
            {
                CompositeResultCache.Insert(0, compositeResult);
            }
        }
    }

    /// <summary>
    /// Thread-safe atomic remove operation for the result cache
    /// </summary>
    public bool RemoveItem(TResult compositeResult)
    {
        lock (_itemsLock)
        {
            // Returns whether the row was on the page. Removing a row that is not there changes
            // nothing.
            var contained = CompositeResultCache.Contains(compositeResult);
            CompositeResultCache.Remove(compositeResult);
            return contained;
        }
    }

    /// <summary>
    /// Thread-safe lookup in the result cache
    /// </summary>
    public TResult? FindItem(Func<TResult, bool> predicate)
    {
        lock (_itemsLock)
        {
            return CompositeResultCache.FirstOrDefault(predicate);
        }
    }

    /// <summary>
    /// Thread-safe clear of the result cache
    /// </summary>
    public void ClearCache()
    {
        lock (_itemsLock)
        {
            CompositeResultCache.Clear(true);
        }
    }

    private async void ExpandedResultUpdated(object? sender, PropertyChangedEventArgs e)
    {
        // Only a new sample image triggers the writes: internal vault first, then the local vault.
        if (sender is TResult result && e.PropertyName == "SampleImage")
        {
            await UpdateResultInInternalDb(result);
            await UpdateResultInExternalDb(result);
        }
    }

    /// <summary>
    /// Stores a new measurement in the internal vault and shows it in the table when it belongs
    /// to the displayed module and batch.
    /// </summary>
    public async Task AddResultInternally(TResult compositeResult, TModule module)
    {
        var featureFlags = Ioc.Resolve<IFeatureFlagService>();
        // When a feature is off, its values are cleared before storing, so they are neither shown
        // nor stored.
        if (!featureFlags.IsEnabled("Cie") && compositeResult is AesthetixCompositeResult cieResult)
        {
            cieResult.CieL = null;
            cieResult.CieY = null;
        }

        if (!featureFlags.IsEnabled("MicroPeaks") && compositeResult is AesthetixCompositeResult peaksResult)
        {
            peaksResult.MicroPeaksData = null;
        }

        await AsyncHelper.RunInThread(async () =>
        {
            try
            {
                compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;
                // The highest stored index plus one. With 41 as the highest stored index, the new
                // row gets 42.
                compositeResult.MeasurementIndex = await GetLastRecordedMeasurementIndex() + 1;

                // While the default batch is selected, rows of any batch count as shown. The
                // module must always match.
                var belongsToShownView =
                    (SelectedBatchLink?.Name == compositeResult.Batch || SelectedBatchLink?.Name == DefaultBatchName)
                    && module.Guid.ToString() == compositeResult.ModuleId;

                if (!belongsToShownView)
                {
                    await AddResultToInternalDb(compositeResult);
                }
                else
                {
                    var pageIndex = CurrentPage?.Index;
                    // On the first page, the row is shown at once at the top and counted before it
                    // is stored.
                    if (pageIndex == 0)
                    {
                        // The first page shows the new row directly
                        AddItem(compositeResult);
                        UpdatePageVariables(delta: 1);
                        await AddResultToInternalDb(compositeResult);
                    }
                    else
                    {
                        // On later pages, the row is counted and stored, and then the page is
                        // reloaded from the vault, since where the row lands depends on the sort
                        // order. The reload is deferred while a cascade runs.
                        if (pageIndex > 0)
                            UpdatePageVariables(delta: 1);

                        await AddResultToInternalDb(compositeResult);
                        await RequestResultRefresh(module);
                    }
                }

                // Volatile means stored in the internal vault only. Imports may raise it to Local
                // afterwards.
                compositeResult.PersistenceStatus = DataPersistenceStatus.Volatile;
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Storing the measurement {SourceId} failed. The row stays in the table marked as not stored.", compositeResult.SourceId);
                // The row stays in the grid, marked Error.
                compositeResult.PersistenceStatus = DataPersistenceStatus.Error;
            }
        });
    }

    /// <summary>
    /// Returns the highest measurement index stored in the internal vault, or 0 when there is none.
    /// </summary>
    private static async Task<int> GetLastRecordedMeasurementIndex()
    {
        var vaultService = Ioc.Resolve<IVaultService>();
        var internalVault = await vaultService.GetInternalVault();
        if (internalVault?.Identifier is null)
            return 0;

        // Reads every meta in the vault. The order does not matter, since only the highest index
        // is used.
        var metas = (await vaultService.GetMeasurementsMetas(
            internalVault.Identifier,
            meta => true,
            meta => true,
            true,
            0,
            int.MaxValue)).ToList();

        if (metas.Count == 0)
            return 0;

        // A meta without an index counts as 0.
        var lastIndex = metas.Max(meta => meta.Index ?? 0);
        if (lastIndex == 0)
        {
            RLog.Warning("The internal vault holds {Count} measurements, none of which carries an index. They were imported rather than measured here; numbering starts at 1 alongside them.",
                metas.Count);
        }

        return lastIndex;
    }

    private async Task AddResultToInternalDb(TResult compositeResult)
    {
        await _rowWriteGate.WaitAsync();
        try
        {
            await AddResultToInternalDbCore(compositeResult);
        }
        finally
        {
            _rowWriteGate.Release();
        }
    }

    private async Task AddResultToInternalDbCore(TResult compositeResult)
    {
        var internalVault = await GetCachedInternalVault();
        if (internalVault?.Identifier is not null)
        {
             
                // A source identifier already in the vault is not stored again, and the caller is
                // not told.
                if (await VaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, compositeResult.SourceId) is not null)
                {
                    RLog.Error("Duplicate SourceIdentifier detected: " + compositeResult.SourceId);
                    return;
                }
                
                var measurement = ResultConverter.ConvertToMeasurementComponent(compositeResult);
                if (measurement is null)
                {
                    RLog.Error("Could not convert Result to Components");
                    return;
                }

                var meta = ResultConverter.ConvertToMeasurementMeta(compositeResult);
                if (meta is null)
                {
                    RLog.Error("Could not convert Result to Meta");
                    return;
                }

                // Mark the source before storing it: the vault announces the row synchronously,
                // from inside the Add call, and that announcement must recognise its own writer.
                if (compositeResult.SourceId is { } storedSourceId)
                    _recentInternalAdds[storedSourceId] = 0;

                await VaultService.AddComponentMeasurement(
                    internalVault.Identifier,
                    meta,
                    measurement);

            // The vault has changed, so the next read fetches it again.
            InvalidateVaultCache();
        }
    }

    #endregion
    #region methods

    /// <summary>
    /// Puts the edited row into the grid, rewrites its measurement components in the internal vault
    /// and then refreshes the expanded result.
    /// </summary>
    public async Task UpdateResultInInternalDb(TResult compositeResult)
    {
        // The status is restored in the finally block, so InProgress shows only while the write
        // runs, and the status is restored even when the write fails.
        var storedStatus = compositeResult.PersistenceStatus;

        // The grid holds its own instance, so swapping it in puts the edited values on the screen.
        var gridItem = CompositeResultCache.FirstOrDefault(p => p.SourceId == compositeResult.SourceId);
        if (gridItem is not null)
        {
            var gridIndex = CompositeResultCache.IndexOf(gridItem);
            if (gridIndex >= 0)
                CompositeResultCache[gridIndex] = compositeResult;
        }

        await _rowWriteGate.WaitAsync();
        try
        {
            compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;

            var internalVault = await Ioc.Resolve<IVaultService>().GetInternalVault();
            var internalWriteFailure = await TryWriteMeasurement(internalVault, compositeResult);
            if (internalWriteFailure is not null)
            {
                RLog.Error(
                    "The edit to row {SourceId} was not stored in the internal database: {Reason}.",
                    compositeResult.SourceId, internalWriteFailure);
            }
        }
        finally
        {
            compositeResult.PersistenceStatus = storedStatus;
            _rowWriteGate.Release();
        }

        if (ExpandedResult?.SourceId == compositeResult.SourceId)
        {
            // Only the expanded row gets this. Passing the same instance to ExpandResult
            // unsubscribes and resubscribes it, so the handler stays attached exactly once.
            OnResultUpdated(compositeResult);
            // Re-set the expanded item so an editor reading the reference sees the edit.
            ExpandResult(compositeResult);
        }
    }

    protected virtual void OnResultUpdated(TResult compositeResult) { }

    /// <summary>
    /// Rewrites the row's measurement components in the local vault.
    /// </summary>
    public async Task UpdateResultInExternalDb(TResult compositeResult)
    {
        var storedStatus = compositeResult.PersistenceStatus;

        await _rowWriteGate.WaitAsync();
        try
        {
            compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;

            var localVault = await Ioc.Resolve<IVaultService>().GetLocalVault();
            var localWriteFailure = await TryWriteMeasurement(localVault, compositeResult);
            if (localWriteFailure is not null)
            {
                RLog.Warning(
                    "The edit to row {SourceId} was not stored in the local database: {Reason}.",
                    compositeResult.SourceId, localWriteFailure);
            }
        }
        finally
        {
            compositeResult.PersistenceStatus = storedStatus;
            _rowWriteGate.Release();
        }
    }

    /// <summary>
    /// Rewrites the row's measurement components in one vault. Returns null when the write
    /// happened, otherwise why it did not.
    /// </summary>
    private async Task<string?> TryWriteMeasurement(
        Jalsavo.DataVault.Entities.Business.Vaults.Vault? vault, TResult compositeResult)
    {
        if (vault?.Identifier is null)
            return "the vault is not available";

        var vaultService = Ioc.Resolve<IVaultService>();

        var existing = await vaultService.GetMeasurementBySourceIdentifier(
            vault.Identifier, compositeResult.SourceId, loadFiles: true);
        if (existing is null)
            return "it holds no measurement with that source identifier";

        var measurement = ResultConverter.ConvertToMeasurementComponent(compositeResult);
        if (measurement is null)
            return "the row could not be converted to measurement components";

        // The converted components carry no storage identifier; reuse the stored one so
        // the update replaces that measurement.
        measurement.Identifier = existing.Identifier;

        await vaultService.UpdateMeasurement(vault.Identifier, measurement);
        return null;
    }


    /// <summary>
    /// Updates the editable metadata of an item in the internal database and, when stored there,
    /// in the local database
    /// </summary>
    public async Task UpdatedAllMetaData(TResult compositeResult)
    {
        // Writes the internal vault first, then the local vault, and each step takes the row write
        // gate on its own. Any exception marks the app unstable.
        try
        {
            // Update in internal database
            await UpdateResultMetaInInternalDb(compositeResult);
            
            // Update in external databases if connected
            await UpdateResultMetaInExternalDbs(compositeResult);
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Error updating all meta data.");
            AppService.Instance.MarkAppAsUnstable();
        }
    }

    /// <summary>
    /// Puts the edited row into the grid and rewrites its editable metadata in the internal vault.
    /// </summary>
    /// <param name="compositeResult">The edited row.</param>
    public async Task UpdateResultMetaInInternalDb(TResult compositeResult)
    {
        var storedStatus = compositeResult.PersistenceStatus;

        await _rowWriteGate.WaitAsync();
        try
        {
            compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;

            // The grid holds its own instance, so swapping it in is what puts the edited
            // values on the screen.
            var gridItem = CompositeResultCache.FirstOrDefault(p => p.SourceId == compositeResult.SourceId);
            if (gridItem is not null)
            {
                var gridIndex = CompositeResultCache.IndexOf(gridItem);
                if (gridIndex >= 0)
                    CompositeResultCache[gridIndex] = compositeResult;
            }

            var vaultService = Ioc.Resolve<IVaultService>();
            var internalVault = await vaultService.GetInternalVault();
            // Only Batch, Project, Comments and Name are copied onto the stored record. Its other
            // fields stay as stored.
            var metaData = ResultConverter.ConvertToMeasurementMeta(compositeResult);
            if (metaData is null || metaData.SourceIdentifier is null || internalVault?.Identifier is null)
            {
                RLog.Error("Cannot store the edited metadata for {SourceId}: no source identifier or no internal vault.",
                    compositeResult.SourceId);
                return;
            }

            var storedMeta = await vaultService.GetMeasurementMetaBySourceIdentifier(
                internalVault.Identifier, metaData.SourceIdentifier);
            if (storedMeta is null)
            {
                RLog.Error("No meta record for {SourceIdentifier} in the internal vault; the edited name, batch, project and comment for that row are lost.",
                    metaData.SourceIdentifier);
                return;
            }

            storedMeta.Batch = metaData.Batch;
            storedMeta.Project = metaData.Project;
            storedMeta.Comments = metaData.Comments;
            storedMeta.Name = metaData.Name;

            await vaultService.UpdateMeasurementMeta(internalVault.Identifier, storedMeta);
        }
        finally
        {
            compositeResult.PersistenceStatus = storedStatus;
            _rowWriteGate.Release();
        }
    }
    
    /// <summary>
    /// Rewrites a row's editable metadata in the local vault when the row is stored there,
    /// and announces the database update.
    /// </summary>
    private async Task UpdateResultMetaInExternalDbs(TResult compositeResult)
    {
        // UpdateResultMetaInInternalDb restores the status in its finally block, so this check
        // sees the row's real status rather than InProgress.
        if (compositeResult.PersistenceStatus != DataPersistenceStatus.Local)
            return;

        var metaData = ResultConverter.ConvertToMeasurementMeta(compositeResult);
        if (metaData?.SourceIdentifier is null)
            return;

        await _rowWriteGate.WaitAsync();
        try
        {
            var vaultService = Ioc.Resolve<IVaultService>();
            var localVault = await vaultService.GetLocalVault();
            if (localVault?.Identifier is null)
                return;

            var storedMeta = await vaultService.GetMeasurementMetaBySourceIdentifier(localVault.Identifier, metaData.SourceIdentifier);
            if (storedMeta is null)
            {
                RLog.Warning("No meta record for {SourceIdentifier} in the local vault; the edit stays in the internal database only.",
                    metaData.SourceIdentifier);
                return;
            }

            storedMeta.Batch = metaData.Batch;
            storedMeta.Project = metaData.Project;
            storedMeta.Comments = metaData.Comments;
            storedMeta.Name = metaData.Name;

            await vaultService.UpdateMeasurementMeta(localVault.Identifier, storedMeta);
        }
        finally
        {
            _rowWriteGate.Release();
        }

        // Sent only after the local record was rewritten; every early return skips it.
        StrongReferenceMessenger.Default.Send(new DbUpdatedMessage(new DbAction(DbAction.DbActionType.Update, null)));
    }

    #endregion
}
