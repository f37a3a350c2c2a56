/*
 * Handles the database, batch, export and paging commands of the module table view model, which
 * receives result added, removed and updated messages. Drag-and-drop and menu commands unpack a
 * ListSummaryComponentTransferData payload and then upload, delete, export or batch its component
 * tuples through the shared _vaultService and _batchStore. Uploads from drops fetch each component
 * by VaultIdentifier, convert it to a CompositeResult and pass it to UploadMeasurementComponent.
 * Each export method builds a ProcessProgressWindow, wires its CancelAction to a
 * CancellationTokenSource, and runs the export on the thread pool while progress callbacks update
 * the window. Paging commands only reassign ResultsService.CurrentPage.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Backend.Data_Management;
using AppearanceElementsApp.Backend.Data_Management.Delegates.DataTransfer;
using AppearanceElementsApp.Backend.Data_Management.Delegates.Datum;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow;
using AppearanceElementsApp.Data_Management.Delegates.Database;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.Windows.DbMeasurementMetaWindowManager;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using AppearanceElementsApp.UI.Windows.PdfExportWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CsvHelper;
using PdfExport;
using Jalsavo.DataVault.Entities.Business.Component;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.ColorScience.Entities;
using Jalsavo.SeltaVex.Helpers;
using Point = System.Windows.Point;

#endregion

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel
	: ObservableRecipient, IRecipient<AesthetixDbResultAddedMessage>, IRecipient<AesthetixDbResultRemovedMessage>,
		IRecipient<ExternalDbResultUpdatedMessage>
{
	[RelayCommand]
	private void UploadToDatabase(CompositeResult aesthetixResult)
	{
		// The task is discarded, so the command returns before the upload ends and any exception
		// stays on that unobserved task.
		_ = Task.Run(async () => await UploadMeasurementComponent(aesthetixResult));
	}

	[RelayCommand]
	private void UpdateDbMeasurementMeta(CompositeResult aesthetixResult)
	{
		// The dialog edits the meta derived from the result and gets the vault service to read and
		// write it.
		DialogService.ShowDialogWindow(new DbMeasurementMetaWindow(aesthetixResult.ToMeasurementComponentMeta(), _vaultService));
	}

	[RelayCommand]
	private void ExportDrop(DragEventArgs e)
	{
		// With autoConvert false, only data stored under exactly the ModuleClassName format is
		// accepted.
		if (e.Data.GetDataPresent(ModuleClassName, false))
		{
			var data = e.Data.GetData(ModuleClassName);

			// A payload of any other type under that format is ignored without a message.
			if (data is not ListSummaryComponentTransferData transferData)
			{
				return;
			}

			DialogService.ShowDialogWindow(new ExportWindow(transferData.MeasurementComponentMetaTuples));
		}
	}

	[RelayCommand]
	private async Task SaveToDatabaseDrop(DragEventArgs e)
	{
		if (e.Data.GetDataPresent(ModuleClassName, false))
		{
			var data = e.Data.GetData(ModuleClassName);

			if (data is not ListSummaryComponentTransferData transferData)
			{
				return;
			}

			// The localized amount template is filled with the tuple count; any answer other than
			// Yes aborts before anything is fetched or uploaded.
			if (_dialogService.ShowMessageBox("LOC_Information", "LOC_Import_Batch_Confirmation", MessageBoxImage.Question,
				    string.Format(_userSettingsService.Language.GetValue("LOC_Import_Batch_Amount"),
					    transferData.MeasurementComponentMetaTuples.Count)) != MessageBoxResult.Yes)
			{
				return;
			}

			// A single item is uploaded directly, with no progress window.
			if (transferData.MeasurementComponentMetaTuples.Count == 1)
			{
				var listItem = transferData.MeasurementComponentMetaTuples.First();
				var measurementComponent = await _vaultService.GetComponent(listItem.Item1.VaultIdentifier);
				var aesthetixResult = await measurementComponent.ToCompositeResult(_vaultService);

				await UploadMeasurementComponent(aesthetixResult);
			}
			else
			{
				var progressDialog = new ProcessProgressWindow();
				progressDialog.UpdateMaxSteps(transferData.MeasurementComponentMetaTuples.Count);
				progressDialog.UpdateTitle("LOC_Import");
				progressDialog.UpdateMessage("LOC_Import_Progress");

				// Cancel uploading
				var cancellationToken = new CancellationTokenSource();
				// Clearing CancelAction after the first cancel makes later cancel clicks do
				// nothing.
				progressDialog.CancelAction = () =>
				{
					cancellationToken.Cancel();
					progressDialog.CancelAction = null;
				};

				// Show window
				if (cancellationToken.IsCancellationRequested == false)
				{
					progressDialog.Show(ResultsService.MainWindow);
				}

				await Task.Run(async () =>
				{
					foreach (var transferDataMeasurementComponentMetaTuple in transferData
						         .MeasurementComponentMetaTuples)
					{
						// The token is checked only between items; an upload already started runs
						// to completion, and the remaining items are skipped.
						if (cancellationToken.IsCancellationRequested)
						{
							return;
						}

						var measurementComponent = await _vaultService.GetComponent(transferDataMeasurementComponentMetaTuple.Item1.VaultIdentifier);
						var result = await measurementComponent.ToCompositeResult(_vaultService);
						await UploadMeasurementComponent(result);
						// Each finished item calls SetProgress with 1 and 1, against the maximum
						// set from the tuple count.
						progressDialog.SetProgress(1, 1);
					}
				});

				// Reached after the loop ends normally or returns early on cancellation.
				progressDialog.Close();
			}
		}
	}

	[RelayCommand]
	private async Task DeleteDrop(DragEventArgs e)
	{
		if (e.Data.GetDataPresent(ModuleClassName, false))
		{
			var data = e.Data.GetData(ModuleClassName);

			if (data is not ListSummaryComponentTransferData transferData)
			{
				return;
			}

			if (_dialogService.ShowMessageBox("LOC_Info", "LOC_Info_Delete_Components", MessageBoxImage.Question,
				    string.Format(_userSettingsService.Language.GetValue("LOC_Info_Delete_Components_Amount"),
					    transferData.MeasurementComponentMetaTuples.Count)) != MessageBoxResult.Yes)
			{
				return;
			}

			// Deletions run one after another; if one throws, the rest are not deleted and no
			// message is sent.
			foreach (var (meta, _) in transferData.MeasurementComponentMetaTuples)
			{
				await _vaultService.DeleteComponent(meta.VaultIdentifier);
			}

			// One message carries every identifier of the payload, so listeners refresh once for
			// the whole deletion.
			this.SendMessage(new ComponentCollectionChangedMessage(transferData.MeasurementComponentMetaTuples.Select(tuple => tuple.Item1.VaultIdentifier).ToList(), EntityChangedType.Deletion));
		}
	}

	[RelayCommand]
	private async Task Delete(RoutedEventArgs e)
	{
		var senderAsControl = e.Source as Control;
		var senderAsMenuItem = senderAsControl as MenuItem;

		// Only a MenuItem that has child items gets past this block. A null or non-MenuItem source
		// returns at the Uid check, and a childless MenuItem has an empty Items collection, so
		// Contains fails.
		if (senderAsMenuItem is null || senderAsControl is not MenuItem { HasItems: true })
		{
			if (senderAsMenuItem is not { Uid: not null })
			{
				return;
			}

			if (!senderAsMenuItem.Items.Contains(e.OriginalSource))
			{
				return;
			}
		}

		// The earlier checks guarantee senderAsMenuItem is not null here. The payload is taken
		// from the menu item's CommandParameter rather than from the event.
		var source = senderAsMenuItem!.CommandParameter as ListSummaryComponentTransferData;

		if (source is null)
		{
			return;
		}

		if (_dialogService.ShowMessageBox("LOC_Info", "LOC_Info_Delete_Components", MessageBoxImage.Question,
			    string.Format(_userSettingsService.Language.GetValue("LOC_Info_Delete_Components_Amount"),
				    source.MeasurementComponentMetaTuples.Count)) != MessageBoxResult.Yes)
		{
			return;
		}

		foreach (var (meta, _) in source.MeasurementComponentMetaTuples)
		{
			await _vaultService.DeleteComponent(meta.VaultIdentifier);
		}

		this.SendMessage(new ComponentCollectionChangedMessage(source.MeasurementComponentMetaTuples.Select(x => x.Item1.VaultIdentifier).ToList(), EntityChangedType.Deletion));
	}

	[RelayCommand]
	private async Task AddToBatch(object item)
	{
		// Items of any other type fall through the switch and change nothing.
		switch (item)
		{
			case ListSummaryComponentTransferData e:
				_batchStore.AddBatchMeasurementComponentMetaCollection(e.MeasurementComponentMetaTuples);
				break;
			case CompositeResult result:
			{
				// For a single result, every measurement stored in the vault data path with the
				// same SourceId is added, not just this one.
				var vault = AppearanceElementsAppCore.Instance.Settings.VaultDataPath;
				var vaultIdentifiers = await _vaultService.GetMeasurementsFromSource(vault, result.SourceId, true);

				_batchStore.AddBatchMeasurementComponentMetaCollection(
					vaultIdentifiers.Select(tuple => tuple.MeasurementComponentMetaTuple).ToList());
				break;
			}
		}
	}

	[RelayCommand]
	private async Task RemoveFromBatch(object item)
	{
		// This mirrors AddToBatch: the same lookups remove the tuples instead of adding them.
		switch (item)
		{
			case ListSummaryComponentTransferData e:
				_batchStore.RemoveBatchMeasurementComponentMetaCollection(e.MeasurementComponentMetaTuples);
				break;
			case CompositeResult result:
			{
				var vault = AppearanceElementsAppCore.Instance.Settings.VaultDataPath;
				var vaultIdentifiers = await _vaultService.GetMeasurementsFromSource(vault, result.SourceId, true);

				_batchStore.RemoveBatchMeasurementComponentMetaCollection(
					vaultIdentifiers.Select(tuple => tuple.MeasurementComponentMetaTuple).ToList());
				break;
			}
		}
	}

	[RelayCommand]
	private void IncrementPage()
	{
		// FirstOrDefault yields the default value when no page has the next index, for example
		// past the last page, and that value is assigned.
		ResultsService.CurrentPage = Pages.FirstOrDefault(e => e.Index == ResultsService.CurrentPage.Index + 1);
	}

	[RelayCommand]
	private void IncrementByPageLimit()
	{
		// The page limit is added to CurrentPage1 and the sum is assigned as the page; no range
		// check is made here.
		ResultsService.CurrentPage = CurrentPage1 + _settingsService.UserSettings.PageLimit;
	}

	[RelayCommand]
	private void DecrementByPageLimit()
	{
		// As in IncrementByPageLimit, the limit is subtracted with no range check in this method.
		ResultsService.CurrentPage = CurrentPage1 - _settingsService.UserSettings.PageLimit;
	}

	[RelayCommand]
	private void DecrementPage()
	{
		// Before the first page, no index matches and the default value is assigned.
		ResultsService.CurrentPage = Pages.FirstOrDefault(e => e.Index == ResultsService.CurrentPage.Index - 1);
	}

	[RelayCommand]
	private void GoToFirstPage()
	{
		ResultsService.CurrentPage = Pages.FirstOrDefault(e => e.Index == 0);
	}

	[RelayCommand]
	private void GoToLastPage()
	{
		// The target index is the count minus one, e.g. 4 pages gives index 3; a count of 0 gives
		// -1, which matches nothing, so the default is assigned.
		ResultsService.CurrentPage = Pages.LastOrDefault(e => e.Index == ResultsService.MeasurementPageCount - 1);
	}

	[RelayCommand]
	private void RecalculateMeasurement()
	{
		// The returned task is discarded, so the command does not wait for the recalculation.
		_ = RecalculateMeasurements();
	}

	private async ValueTask ExecuteUploadToDatabaseCommand(object result, CancellationToken cancellationToken)
	{
		// The cast throws for any argument that is not a CompositeResult; a null argument passes
		// the cast unchanged.
		await UploadMeasurementComponent((CompositeResult)result);
	}

	/// <summary>
	///     Imports a Rae archive file.
	/// </summary>
	/// <param name="filePath">The path to the archive file.</param>
	/// <returns>
	///     <see langword="true" /> if the import succeeded, <see langword="false" /> if the import failed.
	/// </returns>
	private async Task<bool> ImportRaeArchive(string filePath)
	{
		// The window is configured here but not shown in this method; only its progress and
		// CancelAction are used.
		var processControl = new ProcessProgressWindow();
		processControl.Topmost = true;
		processControl.PreventShutdown = true;
		processControl.PreventClosure = true;
		processControl.PreventCancel = false;
		processControl.PreventProgressBadge = false;
		processControl.PreventProgressTaskbar = false;
		processControl.Title = _userSettingsService.Language.GetValue("LOC_Import_Title");
		processControl.Message = _userSettingsService.Language.GetValue("LOC_Import_Message");
		processControl.Owner = ResultsService.MainWindow;

		var cancellationTokenSource = new CancellationTokenSource();
		processControl.CancelAction = () => { cancellationTokenSource.Cancel(); };

		var importSuccessful = false;

		await Task.Run(async () =>
		{
			// Attachments taken from the PDF at filePath are tried in order until one imports. For
			// example, if A throws, A is deleted and B is tried; if B returns true, B is deleted,
			// the loop breaks and C is never tried.
			await foreach (var file in GetAttachmentsFromPdf(filePath))
			{
				try
				{
					if (!importSuccessful)
					{
						// Progress from the archive import overload is forwarded with step 0.
						importSuccessful = await ImportRaeArchive(file, cancellationTokenSource.Token, progress =>
						{
							processControl.SetProgress(progress, 0);
						});
					}
				}
				catch (Exception e)
				{
					// skip
				}

				// Each attachment file is deleted after its attempt, whether that attempt
				// succeeded, failed or threw.
				File.Delete(file);

				if (importSuccessful)
				{
					break;
				}
			}

			// When no attachment imported, the window is closed and the user is told the PDF held
			// no importable archive.
			if (!importSuccessful)
			{
				processControl.Close();
				processControl = null;

				_dialogService.ShowMessageBox("LOC_Information", "LOC_Import_Error_PDF_Without_RAA", MessageBoxImage.Information);
			}
		});

		return importSuccessful;
	}

	private async Task<bool> ExportRaeArchive(string filePath, string vaultIdentifier,
		Expression<Func<MeasurementMeta, bool>> searchPredicate,
		Expression<Func<MeasurementMeta, object?>> orderPredicate)
	{
		var processControl = new ProcessProgressWindow();
		// The fixed maximum is the scale against which the export reports its progress steps.
		processControl.MaxValue = 33d;
		processControl.Topmost = true;
		processControl.PreventShutdown = true;
		processControl.PreventClosure = true;
		processControl.PreventCancel = false;
		processControl.PreventProgressBadge = false;
		processControl.PreventProgressTaskbar = false;
		processControl.Title = _userSettingsService.Language.GetValue("LOC_Export_Title");
		processControl.Message = _userSettingsService.Language.GetValue("LOC_Export_Message");
		processControl.Owner = ResultsService.MainWindow;

		var cancellationTokenSource = new CancellationTokenSource();
		// Both sources are cancelled together, but only the first token is passed to the export
		// overload.
		var cancellationTokenSourceSafe = new CancellationTokenSource();

		processControl.CancelAction = () =>
		{
			cancellationTokenSource.Cancel();
			cancellationTokenSourceSafe.Cancel();
		};

		// The actual export runs in the overload with the progress callback and token; this method
		// only prepares the window.
		return await ExportRaeArchive(filePath, vaultIdentifier, searchPredicate, orderPredicate,
			(progress, step) =>
			{
				processControl.SetProgress(progress, step);
			}, cancellationTokenSource.Token);
	}

	private async Task<bool> ExportCsv(string filePath, string vaultIdentifier,
		Expression<Func<MeasurementMeta, bool>> searchPredicate,
		Expression<Func<MeasurementMeta, object?>> orderPredicate)
	{
		var processControl = new ProcessProgressWindow();
		processControl.MaxValue = 18;
		processControl.Topmost = true;
		processControl.Title = _userSettingsService.Language.GetValue("LOC_Export_Title");
		processControl.Message = _userSettingsService.Language.GetValue("LOC_Export_Message");
		processControl.Owner = ResultsService.MainWindow;

		var cancellationTokenSource = new CancellationTokenSource();
		processControl.CancelAction = () => { cancellationTokenSource.Cancel(); };

		var exportSuccessful = false;

		// This same configuration instance is passed to the dialog and later to the export, so
		// ExportWithAttachments reflects what the dialog leaves in it.
		var csvConfiguration = new CsvConfiguration();

		// With no path given, a preview provider is loaded with the same vault identifier and
		// predicates, and the user picks the target file in the dialog.
		if (filePath.IsNullOrEmpty())
		{
			var provider = new ListSummaryComponentCsvProvider();
			await provider.InitializeAsync(vaultIdentifier, searchPredicate, orderPredicate);
			var dialog = new ExportCsvWindow(provider, csvConfiguration);

			// A false result cancels and returns false; true or null continue with the dialog's
			// SelectedPath.
			if (!dialog.ShowDialog() ?? false)
			{
				return false;
			}

			filePath = dialog.SelectedPath;
		}

		// Show window
		if (cancellationTokenSource.IsCancellationRequested == false)
		{
			processControl.Show();
		}

		var task = Task.Run(async () =>
		{
			// The path is split into its directory and file name for the CSV writer.
			exportSuccessful = await CsvExportData.SaveCompositeResultsToCsv(
				Path.GetDirectoryName(filePath), Path.GetFileName(filePath), _vaultService,
				vaultIdentifier, searchPredicate, orderPredicate, csvConfiguration.ExportWithAttachments, (progress, step) =>
				{
					processControl.SetProgress(progress, step);
				}, cancellationTokenSource.Token);
		});

		// Waiting with CancellationToken.None means the window's cancel button cannot interrupt
		// this wait; cancellation only reaches the export through its own token.
		await task.WaitAsync(CancellationToken.None);

		if (exportSuccessful == false)
		{
			await task;
		}

		return exportSuccessful;
	}

	private async Task<bool> ExportIso(string filePath, string vaultIdentifier,
		Expression<Func<MeasurementMeta, bool>> searchPredicate,
		Expression<Func<MeasurementMeta, object?>> orderPredicate)
	{
		var processControl = new ProcessProgressWindow();
		processControl.MaxValue = 80;
		processControl.Topmost = true;
		processControl.PreventShutdown = true;
		processControl.PreventClosure = true;
		processControl.PreventCancel = false;
		processControl.PreventProgressBadge = false;
		processControl.PreventProgressTaskbar = false;
		processControl.Title = _userSettingsService.Language.GetValue("LOC_Export_Title");
		processControl.Message = _userSettingsService.Language.GetValue("LOC_Export_Message");
		processControl.Owner = ResultsService.MainWindow;

		var cancellationTokenSource = new CancellationTokenSource();
		processControl.CancelAction = () => { cancellationTokenSource.Cancel(); };

		var exportSuccessful = false;

		// With no path, a query with the arguments 0 and 1 checks that at least one measurement
		// matches; none returns false before any window is shown.
		if (filePath.IsNullOrEmpty())
		{
			await using var asyncEnumerator = _vaultService.GetMeasurementsFromTuples(vaultIdentifier, searchPredicate,
					orderPredicate, 0, 1)
				.GetAsyncEnumerator(CancellationToken.None);

			if (!await asyncEnumerator.MoveNextAsync())
			{
				return false;
			}
		}

		// Show window
		if (cancellationTokenSource.IsCancellationRequested == false)
		{
			processControl.Show();
		}

		var task = Task.Run(async () =>
		{
			// Unlike ExportCsv, the full filePath is passed as the first argument, together with
			// its file name.
			exportSuccessful = await CsvExportData.SaveCompositeResultsToXyz(
				filePath, Path.GetFileName(filePath), _vaultService,
				vaultIdentifier, searchPredicate, orderPredicate, (progress, step) =>
				{
					processControl.SetProgress(progress, step);
				}, cancellationTokenSource.Token);
		});

		await task.WaitAsync(CancellationToken.None);

		if (exportSuccessful == false)
		{
			await task;
		}

		return exportSuccessful;
	}

	private async Task<bool> ExportPdf(string filePath, string vaultIdentifier,
		Expression<Func<MeasurementMeta, bool>> searchPredicate,
		Expression<Func<MeasurementMeta, object?>> orderPredicate)
	{
		var processControl = new ProcessProgressWindow();
		processControl.MaxValue = 62;
		processControl.Topmost = true;
		processControl.PreventShutdown = true;
		processControl.PreventClosure = true;
		processControl.PreventCancel = false;
		processControl.PreventProgressBadge = false;
		processControl.PreventProgressTaskbar = false;
		processControl.Title = _userSettingsService.Language.GetValue("LOC_Export_Title");
		processControl.Message = _userSettingsService.Language.GetValue("LOC_Export_Message");
		processControl.Owner = ResultsService.MainWindow;

		var cancellationTokenSource = new CancellationTokenSource();
		processControl.CancelAction = () => { cancellationTokenSource.Cancel(); };

		var exportSuccessful = false;

		// The enumerator is advanced once only to test for an empty result; an empty query returns
		// false before any dialog or window appears.
		var asyncMeasurementTuples = _vaultService.GetCompositeResultsFromTuplesWithBlob(vaultIdentifier, searchPredicate, orderPredicate);
		await using var asyncEnumerator = asyncMeasurementTuples.GetAsyncEnumerator(CancellationToken.None);

		if (!await asyncEnumerator.MoveNextAsync())
		{
			return false;
		}

		if (filePath.IsNullOrEmpty())
		{
			var provider = new ListSummaryComponentPdfProvider();
			await provider.InitializeAsync(vaultIdentifier, searchPredicate, orderPredicate);
			var originalCollection = new ObservableCollection<MeasurementComponentMetaTuple>(provider.MeasurementComponentMetaTuples);
			var viewModel = new ExportPdfViewModel<MeasurementComponentMetaTuple>(originalCollection, _userSettingsService,
				new List<ListMeasurementComponentSummaryViewModel> { _dockItemViewModel.ListMeasurementComponentSummaryViewModel, _dockItemViewModel.ListMeasurementComponentSummaryViewModel2 },
				ExportValidateGroups, new PracticalExportComponent());
			var dialog = new ExportPdfWindow(viewModel, _vaultService, _userSettingsService, _dialogService, DialogService, LogService, ResultsService.MainWindow);

			bool? dialogResult = null;

			// A false dialog result returns false; true or null continue.
			if (!(dialogResult = dialog.ShowDialog()) ?? false)
			{
				return false;
			}

			if (!dialogResult ?? false)
			{
				return true;
			}

			(filePath, _, searchPredicate, orderPredicate, _, var _) = viewModel.Result;
			asyncMeasurementTuples = _vaultService.GetCompositeResultsFromTuplesWithBlob(vaultIdentifier, searchPredicate, orderPredicate);
			viewModel.Dispose();
		}

		// These options are copied from the user's PDF settings at the moment of export, so later
		// changes to the settings do not affect this run.
		var pdfOptions = new PdfConfig
		{
			PagerPaddingMm = _settingsService.UserSettings.PdfSettings.PagerPadding,
			WaveBandingLimits = _settingsService.UserSettings.PdfSettings.WaveBandingLimits,
			ExportWithAttachments = _settingsService.UserSettings.PdfSettings.ExportWithAttachments,
			UseThumbnails = _settingsService.UserSettings.PdfSettings.UseThumbnails,
			RenderResultTable = _settingsService.UserSettings.PdfSettings.RenderResultTable,
			RenderColorSamples = _settingsService.UserSettings.PdfSettings.RenderColorSamples,
			RenderSpectra = _settingsService.UserSettings.PdfSettings.RenderSpectra,
			RenderBaseTolerance = _settingsService.UserSettings.PdfSettings.RenderBaseTolerance,
			RenderColorTolerance = _settingsService.UserSettings.PdfSettings.RenderColorTolerance,
			RenderTextureTolerance = _settingsService.UserSettings.PdfSettings.RenderTextureTolerance,
			RenderEffectColorTolerance = _settingsService.UserSettings.PdfSettings.RenderEffectColorTolerance,
			RenderCoatingTolerance = _settingsService.UserSettings.PdfSettings.RenderCoatingTolerance,
			RenderWaveScanTolerance = _settingsService.UserSettings.PdfSettings.RenderWaveScanTolerance,
			RenderIntensityTolerance = _settingsService.UserSettings.PdfSettings.RenderIntensityTolerance,
			RenderStyleTolerance = _settingsService.UserSettings.PdfSettings.RenderStyleTolerance,
			RenderNumberRadiusFocusTolerance = _settingsService.UserSettings.PdfSettings.RenderNumberRadiusFocusTolerance,
			RenderRoundnessTolerance = _settingsService.UserSettings.PdfSettings.RenderRoundnessTolerance,
			RenderContrastTolerance = _settingsService.UserSettings.PdfSettings.RenderContrastTolerance,
			RenderParticleSizeTolerance = _settingsService.UserSettings.PdfSettings.RenderParticleSizeTolerance,
			RenderTonalValueTolerance = _settingsService.UserSettings.PdfSettings.RenderTonalValueTolerance,
			RenderHidingPowerTolerance = _settingsService.UserSettings.PdfSettings.RenderHidingPowerTolerance,
			RenderInfluenceOnGlossVarianceTolerance =
				_settingsService.UserSettings.PdfSettings.RenderInfluenceOnGlossVarianceTolerance,
			RenderParticleOrientationTolerance = _settingsService.UserSettings.PdfSettings.RenderParticleOrientationTolerance
		};

		var info = new PdfInformation
		{
			RenderOwnerName = _settingsService.UserSettings.PdfSettings.RenderOwnerName,
			RenderDate = _settingsService.UserSettings.PdfSettings.RenderDate,
			RenderDescription = _settingsService.UserSettings.PdfSettings.RenderDescription,
			OwnerName = String.Format(
				_userSettingsService.Language.GetValue("LOC_PDF_Owner_Format")!,
				_settingsService.UserSettings.PdfSettings.OwnerName
			),
			Date = String.Format(
				_userSettingsService.Language.GetValue("LOC_PDF_Date_Format")!,
				DateTime.Now.ToString(CultureInfo.CurrentCulture)
			),
			Description = _settingsService.UserSettings.PdfSettings.Description
		};

		// Show window
		if (cancellationTokenSource.IsCancellationRequested == false)
		{
			processControl.Show();
		}

		var task = Task.Run(async () =>
		{
			// The total count of matching measurements is passed to the generator alongside the
			// async source of results.
			int count = await _vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);

			exportSuccessful = PdfExport.PdfExport.Generate(info, asyncMeasurementTuples, filePath, pdfOptions, count, (progress, step) =>
			{
				processControl.SetProgress(progress, step);
			}, cancellationTokenSource.Token);

			// The file is opened through the shell only when generation reported success and the
			// file exists.
			if (exportSuccessful && File.Exists(filePath))
			{
				ShellHelper.ExecuteFile(filePath);
			}
		});

		await task.WaitAsync(CancellationToken.None);

		if (exportSuccessful == false)
		{
			await task;
		}

		return exportSuccessful;
	}

	/// <summary>
	///     Uploads the given CompositeResult to the database.
	/// </summary>
	/// <param name="compositeResult">The CompositeResult to be uploaded.</param>
	private async Task UploadMeasurementComponent(CompositeResult compositeResult)
	{
		// A new provider is made for each upload, so the success message reports only this one
		// upload.
		var provider = new MeasurementComponentDatabaseProvider();
		// The upload goes through DatabaseDataManager with the vault service and the provider
		// passed in.
		await DatabaseDataManager.UploadMeasurementComponent(_vaultService, compositeResult, provider);
		provider.ShowSuccessMessageBox(this);
	}

	private async Task DeleteDatabaseMeasurement(CompositeResult aesthetixResult)
	{
		// Deletes only by VaultIdentifier; unlike the drop and menu deletions, no
		// ComponentCollectionChangedMessage is sent here.
		await _vaultService.DeleteComponent(aesthetixResult.VaultIdentifier);
	}
}
