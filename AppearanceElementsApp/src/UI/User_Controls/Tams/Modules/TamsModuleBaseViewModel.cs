/*
 * Base view model for a TAMS measurement module screen. The constructor points the shared result
 * service at this module, builds the results table view model, subscribes to the current device's
 * property changes and to the SDK's image updates, and loads the device's selected algorithms in
 * the background. Device status changes refresh the enabled-state properties, and band updates
 * resync band selection and table columns. Commands take results from the result service, filter
 * them by persistence status, and either export them or copy them from the internal vault into the
 * local vault. Dispose must run to detach the handlers that the device and SDK objects hold on
 * this instance.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.DeviceServices.Tams;
using AppearanceElementsApp.Business.Services.Ometrix;
using AppearanceElementsApp.Business.Services.Tams;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Tams;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.RilNetCalculations.Business.Tams.Models;
using Jalsavo.Sdk.Devices.Tams.Business;
using Jalsavo.Sdk.Devices.Tams.Entities;
using Syncfusion.UI.Xaml.Grid;
using System;
using ometrix = Ometrix.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules
{
    public abstract partial class TamsModuleBaseViewModel : ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
    {
        #region Platform Services
        /// <summary>
        /// Field initializers run before the constructor body, so every service is already resolved
        /// when the constructor uses _dialogService and _tamsModuleService.
        /// </summary>
        private readonly IFeatureFlagService _featureFlagService = Ioc.Resolve<IFeatureFlagService>();
        private readonly ILicenceService _licenceService = Ioc.Resolve<ILicenceService>();
        private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();
        private readonly IExportService _exportService = Ioc.Resolve<IExportService>();
        private readonly ometrix.OmetrixBridgeService _ometrixBridgeService = Ioc.Resolve<ometrix.OmetrixBridgeService>();
        private readonly IOmetrixSyncService _ometrixSyncService = Ioc.Resolve<IOmetrixSyncService>();
        private readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();
        private readonly IVaultService _vaultService = Ioc.Resolve<IVaultService>();
        #endregion

        #region Module Services         
        /// <summary>
        /// Shared singleton: each constructed module view model overwrites its CurrentModule, and
        /// IsAlgorithmSelectionAvailable reads that shared value.
        /// </summary>
        private readonly TamsResultService _resultsService = TamsResultService.Instance;
        private readonly ITamsModuleService _tamsModuleService = Ioc.Resolve<ITamsModuleService>();
        #endregion

        /// <summary>
        /// Kept so Dispose can detach OnSdkImageUpdated, and used as the image source when the
        /// event sender is not a TamsCommunication.
        /// </summary>
        private TamsCommunication _sdkComms;
        private readonly string _currentBandTab = "Base";
        public UserConfiguredTamsModule CurrentUserConfiguredTamsModule;

        // --- Measurements preview





        private static bool _measuring;
        private static bool _multipleMeasurementsActive;




        /// <summary>
        /// Looked up on every access, so it is null whenever the current device is not a
        /// TamsDeviceAdaptor; the flags below treat null as not busy and not connected.
        /// </summary>
        public TamsDeviceAdaptor TamsDevice => DeviceService.Instance.CurrentDevice as TamsDeviceAdaptor;
        public bool IsBusy => TamsDevice?.DeviceBusy ?? false;
        public bool IsMeasureEnabled => TamsDevice?.HardwareStatus == StatusMessage.Connected;
        public bool IsMeasureVisible => true;
        /// <summary>
        /// Compares module names, so algorithm selection is only offered when the current module is
        /// the LowGloss module.
        /// </summary>
        public bool IsAlgorithmSelectionAvailable => _resultsService.CurrentModule.Name == _tamsModuleService.GetModule(TamsModuleNames.LowGloss).Name;
        /// <summary>
        /// Requires a connected, idle device; a null device gives false because null never equals
        /// StatusMessage.Connected.
        /// </summary>
        public bool IsCalibrationEnabled => !(TamsDevice?.DeviceBusy ?? false) && TamsDevice?.HardwareStatus == StatusMessage.Connected;
        public bool IsPreviewEnabled => !(TamsDevice?.DeviceBusy ?? false) && TamsDevice?.HardwareStatus == StatusMessage.Connected;
        public ModuleAdaptingTableControlViewModel TableControlViewModel { get; protected set; }
        public virtual bool IsLeftPanelVisible => false;
        public virtual bool IsRightPanelVisible => false;
        public bool IsNotSaving => !IsSaving;
        public bool IsNotLoading => !IsLoading;
        /// <summary>
        /// Turns the SDK's last frame into a Gray8 bitmap, one byte per pixel with stride equal to
        /// the width. For a 640 by 480 frame the buffer must hold at least 307200 bytes; a shorter
        /// buffer, a missing frame or zero dimensions return early and keep the previous TamsImage.
        /// </summary>
        private void OnSdkImageUpdated(object sender, EventArgs e)
        {
            TamsCommunication comms = sender as TamsCommunication ?? _sdkComms;

            byte[] grayscalePixels = comms?.ImageLastFrame;
            int width = comms?.TamsImageProperties?.ImageWidth ?? 0;
            int height = comms?.TamsImageProperties?.ImageHeight ?? 0;

            if (grayscalePixels == null || width <= 0 || height <= 0 || grayscalePixels.Length < width * height)
            {
                return;
            }

            BitmapSource frame = BitmapSource.Create(
                pixelWidth: width,
                pixelHeight: height,
                dpiX: 96,
                dpiY: 96,
                pixelFormat: System.Windows.Media.PixelFormats.Gray8,
                palette: null,
                pixels: grayscalePixels,
                stride: width);
            // A frozen bitmap is immutable and can be read by the UI thread even if the SDK raised
            // the event on another thread.
            frame.Freeze();

            TamsImage = frame;
        }

        protected TamsModuleBaseViewModel(UserConfiguredTamsModule userModule)
        {
            // A null module throws before any shared service state is changed.
            CurrentUserConfiguredTamsModule = userModule ?? throw new ArgumentNullException(nameof(userModule));

            _resultsService.CurrentModule = userModule.Module;

            TableControlViewModel = new ModuleAdaptingTableControlViewModel(_dialogService, _tamsModuleService, userModule.Module);

            TamsDeviceAdaptor tamsDevice = TamsDevice;
            if (tamsDevice != null)
            {
                tamsDevice.PropertyChanged += OnTamsDevicePropertyChanged;
                // Not awaited, so the constructor finishes while algorithms load and the band
                // config is applied to the device later.
                LoadAndSetBandConfigAsync(tamsDevice);
            }

            TamsDevice tamsDeviceSdk = CommsService.Instance.ConnectedDevice as TamsDevice;
            if (tamsDeviceSdk != null)
            {
                _sdkComms = tamsDeviceSdk.TamsCommunications;
                _sdkComms.ImageUpdated += OnSdkImageUpdated;
                // Called once directly so a frame the SDK already holds is shown without waiting
                // for the next update.
                OnSdkImageUpdated(_sdkComms, EventArgs.Empty);
            }

            // Runs after the subscriptions so bindings read the current device state, then builds
            // the table columns.
            RaiseModuleButtonStatesChanged();
            SetColumns();
        }

        public void Dispose()
        {
            // Clears the shared service's expanded result, which otherwise outlives this view
            // model.
            _resultsService.ExpandedResult = null;

            var d = this.TamsDevice;
            if (d != null)
            {
                d.PropertyChanged -= OnTamsDevicePropertyChanged;
            }

            if (_sdkComms != null)
            {
                _sdkComms.ImageUpdated -= OnSdkImageUpdated;
                // Nulling the field makes a second Dispose skip this block.
                _sdkComms = null;
            }

            TableControlViewModel?.Dispose();
        }

        /// <summary>
        /// Fetches the algorithms stored for the device's serial number and pushes only the
        /// selected ones as the band config. An empty serial number or no selected algorithms
        /// leaves the device's config unchanged.
        /// </summary>
        private async Task LoadAndSetBandConfigAsync(TamsDeviceAdaptor tamsDevice)
        {
            if (string.IsNullOrEmpty(tamsDevice.SerialNumber))
            {
                return;
            }

            var selectedAlgorithms = (await Ioc.Resolve<IAlgorithmService>().GetAlgorithmsAsync(tamsDevice.SerialNumber))
                .Where((a) => { return a.IsSelected; })
                .ToList();

            if (selectedAlgorithms.Count > 0)
            {
                tamsDevice.SetBandConfig(selectedAlgorithms);
            }
        }

        /// <summary>
        /// Marks each table band as selected exactly when the device config holds a band of the
        /// same name; bands absent from the device are deselected.
        /// </summary>
        private void SyncBandsWithDevice()
        {
            if (TamsDevice == null)
            {
                return;
            }

            List<BandStructure> deviceConfig = TamsDevice.GetBandConfig();

            if (this.TableControlViewModel?.Bands != null)
            {
                foreach (BandProperties band in this.TableControlViewModel.Bands)
                {
                    band.IsSelected = deviceConfig.Any((b) => { return b.Name == band.Band?.Name; });
                }
            }
        }

        private void OnTamsDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Status and busy changes only affect the computed enabled flags, so they refresh
            // those and stop here.
            if (e.PropertyName == nameof(TamsDevice.HardwareStatus) || e.PropertyName == nameof(TamsDevice.DeviceBusy))
            {
                RaiseModuleButtonStatesChanged();
                return;
            }

            // Only a change to true triggers the resync; BandsUpdated turning false is ignored.
            if (e.PropertyName == nameof(TamsDevice.BandsUpdated) && TamsDevice.BandsUpdated)
            {
                SyncBandsWithDevice();
                SetColumns();
            }
        }

        /// <summary>
        /// These properties are computed with no backing field, so bindings only see new values
        /// when these notifications are raised.
        /// </summary>
        private void RaiseModuleButtonStatesChanged()
        {
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(IsAlgorithmSelectionAvailable));
            OnPropertyChanged(nameof(IsMeasureEnabled));
            OnPropertyChanged(nameof(IsCalibrationEnabled));
            OnPropertyChanged(nameof(IsPreviewEnabled));
        }

        #region Commands

        /// <summary>
        /// The command's CanExecute is tied to IsNotSaving, so it reports false while an export is
        /// saving.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsNotSaving))]
        [LogCommand]
        private async Task ExportResults(List<string> sourceIdentifiers = null)
        {
            if (TamsDevice == null)
            {
                return;
            }

            // A null or empty identifier list is passed as null, which selects measurements
            // without an identifier filter; results already uploading or exported are dropped.
            var measurements = _resultsService
                .GetMeasurements(sourceIdentifiers?.Count > 0 ? sourceIdentifiers : null, false)
                .Where((r) =>
                {
                    return
                        r != null &&
                        r.PersistenceStatus != DataPersistenceStatus.InProgress &&
                        r.PersistenceStatus != DataPersistenceStatus.Exported;
                })
                .ToList();

            if (measurements.Count == 0)
            {
                return;
            }

            // Set only once there is something to export; the finally resets it after success,
            // cancellation or error.
            IsSaving = true;

            try
            {
                await Export(measurements.Select((result) => result.SourceId).ToList());
            }
            catch (OperationCanceledException ce)
            {
                // User cancelled, ignore
            }
            catch (Exception e)
            {
                // Cancellation is swallowed silently, while any other failure shows a localized
                // error dialog with the exception message.
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Export", e.Message, MessageIcons.Error);
                return;
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Same filter as ExportResults, but whole results go to ExportMapsAsync. The try also
        /// wraps the early returns, so the finally sets IsSaving to false even when it was never
        /// set.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsNotSaving))]
        [LogCommand]
        private async Task ExportMap(List<string> sourceIdentifiers = null)
        {
            try
            {
                if (TamsDevice == null)
                {
                    return;
                }

                var tamsResults = _resultsService
                    .GetMeasurements(sourceIdentifiers?.Count > 0 ? sourceIdentifiers : null, false)
                    .Where((r) =>
                    {
                        return
                            r != null &&
                            r.PersistenceStatus != DataPersistenceStatus.InProgress &&
                            r.PersistenceStatus != DataPersistenceStatus.Exported;
                    });

                if (tamsResults.Count() == 0)
                {
                    return;
                }

                IsSaving = true;

                await ExportMapsAsync(tamsResults.ToList());
            }
            catch (OperationCanceledException ce)
            {
                // User cancelled, ignore
            }
            catch (Exception e)
            {
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Export", e.Message, MessageIcons.Error);
                return;
            }
            finally
            {
                IsSaving = false;
            }
        }

        [RelayCommand]
        [LogCommand]
        private void ExportDrop(DragEventArgs e)
        {
            List<TamsCompositeResult> droppedRecords = ExtractRecordsFromDragEventArgs(e);

            if (droppedRecords?.Count > 0)
            {
                // Routes through ExportResultsCommand, so dropped records get the same status
                // filter, error handling and IsSaving handling as a normal export.
                ExportResultsCommand.Execute(droppedRecords.Select((result) => result.SourceId).ToList());
            }
        }

        [RelayCommand]
        [LogCommand]
        private static async Task SaveToDatabaseDrop(DragEventArgs e)
        {
            // Dropped records are uploaded one after another, each awaited before the next.
            List<TamsCompositeResult> droppedRecords = ExtractRecordsFromDragEventArgs(e);

            if (droppedRecords?.Count > 0)
            {
                foreach (TamsCompositeResult record in droppedRecords)
                {
                    await UploadMeasurementComponent(record);
                }
            }
        }

        [RelayCommand]
        [LogCommand]
        private async Task UploadAllCheckedResultsToDatabase()
        {
            // The query is lazy and runs again for Any and for the loop, checking
            // IsDatabaseUploadChecked on each pass.
            IEnumerable<TamsCompositeResult> results =
                _resultsService
                    .GetMeasurements(null, false)
                    .Where((result) => { return result.IsDatabaseUploadChecked; });

            if (!results.Any())
            {
                return;
            }

            // IsLoading stays true while the checked results are uploaded sequentially.
            IsLoading = true;

            foreach (TamsCompositeResult result in results)
            {
                await UploadMeasurementComponent(result);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Copies a result's meta and measurement component, found by SourceId in the internal
        /// vault, into the local vault. On success the status becomes Local and a create
        /// DbUpdatedMessage is sent. For example, a result in Error moves to InProgress, then
        /// Local; if any vault, meta or component is missing it is still InProgress at the end and
        /// the finally restores Error.
        /// </summary>
        private static async Task UploadMeasurementComponent(TamsCompositeResult tamsResult)
        {
            if (tamsResult.PersistenceStatus == DataPersistenceStatus.InProgress ||
                tamsResult.PersistenceStatus == DataPersistenceStatus.Exported)
            {
                return;
            }

            // Saved so the finally can undo the InProgress marker when no branch sets a final
            // status.
            DataPersistenceStatus previousStatus = tamsResult.PersistenceStatus;

            try
            {
                // Set before the first await, so another call for the same result, such as a drop
                // during a bulk upload, hits the guard above and returns.
                tamsResult.PersistenceStatus = DataPersistenceStatus.InProgress;

                var vaultService = Ioc.Resolve<IVaultService>();

                var internalVault = await vaultService.GetInternalVault();

                if (internalVault?.Identifier != null)
                {
                    MeasurementMeta meta = await vaultService.GetMeasurementMetaBySourceIdentifier(
                        internalVault.Identifier,
                        tamsResult.SourceId);

                    MeasurementComponent component = await vaultService.GetMeasurementBySourceIdentifier(
                        internalVault.Identifier,
                        tamsResult.SourceId, true);

                    if (meta != null && component != null)
                    {
                        var localVault = await vaultService.GetLocalVault();

                        if (localVault?.Identifier != null)
                        {
                            await vaultService.AddComponentMeasurement(
                                localVault.Identifier,
                                meta,
                                component);

                            tamsResult.PersistenceStatus = DataPersistenceStatus.Local;

                            // Tells other recipients that a database entry was created for this
                            // result.
                            StrongReferenceMessenger.Default.Send(new DbUpdatedMessage(new DbAction(DbAction.DbActionType.Create, tamsResult)));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RLog.Error(exception, "Failed to create database entry.");
                // The log file upload is started without awaiting, so the Error status is set
                // immediately.
                AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
                tamsResult.PersistenceStatus = DataPersistenceStatus.Error;
            }
            finally
            {
                // Only a status left at InProgress is reverted; Local or Error set above is kept.
                if (tamsResult.PersistenceStatus == DataPersistenceStatus.InProgress)
                {
                    tamsResult.PersistenceStatus = previousStatus;
                }
            }
        }

        /// <summary>
        /// Returns null when the drag data lacks the "SourceDataGrid" or "Records" formats or the
        /// source is not an SfDataGrid, and an empty list when Records is not an
        /// ObservableCollection of objects. Callers test Count with a null-conditional, which
        /// handles both.
        /// </summary>
        private static List<TamsCompositeResult> ExtractRecordsFromDragEventArgs(DragEventArgs e)
        {
            List<TamsCompositeResult> droppedRecords = new List<TamsCompositeResult>();

            if (!e.Data.GetDataPresent("SourceDataGrid") || !e.Data.GetDataPresent("Records") || !(e.Data.GetData("SourceDataGrid") is SfDataGrid))
            {
                return null;
            }

            if(e.Data.GetData("Records") is ObservableCollection<object> records)
            {
                foreach(var record in records)
                {
                    // Items of other types in the dropped collection are skipped.
                    if(record is TamsCompositeResult result)
                    {
                        droppedRecords.Add(result);
                    }
                }
            }

            return droppedRecords;
        }

        #endregion
    }
}
