/*
 * Keeps a TAMS measurement module in step with its active state, measurement requests and result
 * table. Activation registers the instance with the strong-reference messenger and activates the
 * table control, and deactivation undoes both. Receive drops a measurement request unless the
 * module is idle, has a device and configuration, is active and is licensed, and then runs
 * TakeMeasurement on a background thread. RecalculateMeasurement recomputes bands for each cached
 * result, writes them back through the results service, and then calls SetColumns. SetColumns
 * derives the grid's column visibility from the device's band configuration and passes the columns
 * to the table control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Converters;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.RilNetCalculations.Business.Tams.Models;
using Syncfusion.UI.Xaml.Grid;
using Jalsavo.Sdk.Devices.Business.Converters;
using AppearanceElementsApp.Business.Converters.Tams;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

/// <summary>
/// Base view model for TAMS measurement modules.
/// Handles measurement dispatch, table column configuration and database checks.
/// </summary>
public abstract partial class TamsModuleBaseViewModel : ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
{
    /// <summary>
    /// The default preview image is loaded from a pack URI inside the application assembly.
    /// </summary>
    [ObservableProperty] private BitmapSource _tamsImage = new BitmapImage(new Uri("pack://application:,,,/AppearanceElementsApp;component/Assets/Images/Devices/TAMS.png"));
    [ObservableProperty] private bool _isPreviewVisible;

    /// <summary>
    /// Each change to IsLoading also raises IsNotLoading and makes ImportResultsCommand re-evaluate
    /// whether it can execute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotLoading))]
    [NotifyCanExecuteChangedFor(nameof(ImportResultsCommand))]
    private bool _isLoading;

    [ObservableProperty] private bool _isTableExternalDbImportShown;

    /// <summary>
    /// This mirrors IsLoading: IsNotSaving is raised and ExportResultsCommand re-evaluates whether
    /// it can execute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotSaving))]
    [NotifyCanExecuteChangedFor(nameof(ExportResultsCommand))]
    private bool _isSaving;

    [ObservableProperty] private string _timerActive;

    [ObservableProperty]
    private string _multiMeasureCount;

    [ObservableProperty] private double _timerProgress = 0.0;

    /// <summary>
    /// The count defaults to 1, so one measurement is taken until the user picks another value.
    /// </summary>
    [ObservableProperty] private int _userSetMeasurementCount = 1;

    [RelayCommand]
    [LogCommand]
    private void SetMeasurementCount(int count) => UserSetMeasurementCount = count;

    [ObservableProperty] private int _userSetTimerInterval;

    /// <summary>
    /// The command takes seconds, but the stored interval is in milliseconds, so an argument of 5
    /// stores 5000.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void SetTimerInterval(int seconds) => UserSetTimerInterval = seconds * 1000;

    [ObservableProperty] private TamsCompositeResult _previewResult;

    #region Database Control

    /// <summary>
    /// Returns true when the internal vault already holds a measurement from the same instrument
    /// serial number with the same creation time. It returns false when there is no internal vault,
    /// the vault has no identifier, or nothing matches.
    /// </summary>
    private static async Task<bool> CheckExisting(TamsCompositeResult compositeResult)
    {
        IVaultService vaultService = Ioc.Resolve<IVaultService>()!;

        Vault? internalVault = await vaultService.GetInternalVault();

        if (internalVault?.Identifier != null)
        {
            // DateCreated is converted to UTC before it is wrapped, so the offset is zero and the
            // comparison with SourceTimestamp is made on the same instant.
            DateTimeOffset targetTimestamp = new DateTimeOffset(compositeResult.DateCreated.ToUniversalTime());

            // Only metas whose SourceTimestamp equals the target instant are returned, ordered by
            // SourceTimestamp, with the current time used when that value is null.
            IEnumerable<MeasurementMeta> measurements = await vaultService.GetMeasurementsMetas(internalVault.Identifier, meta => meta.SourceTimestamp == targetTimestamp, (meta) => meta.SourceTimestamp ?? DateTimeOffset.Now, true, 0, 100);

            foreach (MeasurementMeta? meta in measurements)
            {
                if (meta.MeasurementIdentifier != null)
                {
                    // Files are not loaded because the comparison below only needs converted
                    // metadata. A matching timestamp alone is not enough, because another
                    // instrument may have produced a measurement at the same instant.
                    MeasurementComponent measurementComponent = await vaultService.GetMeasurement(internalVault.Identifier, meta.MeasurementIdentifier, loadFiles: false);

                    // The converter can return null, and such entries count as no match.
                    TamsCompositeResult? res = Ioc.Resolve<IMeasurementResultConverter<TamsCompositeResult>>().ConvertToResult(meta, measurementComponent, false);

                    if (res != null && res.InstrumentSn == compositeResult.InstrumentSn && res.DateCreated == compositeResult.DateCreated)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    #endregion Database Control

    /// <summary>
    /// Re-classifies each measurement's surface type, diameters, and orientation from the
    /// persistent NetDataTams, then recalculates parameters with the updated classification.
    /// </summary>
    [RelayCommand]
    [LogCommandAttribute]
    private async Task RecalculateMeasurement()
    {
        // Each result in the composite cache is revisited, and results without MapPlotData cannot
        // be re-banded, so they are skipped.
        foreach (var result in _resultsService.CompositeResultCache.Fetch())
        {
            if (result.MapPlotData == null)
            {
                continue;
            }

            // Re-extract surface type, diameters, and orientation from persistent NetData,
            // then recalculate all parameters with the updated classification
            if (TamsDevice?.CalculateBands(result) is { } bandResults)
            {
                // The result is written back only when a device is present and CalculateBands
                // returns a value. Otherwise the stored result is left unchanged.
                await _resultsService.UpdateResultInInternalDb(TamsResultConverter.AddBandsToResult(bandResults, result));
            }
        }

        // Full refresh: rebuild table columns, grid data, and preview
        this.SetColumns();
    }

    [RelayCommand]
    [LogCommandAttribute]
    private void AutoExpose()
    {
        // The work runs on a background thread, and the device is checked inside it. The command
        // returns at once and does nothing when no device is set.
        AsyncHelper.RunInThread(async () =>
        {
            if (this.TamsDevice != null)
            {
                await this.TamsDevice.AutoExpose();
            }
        });
    }

    #region Property Changed Overrides

    /// <inheritdoc />
    protected override void OnActivated()
    {
        // Register measurement message listener (Measure button click).
        StrongReferenceMessenger.Default.RegisterAll(this);

        // Activate the table control ViewModel.
        if (this.TableControlViewModel is { } tableCtrl)
        {
            // The table control is activated together with this view model, so both receive
            // messages over the same period.
            tableCtrl.IsActive = true;
        }
        base.OnActivated();
    }

    /// <inheritdoc />
    protected override void OnDeactivated()
    {
        if (this.TableControlViewModel is { } tableCtrl)
        {
            tableCtrl.IsActive = false;
        }
        // StrongReferenceMessenger keeps recipients alive until they are unregistered. Without
        // this call, the deactivated module would stay in memory and keep handling measurement
        // messages.
        StrongReferenceMessenger.Default.UnregisterAll(this);
        base.OnDeactivated();
    }

    #endregion Property Changed Overrides


    // ==================== Shared Methods ====================

    /// <summary>
    /// Processes an incoming TakeMeasurementIntentMessage by taking a measurement on a background thread.
    /// </summary>
    public void Receive(TakeMeasurementIntentMessage message)
    {
        // A request is ignored while a single or multiple measurement is running, or when the
        // device or the module configuration is missing, so measurements never overlap.
        if (_measuring || _multipleMeasurementsActive || TamsDevice == null || CurrentUserConfiguredTamsModule == null)
        {
            return;
        }

        // Only the active module takes the measurement.
        if (IsActive)
        {
            // An unlicensed module returns here without measuring.
            if (!CheckForLicense(CurrentUserConfiguredTamsModule.Module!))
            {
                return;
            }

            // Receive returns before the measurement completes, and the _measuring flag set
            // elsewhere blocks further requests until then.
            AsyncHelper.RunInThread(async () =>
            {
                await TakeMeasurement(TamsDevice, CurrentUserConfiguredTamsModule);
            });
        }
    }

    /// <summary>
    /// Rebuilds column visibility from the current module and the device's band configuration. It
    /// does nothing when either is missing, for example before a device is connected.
    /// </summary>
    private void SetColumns()
    {
        if (CurrentUserConfiguredTamsModule?.Module is not { } module)
        {
            return;
        }

        // The null-forgiving operator only silences the compiler, and the next check handles the
        // null case.
        List<BandStructure> bands = TamsDevice?.GetBandConfig()!;
        if (bands == null)
        {
            return;
        }

        // Get the module's columns collection
        var columns = module.AvailableColumns!;

        // Create a new collection from scratch based on what should be visible
        var visibleColumns = new Syncfusion.UI.Xaml.Grid.Columns();

        // Helper to add a column to visible collection
        void AddVisibleColumn(string mappingName)
        {
            // Names with no matching column are ignored, so a module that lacks a column does not
            // throw.
            var column = columns.FirstOrDefault(col => col.MappingName == mappingName);
            if (column != null)
            {
                column.IsHidden = false;
                visibleColumns.Add(column);
            }
        }

        // Helper to check and add a band-specific column
        void SetBandColumn(string prefix, string bandSuffix, bool isVisible)
        {
            // Band columns are named prefix, underscore and suffix, so prefix "Sa" with suffix "2"
            // looks up "Sa_2". A disabled flag hides the column, and a missing column is skipped.
            var mappingName = prefix + "_" + bandSuffix;
            var column = columns.FirstOrDefault(col => col.MappingName == mappingName);
            if (column != null)
            {
                column.IsHidden = !isVisible;
                if (isVisible)
                {
                    visibleColumns.Add(column);
                }
            }
        }

        // Collects the suffixes of configured bands with ordinal comparison, so the final pass can
        // hide columns of bands that are no longer configured.
        HashSet<string> usedSuffixes = new HashSet<string>(StringComparer.Ordinal);

        // ========== ALWAYS VISIBLE COLUMNS ==========
        AddVisibleColumn(nameof(TamsCompositeResult.OpticalRa));
        AddVisibleColumn(nameof(TamsCompositeResult.OpticalRq));
        AddVisibleColumn(nameof(TamsCompositeResult.Waviness));
        AddVisibleColumn(nameof(TamsCompositeResult.Quality));

        // The comparison is exact and case-sensitive, so only a module named "HighGloss" shows the
        // extended panel parameters.
        if (module.Name == "HighGloss")
        {
            // PC panel extended parameters (only visible for HighGloss module)
            AddVisibleColumn(nameof(TamsCompositeResult.Contrast));
            AddVisibleColumn(nameof(TamsCompositeResult.Dimension));
            AddVisibleColumn(nameof(TamsCompositeResult.Sharpness));
            AddVisibleColumn(nameof(TamsCompositeResult.Harmony));
            AddVisibleColumn(nameof(TamsCompositeResult.Gloss));
            AddVisibleColumn(nameof(TamsCompositeResult.DOI));
            AddVisibleColumn(nameof(TamsCompositeResult.LongWave));
            AddVisibleColumn(nameof(TamsCompositeResult.ShortWave));
            AddVisibleColumn(nameof(TamsCompositeResult.Tension));
            AddVisibleColumn(nameof(TamsCompositeResult.PCI));
        }
        // ========== BAND COLUMNS (show/hide based on bands) ==========
        foreach (var band in bands)
        {
            // Skip if the band name is null or empty to prevent NullReferenceException
            if (string.IsNullOrWhiteSpace(band.Name))
            {
                continue;
            }

            // The text "Band " is removed from the name, so "Band 2" yields "2". _bandSuffixMap
            // can then replace that value.
            var bandLetter = band.Name.Replace("Band ", "");

            // Map band names to column suffixes
            if (_bandSuffixMap.TryGetValue(bandLetter, out var suffix))
            {
                bandLetter = suffix;
            }

            // Sa
            SetBandColumn("Sa", bandLetter, band.Sa);

            // RaX and RaY follow the band's flags
            SetBandColumn("RaX", bandLetter, band.RaX);
            SetBandColumn("RaY", bandLetter, band.RaY);

            // RSM
            SetBandColumn("RSM", bandLetter, band.RSM);

            // The suffix is recorded even when all four flags are false. Its columns were already
            // hidden by SetBandColumn, and recording it keeps the final pass from touching them
            // again.
            usedSuffixes.Add(bandLetter);
        }

        // ========== HIDE UNUSED BAND COLUMNS ==========
        // After assigning suffixes, hide any band-specific columns whose suffix is no longer used
        var bandPrefixes = new[] { "Sa_", "RaX_", "RaY_", "RSM_" };
        // Hides band columns whose suffix matches no configured band. For example, "RSM_5" is
        // hidden when no band produced "5". Columns without a band prefix keep their current
        // IsHidden value.
        foreach (var column in columns)
        {
            if (string.IsNullOrEmpty(column.MappingName))
            {
                continue;
            }

            foreach (var prefix in bandPrefixes)
            {
                if (!column.MappingName.StartsWith(prefix, StringComparison.Ordinal))
                {
                    continue;
                }

                // The suffix is everything after the first matching prefix. The loop stops after
                // that prefix, so a column is checked only once.
                var suffix = column.MappingName.Substring(prefix.Length);
                if (!usedSuffixes.Contains(suffix))
                {
                    column.IsHidden = true;
                }
                break;
            }
        }

        // ========== UPDATE TABLE CONTROL ==========
        // Pass the columns configuration to the table control
        this.TableControlViewModel?.SetMenuOptions(columns);
    }
}
