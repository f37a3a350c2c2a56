using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using AppearanceElementsApp.Business.Models;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Tams;
using Ometrix.Services;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Vault = Jalsavo.DataVault.Entities.Business.Vaults.Vault;
using AppearanceElementsApp.Business.Services.DeviceServices;

namespace AppearanceElementsApp.Business.Services.Ometrix;

using Vault = Jalsavo.DataVault.Entities.Business.Vaults.Vault;

/// <summary>
/// Keeps the Ometrix model synchronised with the Appearance Elements result
/// views: whatever measurements the result screens currently display are mirrored into a
/// bundle in the Ometrix measurement database. Two device families are synced
/// independently – each with its own bundle.
///
/// Synchronisation work runs on a background thread so that taking, updating or deleting
/// a measurement never waits on Ometrix; opening Ometrix instead checks the family's
/// current view first (<see cref="EnsureFamilySynced"/>), so it always launches with an
/// up-to-date model.
/// </summary>
public class OmetrixSyncService : IOmetrixSyncService
{
    private readonly IVaultService _vaultService;
    private readonly IMeasurementService _measurementService;
    private readonly IFeatureFlagService _featureFlagService;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Source name under which the managed bundles are created and looked up.
    /// </summary>
    public const string ManagedBySource = "Appearance Elements";

    /// <summary>
    /// Serialises synchronisation work so result-change notifications (which fire on the
    /// UI thread) cannot interleave with each other or with an explicit ensure of the
    /// model before Ometrix opens.
    /// </summary>
    private readonly SemaphoreSlim _syncLock = new(1, 1);

    /// <summary>
    /// Measurement identifiers already reported to the user as skipped (unreadable during a
    /// sync), so the same dialog isn't shown repeatedly.
    /// </summary>
    private readonly HashSet<string> _reportedSkips = new(StringComparer.Ordinal);

    /// <summary>
    /// One per syncable device family.
    /// </summary>
    private readonly FamilyState _aesthetix = new() { BundleName = "Aesthetix" };
    private readonly FamilyState _tams = new() { BundleName = "TAMS" };

    /// <summary>
    /// Every loop over the families handles Aesthetix first, then TAMS.
    /// </summary>
    private IEnumerable<FamilyState> Families { get { yield return _aesthetix; yield return _tams; } }

    /// <summary>
    /// Volatile because queued work on pool threads reads it while Initialize and StopAndDrain
    /// write it on the caller's thread.
    /// </summary>
    private volatile bool _running;

    /// <summary>
    /// Cancelled at shutdown. <see cref="StreamTuples"/> stops between entries once it is
    /// cancelled, and the token is passed on to the tuple sync.
    /// </summary>
    private readonly CancellationTokenSource _shutdown = new();

    public OmetrixSyncService(
        IVaultService vaultService,
        IMeasurementService ometrixMeasurementService,
        IFeatureFlagService featureFlagService,
        IDialogService dialogService)
    {
        _vaultService = vaultService;
        _measurementService = ometrixMeasurementService;
        _featureFlagService = featureFlagService;
        _dialogService = dialogService;
    }

    public void Initialize()
    {
        // Initialize runs at most once per service, and does nothing while the flag named Ometrix
        // is disabled.
        if (_running || !_featureFlagService.IsEnabled(nameof(Ometrix)))
        {
            return;
        }

        _running = true;

        _vaultService.MeasurementsChanged += OnVaultMeasurementsChanged;

        // Hooking records each view's current signature as the baseline, so only later view
        // changes queue a reconcile.
        this.HookResultsService<AesthetixCompositeResult, AesthetixModule>(AesthetixResultService.Instance, _aesthetix);
        this.HookResultsService<TamsCompositeResult, TamsModule>(TamsResultService.Instance, _tams);

        // Bring the managed bundles in line with what the result views currently show.
        Enqueue(async () =>
        {
            // This first reconcile is queued like any other operation and takes the sync lock.
            foreach (var family in Families)
            {
                await Reconcile(family);
            }
        });
    }

    /// <summary>
    /// Makes sure the family's Ometrix bundle reflects the family's current result view
    /// before Ometrix is opened, so it never launches with a stale or leftover model.
    /// Waits for any in-flight synchronisation to finish, then reconciles synchronously.
    /// Returns the family's bundle id, or null when the model could not be prepared.
    /// </summary>
    public async Task<string?> EnsureFamilySynced(OmetrixSyncFamily family)
    {
        if (!_running)
        {
            return null;
        }

        var state = family == OmetrixSyncFamily.Aesthetix ? _aesthetix : _tams;
        // This wait has no timeout, so it can queue behind in-flight sync work.
        await _syncLock.WaitAsync();
        try
        {
            await Reconcile(state);
            // Reconcile returns before creating the bundle when the family has no view filter, so
            // the bundle may first be resolved here. Unlike GetOrCreateBundleId, a null from the
            // bundle service is returned here rather than thrown.
            return state.BundleId ??= await _measurementService.GetOrCreateManagedBundle(ManagedBySource, state.BundleName);
        }
        catch (Exception e)
        {
            RLog.Error(e, "Ometrix sync failed for family {Family}.", state.BundleName);
            _dialogService.ShowMessageBox(
                "LOC_Ometrix_Sync_Incomplete_Title",
                "LOC_Ometrix_Sync_Failed_Description",
                [state.BundleName, e.Message],
                MessageIcons.ERROR);
            return null;
        }
        finally
        {
            _syncLock.Release();
        }
    }

    private void HookResultsService<TResult, TModule>(
        BaseResultsService<TResult, TModule> resultsService,
        FamilyState family)
        where TResult : class, ICompositeResult, new()
        where TModule : ModuleBase
    {
        // The filter builder is stored rather than evaluated, so each reconcile uses the view
        // current at that moment.
        family.GetViewPredicate = resultsService.BuildCurrentViewPredicate;
        family.LastViewSignature = resultsService.CurrentViewSignature;

        // The handler fires for every property change and is never removed; the signature
        // comparison filters out everything but view switches.
        resultsService.PropertyChanged += (_, _) =>
        {
            // Only a genuine change of which result view is showing matters.
            var signature = resultsService.CurrentViewSignature;
            if (signature == family.LastViewSignature)
            {
                return;
            }

            // The baseline moves on the event thread before the reconcile runs, so repeated
            // notifications for the same view queue nothing further.
            family.LastViewSignature = signature;
            Enqueue(() => Reconcile(family));
        };
    }

    private void OnVaultMeasurementsChanged(object? sender, VaultMeasurementsChangedEventArgs args)
    {
        Enqueue(() => HandleVaultChange(args));
    }

    private void Enqueue(Func<Task> operation)
    {
        if (!_running)
        {
            return;
        }

        // Fire and forget. SemaphoreSlim does not promise first-come order, so queued operations
        // may run in any order. Failures are logged and then dropped.
        _ = Task.Run(async () =>
        {
            await _syncLock.WaitAsync();
            try
            {
                // Checked again after the wait, because StopAndDrain may have run while this
                // operation was queued.
                if (!_running)
                {
                    return;
                }

                await operation();
            }
            catch (Exception e)
            {
                RLog.Error(e, "Ometrix sync operation failed.");
            }
            finally
            {
                _syncLock.Release();
            }
        });
    }

    public async Task<bool> StopAndDrain(TimeSpan timeout)
    {
        if (!_running)
        {
            return true;
        }

        // Cleared first, so new Enqueue calls are refused and operations still waiting on the lock
        // return once they get it.
        _running = false;

        // Interrupt any in-flight sync at its next entry boundary.
        await _shutdown.CancelAsync();

        // Getting the lock proves no operation is running. It is released at once, and the
        // shutdown token stays cancelled even when the wait times out.
        if (!await _syncLock.WaitAsync(timeout))
        {
            RLog.Error(
                "Ometrix sync did not finish within {TimeoutSeconds}s of shutdown; continuing anyway.",
                timeout.TotalSeconds);
            return false;
        }

        _syncLock.Release();
        RLog.Info("Ometrix sync drained before shutdown.");
        return true;
    }

    private async Task HandleVaultChange(VaultMeasurementsChangedEventArgs args)
    {
        Vault? internalVault = await _vaultService.GetInternalVault();

        // Changes to any other vault, or a missing internal vault, are ignored.
        if (internalVault?.Identifier == null
            || args.VaultId != internalVault.Identifier)
        {
            // Only the internal (Appearance Elements) vault feeds the model.
            return;
        }

        switch (args.Kind)
        {
            case VaultMeasurementChangeKind.Reset:
                foreach (var family in Families)
                {
                    await Reconcile(family);
                }

                break;

            case VaultMeasurementChangeKind.Deleted:
                // The identifier carried by the event is preferred over the one in its metadata.
                string? measurementId = args.MeasurementIdentifier ?? args.Meta?.MeasurementIdentifier;

                if (measurementId == null)
                {
                    return;
                }

                foreach (var family in Families)
                {
                    // The measurement is removed from both bundles whatever their views, which may
                    // create a bundle just to delete from it.
                    await DeleteFromBundle(family, [measurementId]);
                }

                break;

            case VaultMeasurementChangeKind.Created:
            case VaultMeasurementChangeKind.Updated:
                MeasurementMeta? meta = args.Meta;

                // Metadata is fetched from the vault when the event does not carry it.
                if (meta == null && args.MeasurementIdentifier != null)
                {
                    meta = await _vaultService.GetMeasurementMeta(args.VaultId, args.MeasurementIdentifier);
                }

                if (meta?.MeasurementIdentifier == null)
                {
                    return;
                }

                foreach (var family in Families)
                {
                    // Each family decides from its own view whether the measurement belongs in its
                    // bundle.
                    await SyncSingleMeasurement(family, internalVault.Identifier!, meta);
                }

                break;
        }
    }

    private async Task SyncSingleMeasurement(FamilyState family, string vaultId, MeasurementMeta meta)
    {
        Expression<Func<MeasurementMeta, bool>>? viewPredicate = family.GetViewPredicate();

        if (viewPredicate == null)
        {
            return;
        }

        // The filter is compiled on every call.
        if (viewPredicate.Compile()(meta))
        {
            string bundleId = await GetOrCreateBundleId(family);
            var skipped = new List<string>();

            await _measurementService.SyncMeasurementTuples(
                bundleId,
                StreamTuples(vaultId, [meta], new HashSet<string>(), skipped),
                _shutdown.Token);
            ReportSkippedMeasurements(family, total: 1, skipped);
        }
        else
        {
            // A measurement outside the family's view is removed, whether or not it was in the
            // bundle.
            await DeleteFromBundle(family, [meta.MeasurementIdentifier!]);
        }
    }

    private async Task Reconcile(FamilyState family)
    {
        Expression<Func<MeasurementMeta, bool>>? viewPredicate = family.GetViewPredicate();

        if (viewPredicate == null)
        {
            return;
        }

        Vault? internalVault = await _vaultService.GetInternalVault();

        if (internalVault?.Identifier == null)
        {
            return;
        }

        string bundleId = await GetOrCreateBundleId(family);

        // All matching measurements are loaded at once, with no limit.
        List<MeasurementMeta> metas = (await _vaultService.GetMeasurementsMetas(
                internalVault.Identifier!,
                viewPredicate,
                orderPredicate: null,
                ascending: true,
                skip: 0,
                limit: int.MaxValue))
            .Where(meta => meta.MeasurementIdentifier != null)
            .ToList();

        // Measurements without an identifier were dropped above, so every key is non-null.
        var desiredKeys = metas.Select(meta => meta.MeasurementIdentifier!).ToHashSet();
        // Read before the deletion; only its overlap with desiredKeys is used, and the deletion
        // does not change that overlap.
        var existingKeys = await _measurementService.GetMeasurementSourceIdentifiers(bundleId);

        // Anything left in the bundle that isn't currently shown under the family's result
        // view must leave the model too.
        await _measurementService.DeleteMeasurementsNotIn(bundleId, desiredKeys);

        var skipped = new List<string>();

        // An empty view leaves the bundle emptied by the deletion above, with nothing to sync.
        if (metas.Count > 0)
        {
            // Example: bundle {a, b}, view {b, c} gives {b}, so b is read with useCache false and
            // c with useCache true.
            var alreadySynced = existingKeys.Where(desiredKeys.Contains).ToHashSet(StringComparer.Ordinal);

            await _measurementService.SyncMeasurementTuples(
                bundleId,
                StreamTuples(internalVault.Identifier!, metas, alreadySynced, skipped),
                _shutdown.Token);
        }

        ReportSkippedMeasurements(family, metas.Count, skipped);
    }

    private void ReportSkippedMeasurements(FamilyState family, int total, List<string> skipped)
    {
        if (skipped.Count == 0)
        {
            return;
        }

        RLog.Error(
            "Ometrix sync of {Family}: {SkippedCount} of {TotalCount} measurements could not be read and were skipped: {MeasurementIds}.",
            family.BundleName,
            skipped.Count,
            total,
            string.Join(", ", skipped));

        // Ask once per measurement identifier.
        List<string> unreported = skipped.Where(id => !_reportedSkips.Contains(id)).ToList();

        // Both callers hold the sync lock, which serialises access to the non-thread-safe
        // _reportedSkips.
        if (unreported.Count == 0)
        {
            return;
        }

        foreach (string id in unreported)
        {
            _reportedSkips.Add(id);
        }

        // The dialog counts every skip of this run, not just the newly reported ones.
        _dialogService.ShowMessageBox(
            "LOC_Ometrix_Sync_Incomplete_Title",
            "LOC_Ometrix_Sync_Incomplete_Description",
            [skipped.Count, total, family.BundleName],
            MessageIcons.INFO);
    }

    private async Task DeleteFromBundle(FamilyState family, IReadOnlyCollection<string> syncKeys)
    {
        string bundleId = await GetOrCreateBundleId(family);

        await _measurementService.DeleteMeasurementsBySourceIdentifiers(bundleId, syncKeys);
    }

    private async Task<string> GetOrCreateBundleId(FamilyState family)
    {
        // The id is cached after the first lookup. A null from the service throws, and the
        // exception reaches the caller's catch block.
        return family.BundleId ??= await _measurementService.GetOrCreateManagedBundle(ManagedBySource, family.BundleName)
            ?? throw new InvalidOperationException($"Unable to create the Ometrix sync bundle for {family.BundleName}.");
    }

    private sealed class FamilyState
    {
        public required string BundleName { get; init; }

        /// <summary>The family's Ometrix bundle id once resolved or created; null until then.</summary>
        public string? BundleId { get; set; }

        /// <summary>Signature of the family's current result view, as last seen by the sync service.</summary>
        public string? LastViewSignature { get; set; }

        /// <summary>
        /// The family's result view filter (null while no result service is hooked, which
        /// leaves the family unsynced). Read by the sync service when it needs to reconcile.
        /// </summary>
        public Func<Expression<Func<MeasurementMeta, bool>>?> GetViewPredicate { get; set; } = () => null;
    }

    /// <summary>
    /// Streams one <see cref="MeasurementComponentMetaTuple"/> per measurement, reading
    /// components lazily so only one measurement is held in memory at a time.
    /// </summary>
    private async IAsyncEnumerable<MeasurementComponentMetaTuple> StreamTuples(
        string vaultId,
        IEnumerable<MeasurementMeta> metas,
        IReadOnlySet<string> alreadySynced,
        List<string> skipped)
    {
        foreach (MeasurementMeta meta in metas)
        {
            // Checked before each read; tuples already yielded stay synced.
            if (_shutdown.IsCancellationRequested)
            {
                RLog.Info("Ometrix sync stopped early: shutdown in progress.");
                yield break;
            }

            bool useCache = !alreadySynced.Contains(meta.MeasurementIdentifier!);

            Jalsavo.DataVault.Entities.Business.Measurements.MeasurementComponent component;

            try
            {
                component = await _vaultService.GetMeasurement(vaultId, meta.MeasurementIdentifier!, useCache);
            }
            catch (Exception e)
            {
                // One unreadable measurement must not abort the whole sync: skip just that
                // one and keep syncing the rest.
                RLog.Error(e, "Skipping Ometrix sync of measurement {MeasurementId}.", meta.MeasurementIdentifier);
                // The skip is recorded, and the sync carries on with the next measurement.
                skipped.Add(meta.MeasurementIdentifier ?? "(no identifier)");
                continue;
            }

            string measurementId = meta.MeasurementIdentifier!;

            // Both copies take the measurement id as their source identifier, the key that the
            // bundle lookups and deletions match on. With makes copies, so the caller's metadata
            // is unchanged.
            yield return new MeasurementComponentMetaTuple
            {
                Meta = meta with { SourceIdentifier = measurementId },
                Component = component with { SourceIdentifier = measurementId }
            };
        }
    }
}
