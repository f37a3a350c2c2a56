/*
 * Keeps one page of measurement results from the internal vault in an observable cache for the
 * results table, together with batch links, pager state and the chart and image data of each
 * result. Work flows downward: a batch refresh rebuilds the batch list, a page update recounts the
 * matching measurements and rebuilds the pager buttons, and a results update loads one page of
 * metas, turns each into a CompositeResult and replaces the cache contents. Setting the selected
 * batch, the current page or the page size starts the next step on a background thread. Shared
 * boolean flags make overlapping calls return early, and each step compares what it captured with
 * the current value and repeats if they differ. New results are numbered after the highest stored
 * index and written to the internal vault, and edits are written back to the internal and local
 * vaults.
 */
using AppearanceElementsApp.Backend.Data_Management;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Converters;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Helpers;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Core.Base.Helpers;
using AppearanceElementsApp.Core.Business.Services.Localization;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;

namespace AppearanceElementsApp.Business.Services.Aesthetix
{
    using Vault = Jalsavo.DataVault.Entities.Business.Vaults.Vault;

    public partial class AesthetixResultService : ObservableObject
    {
        #region Singleton

        /// <summary>
        /// Created on first access to Instance and shared by every caller afterwards.
        /// </summary>
        private static AesthetixResultService _instance;
        private static readonly object _lock = new object();

        public static AesthetixResultService Instance
        {
            get
            {
                // The lock makes sure only one instance and one cache are created even if Instance
                // is first read from several threads at once.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // The constructor subscribes to MeasurementAdded, but the cache is
                        // assigned only on the next line, so both steps stay inside the lock
                        // before the instance is handed out.
                        _instance = new AesthetixResultService(Ioc.Resolve<IVaultService>());

                        // The cache wraps CachedCompositeResults and takes the WPF dispatcher, so
                        // the first access needs Application.Current to exist already.
                        _instance._compositeResultCache = new SynchronizedObservableCollectionCache<CompositeResult>(_instance.CachedCompositeResults, Application.Current.Dispatcher);
                    }
                    return _instance;
                }
            }
        }
        #endregion

        /// <summary>
        /// The constructor is private, so the only instance comes from the Instance getter.
        /// </summary>
        private AesthetixResultService(IVaultService vaultService)
        {
            _vaultService = vaultService;
            // From now on, every measurement the vault service reports as added may trigger a
            // batch refresh through the handler below.
            _vaultService.MeasurementAdded += VaultServiceMeasurementAdded;
        }

        /// <summary>
        /// A measurement whose source identifier is already in the visible cache needs no refresh.
        /// Any other one starts UpdateBatches with cascade, so pages and results are reloaded too.
        /// The task is not awaited.
        /// </summary>
        private void VaultServiceMeasurementAdded(object? sender, string sourceIdentifier)
        {
            if (_compositeResultCache.FirstOrDefault(result => result.SourceId == sourceIdentifier) is null)
            {
                UpdateBatches(true).RunAndForget();
            }
        }

        #region Global properties

        [ObservableProperty]
        private ObservableCollection<TableBatchLink> _batchLinks = [];

        /// <summary>
        /// UpdateBatches and RefreshBatches replace this with a new expression object each time
        /// they run. A run that is in progress compares it by reference with the one it captured,
        /// and this is how it notices a newer request.
        /// </summary>
        private Expression<Func<MeasurementMeta, bool>> _batchSearchPredicate = m => true;

        /// <summary>
        /// PagerLink holds a display label and a zero-based index, as UpdatePageButtons builds
        /// them, so this default is the first page.
        /// </summary>
        [ObservableProperty]
        private PagerLink _currentPage = new("1", 0);
        /// <summary>
        /// Batch name used for measurements whose Batch is null. SetSearchPredicate turns this name
        /// back into a null-batch filter. If the localization key gives no string, the literal
        /// fallback is used.
        /// </summary>
        public readonly string DefaultBatchName = Ioc.Resolve<ILocalizationService>().GetStringFromKey("LOC_Undefined") ?? "Undefined";
        
        [ObservableProperty]
        private bool _isLoading;
        [ObservableProperty]
        private ObservableCollection<PagerLink> _measurementPages = [];
        [ObservableProperty]
        private int _measurementPageCount = 1;
        /// <summary>
        /// Number of results per page. It is both the Take size for loading and the cap on how many
        /// items AddItem keeps in the cache.
        /// </summary>
        [ObservableProperty]
        private int _measurementPageSize = 10;
        /// <summary>
        /// Largest number of page buttons that UpdatePageButtons shows at once, starting from
        /// CurrentPageButtonsOffset.
        /// </summary>
        [ObservableProperty]
        private int _pagerButtonLimit = 10;
        /// <summary>
        /// Filter for the results table. SetSearchPredicate rebuilds it from the selected batch and
        /// module before each page count. It is a public field, so it raises no change
        /// notification.
        /// </summary>
        public Expression<Func<MeasurementMeta, bool>> SearchPredicate = m => true;

        [ObservableProperty]
        private TableBatchLink? _selectedBatchLink;
        [ObservableProperty]
        private int _sfGridFrozenRowCount;
        [ObservableProperty]
        private bool _sortAscending;
        [ObservableProperty]
        private string? _sortColumnName;

        #endregion


        #region Cached Composite Results

        /// <summary>
        /// Guards the cache operations that must not interleave: insert with trim, move to top,
        /// remove, find and clear.
        /// </summary>
        private readonly object _itemsLock = new object();

        [ObservableProperty]
        private SuppressibleObservableCollection<CompositeResult> _cachedCompositeResults = []; // A collection of objects which fetches data with the vault services and displays it

        #endregion      

        #region Upload Functions

        /// <summary>
        /// Returns the highest Index among all metas in the internal vault, with a missing Index
        /// counted as 0. It returns 0 when there are no metas or no internal vault.
        /// </summary>
        [Log]
        private static async Task<int> GetLastRecordedMeasurementIndex()
        {
            IVaultService vaultService = Ioc.Resolve<IVaultService>(); // Getting the vault service
            Vault? internalVault = await vaultService.GetInternalVault(); // getting the internal vault,as it has all of the data
            if (internalVault is not null && internalVault.Identifier is not null)
            {
                
                // Requests every meta: both lambdas accept everything, and the range runs from 0
                // to Int32.MaxValue, so this reads the whole vault to find one maximum.
                IEnumerable<MeasurementMeta> allMeta = await vaultService.GetMeasurementsMetas(internalVault.Identifier,
                    meta => true,
                    meta => true,
                    true,
                    0,
                    Int32.MaxValue
                );
                List<MeasurementMeta> measurements = allMeta.ToList();
                // Max throws on an empty sequence, so the Count check returns 0 first. For
                // example, stored indexes 3, null and 41 give 41.
                int lastIndex = measurements.Count > 0 ? measurements.Max(r => r.Index ?? 0) : 0;
                return lastIndex;
            }
            return 0;
        }

        /// <summary>
        /// Runs on a worker thread. It numbers the result, writes it to the internal vault and
        /// updates the visible page only if the result belongs to the selected batch and module.
        /// While this runs, the status is InProgress; afterwards it is Volatile.
        /// </summary>
        public async Task AddResultInternally(CompositeResult compositeResult)
        {
            await AsyncHelper.RunInThread(async () =>
            {
                compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;
                int lastMeasurementIndex = await GetLastRecordedMeasurementIndex();
                // The next result gets the stored maximum plus one. For example, with a highest
                // stored index of 41, this result gets 42.
                compositeResult.MeasurementIndex = lastMeasurementIndex + 1;

                // Only a result in the batch and module on screen affects the pager and the cache.
                // A result in any other batch is just stored.
                if (SelectedBatchLink?.Name == compositeResult.Batch && AesthetixService.Instance.CurrentSelectedModule?.Guid.ToString() == compositeResult.ModuleId)
                {
                    int currentPageIndex = CurrentPage.Index;
                    // On the first page, which is index 0, the new result is inserted directly at
                    // the top of the cache. This avoids reloading the page.
                    if (currentPageIndex == 0)
                    {
                        AesthetixResultService.Instance.AddItem(compositeResult);
                        // Adds one to the total, recomputes the page count and refreshes the pager
                        // buttons before the write.
                        UpdatePageVariables(1);
                        await AesthetixResultService.Instance.AddResultToInternalDb(compositeResult);
                    }
                    else if (currentPageIndex > 0)
                    {
                        // On a later page the result is not shown directly. The count is raised,
                        // the result is stored, and then the current page is reloaded from the
                        // vault so its contents shift by one.
                        UpdatePageVariables(1);
                        await AesthetixResultService.Instance.AddResultToInternalDb(compositeResult);
                        await UpdateResults();
                    }
                }
                else
                {
                    await AesthetixResultService.Instance.AddResultToInternalDb(compositeResult);
                }
                compositeResult.PersistenceStatus = DataPersistenceStatus.Volatile;
            });
        }

        /// <summary>
        /// Converts the result into a meta and a component and adds both to the internal vault. If
        /// there is no internal vault or it has no identifier, nothing is written.
        /// </summary>
        public async Task AddResultToInternalDb(CompositeResult compositeResult)
        {
            IVaultService vaultService = Ioc.Resolve<IVaultService>();
            Vault? internalVault = await vaultService.GetInternalVault();
            if (internalVault?.Identifier is not null) await vaultService.AddComponentMeasurement(internalVault.Identifier, MeasurementComponentToResultConverter.ConvertToMeasurementMeta(compositeResult), MeasurementComponentToResultConverter.ConvertToMeasurementComponent(compositeResult));
        }

        /// <summary>
        /// Copies a measurement from another vault into the internal vault unless one with the same
        /// source identifier is already there. A new copy is numbered and placed on screen the same
        /// way as in AddResultInternally.
        /// </summary>
        [Log]
        public async Task AddExternalResultToInternalDb(MeasurementMeta meta, MeasurementComponent component)
        {
            await AsyncHelper.RunInThread(async () =>
            {
                // A fresh result that starts InProgress. ConvertToResult fills it only when the
                // measurement is actually imported.
                CompositeResult result = new CompositeResult { PersistenceStatus = DataPersistenceStatus.InProgress };
                IVaultService vaultService = Ioc.Resolve<IVaultService>();
                Vault? internalVault = await vaultService.GetInternalVault();
                Vault? localVault = await vaultService.GetLocalVault();
                // The duplicate check asks the internal vault for the source identifier, so
                // importing the same measurement twice leaves only one copy.
                if (internalVault?.Identifier is not null && meta.SourceIdentifier is not null
                    && await vaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier, meta.SourceIdentifier, false) == null) // Check to see if existing measurement already
                {
                    MeasurementComponentToResultConverter.ConvertToResult(meta, component, result);
                    int lastMeasurementIndex = await GetLastRecordedMeasurementIndex();
                    result.MeasurementIndex = lastMeasurementIndex + 1;

                    if (SelectedBatchLink?.Name == result.Batch && AesthetixService.Instance.CurrentSelectedModule?.Guid.ToString() == result.ModuleId)
                    {
                        int currentPageIndex = CurrentPage.Index;
                        if (currentPageIndex == 0)
                        {
                            AesthetixResultService.Instance.AddItem(result);
                            UpdatePageVariables(1);
                            await AesthetixResultService.Instance.AddResultToInternalDb(result);
                        }
                        else if (currentPageIndex > 0)
                        {
                            await AesthetixResultService.Instance.AddResultToInternalDb(result);
                            UpdatePageVariables(1);
                            await UpdateResults();
                        }
                    }
                    else
                    {
                        await AesthetixResultService.Instance.AddResultToInternalDb(result);
                    }
                    result.PersistenceStatus = DataPersistenceStatus.Volatile;
                }
                // This check runs whether or not the import above happened. If the local vault
                // holds the same source identifier, the status becomes Local.
                if (localVault?.Identifier is not null && meta.SourceIdentifier is not null)
                {
                    MeasurementComponent? localCheck = await vaultService.GetMeasurementBySourceIdentifier(localVault.Identifier, meta.SourceIdentifier, false);
                    if (localCheck != null) result.PersistenceStatus = DataPersistenceStatus.Local;
                }
            });
        }

        #endregion

        #region Batch and Page Database Functions

        /// <summary>
        /// Lists the distinct batch names of the metas that match the predicate, sorted by name,
        /// and maps a null name to DefaultBatchName. It returns a single default link when nothing
        /// matches, and null when there is no usable internal vault or the vault call throws.
        /// </summary>
        private async Task<List<TableBatchLink>?> GetBatches(Expression<Func<MeasurementMeta, bool>> searchPredicate)
        {
            try
            {
                IVaultService vaultService = Ioc.Resolve<IVaultService>();
                Vault? internalVault = await vaultService.GetInternalVault();
                if (internalVault != null)
                {
                    Expression<Func<MeasurementMeta, object>> orderPredicate = m => m.SourceTimestamp ?? DateTimeOffset.Now;

                    if (internalVault.Identifier is not null)
                    {
                        // The count is used as the Take size, so the next query returns every
                        // matching meta and not just one page.
                        int resultCount = await vaultService.GetMeasurementsMetaCount(internalVault.Identifier, searchPredicate);

                        List<TableBatchLink> tableBatchLinks = [];
                        if (resultCount > 0)
                        {
                            List<string?> batches = (await vaultService.GetMeasurementsMetas(internalVault.Identifier, searchPredicate, orderPredicate, true, 0, resultCount))
                                .Select(e => e.Batch).Distinct().OrderBy(x => x).ToList();
                            tableBatchLinks.AddRange(batches.Select(batchName => batchName != null ? new TableBatchLink(batchName) : new TableBatchLink(DefaultBatchName)));
                        }
                        else
                        {
                            // With no measurements there is still one selectable link, so the
                            // batch list and SelectedBatchLink always have an entry to point to.
                            tableBatchLinks.Add(new TableBatchLink(DefaultBatchName));
                        }

                        return tableBatchLinks;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Rounds up, so a partly filled last page still counts as a page. For example, 23 results
        /// with a page size of 10 give 2.3, which becomes 3. A count of 0 gives 0. The page size
        /// must be positive.
        /// </summary>
        private int GetMeasurementPageCount(int measurementCount, int measurementPageSize)
        {
            return (int)Math.Ceiling(measurementCount / (float)measurementPageSize);
        }

        [Log]
        private async Task LoadMeasurementData(int startIndex, int measurementCount, bool orderAscending, string orderColumn)
        {
            // Each call takes a new number. A call that sees a later number while looping stops
            // without touching the cache, so only the newest request writes its page.
            int thisRequest = ++_loadRequestCounter;

            try
            {
                IsLoading = true;
                IVaultService vaultService = Ioc.Resolve<IVaultService>();
                Vault? internalVault = await vaultService.GetInternalVault();
                if (internalVault != null && AesthetixService.Instance.CurrentSelectedModule != null)
                {
                    // Maps the sort column name to a key expression. An unknown or null name sorts
                    // by SourceTimestamp, and a missing timestamp or text is replaced by the
                    // current time or an empty string so the key is never null.
                    Expression<Func<MeasurementMeta, object>> predicate = orderColumn switch
                    {
                        nameof(MeasurementMeta.Name) => meta => meta.Name ?? "",
                        nameof(MeasurementMeta.Batch) => meta => meta.Batch ?? "",
                        nameof(MeasurementMeta.Project) => meta => meta.Project ?? "",
                        nameof(MeasurementMeta.SourceTimestamp) => meta => meta.SourceTimestamp ?? DateTimeOffset.Now,
                        _ => m => m.SourceTimestamp ?? DateTimeOffset.Now
                    };

                    if (internalVault.Identifier != null)
                    {
                        var rawMetas = await vaultService.GetMeasurementsMetas(
                            internalVault.Identifier,
                            SearchPredicate,
                            predicate,
                            orderAscending,
                            startIndex,
                            measurementCount
                        );

                        List<MeasurementMeta> compositeResults = rawMetas.ToList();
                        List<CompositeResult> cachedCompositeResults = new();

                        foreach (MeasurementMeta meta in compositeResults)
                        {
                            // Checked before each per-item fetch, so a superseded load stops early
                            // instead of finishing the slow vault reads for the rest of the page.
                            if (thisRequest != _loadRequestCounter)
                            {
                                return;
                            }
                            if (meta.MeasurementIdentifier != null)
                            {
                                MeasurementComponent? measurement = await vaultService.GetMeasurement(
                                    internalVault.Identifier,
                                    meta.MeasurementIdentifier,
                                    false
                                );

                                // The meta and its measurement are combined into the result. When
                                // the converter returns null, the meta is skipped and the page
                                // shows fewer rows.
                                CompositeResult? result = MeasurementComponentToResultConverter.ConvertToResult(meta, measurement, true);
                                if (result != null)
                                {
                                    if (meta.SourceIdentifier != null)
                                    {
                                        var acquiredLinks = await vaultService.GetMeasurementLinks(meta.SourceIdentifier);

                                        // The checks run in order and each one overwrites the
                                        // last, so a remote link wins over a local one. If no link
                                        // type matches, the status stays as the converter set it.
                                        if (acquiredLinks != null)
                                        {
                                            if (acquiredLinks.Any(dbLink => dbLink.VaultLocationType == VaultLocationType.Local))
                                            {
                                                result.PersistenceStatus = DataPersistenceStatus.Volatile;
                                            }
                                            if (acquiredLinks.Any(dbLink => dbLink.VaultLocationType == VaultLocationType.Local))
                                            {
                                                result.PersistenceStatus = DataPersistenceStatus.Local;
                                            }
                                            if (acquiredLinks.Any(dbLink => dbLink.VaultLocationType == VaultLocationType.Remote))
                                            {
                                                result.PersistenceStatus = DataPersistenceStatus.Remote;
                                            }
                                        }
                                        else
                                        {
                                            result.PersistenceStatus = DataPersistenceStatus.Unknown;
                                        }
                                    }

                                    // Keeps an open details panel open when the page reloads with
                                    // the same result.
                                    if (result.SourceId == ExpandedResult?.SourceId)
                                    {
                                        result.IsDetailsOpen = true;
                                    }
                                    cachedCompositeResults.Add(result);
                                }
                            }
                        }

                        // If the expanded result is not on the new page, expanding is cleared,
                        // which also sets the frozen row count back to 0.
                        if (cachedCompositeResults.All(m => m.SourceId != ExpandedResult?.SourceId))
                        {
                            ExpandedResult = null;
                        }
                        if (thisRequest == _loadRequestCounter)
                        {
                            // The cache is replaced only if no newer load has started since this
                            // one began.
                            _compositeResultCache.ReplaceRange(cachedCompositeResults, false);
                        }

                        // The expanded result is moved to index 0, which matches the single frozen
                        // row set by the ExpandedResult setter.
                        if (ExpandedResult != null)
                        {
                            int newIndex = _compositeResultCache.IndexOf(_compositeResultCache.First(r => r.SourceId == ExpandedResult?.SourceId));
                            _compositeResultCache.Move(newIndex, 0, false);
                        }
                        _compositeResultCache.UpdateTarget();
                    }
                }
            } catch (Exception e)
            {
                RLog.Warning(e, "LoadMeasurementData has failed with this error in the local results view.");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Rebuilds the batch list for the current module and always selects the first link. It
        /// then reloads pages, unless the selected link was removed, in which case the change
        /// handler reloads them instead.
        /// </summary>
        public async Task RefreshBatches()
        {
            AppearanceElementsApp.Models.Module? currentModule = AesthetixService.Instance.CurrentSelectedModule;
            string? id = currentModule?.Guid.ToString();
            // Set before the guard check, so a call that returns early because another refresh is
            // running still leaves its newer predicate for the running call to find.
            _batchSearchPredicate = m => m.ModuleIdentifier == id;

            if (_refreshingBatches || _updatingBatches)
            {
                return;
            }

            _refreshingBatches = true;
            Expression<Func<MeasurementMeta, bool>> capturedBatchSearchQuery = _batchSearchPredicate;
            List<AppearanceElementsApp.Models.TableBatchLink>? acquiredBatches = await GetBatches(capturedBatchSearchQuery);
            _refreshingBatches = false;

            // Compared by reference: if another call replaced the predicate while GetBatches was
            // awaited, the fetched list is stale, so the whole refresh runs again with the newer
            // predicate.
            if (_batchSearchPredicate != capturedBatchSearchQuery)
            {
                await RefreshBatches();
                return;
            }

            if (acquiredBatches != null)
            {
                // A link is removed only if no fetched name matches it, and the default link is
                // never removed. Names are compared with case. Because All over an empty list is
                // true, every fetched link, default included, is added when BatchLinks is empty.
                // For example, with links [Undefined, A] and fetched [Undefined, A, B], only B is
                // added.
                List<AppearanceElementsApp.Models.TableBatchLink> toRemove = BatchLinks.Where(p => acquiredBatches.All(l => p.Name != l.Name && p.Name != DefaultBatchName)).ToList();
                List<AppearanceElementsApp.Models.TableBatchLink> toAdd = acquiredBatches.Where(p => BatchLinks.All(l => p.Name != l.Name && p.Name != DefaultBatchName)).ToList();

                // BatchLinks is bound to the UI, so it is changed on the dispatcher thread. Invoke
                // waits for the changes to finish before the checks below run.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (TableBatchLink add in toAdd) BatchLinks.Add(add);
                    SelectedBatchLink = BatchLinks.First();
                    foreach (TableBatchLink remove in toRemove) BatchLinks.Remove(remove);
                });

                // Setting SelectedBatchLink triggers OnSelectedBatchLinkChanged, which already
                // runs UpdatePages, so the method returns here instead of calling it a second
                // time.
                if (SelectedBatchLink != null && !BatchLinks.Contains(SelectedBatchLink))
                {
                    SelectedBatchLink = BatchLinks.First();
                    return;
                }
                await UpdatePages();
            }
        }

        /// <summary>
        /// Sets the total to zero, the page count to one and the button window to the start.
        /// </summary>
        public void ResetPageVariables()
        {
            PagerTotalMeasurementCount = 0;
            MeasurementPageCount = 1;
            CurrentPageButtonsOffset = 0;
        }

        /// <summary>
        /// Builds SearchPredicate from the current module and the selected batch. No batch means
        /// all of the module's results, a named batch filters on that name, and the default name
        /// filters on a null Batch.
        /// </summary>
        private void SetSearchPredicate()
        {
            string? id = AesthetixService.Instance.CurrentSelectedModule?.Guid.ToString();

            if (SelectedBatchLink == null) // Search results without a batch
            {
                SearchPredicate = m => m.ModuleIdentifier == id;
            }
            else if (SelectedBatchLink.Name != DefaultBatchName) // Search results from a specified batch
            {
                // id is captured as a local value, but SelectedBatchLink is read through the
                // captured instance, so the batch name comes from whatever link is selected when
                // the expression is evaluated.
                SearchPredicate = m => m.ModuleIdentifier == id && m.Batch == SelectedBatchLink.Name;
            }
            else if (SelectedBatchLink.Name == DefaultBatchName) // Search results from the undefined batch
            {
                SearchPredicate = m => m.ModuleIdentifier == id && m.Batch == null;
            }
            else
            {
                SearchPredicate = m => m.ModuleIdentifier == id;
            }
        }

        /// <summary>
        /// Works like RefreshBatches, but compares names without case and keeps the current
        /// selection unless that link was removed. With cascade set to false it stops after the
        /// batch list and does not reload pages.
        /// </summary>
        public async Task UpdateBatches(bool cascade)
        {
            AppearanceElementsApp.Models.Module? currentModule = AesthetixService.Instance.CurrentSelectedModule;
            string? id = currentModule?.Guid.ToString();
            _batchSearchPredicate = m => m.ModuleIdentifier == id;

            if (_refreshingBatches || _updatingBatches)
            {
                return;
            }

            _updatingBatches = true;
            Expression<Func<MeasurementMeta, bool>> capturedBatchSearchQuery = _batchSearchPredicate;
            var acquiredBatches = await GetBatches(capturedBatchSearchQuery);
            _updatingBatches = false;

            // If a newer call replaced the predicate during the fetch, the update restarts with
            // cascade set to true, whatever was requested for this call.
            if (_batchSearchPredicate != capturedBatchSearchQuery)
            {
               await UpdateBatches(true);
                return;
            }

            if (acquiredBatches != null)
            {
                // Same add and remove rules as in RefreshBatches, except that names differing only
                // in case, such as batch and Batch, count as the same link.
                List<AppearanceElementsApp.Models.TableBatchLink> toRemove = BatchLinks.Where(p => acquiredBatches.All(l => !string.Equals(p.Name, l.Name, StringComparison.OrdinalIgnoreCase) && p.Name != DefaultBatchName)).ToList();
                List<AppearanceElementsApp.Models.TableBatchLink> toAdd = acquiredBatches.Where(p => BatchLinks.All(l => !string.Equals(p.Name, l.Name, StringComparison.OrdinalIgnoreCase) && p.Name != DefaultBatchName)).ToList();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (TableBatchLink add in toAdd) BatchLinks.Add(add);
                    foreach (TableBatchLink remove in toRemove) BatchLinks.Remove(remove);
                });

                if (SelectedBatchLink != null && !BatchLinks.Contains(SelectedBatchLink))
                {
                    SelectedBatchLink = BatchLinks.First();
                    return;
                }

                if (cascade)
                {
                    await UpdatePages();
                }
            }
        }

        /// <summary>
        /// Recounts the measurements that match the rebuilt SearchPredicate, sets the page count,
        /// refreshes the pager buttons and reloads the results. Any batch update or page update
        /// already running makes this call return at once.
        /// </summary>
        public async Task UpdatePages()
        {
            if (_refreshingBatches || _updatingBatches || _updatingPages)
            {
                return;
            }

            _updatingPages = true;
            // Rebuilt from the selection here, so every page update filters by the current batch
            // and module.
            SetSearchPredicate();
            Expression<Func<MeasurementMeta, bool>> capturedSearchQuery = SearchPredicate;

            IVaultService vaultService = Ioc.Resolve<IVaultService>();
            Vault? internalVault = await vaultService.GetInternalVault();
            if (internalVault != null && internalVault.Identifier != null)
            {
                PagerTotalMeasurementCount = await vaultService.GetMeasurementsMetaCount(internalVault.Identifier, SearchPredicate);
                // A zero or failed count still leaves one page, so the pager always has at least
                // one button.
                if (PagerTotalMeasurementCount > 0)
                {
                    MeasurementPageCount = GetMeasurementPageCount(PagerTotalMeasurementCount, MeasurementPageSize);
                }
                else
                {
                    PagerTotalMeasurementCount = 0;
                    MeasurementPageCount = 1;
                }
            }
            else
            {
                PagerTotalMeasurementCount = 0;
                MeasurementPageCount = 1;
            }

            // The flag is cleared before the recheck, so the recursive call below is not stopped
            // by its own guard.
            _updatingPages = false;
            if (SearchPredicate != capturedSearchQuery)
            {
                await UpdatePages();
                return;
            }

            // A delta of 0 keeps the batch's last viewed page if it is in the button window.
            // UpdateResults then loads the page that was chosen.
            UpdatePageButtons(0);
            await UpdateResults();
        }

        /// <summary>
        /// Shows up to PagerButtonLimit page links starting at CurrentPageButtonsOffset, picks the
        /// current page from the batch's last page plus delta, and sets which navigation buttons
        /// are visible or enabled. It runs synchronously on the dispatcher, and errors are logged,
        /// not thrown.
        /// </summary>
        public void UpdatePageButtons(int delta)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    int startIndex = CurrentPageButtonsOffset;
                    DecrementByPageLimitButtonVisibility = startIndex == 0 ? Visibility.Hidden : Visibility.Visible;

                    // The window end is clamped to the last page. For example, with offset 20,
                    // limit 10 and 25 pages, endIndex becomes 24 instead of 29, and the
                    // forward-by-limit button is hidden.
                    int endIndex = startIndex + (PagerButtonLimit - 1);
                    if (endIndex > MeasurementPageCount - 1)
                    {
                        endIndex = MeasurementPageCount - 1;
                    }
                    IncrementByPageLimitButtonVisibility = endIndex == MeasurementPageCount - 1 ? Visibility.Hidden : Visibility.Visible;

                    for (int pageIndex = startIndex; pageIndex < endIndex + 1; pageIndex++)
                    {
                        if (MeasurementPages.All(e => e.Index != pageIndex))
                        {
                            // Counting the links with a smaller index gives the insertion
                            // position, so MeasurementPages stays in ascending index order. Each
                            // link shows its one-based number and keeps its zero-based index.
                            MeasurementPages.Insert(MeasurementPages.Count(e => e.Index < pageIndex), new PagerLink($"{pageIndex + 1}", pageIndex));
                        }
                    }
                    List<PagerLink> visiblePages = MeasurementPages.Where(e => e.Index >= startIndex && e.Index <= endIndex).ToList();
                    List<PagerLink> invisiblePages = MeasurementPages.Where(e => e.Index < startIndex || e.Index > endIndex).ToList();

                    PagerLink? currentPage;
                    // A target beyond the window falls back to its last page, and a target before
                    // the window falls back to its first page. Otherwise the exact page is used,
                    // or the first visible page when none matches.
                    if (SelectedBatchLink != null && SelectedBatchLink.LastPagerLink.Index + delta > endIndex)
                    {
                        currentPage = visiblePages.LastOrDefault(e => e.Index <= endIndex);
                    }
                    else if (SelectedBatchLink != null && SelectedBatchLink.LastPagerLink.Index + delta < startIndex)
                    {
                        currentPage = visiblePages.FirstOrDefault(e => e.Index >= startIndex);
                    }
                    else
                    {
                        currentPage = visiblePages.FirstOrDefault(e => SelectedBatchLink != null && e.Index == SelectedBatchLink.LastPagerLink.Index + delta);
                    }
                    // If the window is empty, which happens when the offset is at or beyond the
                    // page count, First throws. The catch below then logs the error.
                    CurrentPage = currentPage ?? visiblePages.First();

                    // Links outside the window are removed only after the current page is chosen.
                    // They are recreated by the insert loop when the window moves back.
                    foreach (PagerLink invisiblePage in invisiblePages)
                    {
                        MeasurementPages.Remove(invisiblePage);
                    }

                    // The back buttons are disabled on the first page and the forward buttons on
                    // the last page. With one page, all four are disabled.
                    DecrementPageButtonEnabled = CurrentPage.Index != 0;
                    GoToFirstPageButtonEnabled = CurrentPage.Index != 0;
                    IncrementPageButtonEnabled = !(CurrentPage.Index == MeasurementPageCount - 1);
                    GoToLastPageButtonEnabled = !(CurrentPage.Index == MeasurementPageCount - 1);
                } catch (Exception e)
                {
                    RLog.Error(e, "UpdatePageButtons failed.");
                }
            });
        }

        /// <summary>
        /// Adjusts the total by delta and recomputes the page count without querying the vault. For
        /// example, 30 results plus 1 gives 31, and with page size 10 the count grows from 3 to 4.
        /// The count never drops below 1.
        /// </summary>
        public void UpdatePageVariables(int delta)
        {
            PagerTotalMeasurementCount += delta;
            int calcMeasurementPageCount = GetMeasurementPageCount(PagerTotalMeasurementCount, MeasurementPageSize);
            MeasurementPageCount = calcMeasurementPageCount < 1 ? 1 : calcMeasurementPageCount;
            UpdatePageButtons(0);
        }

        [Log]
        public async Task UpdateResults()
        {
            // Returns at once while batches or pages are being rebuilt, because those flows call
            // this method themselves when they finish.
            if (_refreshingBatches || _updatingBatches || _updatingPages || _updatingResults) return;

            _updatingResults = true;
            PagerLink capturedPageLink = CurrentPage ?? new PagerLink("1", 0);
            // The zero-based page index times the page size gives the number of rows to skip. For
            // example, page index 2 with size 10 skips 20 rows and takes 10.
            await LoadMeasurementData(capturedPageLink.Index * MeasurementPageSize, MeasurementPageSize, SortAscending, SortColumnName!);
            _updatingResults = false;
            if (CurrentPage != null && CurrentPage.Index != capturedPageLink.Index)
                await UpdateResults();
        }

        #endregion


        #region Unique Result Functions

        /// <summary>
        /// Turns the raw per-LED arrays and the scratch lists into chart series. Each Graphing
        /// result gives histogram points at index 0 and bell curve points at index 1. Does nothing
        /// for null.
        /// </summary>
        public void CalculateAesthetixHistogramDataFromRaw(CompositeResult? compositeResult)
        {
            if (compositeResult != null)
            {
                compositeResult.LedVisibilityHistogramData = new List<GraphCoord[]>();
                compositeResult.LedVisibilityBellCurveData = new List<GraphCoord[]>();

                // When the array is null, the Count comparison is false, so the loop is skipped
                // and the lists stay empty.
                for (int i = 0; i < compositeResult.SparkleVisibilityArray?.Count; i++)
                {
                    var result = Graphing.CalculateHistogramData(compositeResult.SparkleVisibilityArray[i].ToArray(), 0.1);
                    compositeResult.LedVisibilityHistogramData.Add(result[0].ToArray());
                    compositeResult.LedVisibilityBellCurveData.Add(result[1].ToArray());
                }

                compositeResult.LedAreaHistogramData = new List<GraphCoord[]>();
                compositeResult.LedAreaBellCurveData = new List<GraphCoord[]>();

                for (int i = 0; i < compositeResult.SparkleAreaArray?.Count; i++)
                {
                    var result = Graphing.CalculateHistogramData(compositeResult.SparkleAreaArray[i].ToArray(), 50);
                    compositeResult.LedAreaHistogramData.Add(result[0].ToArray());
                    compositeResult.LedAreaBellCurveData.Add(result[1].ToArray());
                }

                compositeResult.LedHueHistogramData = new List<GraphCoord[]>();
                compositeResult.LedHueBellCurveData = new List<GraphCoord[]>();

                for (int i = 0; i < compositeResult.SparkleHueArray?.Count; i++)
                {
                    var result = Graphing.CalculateHistogramData(compositeResult.SparkleHueArray[i].ToArray(), 1);
                    compositeResult.LedHueHistogramData.Add(result[0].ToArray());
                    compositeResult.LedHueBellCurveData.Add(result[1].ToArray());
                }

                compositeResult.LedBrightnessHistogramData = new List<GraphCoord[]>();
                compositeResult.LedBrightnessBellCurveData = new List<GraphCoord[]>();

                for (int i = 0; i < compositeResult.SparkleBrightnessArray?.Count; i++)
                {
                    var result = Graphing.CalculateHistogramData(compositeResult.SparkleBrightnessArray[i].ToArray(), 1);
                    compositeResult.LedBrightnessHistogramData.Add(result[0].ToArray());
                    compositeResult.LedBrightnessBellCurveData.Add(result[1].ToArray());
                }

                // Scratch series are replaced only when there is data. Otherwise any earlier
                // histogram and bell curve values are kept.
                if (compositeResult.ScratchLength != null && compositeResult.ScratchLength.Count > 0)
                {
                    var result = Graphing.CalculateHistogramData(compositeResult.ScratchLength.ToArray(), 20);
                    compositeResult.ScratchLengthHistogramData = result[0].ToArray();
                    compositeResult.ScratchLengthBellCurveData = result[1].ToArray();
                }

                if (compositeResult.ScratchVisibility != null && compositeResult.ScratchVisibility.Count > 0)
                {
                    var result = Graphing.CalculateHistogramData(compositeResult.ScratchVisibility.ToArray(), 1);
                    compositeResult.ScratchVisibilityHistogramData = result[0].ToArray();
                    compositeResult.ScratchVisibilityBellCurveData = result[1].ToArray();
                }
            }
        }

        /// <summary>
        /// Builds the shape and gloss bitmaps on the UI thread and freezes them so bindings and
        /// other threads can use them. The shape image and the raw HDR image are built only once
        /// per result, and the derived images are rebuilt on every call.
        /// </summary>
        public void CalculateImageData(CompositeResult? compositeResult)
        {

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Shape Data
                if (compositeResult?.Texture3DPlotData != null)
                {
                    // Height data is stored as 32-bit floats, so the stride is four bytes per
                    // column. The rows are flipped before creating the bitmap, which is built only
                    // if none exists yet.
                    compositeResult.ShapeImageOriginal ??= BitmapSource.Create(
                        compositeResult.Texture3DPlotData.Columns,
                        compositeResult.Texture3DPlotData.Rows,
                        92,
                        92,
                        System.Windows.Media.PixelFormats.Gray32Float,
                        null,
                        SharedImageManipulation.Inverse_Data_Y_Axis(compositeResult.Texture3DPlotData.HeightData, compositeResult.Texture3DPlotData.Rows),
                        compositeResult.Texture3DPlotData.Columns * 4
                    );
                    compositeResult.ShapeImageOriginal.Freeze();
                    compositeResult.ShapeImageNormalized = SharedImageManipulation.Normalise_Image_Pixels(compositeResult.ShapeImageOriginal);
                    compositeResult.ShapeImageNormalized.Freeze();

                    if (compositeResult != null && compositeResult.ShapeImageOriginal != null && compositeResult.SurfaceImage != null)
                    {
                        var shapeWidth = compositeResult.ShapeImageOriginal.PixelWidth;
                        var shapeHeight = compositeResult.ShapeImageOriginal.PixelHeight;

                        var surfaceWidth = compositeResult.SurfaceImage.PixelWidth;
                        var surfaceHeight = compositeResult.SurfaceImage.PixelHeight;

                        var width = surfaceWidth - shapeWidth;
                        var height = surfaceHeight - shapeHeight;

                        // A surface image smaller than the shape image gives a negative
                        // difference. It is clamped to zero, so nothing is cropped from that side.
                        if (width < 0)
                        {
                            width = 0;
                        }
                        if (height < 0)
                        {
                            height = 0;
                        }

                        var halfWidth = width / 2;
                        var oddWidth = width / 2;
                        var halfHeight = height / 2;
                        var oddHeight = height / 2;

                        compositeResult.CellPlotImageData3D = SharedImageManipulation.Crop_Image_Data(compositeResult.SurfaceImage, halfWidth, oddWidth, halfHeight, oddHeight);
                        compositeResult.CellPlotImageData3D.Freeze();
                    }
                    else
                    {
                        // Without both images to compare, the surface image is used unchanged for
                        // the cell plot.
                        compositeResult.CellPlotImageData3D = compositeResult.SurfaceImage;
                    }
                }

                if (compositeResult != null && compositeResult.Gloss3DPlotData != null)
                {
                    if (compositeResult != null && compositeResult.HdrImageOriginal == null)
                    {
                        var plotData = compositeResult.Gloss3DPlotData.HeightData;
                        var maxPlotData = plotData.Max();
                        if (compositeResult.GlossValue.HasValue)
                        {
                            // The modifier scales the data so its largest value equals GlossValue.
                            // For example, a maximum of 4 and a gloss of 80 give a factor of 20.
                            // Without a GlossValue, no HDR image is built.
                            var modifier = (float)(compositeResult.GlossValue.Value / maxPlotData);
                            var flippedArray = SharedImageManipulation.Inverse_Data_Y_Axis(plotData, compositeResult.Gloss3DPlotData.Rows).Select(d => d * modifier).ToArray();
                            compositeResult.HdrImageOriginal = BitmapSource.Create(
                            compositeResult.Gloss3DPlotData.Columns,
                            compositeResult.Gloss3DPlotData.Rows,
                            92,
                            92,
                            System.Windows.Media.PixelFormats.Gray32Float,
                            null,
                            flippedArray,
                            compositeResult.Gloss3DPlotData.Columns * 4);
                        }

                        compositeResult.HdrImageOriginal?.Freeze();
                    }

                    if (compositeResult != null && compositeResult.HdrImageOriginal != null)
                    {
                        compositeResult.HdrImageNormalised = SharedImageManipulation.Normalise_Image_Pixels(compositeResult.HdrImageOriginal);
                        compositeResult.HdrImageNormalised.Freeze();
                    }

                    // Assigned even when the normalised image is null, so the gloss plot is
                    // cleared if there is no HDR data.
                    compositeResult.GlossPlotImageData3D = compositeResult.HdrImageNormalised;

                    if (compositeResult != null && compositeResult.HdrImageNormalised != null)
                    {
                        compositeResult.HdrImage = SharedImageManipulation.Multiply_Image_Pixel_Value_By_Double(compositeResult.HdrImageNormalised, 10);
                        compositeResult.HdrImage.Freeze();
                    }
                }

            });
        }

        #endregion

        #region Database Functions

        /// <summary>
        /// The result whose details are open. The setter moves the PropertyChanged subscription
        /// from the old result to the new one, so only the open result's image edits are written
        /// back. SfGridFrozenRowCount is 1 while a result is open and 0 otherwise.
        /// </summary>
        public CompositeResult? ExpandedResult
        {
            get => _expandedResult;
            set
            {
                // Unsubscribe from old result
                if (_expandedResult != null)
                    _expandedResult.PropertyChanged -= ExpandedResultUpdated;

                SfGridFrozenRowCount = value != null ? 1 : 0;
                _expandedResult = value;

                // Subscribe to new result
                if (_expandedResult != null)
                    _expandedResult.PropertyChanged += ExpandedResultUpdated;

                OnPropertyChanged(nameof(ExpandedResult));
            }
        }

        /// <summary>
        /// When the open result's SampleImage changes, the result is written to the internal vault
        /// and then to the local vault. The internal update restores the status before the external
        /// one checks it for InProgress.
        /// </summary>
        private async void ExpandedResultUpdated(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is CompositeResult r && e.PropertyName == nameof(CompositeResult.SampleImage))
            {
                await UpdateResultInInternalDb(r);
                await UpdateResultInExternalDb(r);
            }
        }

        /// <summary>
        /// Opens a result and moves it to the top of the cache, which is where the single frozen
        /// row sits. Passing null only closes the details.
        /// </summary>
        public void ExpandResult(CompositeResult? compositeResult)
        {
            ExpandedResult = compositeResult;
            if (compositeResult == null) return;
            lock (_itemsLock)
            {
                int index = _compositeResultCache.IndexOf(compositeResult);
                if (index > 0) _compositeResultCache.Move(index, 0, true);
            }

        }

        /// <summary>
        /// Puts this instance in the cache in place of the entry with the same SourceId, then
        /// replaces the stored measurement in the internal vault while keeping its identifier. If
        /// no stored measurement exists, nothing is written. The status is InProgress during the
        /// call and is restored afterwards.
        /// </summary>
        public async Task UpdateResultInInternalDb(CompositeResult compositeResult)
        {
            DataPersistenceStatus storedStatus = compositeResult.PersistenceStatus;
            CompositeResult? existingItem = _compositeResultCache.FirstOrDefault(p => p.SourceId == compositeResult.SourceId);
            if (existingItem != null)
            {
                int index = _compositeResultCache.IndexOf(existingItem);
                if (index >= 0) _compositeResultCache[index] = compositeResult;
            }
            compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;
            IVaultService vaultService = Ioc.Resolve<IVaultService>();
            Vault? internalVault = await vaultService.GetInternalVault();
            if (internalVault is not null && internalVault.Identifier is not null)
            {
                MeasurementComponent? existingMeasurement = await vaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier,
                    compositeResult.SourceId, true);
                MeasurementComponent? updatedMeasurement = MeasurementComponentToResultConverter.ConvertToMeasurementComponent(compositeResult);
                if (updatedMeasurement != null && existingMeasurement != null)
                {
                    // The converted component is new, so it takes the stored identifier. This
                    // makes the update overwrite the existing record instead of adding another
                    // one.
                    updatedMeasurement.Identifier = existingMeasurement.Identifier;
                    await vaultService.UpdateMeasurement(internalVault.Identifier, updatedMeasurement);
                }
            }

            // Update presentation data
            if (ExpandedResult?.SourceId == compositeResult.SourceId)
            {
                CalculateImageData(compositeResult);
                CalculateAesthetixHistogramDataFromRaw(compositeResult);
                // Reassigning the same object unsubscribes and then subscribes again, so the
                // handler stays attached only once and the change is still raised for the
                // recalculated data.
                ExpandedResult = compositeResult;
            }

            compositeResult.PersistenceStatus = storedStatus;
        }

        /// <summary>
        /// Writes the measurement to the local vault in the same way, but only when the result is
        /// not InProgress. This also keeps it from running again while an earlier write of the same
        /// result is still going on.
        /// </summary>
        public async Task UpdateResultInExternalDb(CompositeResult compositeResult)
        {
            if (compositeResult.PersistenceStatus != DataPersistenceStatus.InProgress)
            {
                DataPersistenceStatus storedStatus = compositeResult.PersistenceStatus;
                compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;
                IVaultService vaultService = Ioc.Resolve<IVaultService>();
                Vault? localVault = await vaultService.GetLocalVault();
                if (localVault is not null && localVault.Identifier is not null)
                {
                    MeasurementComponent? existingMeasurement = await vaultService.GetMeasurementBySourceIdentifier(localVault.Identifier, compositeResult.SourceId, true);
                    MeasurementComponent? updatedMeasurement = MeasurementComponentToResultConverter.ConvertToMeasurementComponent(compositeResult);
                    if (updatedMeasurement != null && existingMeasurement != null)
                    {
                        updatedMeasurement.Identifier = existingMeasurement.Identifier;
                        await vaultService.UpdateMeasurement(localVault.Identifier, updatedMeasurement);
                    }
                }
                compositeResult.PersistenceStatus = storedStatus;
            }

        }

        /// <summary>
        /// Writes metadata to the internal vault and then to the local vault. Any exception is
        /// logged and marks the whole app as unstable instead of being thrown.
        /// </summary>
        public async Task UpdatedAllMetaData(CompositeResult compositeResult)
        {
            try
            {
                await UpdateResultMetaInInternalDb(compositeResult);
                await UpdateResultMetaInExternalDbs(compositeResult);
            }
            catch (Exception e)
            {
                RLog.Error(e, "Error updating all meta data.");
                AppService.Instance.MarkAppAsUnstable();
            }
        }

        /// <summary>
        /// Copies only Batch, Project, Comments and Name from the result onto the stored meta, so
        /// every other stored field is kept. It is skipped while the result is InProgress and
        /// restores the status afterwards.
        /// </summary>
        public async Task UpdateResultMetaInInternalDb(CompositeResult compositeResult)
        {
            if (compositeResult.PersistenceStatus != DataPersistenceStatus.InProgress)
            {
                DataPersistenceStatus storedStatus = compositeResult.PersistenceStatus;
                compositeResult.PersistenceStatus = DataPersistenceStatus.InProgress;
                CompositeResult? existingItem = _compositeResultCache.FirstOrDefault(p => p.SourceId == compositeResult.SourceId);
                if (existingItem != null)
                {
                    int index = _compositeResultCache.IndexOf(existingItem);
                    if (index >= 0) _compositeResultCache[index] = compositeResult;
                }
                IVaultService vaultService = Ioc.Resolve<IVaultService>();
                Vault? internalVault = await vaultService.GetInternalVault();
                MeasurementMeta? metaData =
                    MeasurementComponentToResultConverter.ConvertToMeasurementMeta(compositeResult);
                if (metaData is not null && metaData.SourceIdentifier != null)
                {
                    if (internalVault?.Identifier is not null)
                    {
                        MeasurementMeta? existingMeasurement = await vaultService.GetMeasurementMetaBySourceIdentifier(
                            internalVault.Identifier,
                            metaData.SourceIdentifier);
                        if (existingMeasurement is not null)
                        {
                            existingMeasurement.Batch = metaData.Batch;
                            existingMeasurement.Project = metaData.Project;
                            existingMeasurement.Comments = metaData.Comments;
                            existingMeasurement.Name = metaData.Name;
                            await vaultService.UpdateMeasurementMeta(internalVault.Identifier, existingMeasurement);
                        }
                    }
                }
                compositeResult.PersistenceStatus = storedStatus;
            }
        }

        /// <summary>
        /// Only results whose status is Local have a copy in the local vault to update. After the
        /// attempt, a DbUpdatedMessage is sent even if no stored meta was found.
        /// </summary>
        private static async Task UpdateResultMetaInExternalDbs(CompositeResult compositeResult)
        {
            if (compositeResult.PersistenceStatus != DataPersistenceStatus.InProgress)
            {
                IVaultService vaultService = Ioc.Resolve<IVaultService>();
                MeasurementMeta? metaData =
                    MeasurementComponentToResultConverter.ConvertToMeasurementMeta(compositeResult);

                if (metaData is not null && compositeResult.PersistenceStatus == DataPersistenceStatus.Local)
                {
                    Vault? localVault = await vaultService.GetLocalVault();
                    if (metaData.SourceIdentifier != null)
                    {
                        if (localVault?.Identifier is not null)
                        {
                            MeasurementMeta? existingMeasurement = await vaultService.GetMeasurementMetaBySourceIdentifier(
                                localVault.Identifier,
                                metaData.SourceIdentifier);
                            if (existingMeasurement is not null)
                            {
                                existingMeasurement.Batch = metaData.Batch;
                                existingMeasurement.Project = metaData.Project;
                                existingMeasurement.Comments = metaData.Comments;
                                existingMeasurement.Name = metaData.Name;
                                await vaultService.UpdateMeasurementMeta(localVault.Identifier, existingMeasurement);
                            }
                        }
                    }
                    StrongReferenceMessenger.Default.Send(new DbUpdatedMessage(new DbAction(DbAction.DbActionType.Update, null)));
                }
            }
        }

        #endregion

        #region Memory Cache

        /// <summary>
        /// Inserts a new result at the top of the cache, or just below an open result, and first
        /// drops the oldest entry when the cache already holds a full page.
        /// </summary>
        public void AddItem(CompositeResult compositeResult)
        {
            lock (_itemsLock)
            {
                if (_compositeResultCache.Count == MeasurementPageSize) // Removes the final item if the cache size runs over
                {
                    // Sorting newest first and then taking the last entry gives the entry with the
                    // earliest DateCreated.
                    CompositeResult? lastItem = _compositeResultCache.Fetch().OrderByDescending(e => e.DateCreated).LastOrDefault();
                    if (lastItem != null)
                        _compositeResultCache.Remove(lastItem, false);
                }
                // An open result stays at index 0, so a new item goes to index 1. With only one
                // item in the cache it goes to index 0.
                if (ExpandedResult != null && _compositeResultCache.Count > 1)
                    _compositeResultCache.Insert(1, compositeResult, true);
                else _compositeResultCache.Insert(0, compositeResult, true);
            }
        }

        /// <summary>
        /// Reports whether the result was in the cache before the remove call.
        /// </summary>
        public bool RemoveItem(CompositeResult compositeResult)
        {
            lock (_itemsLock)
            {
                bool removed = _compositeResultCache.Contains(compositeResult);
                _compositeResultCache.Remove(compositeResult, true);
                return removed;
            }
        }

        public CompositeResult? FindItem(Func<CompositeResult, bool> predicate)
        {
            lock (_itemsLock) return _compositeResultCache.FirstOrDefault(predicate);
        }

        public void ClearCache()
        {
            lock (_itemsLock) _compositeResultCache.Clear(true);
        }

        #endregion

        #region Property Change Handlers

        /// <summary>
        /// Runs on a background thread without being awaited. It records the page as the batch's
        /// last viewed page, so a later batch switch returns to it, then refreshes the buttons and
        /// loads the page.
        /// </summary>
        partial void OnCurrentPageChanged(PagerLink value)
        {
            AsyncHelper.RunInThread(async () =>
            {
                if (SelectedBatchLink != null)
                {
                    SelectedBatchLink.LastPagerLink = value;
                }
                UpdatePageButtons(0);
                await UpdateResults();
            });
        }

        /// <summary>
        /// A new page size changes the page count and the offsets, so the full page update runs.
        /// </summary>
        partial void OnMeasurementPageSizeChanged(int value)
        {
            AsyncHelper.RunInThread(async () =>
            {
                await UpdatePages();
            });
        }

        /// <summary>
        /// Each batch switch recounts the pages and reloads results for the new filter. It runs on
        /// a background thread without being awaited.
        /// </summary>
        partial void OnSelectedBatchLinkChanged(TableBatchLink? value)
        {
            AsyncHelper.RunInThread(async () =>
            {
                await UpdatePages();
            });
        }

        #endregion
        
        private readonly IVaultService _vaultService;

        [ObservableProperty]
        private int _currentPageButtonsOffset;
        [ObservableProperty]
        private Visibility _decrementByPageLimitButtonVisibility;
        [ObservableProperty]
        private bool _decrementPageButtonEnabled;
        [ObservableProperty]
        private bool _goToFirstPageButtonEnabled;
        [ObservableProperty]
        private bool _goToLastPageButtonEnabled;
        [ObservableProperty]
        private Visibility _incrementByPageLimitButtonVisibility;
        [ObservableProperty]
        private bool _incrementPageButtonEnabled;
        /// <summary>
        /// Total number of measurements that match SearchPredicate. It is set by UpdatePages and
        /// adjusted locally by UpdatePageVariables.
        /// </summary>
        [ObservableProperty]
        private int _pagerTotalMeasurementCount;
        /// <summary>
        /// Raised by each LoadMeasurementData call. A load that sees a higher value knows a newer
        /// load has started.
        /// </summary>
        private int _loadRequestCounter;
        /// <summary>
        /// Reentrancy flags for batch, page and result updates. Each one is set while its step
        /// runs, and the update methods return early when they find a flag set.
        /// </summary>
        private bool _refreshingBatches;
        private bool _updatingBatches;
        private bool _updatingPages;
        private bool _updatingResults;
        /// <summary>
        /// Assigned in the Instance getter after construction, not in the constructor.
        /// </summary>
        private SynchronizedObservableCollectionCache<CompositeResult> _compositeResultCache;
        private CompositeResult? _expandedResult;
    }

}
