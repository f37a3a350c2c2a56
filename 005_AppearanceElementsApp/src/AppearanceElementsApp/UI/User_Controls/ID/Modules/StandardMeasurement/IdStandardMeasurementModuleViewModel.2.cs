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
        if (row.Image != null)
            return true;

        var vaultService = Ioc.Resolve<IAppVaultService>();
        var internalVault = await vaultService.GetInternalVault();
        if (internalVault?.Identifier == null)
            return false;

        var measurementComponent = await vaultService.GetMeasurementBySourceIdentifier(internalVault.Identifier, row.SourceId, true);
        if (measurementComponent == null)
            return false;

        var converter = Ioc.Resolve<IMeasurementResultConverter<IdCompositeResult>>();
        var tempResult = new IdCompositeResult();
        if (!converter.PopulateResultFromMeasurementComponents(measurementComponent, tempResult, includeResult: false))
            return false;

        row.Image = tempResult.Image;
        return true;
    }

    public void Dispose()
    {
        AppService.Instance.DeveloperPresentChanged -= OnDeveloperPresentChanged;

        // Unsubscribe from column visibility changes
        foreach (var column in AvailableColumns)
        {
            column.PropertyChanged -= OnColumnVisibilityChanged;
        }

        _measurementCts?.Cancel();
        _measurementCts?.Dispose();
        _measurementCts = null;
        StopLiveView();
    }
    #endregion


    #region Export Results
    [RelayCommand(CanExecute = nameof(IsNotSaving))]
    [LogCommand]
    private async Task ExportResults(List<string> sourceIdentifiers = null)
    {
        string parentFolder = null;

        // Check if we have configured export location
        var vaultService = Ioc.Resolve<IAppVaultService>();
        var internalVault = await vaultService.GetInternalVault();
        if (internalVault?.Identifier != null)
        {
            parentFolder = await vaultService.GetValue(internalVault.Identifier, DataVaultSettings.SaveInPath);
        }

        // Validate and check if directory exists
        bool isValidPath = false;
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

        var dialog = UiHelper.CreateSaveFileDialog(isValidPath ? parentFolder : string.Empty,
            UiHelper.BuildDialogFilter("ZIP", new List<KeyValuePair<string, string>> { new("ZIP", "*.zip") }),
            string.Format(CultureInfo.InvariantCulture, Output.Instance.ExportIdMeasurement + UiHelper.AdditionalImportExportFilenameInformation, $"ID_M_{DateTime.Now:yyyyMMddHHmmss}"));
        dialog.Title = Output.Instance.ExportIdMeasurementTitle;

        if (dialog.ShowDialog() != DialogResult.Ok)
        {
            return;
        }

        // Ensure the file has .zip extension
        var outputFilePath = dialog.FileName;
        if (!Path.GetExtension(outputFilePath).Equals(".zip", StringComparison.OrdinalIgnoreCase))
        {
            outputFilePath += ".zip";
        }

        // Show progress dialog
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        var progressDialog = new ProgressDownloadDialog();
        progressDialog.Owner = System.Windows.Application.Current.MainWindow;
        progressDialog.Topmost = true;
        var cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = cancellationTokenSource.Token;
        progressDialog.SetCancelToken(cancellationTokenSource);

        // Show progress window
        progressDialog.Show();

        await Task.Run(async () =>
        {
            try
            {
                // Get all source identifiers (only the ones passed into the export)
                if (sourceIdentifiers == null || sourceIdentifiers.Count == 0)
                {
                    return;
                }

                // Set language
                var languageK = await vaultService.GetValue(internalVault.Identifier, DataVaultSettings.KLanguage);
                DeviceRepositoryManager.Instance.SetLanguage(languageK);

                // Set display language for user reports
                Jalsavo.Reporting.Config.Settings.Instance.SetDisplayLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);

                Jalsavo.SeltaVex.Types.Serializers.CsvConfiguration config = new()
                {
                    FilteringType = Jalsavo.SeltaVex.Types.Serializers.FilteringType.Exclude,
                    ExcludedProperties = ["Image"]
                };

                // Create and initialize temp directory for export files (shared by backup and user)
                var tempExportDir = Path.Combine(Path.GetTempPath(), "AppearanceElementsExport", Guid.NewGuid().ToString());
                if (Directory.Exists(tempExportDir))
                {
                    Directory.Delete(tempExportDir, true);
                }
                Directory.CreateDirectory(tempExportDir);
                var csvDirectory = tempExportDir;

                // Export backup
                var id = Ioc.Resolve<IFileBackupService>().GetIdRaeEncoding();
                var reportsDir = Path.Combine(csvDirectory, Constants.BackupReportsFolder);
                if (DeviceSerializationHelper.SerializeAndSerializeToFiles(reportsDir, new ExportMeasurement
                {
                    Results = sourceIdentifiers.Select(source => new MeasurementEntity
                    {
                        SourceIdentifier = source,
                    }).ToList()
                }, config, false, false, id))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.TextBlockStatus.Text = Output.Instance.WriteMeasurementsBackup);
                    System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.ProgressBarProgress.Value = 50);
                    System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.TextBlockPercentage.Text = $"{50}%");

                    // Remove unnecessary images before CSV export
                    var rows = Elements.OfType<IDataGridWithChart>().FirstOrDefault()?.DataGridBackendId.View
                        ?.SourceCollection.Cast<IdCompositeResult>()
                        .Where(m => sourceIdentifiers.Contains(m.SourceId)).ToList() ?? [];
                    foreach (var row in rows)
                    {
                        row.Image = null;
                    }

                    // Write CSV report to the same folder
                    DeviceSerializationHelper.SerializeAndSerializeToFiles(csvDirectory, new ExportReadable
                    {
                        Results = "[\r\n" + string.Join(",\r\n", rows.Select(row => row.SerializeToJson(config))) + "\r\n]" // Formatted as JSON array string text. This way it is not serialized every single time it is loaded as it would otherwise happen.
                    }, config, false, false);
                    await Task.Delay(1000);
                }

                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }

                // Create Zip file
                using (var zipStream = new FileStream(outputFilePath, FileMode.Create))
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    var reportFiles = Directory.GetFiles(csvDirectory, "*.csv");
                    for (var i = 0; i < reportFiles.Length; i++)
                    {
                        var reportFile = reportFiles[i];
                        var entryName = Path.GetFileName(reportFile);
                        archive.CreateEntryFromFile(reportFile, entryName);

                        // Update progress - progress bar shows 50-100% for zip creation (50% to 75% for reports)
                        var currentProgress = 50 + ((i + 1) * 25 / reportFiles.Length);
                        var progressStatus = $"{Output.Instance.Entry} {((i + 1) * 1)}/{reportFiles.Length}: {Path.GetFileNameWithoutExtension(reportFile)}";
                        System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.ProgressBarProgress.Value = currentProgress);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.TextBlockPercentage.Text = $"{currentProgress}%");
                        System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.TextBlockStatus.Text = progressStatus);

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
                        var entryName = Constants.BackupReportsFolder + Path.GetFileName(reportBackupFile);
                        archive.CreateEntryFromFile(reportBackupFile, entryName);
                        var currentProgress = 75 + ((i + 1) * 25 / reportBackupFiles.Length);
                        var progressStatus = $"{Output.Instance.Entry} {((i + 1) * 1)}/{reportBackupFiles.Length}: {Path.GetFileNameWithoutExtension(reportBackupFile)}";
                        System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.ProgressBarProgress.Value = currentProgress);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.TextBlockPercentage.Text = $"{currentProgress}%");
                        System.Windows.Application.Current.Dispatcher.Invoke(() => progressDialog.TextBlockStatus.Text = progressStatus);
                    }
                }
            }
            catch (Exception e)
            {
                RLog.Error(e);
                if (IOExceptionUtils.IsFileLocked(e))
                {
                    UiHelper.ShowMessageBox(Output.Instance.ExportFileLocked, Output.Instance.Error, MessageBoxImage.Error);
                }
            }
            finally
            {
                cancellationTokenSource.Cancel();
                System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Input.Mouse.OverrideCursor = null);
            }
        }, cancellationToken);
    }
    #endregion

    #region Delete Rows
    [RelayCommand]
    [LogCommand]
    private async Task Delete()
    {
        var grid = Elements.OfType<IDataGridWithChart>().FirstOrDefault()?.DataGridBackendId;
        if (grid?.SelectedItems is not System.Collections.IList selectedItems)
            return;

        var rows = selectedItems.OfType<IdCompositeResult>().ToList();
        await DeleteRows(rows);
    }

    [RelayCommand]
    [LogCommand]
    private async Task DeleteRows(List<IdCompositeResult> rows)
    {
        if (rows == null || rows.Count == 0)
            return;

        // Confirm before deleting
        var confirmResult = UiHelper.ShowMessageBox(
            string.Format(CultureInfo.InvariantCulture, Output.Instance.DeleteIdRows, rows.Count),
            Output.Instance.DeleteMeasurements,
            MessageBoxImage.Question);

        if (confirmResult != CustomMessageBoxResult.Yes)
            return;

        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        try
        {
            await Ioc.Resolve<IAppVaultService>().DeleteMeasurements(rows.Select(r => r.SourceId).ToList());

            // Reload from vault and refresh UI
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                await EnhanceIdMeasurement.InitializeView(this);
                UpdateUi();
            });
        }
        catch (Exception ex)
        {
            RLog.Error(ex);
            UiHelper.ShowMessageBox(ex.Message, Output.Instance.Error, MessageBoxImage.Error);
        }
        finally
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
    #endregion

    #region Import Results
    [RelayCommand]
    [LogCommand]
    private async Task ImportResults()
    {
        var dialog = UiHelper.CreateOpenFileDialog(string.Empty, UiHelper.BuildDialogFilter("*.zip", new List<KeyValuePair<string, string>> { new("ZIP", "*.zip") }));
        dialog.Title = Output.Instance.ImportIdMeasurementTitle;
        dialog.Multiselect = false;

        if (dialog.ShowDialog() != DialogResult.Ok)
        {
            return;
        }

        var filePath = dialog.FileName;
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            UiHelper.ShowMessageBox(Output.Instance.ModelReaderFileNotFound, Output.Instance.Error, MessageBoxImage.Error);
            return;
        }

        // Show progress dialog
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        var progressDialog = new ProgressDownloadDialog();
        progressDialog.Owner = System.Windows.Application.Current.MainWindow;
        progressDialog.Topmost = true;
        var cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = cancellationTokenSource.Token;
        progressDialog.SetCancelToken(cancellationTokenSource);
        progressDialog.TextBlockStatus.Text = Output.Instance.ExtractingImportFile;
        progressDialog.ProgressBarProgress.Value = 0;
        progressDialog.TextBlockPercentage.Text = "0%";
        progressDialog.Show();

        var success = false;
        try
        {
            // Run the entire import on a background thread (no UI thread blocking)
            success = await Task.Run(() => ImportRaeArchive(filePath, cancellationToken, progress =>
            {
                var percentage = (int)(progress * 100);
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    progressDialog.ProgressBarProgress.Value = percentage;
                    progressDialog.TextBlockPercentage.Text = $"{percentage}%";
                });
            }));

            // Only mark cancelled if import actually failed
            if (!success)
            {
                cancellationTokenSource.Cancel();
            }
        }
        catch (Exception ex)
        {
            RLog.Error(ex);
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                UiHelper.ShowMessageBox(ex.Message, Output.Instance.Error, MessageBoxImage.Error);
            });
        }
        finally
        {
            if (success)
            {
                await EnhanceIdMeasurement.InitializeView(this);
                UpdateUi();
            }

            progressDialog.Dispatcher.Invoke(() => progressDialog.Close());
            System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Input.Mouse.OverrideCursor = null);
        }
    }

    [Log]
    private async Task<bool> ImportRaeArchive(string filePath, CancellationToken cancellationToken, Action<double> progressCallback)
    {
        string rootFolder = null;
        try
        {
            // Check file exists
            if (!File.Exists(filePath))
            {
                UiHelper.ShowMessageBox(Output.Instance.ModelReaderFileNotFound, Output.Instance.Error, MessageBoxImage.Error);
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
            using (var archive = new ZipArchive(File.OpenRead(filePath), ZipArchiveMode.Read))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // Check header CSVs (Device_Id, Device_Custom, Source)
                var headerCsvEntries = archive.Entries
                    .Where(e => e.Name.EndsWith(".csv") && e.Name.Contains(".Header."))
                    .ToList();

                // Validate header CSVs
                if (headerCsvEntries.Count > 0)
                {
                    if (!ValidateHeaderCsvDevices(headerCsvEntries, out var errorMessage))
                    {
                        UiHelper.ShowMessageBox(
                            string.IsNullOrEmpty(errorMessage) ? Output.Instance.ModelReaderFileNotFound : errorMessage,
                            Output.Instance.Error,
                            MessageBoxImage.Error);
                        return false;
                    }
                }

                // Get expected columns from Device_Custom CSV
                var customColumnsCsvEntry = archive.Entries
                    .FirstOrDefault(e => e.Name.EndsWith(".csv") && e.Name.Contains($".{DataVaultNames.DeviceType.Custom}."));

                if (customColumnsCsvEntry != null)
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        using Stream stream = customColumnsCsvEntry.Open();
                        using var reader = new StreamReader(stream);
                        using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture));

                        await foreach (var col in csv.GetRecordsAsync<ExportIdDeviceLocalization>(cancellationToken))
                        {
                            expectedColumns.Add(col.Language);
                        }
                    }
                    catch (Exception ex)
                    {
                        RLog.Error("Failed to extract custom columns header", ex);
                    }
                }

                // Find JSON entry
                var jsonEntry = archive.Entries.FirstOrDefault(e => e.Name.EndsWith("" + DataVaultNames.OutputReportType.Backup + ".json"));
                if (jsonEntry != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    using (Stream stream = jsonEntry.Open())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Read JSON content and check entities
                        var jsonContent = await reader.ReadToEndAsync();
                        if (expectedColumns.Count > 0 && jsonContent.Contains(DataVaultNames.MeasurementType.IdFull))
                        {
                            Output.Instance.Button_CustomColumns1 = UserSettingsManager.SettingsFile.Localization.GetString(Output.Instance.Label_Id_User_Column + "1", Output.Instance.Label_Id_User_Column, CultureInfo.CurrentCulture.Name, true);
                            Output.Instance.Button_CustomColumns2 = UserSettingsManager.SettingsFile.Localization.GetString(Output.Instance.Label_Id_User_Column + "2", Output.Instance.Label_Id_User_Column, CultureInfo.CurrentCulture.Name, true);
                            Output.Instance.Button_CustomColumns3 = UserSettingsManager.SettingsFile.Localization.GetString(Output.Instance.Label_Id_User_Column + "3", Output.Instance.Label_Id_User_Column, CultureInfo.CurrentCulture.Name, true);
                            Output.Instance.Button_CustomColumns1 = expectedColumns.FirstOrDefault() ?? Output.Instance.Button_CustomColumns1;
                            Output.Instance.Button_CustomColumns2 = expectedColumns.Skip(1).FirstOrDefault() ?? Output.Instance.Button_CustomColumns2;
                            Output.Instance.Button_CustomColumns3 = expectedColumns.Skip(2).FirstOrDefault() ?? Output.Instance.Button_CustomColumns3;
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        var id = Ioc.Resolve<IFileBackupService>().GetIdRaeEncoding();
                        if (DeviceSerializationHelper.DeserializeFromStringToMeasurementEntity(jsonContent, new Jalsavo.SeltaVex.Types.Serializers.CsvConfiguration()
                        {
                            FilteringType = Jalsavo.SeltaVex.Types.Serializers.FilteringType.Exclude,
                            ExcludedProperties = ["Image"],
                        }, id) is ExportMeasurement parsedModel)
                        {
                            var overlayFactory = Ioc.Resolve<IOverlayFactory>();

                            // Un-localise values before saving
                            UnlocalizeEntities(parsedModel.Results);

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

                                    for (var i = 0; i < parsedModel.Results.Length; i++)
                                    {
                                        if (cancellationToken.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        handleResult(overlayFactory, parsedModel.Results[i], vaultService, internalVault);
                                        var progress = (i + 1) / (double)parsedModel.Results.Length;
                                        progressCallback?.Invoke(progress);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RLog.Error("Failed to save imported measurements to vault", ex);
                                }


                                return;

                            }, cancellationToken);

                            saveTask.Wait(cancellationToken);
                        }
                        else
                        {
                            UiHelper.ShowMessageBox(Output.Instance.ModelReaderFileNotFound, Output.Instance.Error, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
                else
                {
                    UiHelper.ShowMessageBox(Output.Instance.ModelReaderFileNotFound, Output.Instance.Error, MessageBoxImage.Error);
                    return false;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            RLog.Error(ex);
            UiHelper.ShowMessageBox(ex.Message, Output.Instance.Error, MessageBoxImage.Error);
            return false;
        }
        finally
        {
            try
            {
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

    private void StartLiveView()
    {
        if (_liveViewCts != null)
        {
            // Live view task is already running
            return;
        }

        if (_idDevice.SdkDevice == null)
        {
            return;
        }

        _liveViewCts = new CancellationTokenSource();
        var token = _liveViewCts.Token;
        var sourceKey = "default";

        // Switched on – begin blinking "Live"
        System.Windows.Application.Current?.Dispatcher.Invoke(StartLiveTextOverlayFlashing);

        // Clear the selection in the live table
        SelectedTableRow = null;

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
                if (DeveloperPresent)
                {
                    // Development-mode loop: GetImage raw data, process, and drive the UI.
                    while (!token.IsCancellationRequested)
                    {
                        var (rawData, _) = await _idDevice.SdkDevice.GetImage(sourceKey, null, 1.0);
                        if (rawData == null || rawData.Length == 0)
                        {
                            await Task.Delay(100, token);
                            continue;
                        }

                        var dispatcher = System.Windows.Application.Current?.Dispatcher;
                        if (dispatcher == null) return;

                        dispatcher.Invoke(() =>
                        {
                            // Camera-aware crop + 16-bit grey image, sized by the returned width/height.
                            var (frame, cropW, cropH) = ImageProcessing.CreateCroppedGray16Frame(rawData, _idDevice.SdkDevice.CameraDevice);
                            if (cropW > 0 && cropH > 0)
                            {
                                var bmp = BitmapSource.Create(cropW, cropH, 96, 96,
                                    System.Windows.Media.PixelFormats.Gray16, null, frame, cropW * 2);
                                bmp.Freeze();
                                ImageDisplaySource = bmp;
                            }

                            var extendedRawData = ImageProcessing.ConvertToUInt16(rawData);
                            var baseRoiData = MetricCalculations.GatherBaseRoiData(extendedRawData, _idDevice.SdkDevice);
                            if (baseRoiData != null)
                            {
                                UpdateLiveMetricGraphs(baseRoiData);
                            }
                        });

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
                RLog.Error(ex, "Live view stopped unexpectedly.");
            }
        });
    }

    private void StopLiveView()
    {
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
        StopLiveTextOverlayFlashing();

        _isLiveTextVisible = true;
        DrawOrRemoveLiveTextOverlay(_isLiveTextVisible);

        _liveTextFlashTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };
        _liveTextFlashTimer.Tick += (_, _) =>
        {
            // Guard: stop blinking if live view was switched off.
            if (!IsLiveViewOn)
            {
                StopLiveTextOverlayFlashing();
                return;
            }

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

        DrawOrRemoveLiveTextOverlay(false);
    }

    // Add or remove the TextBlock overlay from the Elements collection.
    private void DrawOrRemoveLiveTextOverlay(bool show)
    {
        var existing = Elements.OfType<TextBlock>()
                               .FirstOrDefault(t => t.Name == _liveTextOverlayName);

        if (!show)
        {
            if (existing != null)
                Elements.Remove(existing);
            return;
        }

        if (existing != null)
        {
            // Already visible – nothing to do
            return;
        }

        var textBlock = OverlayFactory.CreateLabelElement(
            _localizationService.GetStringFromKey("LOC_Live") ?? "Live",
            posX: 12,
            posY: 12,
            fontColor: System.Windows.Media.Brushes.Red,
            frameColor: System.Windows.Media.Brushes.Black,
            fontSize: 16,
            transparency: 0.85,
            padding: new Thickness(6, 2, 6, 2));

        textBlock.Name = _liveTextOverlayName;
        Elements.Add(textBlock);
    }
    #endregion


    #region Updates

    private void UpdateLiveMetricGraphs(BaseRoiData baseRoiData)
    {
        if (_idDevice.SdkDevice == null)
            return;

        var roiIndex = SelectedGraphRoiIndex;
        if (roiIndex < 0 || roiIndex >= baseRoiData.RoiEsfDataList.Count)
            return;

        var esfLine = baseRoiData.RoiEsfDataList[roiIndex].Data;
        var roiWidth = _idDevice.SdkDevice.RoiWidth;
        var roiHeight = _idDevice.SdkDevice.RoiHeight;

        var esfArray = new double[roiWidth * roiHeight];
        for (var row = 0; row < roiHeight; row++)
        {
            for (var col = 0; col < roiWidth; col++)
            {
                esfArray[row * roiWidth + col] = esfLine[row, col];
            }
        }
        EsfPoints = BuildEsfPoints(esfArray, roiWidth);

        LsfPoints = BuildPoints(baseRoiData.RoiLsfDataList[roiIndex].Data);
        MtfPoints = BuildPoints(baseRoiData.RoiMtfDataList[roiIndex].Data.Take(10).ToArray());
    }


    #endregion


    private string Loc(string key, string fallback)
    {
        return _localizationService.GetStringFromKey(key) ?? fallback;
    }

    private string UserColumnHeader(int number)
    {
        return string.Format(Loc("LOC_Id_Column_User_Column", "User Column {0}"), number);
    }
}
