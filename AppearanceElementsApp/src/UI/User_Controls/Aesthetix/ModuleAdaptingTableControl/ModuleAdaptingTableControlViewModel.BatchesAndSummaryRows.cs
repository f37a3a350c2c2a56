/*
 * Backs the measurement grid view model with commands and message handlers that act on the shared
 * ResultsService state. Delete and the batch commands change the selected results' metadata and
 * then refresh the batch list. The pager commands first move
 * ResultsService.CurrentPageButtonsOffset so the target page has a visible button, then pass a
 * signed page delta to UpdatePageButtons. OnActivated must run before any messenger message or
 * selection change is handled; it wires the selection handler and registers the three IRecipient
 * handlers for database add, remove and update messages. Group summary rows are rebuilt as fixed
 * Min, Max and Average rows over numeric columns, and UploadMeasurementComponent copies a result
 * from the internal vault to the local vault while tracking its PersistenceStatus.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Services.Dialog;
using Jalsavo.SeltaVex.Services.Dialog;
using AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow;
using AppearanceElementsApp.Core.Business.Services.Localization;
using Jalsavo.SeltaVex.Services.Localization;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.Windows.Aesthetix.AesthetixDeviceConfigWindow;
using AppearanceElementsApp.UI.Windows.MainWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MethodDecorator.Fody.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.Data;
using Syncfusion.Data.Extensions;
using Syncfusion.UI.Xaml.Grid;

// ReSharper disable ExplicitCallerInfoArgument

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl
{
	public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient
		, IRecipient<AesthetixDbResultAddedMessage>
		, IRecipient<AesthetixDbResultRemovedMessage>
		, IRecipient<ExternalDbResultUpdatedMessage>
	{
		#region Commands

		/// <summary>
		/// Copies the selection into a list first, so removing items doesn't enumerate the live
		/// selection. Each item is flagged deleted, but only items with a PersistenceId have that
		/// flag written back through UpdatedAllMetaData; the rest are just dropped from the
		/// results.
		/// </summary>
		[RelayCommand]
		[LogCommand]
		private async Task Delete(RoutedEventArgs e)
		{
			List<CompositeResult> list = SelectedResults.Cast<CompositeResult>().ToList();
			foreach (CompositeResult item in list)
			{
				item.IsDeleted = true;
				if (item.PersistenceId != null)
				{
					await AesthetixResultService.Instance.UpdatedAllMetaData(item);
				}
				ResultsService.RemoveItem(item);
			}
		}

		/// <summary>
		/// Acts only when the parameter is a string batch name. Errors are logged, not rethrown,
		/// and the batch list is refreshed in finally even when nothing was applied.
		/// </summary>
		[RelayCommand]
		[LogCommand]
		private async Task AddToBatch(object obj)
		{
			try
			{
				if (obj is string batchName)
				{
					await ApplyBatch(batchName, SelectedResults.Cast<CompositeResult>().ToList());
				}
			}
			catch (Exception ex)
			{
				RLog.Error(ex, "Error applying batch.");
			}
			finally
			{
				await ResultsService.UpdateBatches(true);
			}
		}

		public async Task ApplyBatch(string batchName, IEnumerable<CompositeResult> items)
		{
			// Choosing the default batch by name, in any casing, stores an empty batch, the same
			// value RemoveFromBatch passes in.
			string? targetBatchName = batchName.Equals(ResultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase) ? "" : batchName;

			bool changesMade = false;
			foreach (CompositeResult aesthetixResult in items)
			{
				// Plain string equality is ordinal and case-sensitive, so "A" to "a" counts as a
				// change, and an item whose Batch is null still gets written with "".
				if (aesthetixResult.Batch == targetBatchName)
				{
					continue;
				}

				aesthetixResult.Batch = targetBatchName;
				await AesthetixResultService.Instance.UpdatedAllMetaData(aesthetixResult);
				changesMade = true;
			}

			// The batch refresh runs only when at least one item was actually rewritten.
			if (changesMade)
			{
				await AesthetixResultService.Instance.UpdateBatches(true);
			}
		}

		/// <summary>
		/// The parameter must be an array of one of the listed row types. Each is cast to
		/// CompositeResult and given an empty batch; any other parameter does nothing except the
		/// refresh in finally. A failed cast is caught and logged like any other error.
		/// </summary>
		[RelayCommand]
		[LogCommand]
		private async Task RemoveFromBatch(object obj)
		{
			try
			{
				if (obj is CalculationBaseModellingError[] calculationBaseModellingErrors)
				{
					await ApplyBatch("", calculationBaseModellingErrors.Cast<CompositeResult>());
				}
				else if (obj is OrangePeelMeasurementDataGridRow[] orangePeelMeasurementDataGridRows)
				{
					await ApplyBatch("", orangePeelMeasurementDataGridRows.Cast<CompositeResult>());
				}
				else if (obj is TextureMeasurementDataGridRow[] textureMeasurementDataGridRows)
				{
					await ApplyBatch("", textureMeasurementDataGridRows.Cast<CompositeResult>());
				}
				else if (obj is LinearScratchMeasurementDataGridRow[] linearScratchMeasurementDataGridRows)
				{
					await ApplyBatch("", linearScratchMeasurementDataGridRows.Cast<CompositeResult>());
				}
				else if (obj is RoughnessMeasurementDataGridRow[] roughnessMeasurementDataGridRows)
				{
					await ApplyBatch("", roughnessMeasurementDataGridRows.Cast<CompositeResult>());
				}
				else if (obj is PolishingQualityRawMeasurementDataGridRow[] polishingQualityMeasurementDataGridRows)
				{
					await ApplyBatch("", polishingQualityMeasurementDataGridRows.Cast<CompositeResult>());
				}
				else if (obj is PolishingQualityMeasurementDataGridRow[] polishingQualityMeasurementDataGridRows1)
				{
					await ApplyBatch("", polishingQualityMeasurementDataGridRows1.Cast<CompositeResult>());
				}
				else if (obj is MultiLayeredMeasurementDataGridRow[] multiLayeredMeasurementDataGridRows)
				{
					await ApplyBatch("", multiLayeredMeasurementDataGridRows.Cast<CompositeResult>());
				}
			}
			catch (Exception ex)
			{
				RLog.Error(ex, "Error applying batch.");
			}
			finally
			{
				await ResultsService.UpdateBatches(true);
			}
		}

		#region Pager Button Implementation

		/// <summary>
		/// Moves forward only while the next index is below MeasurementPageCount. If the next page
		/// has no button in MeasurementPages, the window shifts by one; e.g. buttons for pages 0–4
		/// and current page 4 move the offset from 0 to 1 so page 5 shows.
		/// </summary>
		[RelayCommand]
		[LogCommand]
		private void IncrementPage()
		{
			if (ResultsService.CurrentPage.Index + 1 < ResultsService.MeasurementPageCount)
			{
				if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == ResultsService.CurrentPage.Index + 1) == null &&
					ResultsService.CurrentPageButtonsOffset < ResultsService.MeasurementPageCount)
				{
					++ResultsService.CurrentPageButtonsOffset;
				}
				ResultsService.UpdatePageButtons(1);
			}
		}

		[RelayCommand]
		[LogCommand]
		private void IncrementByPageLimit()
		{
			// Distance to the next multiple of PagerButtonLimit; with limit 5, offset 7 gives 5 -
			// 2 = 3, and offset 5 gives a full 5.
			int amountToNextPageLimit = ResultsService.PagerButtonLimit - ResultsService.CurrentPageButtonsOffset % ResultsService.PagerButtonLimit;
			if (ResultsService.CurrentPageButtonsOffset < ResultsService.MeasurementPageCount - amountToNextPageLimit)
			{
				// Keeps the window from passing the end: with 12 pages, limit 5 and offset 7, 7 +
				// 3 exceeds 12 - 5, so the offset is set to 7. With 20 pages the offset simply
				// becomes 10.
				if (ResultsService.CurrentPageButtonsOffset + amountToNextPageLimit > ResultsService.MeasurementPageCount - ResultsService.PagerButtonLimit)
				{
					ResultsService.CurrentPageButtonsOffset = ResultsService.MeasurementPageCount - ResultsService.PagerButtonLimit;
				}
				else
				{
					ResultsService.CurrentPageButtonsOffset += amountToNextPageLimit;
				}
				ResultsService.UpdatePageButtons(amountToNextPageLimit);
			}
		}

		[RelayCommand]
		[LogCommand]
		private void DecrementByPageLimit()
		{
			// Starts from the same forward distance, then turns a partial value into the distance
			// back to the previous boundary. With limit 5, offset 7 gives 3, flipped to 2, so the
			// offset becomes 5; offset 10 gives a full 5, so it becomes 5.
			int amountToPreviousPageLimit = ResultsService.PagerButtonLimit - ResultsService.CurrentPageButtonsOffset % ResultsService.PagerButtonLimit;
			if (amountToPreviousPageLimit < ResultsService.PagerButtonLimit)
			{
				amountToPreviousPageLimit = ResultsService.PagerButtonLimit - amountToPreviousPageLimit;
			}
			if (ResultsService.CurrentPageButtonsOffset > 0)
			{
				if (ResultsService.CurrentPageButtonsOffset - amountToPreviousPageLimit < 0)
				{
					ResultsService.CurrentPageButtonsOffset = 0;
				}
				else
				{
					ResultsService.CurrentPageButtonsOffset -= amountToPreviousPageLimit;
				}
				// The delta is negative here, so UpdatePageButtons moves the selection backward by
				// the same step the window moved.
				ResultsService.UpdatePageButtons(-amountToPreviousPageLimit);
			}
		}

		[RelayCommand]
		[LogCommand]
		private void DecrementPage()
		{
			// Mirror of IncrementPage: stops at index 0, and shifts the window back by one only
			// when the previous page has no button and the offset is above zero.
			if (ResultsService.CurrentPage.Index - 1 >= 0)
			{
				if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == ResultsService.CurrentPage.Index - 1) == null &&
					ResultsService.CurrentPageButtonsOffset > 0)
				{
					--ResultsService.CurrentPageButtonsOffset;
				}
				ResultsService.UpdatePageButtons(-1);
			}
		}

		[RelayCommand]
		[LogCommand]
		private void GoToFirstPage()
		{
			// Resets the window only when page 0 has no button. The delta is the negative of the
			// selected batch's last pager index, so adding it to that index gives 0; with no
			// selected batch only the offset changes.
			if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == 0) == null)
			{
				ResultsService.CurrentPageButtonsOffset = 0;
			}

			if (ResultsService.SelectedBatchLink != null)
			{
				ResultsService.UpdatePageButtons(-ResultsService.SelectedBatchLink.LastPagerLink.Index);
			}
		}

		[RelayCommand]
		[LogCommand]
		private void GoToLastPage()
		{
			// Runs only when the last page has no button yet.
			if (ResultsService.MeasurementPages.FirstOrDefault(e => e.Index == ResultsService.MeasurementPageCount - 1) == null)
			{
				(int quotient, int remainder) = Math.DivRem(ResultsService.MeasurementPageCount, ResultsService.PagerButtonLimit);
				// For counts of at least one full window, both branches give MeasurementPageCount
				// - PagerButtonLimit; e.g. 12 pages with limit 5 give quotient 2, remainder 2,
				// offset 2 + 5 = 7, showing pages 7–11.
				if (quotient > 1)
				{
					ResultsService.CurrentPageButtonsOffset = remainder + (quotient - 1) * ResultsService.PagerButtonLimit;
				}
				else
				{
					ResultsService.CurrentPageButtonsOffset = remainder;
				}
			}

			if (ResultsService.SelectedBatchLink != null)
			{
				// Delta from the selected batch's last pager index to the final index
				// MeasurementPageCount - 1.
				ResultsService.UpdatePageButtons(ResultsService.MeasurementPageCount - 1 - ResultsService.SelectedBatchLink.LastPagerLink.Index);
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// StrongReferenceMessenger holds this instance until UnregisterAll in OnDeactivated, so
		/// the two must stay paired or the view model stays referenced and keeps receiving
		/// messages.
		/// </summary>
		protected override void OnActivated()
		{
			SelectedResults.CollectionChanged += SelectedResultsCollectionChanged;

			StrongReferenceMessenger.Default.RegisterAll(this);

			base.OnActivated();
		}

		protected override void OnDeactivated()
		{
			SelectedResults.CollectionChanged -= SelectedResultsCollectionChanged;

			StrongReferenceMessenger.Default.UnregisterAll(this);

			base.OnDeactivated();
		}

		/// <summary>
		/// Runs the import on the thread pool without awaiting it. The progress window is closed in
		/// finally, so it disappears even when the import fails; failures are only logged.
		/// </summary>
		public void Receive(AesthetixDbResultAddedMessage message)
		{
			AsyncHelper.RunAndForget(Task.Run(async () =>
			{
				IProcessProgressHandler progressWindow = _dialogService.ShowProgressWindow("LOC_Importing",
					new[] { "LOC_Importing_Measurement" });

				try
				{
					await ResultsService.AddExternalResultToInternalDb(message.Value.Meta, message.Value.Component);
				}
				catch (Exception ex)
				{
					RLog.Error(ex, "Error importing external database result.");
				}
				finally
				{
					progressWindow.Close();
				}
			}));
		}

		/// <summary>
		/// Matches by SourceId and marks the item Volatile rather than removing it from the list. A
		/// message with no matching item is ignored.
		/// </summary>
		public void Receive(AesthetixDbResultRemovedMessage message)
		{
			CompositeResult? compositeResult = ResultsService.FindItem(m => m.SourceId == message.Value);

			if (compositeResult != null)
			{
				compositeResult.PersistenceStatus = DataPersistenceStatus.Volatile;
			}
		}

		/// <summary>
		/// The internal database is updated first. A result whose batch differs from the selected
		/// batch name (culture-aware, case-insensitive) leaves the current view, so batches are
		/// refreshed with false and the item is removed. A null batch or a matching batch keeps the
		/// item and refreshes with true.
		/// </summary>
		public void Receive(ExternalDbResultUpdatedMessage message)
		{
			AsyncHelper.RunInThread(async () =>
			{
				try
				{
					CompositeResult compositeResult = message.Value;

					await ResultsService.UpdateResultMetaInInternalDb(compositeResult);
					if (compositeResult.Batch != null &&
						!string.Equals(compositeResult.Batch, ResultsService.SelectedBatchLink?.Name, StringComparison.CurrentCultureIgnoreCase))
					{
						await ResultsService.UpdateBatches(false);
						ResultsService.RemoveItem(compositeResult);
					}
					else
					{
						await ResultsService.UpdateBatches(true);
					}
				}
				catch (Exception e)
				{
					RLog.Error(e, "Error updating external database result.");
				}
			});
		}

		/// <summary>
		/// Rebuilds from scratch each call. The three rows are always added, but with no configured
		/// module they stay without summary columns.
		/// </summary>
		[Log]
		private void Create_Appropriate_Columns()
		{
			ClearExistingColumns();

			AddSummaryRows();

			Columns? visibleColumns = GetVisibleColumns();
			if (visibleColumns == null)
			{
				return;
			}

			AddSummaryRowColumnsToGrid(visibleColumns);
		}

		private void ClearExistingColumns()
		{
			SfGridGroupSummaryRows.Clear();
		}

		private void AddSummaryRows()
		{
			ILocalizationService localizationService = Ioc.Resolve<ILocalizationService>();

			// The order of these three adds fixes indexes 0, 1 and 2, which
			// AddSummaryRowColumnsToGrid relies on to pair Min, Max and Average.
			SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Min", localizationService.GetStringFromKey("LOC_Min_Label"), 3));
			SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Max", localizationService.GetStringFromKey("LOC_Max_Label"), 3));
			SfGridGroupSummaryRows.Add(DataGridComponentFactory.GenerateSummaryRow("Average", localizationService.GetStringFromKey("LOC_Average_Label"), 3));
		}

		private Columns? GetVisibleColumns()
		{
			return CurrentUserConfiguredModule?.VisibleColumns;
		}

		private void AddSummaryRowColumnsToGrid(Columns visibleColumns)
		{
			foreach (GridColumn gridColumn in visibleColumns)
			{
				AddNumericColumnSummaryRows(SfGridGroupSummaryRows[0], gridColumn, "{Min}");
				AddNumericColumnSummaryRows(SfGridGroupSummaryRows[1], gridColumn, "{Max}");
				AddNumericColumnSummaryRows(SfGridGroupSummaryRows[2], gridColumn, "{Average}");
			}
		}

		/// <summary>
		/// Only columns whose CellType is "Numeric" get a summary entry; others are skipped, so a
		/// row may hold no columns. DoubleAggregate computes Min, Max and Average, and the format
		/// placeholder picks which one the cell shows.
		/// </summary>
		private static void AddNumericColumnSummaryRows(GridSummaryRow gridSummaryRow, GridColumn gridColumn, string format)
		{
			if (gridColumn.CellType == "Numeric")
			{
				string mappingName = gridColumn.MappingName;
				
				gridSummaryRow.SummaryColumns.Add(new GridSummaryColumn
				{
					Name = mappingName,
					MappingName = mappingName,
					Format = format,
					SummaryType = SummaryType.DoubleAggregate
				});
			}
		}

		#region Figure Buttons

		/// <summary>
		/// Opens the device configuration window only for the Texture, LinearScratch and
		/// PolishingQuality modules, compared by name string, and only when a device is set. Show
		/// is non-modal, so the command returns at once while the window stays on top, centered
		/// over the main window.
		/// </summary>
		[RelayCommand]
		[LogCommand]
		private void RecalculateMeasurement()
		{
			if (CurrentUserConfiguredModule is { Module: not null })
			{
				if (CurrentUserConfiguredModule.Module.Name == ModuleNames.Texture.ToString() ||
					CurrentUserConfiguredModule.Module.Name == ModuleNames.LinearScratch.ToString() ||
					CurrentUserConfiguredModule.Module.Name == ModuleNames.PolishingQuality.ToString())
				{
					if (AesthetixDevice != null)
					{
						AesthetixDeviceConfigWindow configWindow = new(AesthetixDevice, CurrentUserConfiguredModule.Module)
						{
							Owner = Ioc.Resolve<MainWindow>().WndMain,
							WindowStartupLocation = WindowStartupLocation.CenterOwner,
							Topmost = true
						};
						configWindow.Show();
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// False whenever the sender isn't an ObservableCollection&lt;object&gt;, as well as when
		/// the collection is empty.
		/// </summary>
		private void SelectedResultsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			ObservableCollection<object>? collection = sender as ObservableCollection<object>;
			HasSelectedResults = collection != null && collection.Count > 0;
		}

		/// <summary>
		/// Skipping Local and InProgress results prevents a second upload of the same result or a
		/// repeat of one already stored. Meta and component are read from the internal vault by
		/// SourceId and written to the local vault. On success the status becomes Local and a
		/// Create DbUpdatedMessage is sent.
		/// </summary>
		private async Task UploadMeasurementComponent(CompositeResult aesthetixResult)
		{
			if (aesthetixResult.PersistenceStatus is DataPersistenceStatus.Local or DataPersistenceStatus.InProgress)
			{
				return;
			}

			try
			{
				aesthetixResult.PersistenceStatus = DataPersistenceStatus.InProgress;
				
				IVaultService vaultService = Ioc.Resolve<IVaultService>();
				Vault? internalVault = await vaultService.GetInternalVault();

				if (internalVault?.Identifier != null)
				{
					MeasurementMeta? meta = await vaultService.GetMeasurementMetaBySourceIdentifier(internalVault.Identifier, aesthetixResult.SourceId);
					MeasurementComponent? component = await vaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier,
						aesthetixResult.SourceId, true);

					if (meta != null && component != null)
					{
						Vault? localVault = await vaultService.GetLocalVault();
						if (localVault?.Identifier != null)
						{
							await vaultService.AddMeasurement(localVault.Identifier, meta, component);

							aesthetixResult.PersistenceStatus = DataPersistenceStatus.Local;
							StrongReferenceMessenger.Default.Send(new DbUpdatedMessage(new DbAction(DbAction.DbActionType.Create, aesthetixResult)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				RLog.Error(ex, "Failed to create database entry.");
				// The log file is sent without awaiting it, so the failure status is set
				// immediately.
				AsyncHelper.RunAndForget(AppService.Instance.SendLogFile());
				aesthetixResult.PersistenceStatus = DataPersistenceStatus.Error;
			}
			finally
			{
				// A missing vault, meta or component skips every write and leaves the status
				// InProgress, so this turns that silent outcome into Error as well.
				if (aesthetixResult.PersistenceStatus == DataPersistenceStatus.InProgress)
				{
					aesthetixResult.PersistenceStatus = DataPersistenceStatus.Error;
				}
			}
		}
	}
}
