/*
 * Drives one Aesthetix measurement module screen: it takes single, preview and timed multi-shot
 * measurements on the current device, and it exports, imports, deletes and copies stored results.
 * Results flow from the device's communications object into the shared AesthetixResultService
 * singleton, which persists them and feeds the ModuleAdaptingTableControlViewModel. Device
 * PropertyChanged events re-raise the computed button-state properties. Activation registers this
 * instance with the strong-reference messenger and the overlay palette event, and deactivation
 * undoes both. The measuring flags and multi-measure state are static, so all module view models
 * share them and only one measurement or multi-shot run proceeds at a time.
 */
using AppearanceElementsApp.Backend.Communications;
using AppearanceElementsApp.Backend.Testing;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.DeviceServices;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Business.Services.Help;
using AppearanceElementsApp.Business.Services.Ometrix;
using AppearanceElementsApp.Business.Services.Plot3D;
using AppearanceElementsApp.Business.Services.Shared;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Business.Settings;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared;
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Ometrix.Services;
using PdfExport;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.FeatureFlags;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Porter.Business;
using Syncfusion.UI.Xaml.Grid;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using AesthetixResultService = AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix.AesthetixResultService;
using PdfInformation = AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl.PdfInformation;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules;

public abstract partial class AesthetixModuleBaseViewModel : ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
{
	/// <summary>
	/// Every service is resolved from the IoC container when the field initialiser runs, so each
	/// one must be registered before any subclass is constructed.
	/// </summary>
	protected readonly ILicenceService LicenceService = Ioc.Resolve<ILicenceService>();
	private readonly IFeatureFlagService _featureFlagService = Ioc.Resolve<IFeatureFlagService>();
	private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();
	private readonly IMeasurementService _measurementService = Ioc.Resolve<IMeasurementService>();
	private readonly IExportService _exportService = Ioc.Resolve<IExportService>();
	private readonly OmetrixBridgeService _ometrixBridgeService = Ioc.Resolve<OmetrixBridgeService>();
	private readonly IOmetrixSyncService _ometrixSyncService = Ioc.Resolve<IOmetrixSyncService>();
	private readonly ILocalizationService _localizationService = Ioc.Resolve<ILocalizationService>();
	private readonly IVaultService _vaultService = Ioc.Resolve<IVaultService>();
	protected readonly IAesthetixModuleService ModuleService = Ioc.Resolve<IAesthetixModuleService>();
	/// <summary>
	/// The results service is a process-wide singleton, so setting its CurrentModule or expanded
	/// result here affects every view that reads it.
	/// </summary>
	private readonly AesthetixResultService _resultsService = AesthetixResultService.Instance;

	/// <summary>
	/// Captured once at construction; it stays null when the current device is not an
	/// AesthetixDevice, which is why most members use null-conditional access on it.
	/// </summary>
	public AesthetixDevice AesthetixDevice { get; } = DeviceService.Instance.CurrentDevice as AesthetixDevice;

	private UserConfiguredAesthetixModule _currentUserConfiguredModule;

	public UserConfiguredAesthetixModule CurrentUserConfiguredModule
	{
		get => _currentUserConfiguredModule;
		set => SetProperty(ref _currentUserConfiguredModule, value);
	}

	/// <summary>
	/// Hook for subclasses: returning true makes TakeMeasurement stamp each result's MapSize from
	/// the device's AltitudeCrop.
	/// </summary>
	protected virtual bool RecordsMapSize => false;

	[ObservableProperty]
	private ObservableCollection<AesthetixParameterPreset> _presets = [];

	[ObservableProperty]
	private AesthetixParameterPreset _currentPreset;

	[ObservableProperty]
	private bool _isPreviewVisible;

	[ObservableProperty]
	private bool _isTableExternalDbImportShown;

	/// <summary>
	/// CanExecute of ExportResultsCommand is bound to IsNotSaving, so toggling this field disables
	/// or re-enables the export command while an export runs.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsNotSaving))]
	[NotifyCanExecuteChangedFor(nameof(ExportResultsCommand))]
	private bool _isSaving;

	/// <summary>
	/// Same pattern as IsSaving: ImportResultsCommand is disabled while IsLoading is true.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsNotLoading))]
	[NotifyCanExecuteChangedFor(nameof(ImportResultsCommand))]
	private bool _isLoading;

	/// <summary>
	/// Static guard checked and set by TakeMeasurement; because it is shared, a measurement in
	/// progress on any module instance blocks new ones on all of them.
	/// </summary>
	private static bool _measuring = false;
	[ObservableProperty]
	private static string _timerActive = "Idle";
	/// <summary>
	/// Set only for the duration of PerformMultipleMeasurements; Receive also checks it to ignore
	/// single-measurement intents during a multi-shot run.
	/// </summary>
	private static bool _multipleMeasurementsActive = false;
	/// <summary>
	/// Multi-shot state machine: Idle becomes Running inside PerformMultipleMeasurements, Running
	/// becomes Stopping from a second command press or from deactivation, and the run's finally
	/// block returns it to Idle.
	/// </summary>
	private static MultiMeasureStates _multiMeasureActive = MultiMeasureStates.Idle;
	[ObservableProperty]
	private static double _timerProgress;
	[ObservableProperty]
	private static string _multiMeasureCount = "";
	/// <summary>
	/// Number of shots for a multi-shot run; the loop runs while the 1-based shot counter is at
	/// most this value.
	/// </summary>
	[ObservableProperty]
	private static int _userSetMeasurementCount = 1;
	/// <summary>
	/// Interval in milliseconds between shots (SetTimerInterval multiplies seconds by 1000); zero
	/// skips the wait loop entirely.
	/// </summary>
	[ObservableProperty]
	private static int _userSetTimerInterval = 0;

	/// <summary>
	/// Holds a preview result awaiting accept or reject; its change handler pauses or resumes the
	/// device's live view.
	/// </summary>
	[ObservableProperty]
	private AesthetixCompositeResult _previewResult;

	/// <summary>
	/// These computed states have no setters; RaiseModuleButtonStatesChanged re-notifies them
	/// whenever the device reports a HardwareStatus or DeviceBusy change.
	/// </summary>
	public bool IsBusy => AesthetixDevice?.DeviceBusy ?? false;
	public virtual bool IsMeasureEnabled => AesthetixDevice?.HardwareStatus == StatusMessage.Connected;
	public virtual bool IsMeasureVisible => true;
	public virtual bool IsCalibrationEnabled => !(AesthetixDevice?.DeviceBusy ?? false) && AesthetixDevice?.HardwareStatus == StatusMessage.Connected;
	public virtual bool IsPreviewEnabled => !(AesthetixDevice?.DeviceBusy ?? false) && AesthetixDevice?.HardwareStatus == StatusMessage.Connected;
	public bool IsOozenestEnabled => _featureFlagService.IsEnabled("Oozenest");

	/// <summary>
	/// Throws ArgumentNullException before any other setup when userModule is null, so no event
	/// subscription is made for a rejected module.
	/// </summary>
	protected AesthetixModuleBaseViewModel(UserConfiguredAesthetixModule userModule)
	{
		// set module to be used to target ui data
		CurrentUserConfiguredModule = userModule ??
									  throw new ArgumentNullException(nameof(userModule));

		// Points the shared results service at this module before the table view model is built,
		// so its data is scoped to this module.
		_resultsService.CurrentModule = userModule.Module;
		TableControlViewModel = new ModuleAdaptingTableControlViewModel(_dialogService, ModuleService, userModule.Module);

		OnPropertyChanged(nameof(AesthetixDevice));

		// The subscription made here is removed in Dispose; without that the device would keep
		// this view model alive.
		if (AesthetixDevice != null)
		{
			AesthetixDevice.PropertyChanged += AesthetixDevice_PropertyChanged;
		}
		// Raises once at construction so bound buttons start from the device's current status
		// rather than defaults.
		RaiseModuleButtonStatesChanged();

		// Copies the module's presets into a new collection; changes to Presets do not write back
		// to ParameterPresets.
		Presets = new ObservableCollection<AesthetixParameterPreset>(CurrentUserConfiguredModule.ParameterPresets);
	}

	/// <summary>
	/// Collapses any expanded result in the shared results service, detaches from the device and
	/// disposes the table view model, in that order.
	/// </summary>
	public virtual void Dispose()
	{
		_resultsService.ExpandResult(null);

		if (AesthetixDevice != null)
		{
			AesthetixDevice.PropertyChanged -= AesthetixDevice_PropertyChanged;
		}
		TableControlViewModel?.Dispose();
	}

	/// <summary>
	/// Only the two properties that feed the button states trigger a refresh; other device property
	/// changes are ignored.
	/// </summary>
	private void AesthetixDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName is nameof(AesthetixDevice.HardwareStatus) or nameof(AesthetixDevice.DeviceBusy))
		{
			RaiseModuleButtonStatesChanged();
		}
	}

	private void RaiseModuleButtonStatesChanged()
	{
		OnPropertyChanged(nameof(IsBusy));
		OnPropertyChanged(nameof(IsMeasureEnabled));
		OnPropertyChanged(nameof(IsCalibrationEnabled));
		OnPropertyChanged(nameof(IsPreviewEnabled));
	}

	public ModuleAdaptingTableControlViewModel TableControlViewModel { get; set; }

	public virtual bool IsLeftPanelVisible => false;
	public virtual bool IsRightPanelVisible => false;

	/// <summary>
	/// Sets CurrentPreset while the flag makes OnCurrentPresetChanged return early, so the preset
	/// shows as selected without its parameters being pushed to the device; the finally block
	/// clears the flag even if a change handler throws.
	/// </summary>
	protected void SelectPresetWithoutApplying(AesthetixParameterPreset preset)
	{
		_isSelectingPresetWithoutApplying = true;

		try
		{
			CurrentPreset = preset;
		}
		finally
		{
			_isSelectingPresetWithoutApplying = false;
		}
	}

	/// <summary>
	/// Passes a newly constructed MeasurementParametersJsonData with the current module id to the
	/// device, which decides which parameters are missing and what they are filled with.
	/// </summary>
	protected void FillMissingParametersWithDefaults()
	{
		AesthetixDevice?.FillMissingModuleParameters(CurrentUserConfiguredModule.ModuleId, new MeasurementParametersJsonData());
	}

	// Commands

	public bool IsNotSaving => !IsSaving;

	public bool IsNotLoading => !IsLoading;

	/// <summary>
	/// Export flow: offer recovery, show ExportWindow, pick a target path, open a cancellable
	/// progress window, resolve the internal vault, then branch on the configuration type. The Raa,
	/// Csv and Xyz branches each return after their own export; only the PDF branch falls through
	/// to the shared tail. The finally block always clears IsSaving and closes the progress window,
	/// including on the early vault-null return.
	/// </summary>
	[RelayCommand(CanExecute = nameof(IsNotSaving))]
	[LogCommand]
	private async Task ExportResults(List<string> sourceIdentifiers = null)
    {
		IProcessProgressHandler processControl = null;

		// Awaited before the export window opens, so any recovery offer is handled first.
		await ExportRecoveryPrompt.Offer(_dialogService);

		var exportWindow = new ExportWindow();
		_dialogService.ShowDialog(exportWindow);

		var exportConfiguration = exportWindow.Result;

		// A null Result means the export window was closed without choosing a configuration, so
		// nothing else is shown.
		if (exportConfiguration == null)
			return;

		try
		{
			string filePath;

			// Xyz exports write into a folder, so filePath holds a directory here; every other
			// format gets a single file path from a save dialog filtered by the configuration.
			if (exportConfiguration is XyzConfiguration)
			{
				var folderDialog = new OpenFolderDialog
				{
					Multiselect = false
				};

				var folderDialogOpened = folderDialog.ShowDialog();

				if (folderDialogOpened is not true)
					return;

				filePath = folderDialog.FolderName;
			}
			else
			{
				var saveFileDialog = new SaveFileDialog
				{
					CheckFileExists = false,
					AddExtension = true,
					Filter = exportConfiguration.FileFilter
				};

				var fileDialogOpened = saveFileDialog.ShowDialog();

				if (fileDialogOpened is not true)
					return;

				filePath = saveFileDialog.FileName;
			}

			IsSaving = true;

			var exportSuccessful = false;

			// The progress window owns the cancellation source, so a cancel in the window reaches
			// the token passed to each export call.
			processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Exporting"));
			var cancellationTokenSource = new CancellationTokenSource();
			processControl.CancellationTokenSource = cancellationTokenSource;

			// The order expression returns a constant for every record, so it supplies no real
			// sort key.
			Expression<Func<MeasurementMeta, object>> orderPredicate = m => true;
			// A non-empty sourceIdentifiers list, as sent by ExportDrop, limits the export to
			// those records; a null or empty list falls back to the results service's current
			// search predicate.
			Expression<Func<MeasurementMeta, bool>> searchPredicate = sourceIdentifiers is { Count: > 0 }
				? meta => meta.SourceIdentifier != null && sourceIdentifiers.Contains(meta.SourceIdentifier)
				: _resultsService.SearchPredicate;

			var vaultService = Ioc.Resolve<IVaultService>();
			var vault = await vaultService.GetInternalVault();
			var vaultIdentifier = vault?.Identifier;

			// Without an internal vault identifier there is nothing to export; the finally block
			// still clears IsSaving and closes the progress window.
			if (vaultIdentifier == null)
			{
				RLog.Error("Internal vault is null.");
				return;
			}

			if (exportConfiguration is RaaConfiguration)
			{
				processControl.SetSteps(["LOC_Export_Raa_Step1"]);

				// The archive export runs off the UI thread; a false result is reported to the
				// user as a cancellation.
				exportSuccessful = await AsyncHelper.RunInThread(() => _exportService.ExportRaeArchive(filePath,
					new RaeExportContext(vaultIdentifier, searchPredicate, orderPredicate),
					(progress, step) => processControl.SetProgress(progress, step), cancellationTokenSource.Token));

				IsSaving = false;
				processControl.Close();

				if (!exportSuccessful)
					_dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);

				return;
			}

			// With attachments the progress window shows two steps instead of one, matching the
			// extra attachment pass the CSV export reports through the progress callback.
			if (exportConfiguration is CsvConfiguration csvConfiguration)
			{
				// The directory and file name are split from the chosen path because
				// SaveAesthetixResultsToCsv takes them separately.
				processControl.SetSteps(csvConfiguration.ExportWithAttachments
					? ["LOC_Export_Csv_Step1", "LOC_Export_Csv_Step2"]
					: ["LOC_Export_Csv_Step1"]);

				await AsyncHelper.RunInThread(async () =>
				{
					exportSuccessful = await _exportService.SaveAesthetixResultsToCsv(
						System.IO.Path.GetDirectoryName(filePath),
						System.IO.Path.GetFileName(filePath),
						vaultIdentifier,
						searchPredicate,
						orderPredicate,
						csvConfiguration.ExportWithAttachments,
						csvConfiguration.Delimiter,
						csvConfiguration.TimeFormat,
						csvConfiguration.DecimalSeparator,
						csvConfiguration.FileEncoding,
						(progress, step) => processControl.SetProgress(progress, step),
						cancellationTokenSource.Token);
				});

				IsSaving = false;
				processControl.Close();

				if (!exportSuccessful)
					_dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);

				return;
			}

			// Same shape as the CSV branch, but filePath is the folder chosen earlier.
			if (exportConfiguration is XyzConfiguration)
			{
				processControl.SetSteps(["LOC_Export_Xyz_Step1"]);

				await AsyncHelper.RunInThread(async () =>
				{
					exportSuccessful = await _exportService.SaveAesthetixResultsToXyz(filePath, vaultIdentifier, searchPredicate, orderPredicate,
						(progress, step) => processControl.SetProgress(progress, step), cancellationTokenSource.Token);
				});

				IsSaving = false;
				processControl.Close();

				if (!exportSuccessful)
					_dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);

				return;
			}

			// Created only for the PDF branch below; the call's result is passed into
			// PdfExport.Generate together with the separately queried record count.
			var measurement_tuples = _exportService.StreamMeasurementTuplesAsync(
				vaultIdentifier,
				searchPredicate,
				orderPredicate,
				10,
				cancellationTokenSource.Token);

			if (exportConfiguration is PdfConfiguration pdfConfiguration)
			{
				processControl.SetSteps(pdfConfiguration.ExportWithAttachments
					? ["LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2", "LOC_Export_Pdf_Step3"]
					: ["LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2"]);

				// The report name is the chosen file name without its extension, and the date is
				// the moment of export.
				var info = new PdfInformation
				{
					Date = DateTime.Now,
					Name = System.IO.Path.GetFileNameWithoutExtension(filePath),
					CompanyName = pdfConfiguration.CompanyName,
					CompanyAddress = pdfConfiguration.CompanyAddress
				};

				var metricSelection = pdfConfiguration.MetricSelection;

				// TableMetrics builds columns from the columns the user shows in the table; any
				// other selection uses the module service's fixed PDF columns for this module.
				var table_columns = metricSelection == PdfMetricSelection.TableMetrics
					? PdfColumnFactory.BuildAesthetixColumns(PdfColumnFactory.ShownColumns(CurrentUserConfiguredModule.VisibleColumns))
					: ModuleService.GetPdfColumnsFor(CurrentUserConfiguredModule.ModuleId);

				Func<MeasurementComponentMetaTuple, IReadOnlyList<PdfGeneratedImage>> measurementImageFactory = null;
				// Only the Texture module renders per-measurement images, using the 3D view state
				// stored under the Texture key so the report reflects the saved camera view.
				if (CurrentUserConfiguredModule.Module.Guid == AesthetixModuleIds.Texture)
				{
					var viewState = Plot3DViewStateStore.Get("Aesthetix.Texture");
					var resultConverter = Ioc.Resolve<IMeasurementResultConverter<AesthetixCompositeResult>>();
					measurementImageFactory = measurement =>
						TextureReportImages.Create(measurement, resultConverter, viewState);
				}

				var footer = new PdfFooter();

				var pdfConfig = new PdfConfig(
					table_columns,
					ModuleService.GetPdfImagesFor(CurrentUserConfiguredModule.Module.Guid),
					pdfConfiguration.ExportWithAttachments,
					QuestPDF.Infrastructure.ImageCompressionQuality.Medium,
					footer,
					new PdfCover(PdfAssets.JalsavoInstrumentsLogo, QuestPDF.Infrastructure.HorizontalAlignment.Center, 200, 200),
					measurementImageFactory);

				// The count is queried with the same search predicate as the export so the
				// progress total matches the records streamed.
				await AsyncHelper.RunInThread(async () =>
				{
					var count = await vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);

					exportSuccessful = PdfExport.PdfExport.Generate(
						info,
						measurement_tuples,
						filePath,
						pdfConfig,
						count,
						(progress, step) => processControl.SetProgress(progress, step),
						cancellationTokenSource.Token);

					// On success the generated PDF is opened with the shell, and only if the file
					// actually exists.
					if (exportSuccessful && File.Exists(filePath))
					{
						ShellHelper.ExecuteFile(filePath);
					}
				});
			}

			// Reached only by the PDF branch, or by a configuration type that matches none of the
			// branches, in which case exportSuccessful is still false and the cancel message is
			// shown.
			IsSaving = false;
			processControl.Close();

			if (!exportSuccessful)
				_dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);
		}
		catch (Exception e)
		{
			// Any failure is logged and shown as a save error; the finally block below still runs
			// afterwards.
			RLog.Error(e, "exporting measurement components to binary failed!");

			_dialogService.ShowMessageBox("LOC_Error", "LOC_Save_Error", MessageBoxImage.Warning);
		}
		finally
		{
			IsSaving = false;
			processControl?.Close();
		}
    }

	/// <summary>
	/// Exports only the dragged records by passing their SourceIds into ExportResultsCommand, whose
	/// search predicate then filters on them.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	private void ExportDrop(DragEventArgs e)
	{
		var records = ExtractRecordsFromDragEventArgs(e);
		if (records?.Count > 0)
		{
			ExportResultsCommand.Execute(records.Select(result => result.SourceId).ToList());
		}
	}

	/// <summary>
	/// Records are uploaded one after another; a null extraction result becomes an empty list, so
	/// nothing happens for drags from other sources.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	private async Task SaveToDatabaseDrop(DragEventArgs e)
	{
		var records = ExtractRecordsFromDragEventArgs(e) ?? [];

		foreach (var record in records)
			await UploadMeasurementComponent(record);
	}

	/// <summary>
	/// Uploads every result selected in the cached list, at most three at a time.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	private async Task UploadAllCheckedResultsToDatabase()
	{
		var compositeResults = AesthetixResultService.Instance.CachedCompositeResults.Where(r => r.IsSelected).ToList();

		if (compositeResults?.Count > 0)
			await Parallel.ForEachAsync(compositeResults, new ParallelOptions {MaxDegreeOfParallelism = 3},
				async (result, _) => await UploadMeasurementComponent(result));
	}

	/// <summary>
	/// Copies one result from the internal vault to the local vault. Results already Local or
	/// InProgress are skipped. Status goes to InProgress, then Local when both meta and component
	/// are found and added; if the result is still InProgress afterwards, some lookup came back
	/// null and it is marked Error.
	/// </summary>
	private async Task UploadMeasurementComponent(AesthetixCompositeResult aesthetixResult)
	{
		if (aesthetixResult.PersistenceStatus is DataPersistenceStatus.Local
			or DataPersistenceStatus.InProgress)
			return;

		try
		{
			aesthetixResult.PersistenceStatus = DataPersistenceStatus.InProgress;

			var vaultService = Ioc.Resolve<IVaultService>();
			var internalVault = await vaultService.GetInternalVault();

			if (internalVault?.Identifier != null)
			{
				var meta = await vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, aesthetixResult.SourceId);
				var component = await vaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier, aesthetixResult.SourceId, true);

				if (meta != null && component != null)
				{
					var localVault = await vaultService.GetLocalVault();
					if (localVault?.Identifier != null)
					{
						await vaultService.AddComponentMeasurement(localVault.Identifier, meta, component);

						aesthetixResult.PersistenceStatus = DataPersistenceStatus.Local;

						// Tells other listeners through the messenger that a database record was
						// created for this result.
						StrongReferenceMessenger.Default.Send(new DbUpdatedMessage(new DbAction(DbAction.DbActionType.Create, aesthetixResult)));
					}

				}
			}

			if (aesthetixResult.PersistenceStatus == DataPersistenceStatus.InProgress)
				aesthetixResult.PersistenceStatus = DataPersistenceStatus.Error;
		}
		catch (Exception e)
		{
			RLog.Error(e, "Failed to create database entry.");

			// The log file is sent without awaiting, so the upload failure is not delayed by it.
			AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());

			aesthetixResult.PersistenceStatus = DataPersistenceStatus.Error;
		}
	}

	/// <summary>
	/// Returns null when the drag did not come from an SfDataGrid carrying Records, and an empty
	/// list when Records is not an ObservableCollection&lt;object&gt;; non-Aesthetix items in the
	/// collection are dropped.
	/// </summary>
	private static List<AesthetixCompositeResult> ExtractRecordsFromDragEventArgs(DragEventArgs e)
	{
		var records = new List<AesthetixCompositeResult>();

		if (!e.Data.GetDataPresent("SourceDataGrid") || !e.Data.GetDataPresent("Records") ||
			e.Data.GetData("SourceDataGrid") is not SfDataGrid)
			return null;

		if (e.Data.GetData("Records") is ObservableCollection<object> recordsCollection)
		{
			foreach (var record in recordsCollection)
			{
				if (record is AesthetixCompositeResult result)
					records.Add(result);
			}
		}

		return records;
	}

	/// <summary>
	/// Delete flow for dragged grid rows: check the drag source, confirm with a singular or counted
	/// message, delete each record from the internal vault, remove it from the cached results, then
	/// refresh once at the end.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	private async Task DeleteDrop(DragEventArgs e)
	{
		if (!e.Data.GetDataPresent("SourceDataGrid") || !e.Data.GetDataPresent("Records") ||
			e.Data.GetData("SourceDataGrid") is not SfDataGrid)
			return;

		if (e.Data.GetData("Records") is not ObservableCollection<object> records)
			return;

		// Two or more records use the plural confirmation with the count, for example "3"; a
		// single record uses the singular wording.
		var deleteConformationResult = records.Count > 1
			? _dialogService.ShowYesNoMessageBox("LOC_Warning",
				"LOC_Delete_Selected_Results_Confirmation", records.Count)
			: _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Result_Confirmation");

		if (!deleteConformationResult)
			return;

		try
		{
			var vaultService = Ioc.Resolve<IVaultService>();
			var vault = await vaultService.GetInternalVault();

			foreach (var record in records)
			{
				if (record is not AesthetixCompositeResult selectedResult)
					continue;

				// When no internal vault is available the record is still removed from the cached
				// results, only the vault deletion is skipped.
				if (vault?.Identifier != null)
				{
					var meta = await vaultService.GetMeasurementMetaBySourceIdentifier(vault.Identifier, selectedResult.SourceId);

					if (meta != null)
					{
						await vaultService.DeleteMeasurement(vault.Identifier, meta);
					}
				}

				// The page counters are adjusted by one only when the item was actually in the
				// cached list.
				if (_resultsService.RemoveItem(selectedResult))
					_resultsService.UpdatePageVariables(-1);

				// Collapses the expanded detail view if it shows the record being deleted.
				if (_resultsService.ExpandedResult?.SourceId == selectedResult.SourceId)
					_resultsService.ExpandResult(null);
			}

			// A single forced refresh after the loop reloads the page once instead of once per
			// record.
			await _resultsService.RefreshDataCascade(CurrentUserConfiguredModule.Module, forcePageRefresh: true);
		}
		catch (Exception ex)
		{
			// The error is shown and then rethrown, so the command's caller still sees the
			// exception.
			_dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Delete_Measurement",
				ex.Message, MessageIcons.Error);

			throw;
		}
	}

	/// <summary>
	/// Same steps as DeleteDrop, but works on the table's current selection and warns when nothing
	/// is selected.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	private async Task Delete(RoutedEventArgs e)
	{
		var selectedResults = TableControlViewModel?.SelectedResults.OfType<AesthetixCompositeResult>().ToList() ?? [];

		if (selectedResults.Count == 0)
		{
			_dialogService.ShowMessageBox("LOC_Warning", "LOC_No_Results_Selected", MessageIcons.Warning);
			return;
		}

		var deleteConformationResult = selectedResults.Count > 1
			? _dialogService.ShowYesNoMessageBox("LOC_Warning",
				"LOC_Delete_Selected_Results_Confirmation", selectedResults.Count)
			: _dialogService.ShowYesNoMessageBox("LOC_Warning", "LOC_Delete_Selected_Result_Confirmation");

		if (!deleteConformationResult)
			return;

		try
		{
			var vaultService = Ioc.Resolve<IVaultService>();
			var vault = await vaultService.GetInternalVault();

			foreach (var selectedResult in selectedResults)
			{
				if (vault?.Identifier != null)
				{
					var meta = await vaultService.GetMeasurementMetaBySourceIdentifier(vault.Identifier, selectedResult.SourceId);

					if (meta != null)
					{
						await vaultService.DeleteMeasurement(vault.Identifier, meta);
					}
				}

				if (_resultsService.RemoveItem(selectedResult))
					_resultsService.UpdatePageVariables(-1);

				if (_resultsService.ExpandedResult?.SourceId == selectedResult.SourceId)
					_resultsService.ExpandResult(null);
			}

			await _resultsService.RefreshDataCascade(CurrentUserConfiguredModule.Module, forcePageRefresh: true);

			// Collapses any expanded result unconditionally after the refresh.
			_resultsService.ExpandResult(null);
		}
		catch (Exception ex)
		{
			_dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Delete_Measurement",
				ex.Message, MessageIcons.Error);

			throw;
		}
	}

	/// <summary>
	/// Turns the table's non-hidden columns into metric ids. A column mapped directly to a database
	/// location contributes that location id; a column linked to a parent property contributes the
	/// parent's id with the link index, so parent id P and index 2 give "P[2]". Columns matching
	/// neither lookup are skipped.
	/// </summary>
	private string[] GetVisibleMetricIds()
	{
		var visibleDataMappingColumns = (CurrentUserConfiguredModule?.VisibleColumns ?? new())
			.Where(column => !column.IsHidden)
			.Select(column => column.MappingName)
			.ToArray();
		var measurementIds = new List<string>();
		var directDbInfos = AesthetixCompositeResult.GetDbInfos();
		var parentLinks = AesthetixCompositeResult.GetDbParentLinks();

		foreach (var mappingName in visibleDataMappingColumns)
		{
			if (directDbInfos.TryGetValue(mappingName, out var dbInfo))
			{
				measurementIds.Add(dbInfo.DbLocationId);
				continue;
			}

			if (!parentLinks.TryGetValue(mappingName, out var link))
				continue;

			if (!directDbInfos.TryGetValue(link.DbParentProperty, out var parentInfo))
				continue;

			measurementIds.Add($"{parentInfo.DbLocationId}[{link.Index}]");
		}

		return measurementIds.ToArray();
	}

	/// <summary>
	/// Makes sure the Aesthetix sync bundle is available, then opens the bridge window with the
	/// visible metric ids and the current feature flags; failures are logged, close the progress
	/// window and show a load error.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	private async Task OpenOmetrix(RoutedEventArgs e)
	{
		IProcessProgressHandler progressControl = null;

		try
		{
			progressControl = _dialogService.ShowProgressWindow("LOC_Opening_Ometrix");

			var bundlePath = await _ometrixSyncService.EnsureFamilySynced(OmetrixSyncFamily.Aesthetix);

			// A null bundle path means the sync step produced nothing to open; the progress window
			// is closed and only a log entry is written.
			if (bundlePath == null)
			{
				progressControl.Close();
				RLog.Error("The Ometrix sync bundle is unavailable, cannot open Ometrix.");
				return;
			}

			// send the user's effective column selection for the current module to Ometrix.
			var metricIds = GetVisibleMetricIds();

			var aiChatEnabled = _featureFlagService.IsEnabled("AiChat");
			var ometrixConfig = new OmetrixBridgeConfig(
				StandaloneEnabled: _featureFlagService.IsEnabled("OmetrixStandalone"),
				AiChatIncluded: aiChatEnabled,
				SelectedMetricIds: metricIds);

			await _ometrixBridgeService.Open(
				bundlePath,
				"Ometrix - Jalsavo Insiders Early Access",
				config: ometrixConfig);

			progressControl.Close();
		   }
		catch (Exception ex)
		{
			RLog.Error(ex, "Unable to open Ometrix.");
			progressControl?.Close();
			_dialogService.ShowMessageBox("LOC_Error", "LOC_Load_Error", ex.Message, MessageIcons.Error);
		}
	}

	/// <summary>
	/// Import chooses a path by file extension: .raa goes through the archive importer, .pdf has
	/// its embedded attachments extracted and imported one by one, and any other extension is read
	/// whole and parsed as an Rae file. The finally block always clears IsLoading and closes any
	/// progress window still open.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	private async Task ImportResults()
	{
		IProcessProgressHandler processControl = null;

		try
		{
			var openFileDialog = new OpenFileDialog
			{
				CheckFileExists = true,
				Multiselect = false,
				AddExtension = true,
				Filter = "Jalsavo Appearance Elements Files (*.raa; *.rae)|*.raa;*.rae;*.pdf",
				DefaultExt = ".raa"
			};

			var fileDialogOpened = openFileDialog.ShowDialog();
			if (fileDialogOpened is not true)
				return;

			var filePath = openFileDialog.FileName;

			// Lower-cased so the extension checks below are case-insensitive.
			var extension = System.IO.Path.GetExtension(openFileDialog.FileName).ToLowerInvariant();

			IsLoading = true;

			var importSuccessful = true;

			processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Importing"));
			var cancellationTokenSource = new CancellationTokenSource();
			processControl.CancellationTokenSource = cancellationTokenSource;

			if (extension == ".raa")
			{
				// The deferred refresh is disposed when this scope ends, which delays the module's
				// data refresh until all imported records have been added.
				await using var raaDeferred = _resultsService.BeginDeferredRefresh(CurrentUserConfiguredModule.Module);

				// Each record is handed to AddExternalResultToInternalDb for the current module as
				// it is read from the archive.
				importSuccessful = await AsyncHelper.RunInThread(() =>
					_exportService.ImportRaeArchive(filePath,
						(meta, component) => _resultsService.AddExternalResultToInternalDb(meta, component, CurrentUserConfiguredModule.Module),
						progress => processControl.SetProgress(progress), 
						cancellationTokenSource.Token));

				IsLoading = false;
				processControl.Close();
				// Cleared after closing so the finally block does not close it again.
				processControl = null;

				_dialogService.ShowMessageBox("LOC_Information",
					importSuccessful
						? "LOC_Import_Complete"
						: "LOC_Import_Canceled",
					importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);

				return;
			}

			if (extension == ".pdf")
			{
				processControl.SetSteps(["LOC_Import_RAA_From_PDF"]);
				// Runs off the UI thread and returns whether an archive was found; when none was,
				// the message is shown and the progress window closed inside the lambda, so
				// nothing more is shown afterwards.
				var archiveFound = await AsyncHelper.RunInThread(async () =>
				{
					var foundArchive = false;

					await using var pdfDeferred = _resultsService.BeginDeferredRefresh(CurrentUserConfiguredModule.Module);

					await foreach (var attachmentPath in GetAttachmentsFromPdf(filePath))
					{
						try
						{
							// Once an import returns false, the && stops further imports; the
							// break below then ends the loop.
							importSuccessful = importSuccessful && await _exportService.ImportRaeArchive(attachmentPath,
								(meta, component) => _resultsService.AddExternalResultToInternalDb(meta, component, CurrentUserConfiguredModule.Module),
								progress => processControl.SetProgress(progress),
								cancellationTokenSource.Token);
							// This flag is overwritten for each attachment, so after the loop it
							// reflects the outcome of the last attachment processed.
							foundArchive = true;
						}
						catch (Exception)
						{
							foundArchive = false;
						}

						// The temporary file is deleted whether its import succeeded or threw.
						File.Delete(attachmentPath);

						if (!importSuccessful)
							break;
					}

					if (!foundArchive)
					{
						processControl.Close();
						processControl = null;
						_dialogService.ShowMessageBox("LOC_Information", "LOC_Import_Error_PDF_Without_RAA", MessageBoxImage.Information);
					}

					return foundArchive;
				});

				IsLoading = false;

				if (archiveFound)
				{
					processControl.Close();
					processControl = null;

					_dialogService.ShowMessageBox("LOC_Information",
						importSuccessful
							? "LOC_Import_Complete"
							: "LOC_Import_Canceled",
						importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
				}

				return;
			}

			// Reached for any extension other than .raa and .pdf.
			var bytes = await File.ReadAllBytesAsync(openFileDialog.FileName);

			// Cancellation is checked once, after the read and before parsing.
			if (cancellationTokenSource.IsCancellationRequested)
			{
				processControl.Close();
				processControl = null;

				_dialogService.ShowMessageBox("LOC_Information", "LOC_Import_Canceled",
					MessageBoxImage.Warning);
				return;
			}

			var importer = new RaeFileImporter();
			var measurementComponentTuples = (await importer.ImportMeasurementsFromByteArray(bytes)).Measurements;

			await using var deferred = _resultsService.BeginDeferredRefresh(CurrentUserConfiguredModule.Module);
			foreach (var t in measurementComponentTuples)
			{
				// Identifiers are cleared before insertion so the imported records do not carry
				// the identifiers they had in the source file.
				t.Meta.Identifier = null!;
				t.Component.Identifier = null!;

                await _resultsService.AddExternalResultToInternalDb(
                    t.Meta,
                    t.Component,
                    CurrentUserConfiguredModule.Module);
            }

			importSuccessful = true;
			IsLoading = false;
			processControl.Close();
			processControl = null;

			_dialogService.ShowMessageBox("LOC_Information",
				importSuccessful ? "LOC_Import_Complete" : "LOC_Import_Canceled",
				importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
		}
		catch (Exception e)
		{
			RLog.Error(e, "Importing measurement components to binary failed.");
			processControl.Close();
			processControl = null;
			_dialogService.ShowMessageBox("LOC_Error", "LOC_Load_Error", e.Message, MessageIcons.Error);
		}
		finally
		{
			IsLoading = false;
			processControl?.Close();
		}
	}

	/// <summary>
	/// Writes each embedded file of the PDF into a new random folder under the temp path and yields
	/// its path as soon as it is written, so the caller can import and delete it before the next
	/// one is extracted.
	/// </summary>
	private async IAsyncEnumerable<string> GetAttachmentsFromPdf(string pdfPath)
	{
		var tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

		if (!System.IO.Directory.Exists(tempDirectory))
			System.IO.Directory.CreateDirectory(tempDirectory);

		using var pdfReader = new iText.Kernel.Pdf.PdfReader(pdfPath);
		using var pdfDocument = new iText.Kernel.Pdf.PdfDocument(pdfReader);

		var catalog = pdfDocument.GetCatalog().GetPdfObject();
		var namesDict = catalog.GetAsDictionary(iText.Kernel.Pdf.PdfName.Names);
		var embeddedFilesDict = namesDict?.GetAsDictionary(iText.Kernel.Pdf.PdfName.EmbeddedFiles);
		// The embedded files name tree is looked up through Names, then EmbeddedFiles, then its
		// Names array; any missing level yields no files.
		var embeddedFilesArray = embeddedFilesDict?.GetAsArray(iText.Kernel.Pdf.PdfName.Names);

		if (embeddedFilesArray != null)
		{
			// The array alternates a name and its file specification, so the loop steps by two:
			// index 0 is the first name, index 1 its specification, and so on.
			for (var i = 0; i < embeddedFilesArray.Size(); i += 2)
			{
				var fileName = embeddedFilesArray.GetAsString(i).ToString();
				var fileSpec = embeddedFilesArray.GetAsDictionary(i + 1);
				var efDictionary = fileSpec.GetAsDictionary(iText.Kernel.Pdf.PdfName.EF);
				var fileStream = efDictionary?.GetAsStream(iText.Kernel.Pdf.PdfName.F);

				if (fileStream != null)
				{
					var bytes = fileStream.GetBytes();
					// Only the file name part of the embedded name is used, so a name that carries
					// a path is still written into the temp folder.
					var filePath = System.IO.Path.Combine(tempDirectory, System.IO.Path.GetFileName(fileName));
					await using (var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true))
					{
						await outputStream.WriteAsync(bytes);
					}

					yield return filePath;
				}
			}

		}
	}

	/// <summary>
	/// The batch name is empty when no batch is selected or when the selected batch is the default
	/// one; metric ids come from the module's active metrics, or an empty array without a module.
	/// </summary>
	public AesthetixMeasurementTriggerPayload GetTriggerPayload()
	{
		var BatchName = AesthetixResultService.Instance.SelectedBatchLink?.Name ?? string.Empty;
		if (BatchName.Equals(AesthetixResultService.Instance.DefaultBatchName))
			BatchName = "";
		return new AesthetixMeasurementTriggerPayload
		{
			BatchName = BatchName,
			MetricIds = CurrentUserConfiguredModule?.ActiveMetricIds.ToArray() ?? []
		};
	}

	/// <summary>
	/// Starts a preview measurement without awaiting it and returns a completed task; the result
	/// ends up in PreviewResult instead of being stored.
	/// </summary>
	protected Task Take_A_Preview_Measurement(AesthetixDevice device,
		UserConfiguredAesthetixModule userConfiguredModule)
	{
		var triggerPayload = GetTriggerPayload();
		TakeMeasurement(device, userConfiguredModule, triggerPayload, isPreviewMeasurement: true);
		return Task.CompletedTask;
	}

	/// <summary>
	/// Acts as a start/stop toggle. When Idle it starts a run on a background thread; when Running
	/// it asks the loop to stop after the current step. When Stopping it does nothing, and without
	/// a current user nothing happens at all.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	protected void TakeMultipleMeasurements()
	{
		if (UserService.Instance.CurrentUser == null)
			return;

        RLog.Info($"Measure active: {_multiMeasureActive}");

        switch (_multiMeasureActive)
		{
			case MultiMeasureStates.Idle:
				{
					AsyncHelper.RunInThread(() => PerformMultipleMeasurements(GetTriggerPayload()));
					break;
				}
			case MultiMeasureStates.Running:
				_multiMeasureActive = MultiMeasureStates.Stopping;
				break;
		}
	}

	[RelayCommand]
	[LogCommand]
	private void ShowMeasureHelp()
	{
        Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HAesthetixMeasureHelp);
    }

	/// <summary>
	/// Takes up to UserSetMeasurementCount shots with a wait between them. With a count of 3 and an
	/// interval of 1000 ms it measures, waits about a second, measures, waits, and measures a third
	/// time with no wait after it. Returns at once if a run is already active, or if the device,
	/// module, licence or connection checks fail.
	/// </summary>
	private async Task PerformMultipleMeasurements(AesthetixMeasurementTriggerPayload triggerPayload)
	{
		if (_multipleMeasurementsActive)
		{
			RLog.Info("Already measuring, skipped.");
			return;
		}

		int currentMeasurement = 1;

		if (AesthetixDevice == null)
			return;

		if (CurrentUserConfiguredModule == null)
			return;

		if (!CheckForLicense(CurrentUserConfiguredModule.Module))
			return;

		if (!IsInstrumentConnected())
			return;

		try
		{
			_multiMeasureActive = MultiMeasureStates.Running;
			_multipleMeasurementsActive = true;
			// The stop request is checked before each shot and during each wait, so a stop takes
			// effect without finishing the remaining count.
			while (_multiMeasureActive == MultiMeasureStates.Running && currentMeasurement <= UserSetMeasurementCount)
			{
				MultiMeasureCount = $"{currentMeasurement}";
				// DeviceBusy is forced true before each shot and again for the wait period, then
				// cleared once the wait ends.
				AesthetixDevice.DeviceBusy = true;
				await TakeMeasurement(AesthetixDevice, CurrentUserConfiguredModule, triggerPayload);
				TimerActive = "Running";
				AesthetixDevice.DeviceBusy = true;
				int mTimer = 0;
				// The wait runs in 10 ms sleeps until the elapsed time passes the interval. It is
				// skipped when the interval is zero or when this was the last shot.
				while (_multiMeasureActive == MultiMeasureStates.Running && UserSetTimerInterval != 0 &&
						mTimer <= UserSetTimerInterval &&
						currentMeasurement + 1 <= UserSetMeasurementCount)
				{
					Thread.Sleep(10);
					mTimer += 10;
					try
					{
						// Progress is a percentage of the interval: 500 ms elapsed of 2000 ms
						// gives 25.
						TimerProgress = ((float)mTimer / (float)UserSetTimerInterval) * 100;
					}
					catch
					{
						TimerProgress = 100;
					}
				}

				TimerActive = "Idle";
				AesthetixDevice.DeviceBusy = false;
				// A stop requested during the wait ends the run before the counter is incremented.
				if (_multiMeasureActive == MultiMeasureStates.Stopping)
					break;
				currentMeasurement++;
			}
		}
		finally
		{
			// The finally block always resets the shared state, so a failing shot cannot leave the
			// toggle stuck in Running.
			_multiMeasureActive = MultiMeasureStates.Idle;
			MultiMeasureCount = "";
			_multipleMeasurementsActive = false;
			RLog.Info("Measurement process stopped.");
		}
	}

	/// <summary>
	/// Shows the not-licensed dialog and returns false when the module's Guid is not licensed; a
	/// null module is passed on as a null Guid string with the display name "-".
	/// </summary>
	protected bool CheckForLicense(AesthetixModule module)
	{
		if (!LicenceService.HasLicense(module?.Guid.ToString()))
		{
			LicenceMessages.ShowModuleNotLicensed(_dialogService, LicenceService, module?.Guid.ToString(), module?.DisplayName ?? "-");
			return false;
		}

		return true;
	}
	/// <summary>
	/// Treats a missing device as not connected; warns the user and returns false.
	/// </summary>
	protected bool IsInstrumentConnected()
	{
		bool isConnected = AesthetixDevice?.Connected ?? false;
		if (!isConnected)
		{
			var warning = $"No connected Device.";
			RLog.Info(warning);
			_dialogService.ShowMessageBox("LOC_Warning", "LOC_Please_Connect_Device", "Jalsavo Aesthetix", MessageIcons.Warning);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Unlike IsInstrumentConnected, this returns true for the problem case: it warns and returns
	/// true when the device is busy.
	/// </summary>
	protected bool IsInstrumentBusy()
	{
		bool isBusy = AesthetixDevice?.DeviceBusy ?? false;
		if (isBusy)
		{
			var warning = $"Device Busy.";
			RLog.Info(warning);
			_dialogService.ShowMessageBox("LOC_Warning", "LOC_Device_Is_Busy", MessageIcons.Warning);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Performs one measurement. It configures the device for the module, requests a result (or
	/// fabricates one from the test backend), waits up to 60 seconds for MeasurementReceived,
	/// stamps batch and map size, then routes the result to the preview, to an awaited database
	/// add, or to a background add. The static _measuring flag makes concurrent calls return at
	/// once.
	/// </summary>
	private async Task TakeMeasurement(AesthetixDevice device, UserConfiguredAesthetixModule userConfiguredModule, AesthetixMeasurementTriggerPayload triggerPayload, bool waitForDatabase = false, bool isPreviewMeasurement = false)
	{
		if (_measuring)
			return;

		try
		{
			_measuring = true;

			RLog.Info($"Taking measurement ({userConfiguredModule.Module?.Name}) with metric IDs: {string.Join(", ", userConfiguredModule.ActiveMetricIds)}...");

			var metricIds = triggerPayload.MetricIds;

			// The device must be configured for this module before the request, so the result
			// carries this module's settings.
			device.ConfigureDeviceForModule(userConfiguredModule);

			AesthetixCompositeResult result;
			if (TestBackend.IsEnabled)
			{
				// The test backend waits about 100 ms, then places its result and sets
				// MeasurementReceived itself, so the wait below ends at once.
				SpinWait.SpinUntil(() => false, 100);
				device.Communications.MeasurementReceived = false;
				var testResult = TestBackend.Take_A_Measurement(metricIds);
				testResult.ModuleId = userConfiguredModule.ModuleId.ToString();
				device.Communications.LastAesthetixResult = testResult;
				device.Communications.MeasurementReceived = true;
				device.DeviceBusy = false;
			}
			else
			{
				// MeasurementReceived is cleared before sending the request, so the wait below
				// cannot pick up a result from an earlier measurement.
				device.Communications.MeasurementReceived = false;
				device.Communications.Send_Data(COMMAND.MEASUREMENT_REQUEST, SUBTYPE.NO_SUBTYPE, "");
			}

			// Waits for up to 60000 ms, that is 60 seconds; on timeout an error is shown and no
			// result is stored.
			if (!SpinWait.SpinUntil(() => device?.Communications?.MeasurementReceived ?? false, 60000))
			{
				_dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Failed_To_Receive_Result");
				return;
			}

			result = device.Communications.LastAesthetixResult;
			result.Batch = triggerPayload.BatchName;

			if (RecordsMapSize)
				result.MapSize = AesthetixCompositeResult.FormatMapSize(device.AltitudeCrop);

			// Measurement errors are logged but do not stop the result from being stored or
			// previewed.
			if (result.ErrorData?.Count > 0)
				RLog.Error(null, "Measurement Error -> " + MeasurementErrorFormatter.FormatForLog(result.ErrorData));

			if (isPreviewMeasurement)
			{
				PreviewResult = result;

			}
			else if (waitForDatabase)
			{
				// Awaited only when the caller asked to wait for the database; the default path
				// below adds the result without waiting.
				await AesthetixResultService.Instance.AddResultInternally(result, CurrentUserConfiguredModule.Module);
			}
			else
			{
				AsyncHelper.RunAndForget(AesthetixResultService.Instance.AddResultInternally(result, CurrentUserConfiguredModule.Module));
			}
		}
		finally
		{
			_measuring = false;
		}
	}

	/// <summary>
	/// Stores the preview result after removing CIE L/Y values and micro-peak data whose feature
	/// flags are off, then clears the preview, which also resumes the live view.
	/// </summary>
	[RelayCommand]
	[LogCommand]
	protected virtual void AcceptMeasurement()
	{
		if (PreviewResult != null)
		{
			var result = PreviewResult;
			var featureFlags = Ioc.Resolve<IFeatureFlagService>();

			if (!featureFlags.IsEnabled("Cie"))
			{
				result.CieL = null;
				result.CieY = null;
			}
			if (!featureFlags.IsEnabled("MicroPeaks"))
				result.MicroPeaksData = null;

			AsyncHelper.RunAndForget(AesthetixResultService.Instance.AddResultInternally(result, CurrentUserConfiguredModule.Module));
            PreviewResult = null;
		}
	}

	[RelayCommand]
	[LogCommand]
	protected virtual void RejectMeasurement()
	{
		// Discards the preview; the change handler resumes the live view.
		PreviewResult = null;
	}

	[RelayCommand]
	[LogCommand]
	private void SetMeasurementCount(int count)
	{
		UserSetMeasurementCount = count;
	}

	[RelayCommand]
	[LogCommand]
	private void SetTimerInterval(int seconds)
	{
		// Converts seconds to the milliseconds the multi-shot wait loop counts in, so 5 becomes
		// 5000.
		UserSetTimerInterval = seconds * 1000;
	}

	[RelayCommand]
	[LogCommand]
	private void AutoExposeSpec()
	{
		AesthetixDevice?.AutoExposeSpec();
	}

	[RelayCommand]
	[LogCommand]
	private void AutoExposeAspec()
	{
		AesthetixDevice?.AutoExposeAspec();
	}

	/// <summary>
	/// Starts listening for take-measurement intents, activates the table and subscribes to overlay
	/// colour changes; OnDeactivated undoes each of these.
	/// </summary>
	protected override void OnActivated()
	{
		// listen for "take measurement" intents
		StrongReferenceMessenger.Default.RegisterAll(this);

		if (TableControlViewModel != null)
		{
			TableControlViewModel.IsActive = true;
		}

		AesthetixOverlayPalette.Changed += OverlayColourChanged;

		base.OnActivated();
	}

	/// <summary>
	/// Recolours only the overlay whose colour changed, and only on a pending preview result;
	/// stored results are not touched.
	/// </summary>
	private void OverlayColourChanged(object sender, AesthetixOverlay overlay)
	{
		var result = PreviewResult;
		if (result == null)
			return;

		var colour = AesthetixOverlayPalette.GetColour(overlay);

		switch (overlay)
		{
			case AesthetixOverlay.Feature:
				result.CellOverlay = AesthetixOverlayPalette.Recolour(result.CellOverlay, colour);
				break;
			case AesthetixOverlay.Scratch:
				result.ScratchOverlay = AesthetixOverlayPalette.Recolour(result.ScratchOverlay, colour);
				break;
			case AesthetixOverlay.ScratchHorizontal:
				result.ScratchHorizontalOverlay = AesthetixOverlayPalette.Recolour(result.ScratchHorizontalOverlay, colour);
				break;
			case AesthetixOverlay.ScratchVertical:
				result.ScratchVerticalOverlay = AesthetixOverlayPalette.Recolour(result.ScratchVerticalOverlay, colour);
				break;
			case AesthetixOverlay.CrossCutFound:
				result.CrossCutFoundOverlay = AesthetixOverlayPalette.Recolour(result.CrossCutFoundOverlay, colour);
				break;
			case AesthetixOverlay.CrossCutFull:
				result.CrossCutFullOverlay = AesthetixOverlayPalette.Recolour(result.CrossCutFullOverlay, colour);
				break;
		}
	}

	/// <summary>
	/// Besides undoing OnActivated, this asks a running multi-shot loop to stop and turns off auto
	/// exposure, so neither keeps running after the screen is left.
	/// </summary>
	protected override void OnDeactivated()
	{
		if (TableControlViewModel != null)
		{
			TableControlViewModel.IsActive = false;
		}

		AesthetixOverlayPalette.Changed -= OverlayColourChanged;

		if (_multiMeasureActive == MultiMeasureStates.Running)
			_multiMeasureActive = MultiMeasureStates.Stopping;

		// Stop auto expose if running
		if (AesthetixDevice != null)
		{
			AesthetixDevice.IsAutoExposureRunning = false;
		}

		// stop receiving "take measurement" intents
		StrongReferenceMessenger.Default.UnregisterAll(this);

		base.OnDeactivated();
	}

	/// <summary>
	/// Ignores the intent while any measurement or multi-shot run is active, when the device or
	/// module is missing, or when the licence or connection checks fail; an inactive instance does
	/// not measure.
	/// </summary>
	public void Receive(TakeMeasurementIntentMessage message)
	{
		if (_measuring || _multipleMeasurementsActive || AesthetixDevice == null || CurrentUserConfiguredModule == null)
			return;

		if (!CheckForLicense(CurrentUserConfiguredModule.Module))
			return;

		if (!IsInstrumentConnected())
			return;

		if (IsActive)
			AsyncHelper.RunInThread(async () => { await TakeMeasurement(AesthetixDevice, CurrentUserConfiguredModule, GetTriggerPayload()); });
	}

	/// <summary>
	/// Set only inside SelectPresetWithoutApplying to suppress the parameter push in
	/// OnCurrentPresetChanged.
	/// </summary>
	private bool _isSelectingPresetWithoutApplying;

	/// <summary>
	/// Selecting a preset normally applies its parameters to the device for the current module; a
	/// null preset or one without parameters changes nothing on the device.
	/// </summary>
	partial void OnCurrentPresetChanged(AesthetixParameterPreset value)
	{
		if (_isSelectingPresetWithoutApplying)
			return;

		if (value?.Parameters != null)
		{
			AesthetixDevice?.ApplyModuleParameters(CurrentUserConfiguredModule.ModuleId, value.Parameters);
		}
	}

	/// <summary>
	/// A preview result pauses the live view and stops its FPS timer so the captured frame stays
	/// visible; clearing the preview restarts the timer and the live view.
	/// </summary>
	partial void OnPreviewResultChanged(AesthetixCompositeResult value)
	{
		if (value != null)
		{
			if (AesthetixDevice != null)
			{
				AesthetixDevice.LiveViewState = false;
				AesthetixDevice.FpsUpdateTimer.Stop();
			}
		}
		else
		{
			if (AesthetixDevice != null)
			{
				AesthetixDevice.FpsUpdateTimer.Start();
				AesthetixDevice.LiveViewState = true;
			}
		}
	}
}
