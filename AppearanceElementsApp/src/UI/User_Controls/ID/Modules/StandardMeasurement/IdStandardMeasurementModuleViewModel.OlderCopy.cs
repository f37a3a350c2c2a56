/*
 * Holds the bindable state and commands of a standard measurement screen: a drawing canvas with
 * overlays, measurement settings, batch management and a paged results table. Each settings flag
 * writes itself through SaveMeasurementSettings on change, and each ROI visibility flag funnels
 * into OnOverlayGroupChanged. SelectedViewIndex drives IsLiveViewOn, whose handler starts or stops
 * live view and redraws overlays. Choosing a table row outside live view shows that row's stored
 * image, or rebuilds its composite from the database when it has none. Commands run measurement
 * off the UI thread and report each failure type through its own message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.ID;
using AppearanceElementsApp.UI.Windows;
using AppearanceElementsApp.UI.Windows.AtomicUI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Database.Models;
using Ometrix;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.LightMeters.Models;
using SimpleFeedReader;
using Syncfusion.UI.Xaml.Grid;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement
{
    public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
    {
        [ObservableProperty]
        public partial ObservableCollection<UIElement> Elements { get; set; }

        [ObservableProperty]
        public partial double DrawingCanvasWidth { get; set; }
        
        [ObservableProperty]
        public partial double DrawingCanvasHeight { get; set; }
        
        [ObservableProperty]
        public partial double DrawingCanvasZoom { get; set; }

        /// <summary>
        /// Each of the four settings below calls SaveMeasurementSettings from its change handler,
        /// so any toggle or count change is persisted at once with no separate save step.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _saveImages;
        partial void OnSaveImagesChanged(bool value)
        {
            SaveMeasurementSettings();
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _alignPerMeasurement;
        partial void OnAlignPerMeasurementChanged(bool value)
        {
            SaveMeasurementSettings();
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _autoExposePerMeasurement;
        partial void OnAutoExposePerMeasurementChanged(bool value)
        {
            SaveMeasurementSettings();
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _imagesPerSample;
        partial void OnImagesPerSampleChanged(int value)
        {
            SaveMeasurementSettings();
        }
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private ObservableCollection<TableBatchLink> _visibleBatches;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private ObservableCollection<TableBatchLink> _overflowBatches;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _isBatchNameDialogOpen;
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _batchNameInput;
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _batchesLocked;
        
        /// <summary>
        /// The five visibility flags below share one handler, OnOverlayGroupChanged, so flipping
        /// any of them refreshes the overlay group the same way.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _showSharpnessRois;
        partial void OnShowSharpnessRoisChanged(bool value)
        {
            OnOverlayGroupChanged();
        }
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _showHazeRois;
        partial void OnShowHazeRoisChanged(bool value)
        {
            OnOverlayGroupChanged();
        }
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _showTransmissionRois;
        partial void OnShowTransmissionRoisChanged(bool value)
        {
            OnOverlayGroupChanged();
        }
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _showMeasurementArea;
        partial void OnShowMeasurementAreaChanged(bool value)
        {
            OnOverlayGroupChanged();
        }
        
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _showAlignmentLine;
        partial void OnShowAlignmentLineChanged(bool value)
        {
            OnOverlayGroupChanged();
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _selectedViewIndex;
        /// <summary>
        /// View index 0 is live view; any other index turns live view off, which in turn stops it
        /// through OnIsLiveViewOnChanged.
        /// </summary>
        partial void OnSelectedViewIndexChanged(int value)
        {
            IsLiveViewOn = value == 0;
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private IdCompositeResult? _selectedTableRow;
        partial void OnSelectedTableRowChanged(IdCompositeResult? value)
        {
            // Graphs are cleared before the early return, so even deselecting a row or selecting
            // one during live view leaves no stale graphs behind.
            ClearMetricGraphs();
            if (value is null || IsLiveViewOn)
            {
                return;
            }

            ImageDisplaySource = value.Image;
            if (value.Image is not null)
            {
                RedrawOverlayElements();
            }
            else
            {
                // The rebuild runs on a separate thread and is not awaited, so the setter returns
                // while ImageDisplaySource is still the row's null image.
                AsyncHelper.RunAndForget(AsyncHelper.RunInThread(async () => await BuildCompositeFromDatabase(value)));
            }
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _isLiveViewOn;
        partial void OnIsLiveViewOnChanged(bool value)
        {
            // Overlays are redrawn for both states, because the displayed source changes whether
            // live view starts or stops.
            if (value) StartLiveView();
            else StopLiveView();
            RedrawOverlayElements();
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private bool _isRoiOverlaysShown;
        partial void OnIsRoiOverlaysShownChanged(bool value)
        {
            if (value)
            {
                // Overlays are drawn only over a BitmapSource; with no image or another image
                // type, turning the flag on draws nothing.
                if(ImageDisplaySource is not System.Windows.Media.Imaging.BitmapSource source)
                    return;
                DrawRoiOverlays(source);
            }
            else
            {
                RemoveRoiOverlays();
            }
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _selectedGraphRoiIndex;
        partial void OnSelectedGraphRoiIndexChanged(int value)
        {
            // In live view the graphs are left untouched; otherwise a new ROI choice discards
            // graphs built for the previous one.
            if (!IsLiveViewOn)
            {
                ClearMetricGraphs();
            }
        }

        partial void OnDrawingCanvasWidthChanged(double oldValue, double newValue)
        {
            // A zero size is skipped, which avoids redrawing before the canvas has been laid out.
            if (newValue == 0d)
                return;
            RedrawOverlayElements();
        }

        partial void OnDrawingCanvasHeightChanged(double oldValue, double newValue)
        {
            if (newValue == 0d)
                return;
            RedrawOverlayElements();
        }

        partial void OnDrawingCanvasZoomChanged(double value)
        {
            RedrawOverlayElements();
        }

        [RelayCommand]
        private async Task Tare()
        {
            await Measurement.ToggleTare();
        }
        
        /// <summary>
        /// AllowConcurrentExecutions lets the command start again while a previous measurement is
        /// still running.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task Measure()
        {
            try
            {
                // Task.Run moves the measurement off the UI thread; with CancellationToken.None,
                // cancellation can only come from inside MeasureAndComposite, and that case is
                // only logged below.
                await Task.Run(() => MeasureAndComposite(CancellationToken.None), CancellationToken.None);
            }
            catch (MeasurementException me)
            {
                MessageErrors.DisplayErrorMessage("Tare Error", $"Something has gone wrong", me);
            }
            catch (AlignmentException ae)
            {
                MessageErrors.DisplayErrorMessage("Alignment Error",
                    "Something has gone wrong during alignment, try retaking alignment", ae);
            }
            catch (DbUpdateException due)
            {
                MessageErrors.DisplayErrorMessage("Database Error",
                    "Something has gone wrong during database access, contact Brightfield Support", due);
            }
            catch (OperationCanceledException)
            {
                SystemLogger.Log("Measurement cancelled");
            }
            catch (Exception e)
            {
                MessageErrors.DisplayErrorMessage("Error encountered during measurement",
                    "Something has gone wrong, please contact Brightfield Support", e);
            }
        }

        [RelayCommand]
        private void IncrementPage()
        {
            // Page indices are zero-based, so the last valid index is TableTotalPages - 1.
            if (TableCurrentPageIndex < TableTotalPages - 1)
                TableCurrentPageIndex++;
        }

        [RelayCommand]
        private void DecrementPage()
        {
            if (TableCurrentPageIndex > 0)
                TableCurrentPageIndex--;
        }

        [RelayCommand]
        private void IncrementByPageLimit()
        {
            // The index moves by TableRowsPerPage only when it stays within the last page; with 10
            // pages and a step of 5, index 4 goes to 9 and index 5 stays put.
            if (TableCurrentPageIndex + TableRowsPerPage <= TableTotalPages - 1)
                TableCurrentPageIndex += TableRowsPerPage;
        }

        [RelayCommand]
        private void DecrementByPageLimit()
        {
            // The step is taken only when it would not go below zero; with a step of 5, index 3 is
            // left as it is.
            if (TableCurrentPageIndex - TableRowsPerPage >= 0)
                TableCurrentPageIndex -= TableRowsPerPage;
        }

        [RelayCommand]
        private void GoToFirstPage()
        {
            TableCurrentPageIndex = 0;
        }

        [RelayCommand]
        private void GoToLastPage()
        {
            // When TableTotalPages is 0 this sets the index to -1.
            TableCurrentPageIndex = TableTotalPages - 1;
        }

        [RelayCommand]
        private void SelectBatch(TableBatchLink batch)
        {
            // BatchProtected is copied from the chosen batch before filtering, so the bound lock
            // state matches the new selection.
            BatchProtected = batch.Protected;
            SelectedBatch = batch;
            ApplyTableFilters();
        }
        
        [RelayCommand]
        private void ToggleBatchProtection()
        {
            if(SelectedBatch is null) return;
            // The local flag flips first so the UI updates at once; the database write is
            // discarded and not awaited, so a failure there does not come back to this command.
            SelectedBatch.Protected = !SelectedBatch.Protected;
            BatchProtected = SelectedBatch.Protected;
            _ = UpdateProtection(SelectedBatch.BatchId, SelectedBatch.Protected);
        }

        [RelayCommand]
        private void AddNewBatch()
        {
            BatchNameInput = "";
            IsBatchNameDialogOpen = true;
        }
        
        [RelayCommand]
        private void EditBatch(TableBatchLink batch)
        {
            // The dialog is only pre-filled here; the name is acted on later by ConfirmBatchName.
            BatchNameInput = batch.Name;
            IsBatchNameDialogOpen = true;
        }

        [RelayCommand]
        private async Task ConfirmBatchName()
        {
            // The dialog closes before validation, so a blank or whitespace name simply closes it
            // without creating anything.
            IsBatchNameDialogOpen = false;
            if (string.IsNullOrWhiteSpace(BatchNameInput))
                return;
            TableBatchLink newBatch = new()
            {
                BatchId = await CreateBatch(BatchNameInput)
            };
            BatchNameInput = "";
            // The batch list is reloaded and filters reapplied before selecting, so the new batch,
            // holding only its BatchId, is selected after the table reflects it.
            await InitialiseBatchesTable();
            ApplyTableFilters();
            SelectedBatch = newBatch;
        }
        
        [RelayCommand]
        private void CancelBatchName()
        {
            // Clearing the input keeps the next AddNewBatch or EditBatch from showing a leftover
            // name.
            IsBatchNameDialogOpen = false;
            BatchNameInput = "";
        }

        [RelayCommand]
        private async Task DeleteBatch(TableBatchLink batch)
        {
            // Determine whether to clear the current preview before deleting
            bool isPreviewingDeleted = ((SelectedTableRow is not null && SelectedTableRow.Batch == batch) ||
                                        (SelectedSampleType is not null && SelectedSampleType.Batch == batch)) &&
                                       !IsLiveViewOn;

            // The preview check above must be taken before deletion and reload, since afterwards
            // the selected row and sample type may no longer point at this batch.
            await Database.Database.DeleteBatch(batch.BatchId);

            await InitialiseBatchesTable();
            ApplyTableFilters();

            if (SelectedBatch == batch)
            {
                // The first remaining batch becomes selected, or null when none are left.
                SelectedBatch = Batches.FirstOrDefault();
            }

            if (isPreviewingDeleted)
            {
                // The preview is cleared only outside live view, as computed above, so a live feed
                // is never blanked by a delete.
                ImageDisplaySource = null;
                ClearMetricGraphs();
            }
        }

        [RelayCommand]
        private async Task AddToBatch()
        {
            // Labels is indexed directly, so SelectedLabelIndex must be within range or this
            // throws before anything is labelled.
            string newLabel = Labels[SelectedLabelIndex];
            // Every sample of the selected sample type is labelled, but only when that sample type
            // is part of the current selection set.
            if (SelectedSampleType is not null && SelectedSampleTypes.Contains(SelectedSampleType))
                foreach (IdCompositeResult sample in SelectedSampleType.Samples)
                    await AddLabel(sample, newLabel);
            // The single row is skipped when its batch is protected or is the batch just handled
            // above, so it is not labelled twice.
            if(SelectedTableRow is not null && !SelectedTableRow.Batch.Protected && SelectedTableRow.Batch != SelectedSampleType?.Batch)
                await AddLabel(SelectedTableRow, newLabel);
        }

        [RelayCommand]
        private async Task RemoveFromBatch()
        {
            string removingLabel = Labels[SelectedLabelIndex];
            // Mirrors AddToBatch: the label is removed from every sample of the selected sample
            // type when it is in the selection set.
            if (SelectedSampleType is not null && SelectedSampleTypes.Contains(SelectedSampleType))
                foreach (IdCompositeResult sample in SelectedSampleType.Samples)
                    await RemoveLabel(sample, removingLabel);
            
            // Protected batches and the sample type's batch are skipped for the single row, as in
            // AddToBatch.
            if(SelectedTableRow is not null && !SelectedTableRow.Batch.Protected && SelectedTableRow.Batch != SelectedSampleType?.Batch)
                await RemoveLabel(SelectedTableRow, removingLabel);
        }

        [RelayCommand]
        private void SetView(int index)
        {
            // Routed through SelectedViewIndex so the live view switch in
            // OnSelectedViewIndexChanged still applies.
            SelectedViewIndex = index;
        }

        [RelayCommand]
        private void SetMeasurementCount(int index)
        {
            SelectedImageCountIndex = index;
        }

        [RelayCommand]
        private void SetTimerInterval(int index)
        {
            SelectedTimerIntervalIndex = index;
        }
        
        [RelayCommand]
        private void ShowMeasureHelp()
        {
            string helpMessage = "First time setup:\n" +
                                 "Align and Tare the device against the brick/sample.\n• Get all of the walls as close to the center as possible.\n• Rotate the brick/sample so the top is facing the sensors.\n" +
                                 "Measurement Error Notice:\nEnum sensor is not @ - Mechanical Error which means the sensor arrangement drifted during transit and needs to be recalibrated. Contact Brightfield Support for recalibration.";
            // Confirming the help message opens the help video viewer through
            // HelpVideoViewerHelper.ShowInstance.
            MessageErrors.DisplayMessage(helpMessage, "Help", onConfirm: HelpVideoViewerHelper.ShowInstance);
        }
    }
}
