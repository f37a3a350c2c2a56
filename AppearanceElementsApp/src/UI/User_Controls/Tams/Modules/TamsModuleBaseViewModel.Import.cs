/*
 * Imports measurement results into the current results module from a file the user picks, and
 * opens an external bridge window for standalone results. ImportRaeFile shows a file dialog and a
 * progress window, then branches on the file extension: archives go through ExtractRaaFile on a
 * worker thread, PDFs go through PdfImporter and then ImportArchivesFromPdf, and any other file is
 * read and imported directly. In the archive and single-file paths, each measurement's Meta and
 * Component identifiers are cleared before it is added through _resultsService, inside a
 * BeginDeferredRefresh scope. The progress window's CancellationTokenSource is the one whose token
 * the workers check. AddStandaloneResult makes sure a sync bundle exists, builds a config from
 * feature flags and visible metrics, and opens the bridge with it.
 */
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.Sdk.Porter.Base;
using System.IO;
using System.Threading.Tasks;
using Jalsavo.Sdk.Porter.Result;

using System.Threading;
using System.IO.Compression;
using System.Windows;
using Microsoft.Win32;
using Ometrix.Services;
using AppearanceElementsApp.Business.Services.Ometrix;
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules
{
    public abstract partial class TamsModuleBaseViewModel : ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
    {
        /// <summary>
        /// Unpacks each archive entry into a private temp folder, reads it back into memory,
        /// deletes it and imports its measurements. Returns false only when cancellation is seen
        /// after an entry has been extracted; exceptions pass to the caller.
        /// </summary>
        private async Task<bool> ExtractRaaFile(string filePath, CancellationToken cancellationToken, Action<double> progressCallback)
        {
            // A GUID-named folder keeps two imports from sharing files; the finally block removes
            // it.
            var uniqueFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            try
            {
                RLog.Info("Extracting RAA " + filePath + "...");
                Directory.CreateDirectory(uniqueFolder);

                await using var archive = await ZipFile.OpenReadAsync(filePath, cancellationToken);

                var processed = 0;

                // With await using, the refresh handle is disposed when the method leaves,
                // including on the early cancel return or an exception, so it covers every add in
                // the loop.
                await using var rollback = _resultsService.BeginDeferredRefresh(_resultsService.CurrentModule);

                foreach (var entry in archive.Entries)
                {
                    // A null result means the entry is rejected. It is skipped without extraction
                    // and is not counted in processed.
                    var fullPath = RaaEntryPath.ResolveInside(uniqueFolder, entry);
                    if (fullPath is null)
                        continue;

                    processed++;

                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
                    await entry.ExtractToFileAsync(fullPath, overwrite: true, cancellationToken);

                    // The entry's bytes are kept in memory and the file is deleted at once, so
                    // extracted files do not pile up during a long archive.
                    var byteArray = await File.ReadAllBytesAsync(fullPath);
                    File.Delete(fullPath);

                    // Measurements from earlier entries have already been added when this returns
                    // false; only the remaining entries are skipped.
                    if (cancellationToken.IsCancellationRequested)
                        return false;

                    var raeFileImporter = new RaeFileImporter();
                    var measurements = (await raeFileImporter.ImportMeasurementsFromByteArray(byteArray)).Measurements;

                    foreach (var measurementMetaTuple in measurements)
                    {
                        // Same clearing as the single-file branch of ImportRaeFile.
                        measurementMetaTuple.Meta.Identifier = null;
                        measurementMetaTuple.Component.Identifier = null;

                        await _resultsService.AddExternalResultToInternalDb(
                            measurementMetaTuple.Meta,
                            measurementMetaTuple.Component,
                            _resultsService.CurrentModule);
                    }

                    // The fraction uses every entry in the archive. For example, with 4 entries,
                    // the second processed entry reports 2 / 4.0 = 0.5.
                    progressCallback(processed / (double)archive.Entries.Count);
                }

                RLog.Info("RAA extracted.");
            }
            finally
            {
                // Runs on success, cancellation and exception alike, deleting anything left in the
                // temp folder.
                if (Path.Exists(uniqueFolder))
                    Directory.Delete(uniqueFolder, recursive: true);
            }
            return true;
        }

        /// <summary>
        /// Drives the whole import from the UI. Errors from any branch are logged and shown in one
        /// catch block, and the finally block resets IsLoading and closes any progress window still
        /// open.
        /// </summary>
        public async Task ImportRaeFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = false,
                AddExtension = true,
                Filter = "Jalsavo Appearance Elements Files (*.raa; *.rae)|*.raa;*.rae;*.pdf",
                DefaultExt = ".raa"
            };

            // ShowDialog returns bool?, so both null and false end the method before any loading
            // state is set.
            if (openFileDialog.ShowDialog() is not true)
                return;

            var filePath = openFileDialog.FileName;
            var fileExtension = Path.GetExtension(openFileDialog.FileName);

            IProcessProgressHandler? processControl = null;

            try
            {
                IsLoading = true;

                bool importSuccessful = true;

                processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Importing"));

                // The progress window holds this source, so its cancel action signals the token
                // passed to the workers.
                var cancellationTokenSource = new CancellationTokenSource();
                processControl.CancellationTokenSource = cancellationTokenSource;

                // Lowercasing makes ".RAA" and ".raa" take the same branch.
                switch (fileExtension.ToLowerInvariant())
                {
                    case ".raa":
                        // The callback forwards each fraction from ExtractRaaFile to the progress
                        // window.
                        importSuccessful = await AsyncHelper.RunInThread(
                            () => ExtractRaaFile(filePath, cancellationTokenSource.Token, count => processControl.SetProgress(count)),
                            false);

                        IsLoading = false;
                        
                        // Closing the window and setting the reference to null keeps the finally
                        // block from closing it a second time.
                        processControl.Close();
                        processControl = null;
                        
                        _dialogService.ShowMessageBox("LOC_Information", (importSuccessful ? "LOC_Import_Complete" : "LOC_Import_Canceled"),
                            importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
                        break;
                    case ".pdf":
                        processControl.SetSteps([
                            "LOC_Import_RAA_From_PDF"
                        ]);
                        var success = await AsyncHelper.RunInThread(async () =>
                        {
                            // Progress and error reports are only logged. The data value is cast
                            // to MessageHasMeasurementDataFlags so that the log shows flag names.
                            return await PdfImporter.Run(
                                filePath,
                                cancellationTokenSource.Token,
                                count => processControl.SetProgress(count),
                                report: (type, data, meta, error) => {
                                    switch (type)
                                    {
                                        case "progress":
                                            RLog.Info($"PDF import ({meta.name}): {(MessageHasMeasurementDataFlags)data}");
                                            break;
                                        case "error":
                                            RLog.Error($"PDF import - Data error in document {meta.name}: {(MessageHasMeasurementDataFlags)data}.\n{error}");
                                            break;
                                    }
                                }
                            );
                        }, false);
                        // The archive import runs only if the PDF stage returned true, and both
                        // stages share the same token and progress window.
                        if (success)
                            success = await AsyncHelper.RunInThread(() => ImportArchivesFromPdf(filePath, cancellationTokenSource.Token, count => processControl.SetProgress(count)), false);

                        IsLoading = false;
                        // If either stage returns false, the window stays open here and is closed
                        // by the finally block, and no message box is shown.
                        if (success)
                        {
                            processControl.Close();
                            processControl = null;
                            
                            _dialogService.ShowMessageBox("LOC_Information", (importSuccessful ? "LOC_Import_Complete" : "LOC_Import_Canceled"),
                                importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
                        }
                        break;
                    default:
                        // This branch handles the remaining extensions. Cancellation is checked
                        // only once, after the whole file has been read.
                        var byteArray = await File.ReadAllBytesAsync(filePath);
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            _dialogService.ShowMessageBox("LOC_Information", "LOC_Import_Canceled",
                                MessageBoxImage.Warning);
                            return;
                        }
                        var raeFileImporter = new RaeFileImporter();
                        var measurements = (await raeFileImporter.ImportMeasurementsFromByteArray(byteArray)).Measurements;

                        // The deferred-refresh scope covers every add and the completion message.
                        await using (_resultsService.BeginDeferredRefresh(_resultsService.CurrentModule))
                        {
                            foreach (var measurementMetaTuple in measurements)
                            {
                                measurementMetaTuple.Meta.Identifier = null;
                                measurementMetaTuple.Component.Identifier = null;

                                await _resultsService.AddExternalResultToInternalDb(
                                    measurementMetaTuple.Meta,
                                    measurementMetaTuple.Component,
                                    _resultsService.CurrentModule);
                            }

                            importSuccessful = true;
                            IsLoading = false;
                            _dialogService.ShowMessageBox("LOC_Information",
                                (importSuccessful ? "LOC_Import_Complete" : "LOC_Import_Canceled"),
                                importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
                        }
                        break;
                }
            } catch (Exception e)
            {
                // Logs the failure and shows the exception message. The finally block then clears
                // the loading state and closes the window.
                RLog.Error(e, "Importing measurement components to binary failed.");
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Load_Error", e.Message, MessageIcons.Error);

            } finally
            {
                IsLoading = false;
                processControl?.Close();
            }
        }

        /// <summary>
        /// Opens the external bridge window. Failures are logged and shown as an error box; a
        /// missing bundle is only logged.
        /// </summary>
        public async Task AddStandaloneResult()
        {
            IProcessProgressHandler? processControl = null;

            try
            {
                processControl = _dialogService.ShowProgressWindow("LOC_Opening_Ometrix");
                // A null bundle path closes the window and returns without showing the user a
                // message.
                var bundlePath = await _ometrixSyncService.EnsureFamilySynced(OmetrixSyncFamily.Tams);
                if (bundlePath is null)
                {
                    processControl.Close();
                    RLog.Error("The Ometrix sync bundle is unavailable, cannot open Ometrix.");
                    return;
                }

                var visibleMetrics = GetVisibleMetricIds();
                var aiChatEnabled = _featureFlagService.IsEnabled("AiChat");
                // The first flag and the AI chat flag are read at call time, so the bridge gets
                // the current flag values and the list of visible metric ids.
                var config = new OmetrixBridgeConfig(_featureFlagService.IsEnabled("OmetrixStandalone"), aiChatEnabled, visibleMetrics);

                await _ometrixBridgeService.Open(bundlePath, "Ometrix - Jalsavo Insiders Early Access", config);

                // The window closes only after Open has completed; if Open throws, the catch block
                // closes it instead.
                processControl.Close();
                processControl = null;
            }
            catch (Exception e)
            {
                RLog.Error(e, "Unable to open Ometrix.");
                processControl?.Close();
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Load_Error", e.Message, MessageIcons.Error);
            }
        }
    }
}
