/*
 * Handles the live camera view, deferred image loading, export, import and deletion of
 * measurements for the ID standard measurement module. Export streams the selected measurements
 * from the internal vault, writes a binary backup and, if every item in it succeeded, a CSV report
 * into a temp folder, then zips both. Import reads that backup entry back, by the same folder and
 * file name, and adds each measurement to the internal database. Both export and import hand their
 * CancellationTokenSource to a progress window. StartLiveView and StopLiveView share _liveViewCts
 * and _liveViewTask, and the "Live" overlay blinking follows them.
 */
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.App;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.ID;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper;
using CsvHelper.Configuration;
using DataVaultIdentifiable = Jalsavo.DataVault.Entities.Base.Identifiable;
using DataVaultVault = Jalsavo.DataVault.Entities.Business.Vaults.Vault;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.SeltaVex.Services.Localization;
using Jalsavo.Sdk.Devices.Business.Converters;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Id.Business;
using Jalsavo.Sdk.Devices.Id.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppDevice = AppearanceElementsApp.Models.ID.IdDeviceAdaptor;
using AppDeviceColumn = AppearanceElementsApp.Models.ID.IdDeviceColumn;
using IAppVaultService = AppearanceElementsApp.Business.Services.Vault.IVaultService;
using System.Windows.Threading;
using AppearanceElementsApp.Business.Services.DeviceServices.ID;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.SeltaVex.Services.Dialog;
using System.Linq.Expressions;
using static AppearanceElementsApp.Core.Base.Helpers.UiHelper;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

public partial class IdStandardMeasurementModuleViewModel : ObservableObject, IDisposable
{
    #region Properties

    /// <summary>
    /// Loads the full image from the vault on demand (for the live table and import/export use deferred loading).
    /// Returns true if the image was loaded successfully.
    /// </summary>
    private async Task<bool> EnsureImageLoaded(IdCompositeResult row)
    {
        // A row that already holds its image returns at once, so repeated calls cost no vault
        // round-trip.
        if (row.Image != null)
            return true;

        // Without an internal vault that has an identifier there is nothing to look up, so the row
        // stays without an image and false is returned.
        var vaultService = Ioc.Resolve<IAppVaultService>();
        var internalVault = await vaultService.GetInternalVault();
        if (internalVault?.Identifier == null)
            return false;

        // The measurement is looked up by the row's SourceId; when none is found the method
        // returns false and leaves the row unchanged.
        var measurementComponent = await vaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier, row.SourceId, true);
        if (measurementComponent == null)
            return false;

        // The converter fills a throwaway result with includingMeta false, and only its Image is
        // copied onto the row, so the row's other values are never overwritten.
        var converter = Ioc.Resolve<IMeasurementResultConverter<IdCompositeResult>>();
        var tempResult = new IdCompositeResult();
        if (!converter.PopulateResultFromMeasurementComponents(measurementComponent, tempResult, includingMeta: false))
            return false;

        row.Image = tempResult.Image;
        return true;
    }

    /// <summary>
    /// Tears down everything the view model holds: event handlers, the measurement cancellation
    /// source and the live view loop.
    /// </summary>
    public void Dispose()
    {
        // Removing the handlers lets the long-lived service and collection stop holding a
        // reference to this view model.
        AppService.Instance.DeveloperPresentChanged -= OnDeveloperPresentChanged;
        _resultsService.CachedCompositeResults.CollectionChanged -= OnCachedResultsChanged;

        // Unsubscribe from column visibility changes
        foreach (var column in AvailableColumns)
        {
            // Each column raised PropertyChanged into this object, so every handler is removed to
            // release the view model.
            column.PropertyChanged -= OnColumnVisibilityChanged;
        }

        // Cancel runs before Dispose so any running measurement sees the token; the field is then
        // set to null so a second Dispose finds nothing to cancel.
        _measurementCts?.Cancel();
        _measurementCts?.Dispose();
        _measurementCts = null;
        // StopLiveView cancels the live loop and removes the blinking "Live" label.
        StopLiveView();
    }
    #endregion


    #region Export Results
    /// <summary>
    /// Only measurements whose source identifiers are passed in are exported. A null or empty list
    /// is noticed only inside the background task, after the save dialog, and the task then returns
    /// without writing a ZIP.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsNotSaving))]
    [LogCommand]
    private async Task ExportResults(List<string> sourceIdentifiers = null)
    {
        // The dialog starts in the user's Documents folder only when the internal vault has an
        // identifier; otherwise parentFolder stays null and the initial directory is empty.
        string parentFolder = null;

        // Check if we have configured export location
        var vaultService = Ioc.Resolve<IAppVaultService>();
        var internalVault = await vaultService.GetInternalVault();
        if (internalVault?.Identifier != null)
        {
            parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        // Validate and check if directory exists
        bool isValidPath = false;
        // A folder that exists is accepted. A folder that does not exist is still accepted if
        // Path.GetFullPath can parse it, and rejected only if that call throws.
        if (!string.IsNullOrWhiteSpace(parentFolder))
        {
            if (Directory.Exists(parentFolder))
            {
                isValidPath = true;
            }
            else
            {
                // Check if it's a valid path format
                try
                {
                    var testPath = Path.GetFullPath(parentFolder);
                    isValidPath = true;
                }
                catch
                {
                    isValidPath = false;
                }
            }
        }

        // The default name is "ID_M_" followed by the local time as fourteen digits, year down to
        // second.
        var dialog = new Microsoft.Win32.SaveFileDialog { InitialDirectory = isValidPath ? parentFolder : string.Empty,
            Filter = "ZIP (*.zip)|*.zip",
            FileName = $"ID_M_{DateTime.Now:yyyyMMddHHmmss}" };
        dialog.Title = Loc("LOC_Export_Title", "Export");

        // ShowDialog returns a nullable bool, so only an explicit true goes on; cancel or close
        // ends the command.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // Ensure the file has .zip extension
        var outputFilePath = dialog.FileName;
        // A name typed without the extension, such as "results", becomes "results.zip".
        // "results.ZIP" is kept as it is, since the comparison ignores case.
        if (!Path.GetExtension(outputFilePath).Equals(".zip", StringComparison.OrdinalIgnoreCase))
        {
            outputFilePath += ".zip";
        }

        // Show progress dialog
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        // The progress window receives the CancellationTokenSource, so cancelling in the window
        // sets the token that the export loop checks.
        var progressDialog = _dialogService.ShowProgressWindow("LOC_Exporting", ["LOC_Export_Message"]);
        var cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = cancellationTokenSource.Token;
        progressDialog.CancellationTokenSource = cancellationTokenSource;

        // Show progress window
        progressDialog.SetProgress(0);

        // The export runs on a thread-pool thread, so progress updates and the finally block go
        // through methods that can be called off the UI thread.
        await Task.Run(async () =>
        {
            try
            {
                // Get all source identifiers (only the ones passed into the export)
                if (sourceIdentifiers == null || sourceIdentifiers.Count == 0)
                {
                    return;
                }

                // Read the measurements from the vault
                var exportIds = sourceIdentifiers;
                // The predicate captures the identifier list and skips measurements with a null
                // SourceIdentifier. Results are ordered by SourceTimestamp.
                Expression<Func<MeasurementMeta, bool>> searchPredicate = meta => meta.SourceIdentifier != null && exportIds.Contains(meta.SourceIdentifier);
                Expression<Func<MeasurementMeta, object>> orderPredicate = meta => meta.SourceTimestamp;
                var measurements = new List<MeasurementComponentMetaTuple>();
                // Tuples arrive in batches of ExportBatchSize but are all collected into one list,
                // because the backup exporter takes the whole set at once.
                await foreach (var measurement in _exportService.StreamMeasurementTuplesAsync(internalVault.Identifier, searchPredicate, orderPredicate, ExportBatchSize, cancellationToken))
                    measurements.Add(measurement);

                // Create and initialize temp directory for export files (shared by backup and user)
                var tempExportDir = Path.Combine(Path.GetTempPath(), "AppearanceElementsExport", Guid.NewGuid().ToString());
                // The folder name contains a new GUID, so this delete only runs if a folder of
                // that name already exists.
                if (Directory.Exists(tempExportDir))
                {
                    Directory.Delete(tempExportDir, true);
                }
                Directory.CreateDirectory(tempExportDir);
                var csvDirectory = tempExportDir;

                // Export backup
                var (backupResults, backup) = await new RaeFileExporter().ExportMeasurementsToByteArray(measurements, new RaeBinaryExportOptions { IncludeFiles = true });
                // The backup is written under the BackupReportsFolder subfolder even when some
                // items failed. Only the CSV report depends on every result succeeding.
                var reportsDir = Path.Combine(csvDirectory, BackupReportsFolder);
                Directory.CreateDirectory(reportsDir);
                await File.WriteAllBytesAsync(Path.Combine(reportsDir, BackupFileName), backup, cancellationToken);
                // If any backup result is unsuccessful, the CSV step is skipped and the ZIP holds
                // only the backup file.
                if (backupResults.All(result => result.Successful))
                {
                    // Cancelling at this point returns before any ZIP is created.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // The first half of the progress bar covers reading and backing up. The CSV
                    // and ZIP steps fill 50–100%.
                    progressDialog.SetProgress(0.5);

                    // Write CSV report to the same folder
                    await StreamToCsv(internalVault.Identifier, searchPredicate, orderPredicate, Path.Combine(csvDirectory, Path.GetFileNameWithoutExtension(outputFilePath) + ".csv"), new CsvOptions(), cancellationToken);
                    await Task.Delay(1000);
                }

                // Any existing file at the chosen path is deleted before the archive is created.
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }

                // Create Zip file
                using (var zipStream = new FileStream(outputFilePath, FileMode.Create))
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    // Directory.GetFiles searches only the top level here, so this picks up the
                    // CSV report and not the backup file in the subfolder.
                    var reportFiles = Directory.GetFiles(csvDirectory, "*.csv");
                    for (var i = 0; i < reportFiles.Length; i++)
                    {
                        var reportFile = reportFiles[i];
                        var entryName = Path.GetFileName(reportFile);
                        archive.CreateEntryFromFile(reportFile, entryName);

                        // Update progress - progress bar shows 50-100% for zip creation (50% to 75% for reports)
                        var currentProgress = 50 + ((i + 1) * 25 / reportFiles.Length);
                        progressDialog.SetProgress(currentProgress / 100.0);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            // Clean up partial file
                            try
                            {
                                if (File.Exists(outputFilePath))
                                {
                                    File.Delete(outputFilePath);
                                }
                            }
                            catch { }
                            break;
                        }
                    }

                    // Add backup files
                    var reportBackupFiles = Directory.GetFiles(reportsDir, "*.*");
                    for (var i = 0; i < reportBackupFiles.Length; i++)
                    {
                        var reportBackupFile = reportBackupFiles[i];
                        // The entry name is BackupReportsFolder joined directly to the file name.
                        // ImportRaeArchive looks up exactly this name, so both constants must stay
                        // in step.
                        var entryName = BackupReportsFolder + Path.GetFileName(reportBackupFile);
                        archive.CreateEntryFromFile(reportBackupFile, entryName);
                        // With a single backup file, 75 + 1*25/1 = 100, so the bar ends at 1.0.
                        var currentProgress = 75 + ((i + 1) * 25 / reportBackupFiles.Length);
                        progressDialog.SetProgress(currentProgress / 100.0);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is logged, but only IOException, such as a locked or unwritable
                // target, shows a message to the user.
                RLog.Error(e, "Exporting the ID measurements failed.");
                if (e is IOException)
                {
                    _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Export", e.Message, MessageIcons.Error);
                }
            }
            finally
            {
                // Whether the export succeeded, failed or returned early, the token is cancelled,
                // the progress window is closed and the wait cursor is cleared.
                cancellationTokenSource.Cancel();
                progressDialog.Close();
                // The finally block runs on a pool thread, so the cursor reset is marshalled to
                // the UI dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Input.Mouse.OverrideCursor = null);
            }
        }, cancellationToken);
    }
    #endregion

    #region Delete Rows
    /// <summary>
    /// Deletes the rows chosen for batch actions. Only IdCompositeResult items are passed on, and
    /// an empty selection does nothing.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task Delete()
    {
        var selectedItems = BatchActionRows();
        if (selectedItems.Count == 0)
            return;

        var rows = selectedItems.OfType<IdCompositeResult>().ToList();
        await DeleteRows(rows);
    }

    [RelayCommand]
    [LogCommand]
    private async Task DeleteRows(List<IdCompositeResult> rows)
    {
        // A null or empty list returns before any confirmation dialog is shown.
        if (rows == null || rows.Count == 0)
            return;

        // Confirm before deleting
        var confirmResult = _dialogService.ShowYesNoMessageBox("LOC_Confirm_Deletion_Title",
            "LOC_Delete_Selected_Results_Confirmation", rows.Count,
            MessageIcons.Question);

        // Declining the confirmation leaves the vault untouched.
        if (!confirmResult)
            return;

        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        try
        {
            var vaultService = Ioc.Resolve<IAppVaultService>();
            var sourceIds = rows.Select(r => r.SourceId).ToList();
            // Measurements are matched by SourceIdentifier in the internal vault. If
            // GetInternalVault returns null, the Identifier access throws, and the catch below
            // reports the error.
            await vaultService.DeleteMeasurements((await vaultService.GetInternalVault()).Identifier, meta => sourceIds.Contains(meta.SourceIdentifier));

            // Reload from vault and refresh UI
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                await _resultsService.RefreshDataCascade(IdModule.Default, true);
                UpdateUi();
            });
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "Deleting the ID measurements failed.");
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Unable_To_Delete_Measurement", ex.Message, MessageIcons.Error);
        }
        finally
        {
            // The wait cursor is cleared on every path, including a failed delete.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
    #endregion

    #region Import Results
    /// <summary>
    /// Lets the user pick one ZIP, imports its backup through ImportRaeArchive, and refreshes the
    /// results only when that returns true.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task ImportResults()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "ZIP (*.zip)|*.zip" };
        dialog.Title = Loc("LOC_Import_Title", "Import");
        dialog.Multiselect = false;

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = dialog.FileName;
        // A path that is empty or no longer on disk shows an error and stops before the progress
        // window opens.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Vault_Unable_To_Load_File", filePath, MessageIcons.Error);
            return;
        }

        // Show progress dialog
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        var progressDialog = _dialogService.ShowProgressWindow("LOC_Importing", ["LOC_Importing_Measurements"]);
        var cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = cancellationTokenSource.Token;
        progressDialog.CancellationTokenSource = cancellationTokenSource;
        progressDialog.SetProgress(0);

        var success = false;
        try
        {
            // Run the entire import on a background thread (no UI thread blocking)
            success = await Task.Run(() => ImportRaeArchive(filePath, cancellationToken, progress =>
            {
                var percentage = (int)(progress * 100);
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    progressDialog.SetProgress(progress);
                });
            }));

            // Only mark cancelled if import actually failed
            if (!success)
            {
                // The token is cancelled only when the import reported failure.
                cancellationTokenSource.Cancel();
            }
        }
        catch (Exception ex)
        {
            // This catch handles only exceptions that escape ImportRaeArchive, which already
            // catches and reports its own errors.
            RLog.Error(ex, "Importing the ID measurements failed.");
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Load_Error", ex.Message, MessageIcons.Error);
            });
        }
        finally
        {
            // The cascade refresh and UpdateUi run only after a successful import, so a failed or
            // cancelled one leaves the displayed data as it was.
            if (success)
            {
                await _resultsService.RefreshDataCascade(IdModule.Default, true);
                UpdateUi();
            }

            progressDialog.Close();
            // The cursor reset is dispatched to the UI thread, like every other cursor change in
            // this part.
            System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Input.Mouse.OverrideCursor = null);
        }
    }

    /// <summary>
    /// Returns true when the archive holds the backup entry, the backup parses to at least one
    /// measurement, and the save task finishes without throwing. If the internal vault has no
    /// identifier, the save task returns early and the method still returns true with nothing
    /// saved.
    /// </summary>
    [Log]
    private async Task<bool> ImportRaeArchive(string filePath, CancellationToken cancellationToken, Action<double> progressCallback)
    {
        string rootFolder = null;
        try
        {
            // Check file exists
            if (!File.Exists(filePath))
            {
                // The file is checked again because this method can also be called on its own, not
                // only from ImportResults.
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Vault_Unable_To_Load_File", filePath, MessageIcons.Error);
                return false;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var expectedColumns = new HashSet<string>();

            // Extract zip to temp
            var tempExportDir = Path.Combine(Path.GetTempPath(), "AppearanceElementsExport", Guid.NewGuid().ToString());
            if (Directory.Exists(tempExportDir))
            {
                Directory.Delete(tempExportDir, true);
            }
            Directory.CreateDirectory(tempExportDir);
            rootFolder = tempExportDir;
            // The archive is opened read-only, and the using block closes the file stream when the
            // method leaves it.
            using (var archive = new ZipArchive(File.OpenRead(filePath), ZipArchiveMode.Read))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // Find the backup entry
                var jsonEntry = archive.Entries.FirstOrDefault(e => e.FullName == BackupReportsFolder + BackupFileName);
                if (jsonEntry != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    // The entry is copied into memory because the importer works on a byte array.
                    using (Stream stream = jsonEntry.Open())
                    using (var backup = new MemoryStream())
                    {
                        // Read the measurements of the backup
                        await stream.CopyToAsync(backup, cancellationToken);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        var parsedModel = (await new RaeFileImporter().ImportMeasurementsFromByteArray(backup.ToArray())).Measurements.ToList();
                        // A backup that parses to no measurements is treated like an unreadable
                        // file.
                        if (parsedModel.Count > 0)
                        {
                            // Save to vault
                            var saveTask = Task.Run(async () =>
                            {
                                try
                                {
                                    var vaultService = Ioc.Resolve<IAppVaultService>();
                                    var internalVault = await vaultService.GetInternalVault();
                                    if (internalVault?.Identifier == null)
                                    {
                                        return;
                                    }

                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    for (var i = 0; i < parsedModel.Count; i++)
                                    {
                                        if (cancellationToken.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        // Each parsed Meta and Component pair is passed to the
                                        // results service for the default ID module.
                                        await _resultsService.AddExternalResultToInternalDb(parsedModel[i].Meta, parsedModel[i].Component, IdModule.Default);
                                        // With four measurements, the callback receives 0.25, 0.5,
                                        // 0.75 and 1.0.
                                        var progress = (i + 1) / (double)parsedModel.Count;
                                        progressCallback?.Invoke(progress);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RLog.Error("Failed to save imported measurements to vault", ex);
                                    // Rethrowing makes saveTask fault, so Wait throws and the
                                    // outer catch returns false.
                                    throw;
                                }


                                return;

                            }, cancellationToken);

                            // Waiting blocks this pool thread until saving ends. If the token is
                            // cancelled, Wait throws OperationCanceledException, which the outer
                            // catch turns into false.
                            saveTask.Wait(cancellationToken);
                        }
                        else
                        {
                            _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Vault_Unable_To_Load_File", filePath, MessageIcons.Error);
                            return false;
                        }
                    }
                }
                else
                {
                    _dialogService.ShowMessageBox("LOC_Error", "LOC_Error_Vault_Unable_To_Load_File", filePath, MessageIcons.Error);
                    return false;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation during the wait, is logged and shown, and false
            // is returned.
            RLog.Error(ex, "Reading the ID import file failed.");
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Load_Error", ex.Message, MessageIcons.Error);
            return false;
        }
        finally
        {
            try
            {
                // The temp folder is removed on every path, and a cleanup failure is not allowed
                // to replace the method's result.
                if (rootFolder != null && Directory.Exists(rootFolder))
                {
                    Directory.Delete(rootFolder, true);
                }
            }
            catch
            { /* Ignore cleanup errors */ }
        }
    }
    #endregion








    #region Live View

    /// <summary>
    /// A non-null _liveViewCts means a loop is running, so a second call returns. StopLiveView sets
    /// it to null, which allows a restart.
    /// </summary>
    private void StartLiveView()
    {
        if (_liveViewCts != null)
        {
            // Live view task is already running
            return;
        }

        // No SDK device means no image source, so no token is created and the live view stays off.
        if (_idDevice.SdkDevice == null)
        {
            return;
        }

        // The token is copied into a local so the loop keeps its own token after StopLiveView
        // replaces the field with null.
        _liveViewCts = new CancellationTokenSource();
        var token = _liveViewCts.Token;
        var sourceKey = "default";

        // Switched on – begin blinking "Live"
        System.Windows.Application.Current?.Dispatcher.Invoke(StartLiveTextOverlayFlashing);

        // Clear the selection in the live table
        SelectedTableRow = null;

        // The new task first awaits the previous loop, so two loops never pull frames at the same
        // time. The previous loop's errors are ignored here.
        var previousRun = _liveViewTask;
        _liveViewTask = Task.Run(async () =>
        {
            // Ensure previous live view run is cleanly stopped
            if (previousRun != null)
            {
                try { await previousRun; } catch { /* already logged in its own catch */ }
            }

            try
            {
                // DeveloperPresent is read once when the task starts. A later change takes effect
                // only after the live view is stopped and started again.
                if (DeveloperPresent)
                {
                    // Development-mode loop: GetImage raw data, process, and drive the UI.
                    while (!token.IsCancellationRequested)
                    {
                        // An empty or missing frame waits 100 ms and tries again instead of
                        // updating the display.
                        var (rawData, _) = await _idDevice.SdkDevice.GetImage(sourceKey, null, 1.0);
                        if (rawData == null || rawData.Length == 0)
                        {
                            await Task.Delay(100, token);
                            continue;
                        }

                        var dispatcher = System.Windows.Application.Current?.Dispatcher;
                        // A missing dispatcher, for example while the application shuts down, ends
                        // the loop.
                        if (dispatcher == null) return;

                        // Invoke is synchronous, so cropping, conversion and the metric graphs run
                        // on the UI thread, and the loop waits for them before its delay.
                        dispatcher.Invoke(() =>
                        {
                            // Camera-aware crop + 16-bit grey image, sized by the returned width/height.
                            var (frame, cropW, cropH) = ImageProcessing.CreateCroppedGray16Frame(rawData, _idDevice.SdkDevice.CameraDevice);
                            // Gray16 uses two bytes per pixel, so the stride is cropW * 2; a
                            // 640-pixel-wide crop gives 1280 bytes per row.
                            if (cropW > 0 && cropH > 0)
                            {
                                var bmp = BitmapSource.Create(cropW, cropH, 96, 96,
                                    System.Windows.Media.PixelFormats.Gray16, null, frame, cropW * 2);
                                // The frozen bitmap cannot change after it is assigned to the
                                // bound property.
                                bmp.Freeze();
                                ImageDisplaySource = bmp;
                            }

                            // The metric graphs use the full raw frame converted to 16-bit values,
                            // not the cropped image.
                            var extendedRawData = ImageProcessing.ConvertToUInt16(rawData);
                            var baseRoiData = MetricCalculations.GatherBaseRoiData(extendedRawData, _idDevice.SdkDevice);
                            if (baseRoiData != null)
                            {
                                UpdateLiveMetricGraphs(baseRoiData);
                            }
                        });

                        // The 100 ms pause caps this loop at about ten frames a second, plus the
                        // time spent on the UI thread.
                        await Task.Delay(100, token);
                    }
                }
                else
                {
                    // Streaming loop
                    await foreach (var (encodedImage, _, _) in _idDevice.SdkDevice.StreamImages(sourceKey, token))
                    {
                        var dispatcher = System.Windows.Application.Current?.Dispatcher;
                        if (dispatcher == null) return;

                        dispatcher.Invoke(() =>
                        {
                            // CacheOption OnLoad makes EndInit read the whole stream, so the
                            // MemoryStream can be disposed when the lambda returns.
                            using var ms = new MemoryStream(encodedImage);
                            var bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.StreamSource = ms;
                            bitmap.EndInit();
                            bitmap.Freeze();
                            ImageDisplaySource = bitmap;
                        });
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Expected when the view is unloaded/cancelled
            }
            catch (Exception ex)
            {
                // Any other error ends the loop and is logged. _liveViewCts stays set, so
                // StopLiveView must run before StartLiveView can start a new loop.
                RLog.Error(ex, "Live view stopped unexpectedly.");
            }
        });
    }

    /// <summary>
    /// Does not wait for the loop to finish. The next StartLiveView awaits the old task before it
    /// starts.
    /// </summary>
    private void StopLiveView()
    {
        // The order is cancel, dispose, then null; the null is what StartLiveView's guard checks.
        _liveViewCts?.Cancel();
        _liveViewCts?.Dispose();
        _liveViewCts = null;

        // Cancel may arrive off the UI thread; dispatch so DispatcherTimer access is safe.
        System.Windows.Application.Current?.Dispatcher.Invoke(StopLiveTextOverlayFlashing);
    }
    #endregion


    #region Live View Text Overlay

    // Start blinking the "Live" label (on ↔ off) every 500 ms.
    private void StartLiveTextOverlayFlashing()
    {
        // Any earlier timer is stopped first, so at most one timer toggles the label.
        StopLiveTextOverlayFlashing();

        // The label appears at once instead of after the first 500 ms tick.
        _isLiveTextVisible = true;
        DrawOrRemoveLiveTextOverlay(_isLiveTextVisible);

        // A DispatcherTimer ticks on the thread that created it, which is why StartLiveView calls
        // this method through the dispatcher.
        _liveTextFlashTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };
        _liveTextFlashTimer.Tick += (_, _) =>
        {
            // Guard: stop blinking if live view was switched off.
            if (!IsLiveViewOn)
            {
                // Stopping from inside the tick removes both the timer and the label once
                // IsLiveViewOn is false.
                StopLiveTextOverlayFlashing();
                return;
            }

            // Each tick flips visibility, so the label is shown for 500 ms and hidden for 500 ms,
            // a one-second cycle.
            _isLiveTextVisible = !_isLiveTextVisible;
            DrawOrRemoveLiveTextOverlay(_isLiveTextVisible);
        };
        _liveTextFlashTimer.Start();
    }

    // Stop the blink timer permanently
    private void StopLiveTextOverlayFlashing()
    {
        if (_liveTextFlashTimer != null)
        {
            _liveTextFlashTimer.Stop();
            _liveTextFlashTimer = null;
        }

        // The label is removed even when no timer existed, so calling this method is enough to
        // clear the overlay.
        DrawOrRemoveLiveTextOverlay(false);
    }

    // Add or remove the TextBlock overlay from the Elements collection.
    private void DrawOrRemoveLiveTextOverlay(bool show)
    {
        // The overlay is found by its Name among the TextBlock elements, which is why the name is
        // set before it is added.
        var existing = Elements.OfType<TextBlock>()
                               .FirstOrDefault(t => t.Name == _liveTextOverlayName);

        if (!show)
        {
            if (existing != null)
                Elements.Remove(existing);
            return;
        }

        // Adding only when no label exists keeps at most one "Live" label in Elements.
        if (existing != null)
        {
            // Already visible – nothing to do
            return;
        }

        // If localization returns null, the English text "Live" is used. The label sits 12 pixels
        // from the top-left corner.
        var textBlock = OverlayFactory.CreateLabelElement(
            _localizationService.GetStringFromKey("LOC_Live") ?? "Live",
            x: 12,
            y: 12,
            foreground: System.Windows.Media.Brushes.Red,
            background: System.Windows.Media.Brushes.Black,
            fontSize: 16,
            opacity: 0.85,
            padding: new Thickness(6, 2, 6, 2),
            anchor: LabelAnchor.TopLeft);

        textBlock.Name = _liveTextOverlayName;
        Elements.Add(textBlock);
    }
    #endregion


    #region Updates

    /// <summary>
    /// Rebuilds EsfPoints, LsfPoints and MtfPoints for the region selected by
    /// SelectedGraphRoiIndex. The LSF and MTF lists are read with the same index, so they need at
    /// least as many entries as the ESF list.
    /// </summary>
    private void UpdateLiveMetricGraphs(BaseRoiData baseRoiData)
    {
        if (_idDevice.SdkDevice == null)
            return;

        var roiIndex = SelectedGraphRoiIndex;
        // An index outside the ESF list, including -1 for no selection, leaves all three graphs
        // unchanged.
        if (roiIndex < 0 || roiIndex >= baseRoiData.RoiEsfDataList.Count)
            return;

        var esfLine = baseRoiData.RoiEsfDataList[roiIndex].Data;
        var roiWidth = _idDevice.SdkDevice.RoiWidth;
        var roiHeight = _idDevice.SdkDevice.RoiHeight;

        // The 2-D ESF data is flattened row by row. With roiWidth 4, element [2,1] goes to index
        // 2*4+1 = 9.
        var esfArray = new double[roiWidth * roiHeight];
        for (var row = 0; row < roiHeight; row++)
        {
            for (var col = 0; col < roiWidth; col++)
            {
                esfArray[row * roiWidth + col] = esfLine[row, col];
            }
        }
        // BuildEsfPoints receives the width so it can read the flat array row by row.
        EsfPoints = BuildEsfPoints(esfArray, roiWidth);

        LsfPoints = BuildPoints(baseRoiData.RoiLsfDataList[roiIndex].Data);
        // Only the first 10 MTF values are plotted.
        MtfPoints = BuildPoints(baseRoiData.RoiMtfDataList[roiIndex].Data.Take(10).ToArray());
    }


    #endregion


    /// <summary>
    /// Only a null lookup falls back; any non-null string from the service is returned as it is.
    /// </summary>
    private string Loc(string key, string fallback)
    {
        return _localizationService.GetStringFromKey(key) ?? fallback;
    }

    private string UserColumnHeader(int number)
    {
        // The {0} placeholder takes the column number, so 3 gives "User Column 3" when the
        // fallback is used.
        return string.Format(Loc("LOC_Id_Column_User_Column", "User Column {0}"), number);
    }
}
