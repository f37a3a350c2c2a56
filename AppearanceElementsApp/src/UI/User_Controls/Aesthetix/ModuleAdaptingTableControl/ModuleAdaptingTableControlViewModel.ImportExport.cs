/*
 * Handles the results table's exports and imports, its drag-and-drop commands and its row
 * commands. The table view model reads rows from ResultsService and writes them back to it.
 * Exporting to an archive reads measurement metas from a vault in descending-ID batches and loads
 * each measurement's components five at a time. It adds a JSON attachment, a CSV attachment and
 * any template files that exist, then saves the archive while a background loop moves the progress
 * bar forward. Importing drains an async extractor and appends the extracted results to
 * ResultsService.Results. The drop handlers share one helper that pulls the dragged
 * CompositeResult rows out of the drag data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using iText.Kernel.Pdf;
using MethodDecorator.Fody.Interfaces;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Extensions;
using Jalsavo.SeltaVex.Helpers;
using Syncfusion.UI.Xaml.Grid;
using Path = System.IO.Path;
using AppearanceElementsApp.Models;
using System.Windows;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel
    : ObservableRecipient, IRecipient<AesthetixDbResultAddedMessage>, IRecipient<AesthetixDbResultRemovedMessage>, IRecipient<ExternalDbResultUpdatedMessage>
{
    #region Export

    /// <summary>
    /// Saving is blocked while IsNotSaving is false. When identifiers are passed, for example from
    /// ExportDrop, rows are matched by SourceId; otherwise the checked rows are used.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsNotSaving))]
    [LogCommand]
    private async Task ExportResults(List<string>? sourceIdentifiers = null)
    {
        // A null list and an empty list both fall through to the checked rows, because `null > 0`
        // is false for a lifted comparison.
        var selectedResults = sourceIdentifiers?.Count > 0
            ? ResultsService.Results.Where(r => sourceIdentifiers.Contains(r.SourceId)).ToList()
            : ResultsService.Results.Where(r => r.CheckBoxState).ToList();

        // Nothing matched, so the user sees an error and no archive is created.
        if (selectedResults.Count == 0)
        {
            await DialogService.ShowMessageBoxDialogAsync(new ViewModelMessageBoxDialogOptions
            {
                Message = "No results are checked",
                Caption = "Error"
            });
                
            return;
        }

        CreateRaeArchiveFromComposites(selectedResults);
    }

    /// <summary>
    /// Pages through MeasurementMetas by keyset on MeasurementMetaId, starting at the highest ID.
    /// For IDs 1..70, the batches are 41..70, then 11..40, then 1..10, then an empty batch ends the
    /// loop. Each yielded tuple carries the measurement only when both its Measurement and its
    /// VaultExtensions components load; otherwise the measurement slot is null. The vault meta
    /// comes from FirstOrDefault, so it can also be null.
    /// </summary>
    async IAsyncEnumerable<MeasurementComponentMetaTuple> FetchAndProcessMeasurementMetasAsync(Vault internalVault, IVaultService vaultService, Expression<Func<MeasurementMeta, bool>>? searchPredicate, Expression<Func<MeasurementMeta, object>>? orderPredicate, CancellationToken cancellationToken)
    {
        // Both query branches take this many rows per round trip.
        var batchSize = 30; // Define your batch size
        // Zero means no batch has been read yet, and the query skips the ID filter on that first
        // pass.
        long lastProcessedId = 0; // Start from the beginning (ID greater than 0)

        while (true)
        {
            // Fetch the next batch from the database
            var batch = searchPredicate != null
                ? await internalVault.MeasurementMetas
                    .Where(searchPredicate)
                    .OrderByDescending(meta => meta.MeasurementMetaId)
                    .Where(x => x.MeasurementMetaId < lastProcessedId || lastProcessedId == 0) // find all results with id less than the lowest found in the previous batch (we orderby descending so lowest at the end)
                    .Take(batchSize) // pull only 30 results
                    .OrderBy(meta => meta.MeasurementMetaId)
                    .ToListAsync(cancellationToken) // execute query
                : await internalVault.MeasurementMetas
                    .OrderByDescending(meta => meta.MeasurementMetaId)
                    .Where(x => x.MeasurementMetaId < lastProcessedId || lastProcessedId == 0) // find all results with id less than the lowest found in the previous batch (we orderby descending so lowest at the end)
                    .Take(batchSize) // pull only 30 results
                    .OrderBy(meta => meta.MeasurementMetaId)
                    .ToListAsync(cancellationToken); // execute query
            
            // An empty batch means every ID below the last minimum has already been read.
            if (batch.Count == 0)
                break; // Exit when no more data exists to fetch

            // Update the last processed ID
            lastProcessedId = batch.Min(m => m.MeasurementMetaId);

            // Apply sorting if required
            if (orderPredicate != null)
                batch = batch.AsQueryable().OrderBy(orderPredicate).ToList();

            // Process the batch
            foreach (var measurementMeta in batch)
            {
                // Both component reads are awaited one after another for each meta. The Extensions
                // component is wrapped from its serialized form, and the meta is attached to the
                // copied measurement record.
                yield return new MeasurementComponentMetaTuple(
                    await vaultService.GetDataComponentAsync<Measurement>(measurementMeta.MeasurementMetaId, internalVault, cancellationToken) is { } measurement
                    && await vaultService.GetDataComponentAsync<AppearanceElementsApp.Models.VaultExtensions>(measurementMeta.MeasurementMetaId, internalVault, cancellationToken) is { } extension
                        ? measurement with { Extensions = new Extensions(extension._Serialized), MeasurementMeta = measurementMeta }
                        : null, internalVault.Meta.FirstOrDefault(meta => meta.VaultMetaId == measurementMeta.VaultMetaId));
            }
        }
    }
    #endregion


    #region Import

    /// <summary>
    /// Returns the success flag from the extractor's final item. The extracted results are added to
    /// the table only after the whole file has been read. Progress moves straight to 100 because
    /// the extractor reports no steps here.
    /// </summary>
    [Log]
    private async Task<bool> ImportRaeArchive(string filePath, CancellationToken cancellationToken, Action<double> progressCallback)
    {
        // The extractor's last Current holds a pair: Item1 is the success flag and Item2 is the
        // results to append.
        var asyncCompositePointExtractor = ObservableService.ExtractFromRaeFileAsync(filePath, ResultsService.AesthetixMetas);
        // The following call to iterate over the IAsyncEnumerable object is needed.
        // asyncCompositePointExtractor can not be the whole point.
        while (await asyncCompositePointExtractor.MoveNextAsync())
        { }
        // The extractor reads the existing AesthetixMetas, and its output is only added after the
        // loop has finished.
        ResultsService.Results.AddRange(asyncCompositePointExtractor.Current.Item2);
        progressCallback(100);
        return await Task.FromResult(asyncCompositePointExtractor.Current.Item1);
    }
    
    /// <summary>
    /// Builds a MIME archive from the vault measurements that match searchPredicate and saves it to
    /// filePath. Progress is reported through progressUpdate as a (percent, step) pair, using a
    /// divisor of 31. For example, 5 processed items report (5/31×100 ≈ 16.1, 5). It returns false
    /// when the archive service or the vault cannot be resolved; otherwise it returns the save
    /// task's result.
    /// </summary>
    [Log]
    private async Task<bool> ExportRaeArchive(string filePath, string vaultIdentifier, Expression<Func<MeasurementMeta, bool>>? searchPredicate, Expression<Func<MeasurementMeta, object>>? orderPredicate, Action<double, int> progressUpdate, CancellationToken cancellationToken)
    {
        // The archive controller is resolved at call time. A missing registration stops the export
        // before any vault access.
        var raeArchiveControllerService = IocKernel.GetStatic<IRaeArchiveControllerService>();
        if (raeArchiveControllerService is null)
        {
            await DialogService.ShowMessageBoxDialogAsync(new ViewModelMessageBoxDialogOptions
            {
                Message = "Failed to find rae archive service",
                Caption = "Error"
            });

            return false;
        }

        // The vault is loaded by identifier, and the error message names that identifier.
        var internalVault = await DatabaseModule.GetVaultAsync(vaultIdentifier);

        if (internalVault is null)
        {
            await DialogService.ShowMessageBoxDialogAsync(new ViewModelMessageBoxDialogOptions
            {
                Message = $"Failed to load database vault {vaultIdentifier}",
                Caption = "Error"
            });

            return false;
        }

        // One archive is filled from several threads: the parallel fetch, the attachment tasks and
        // the final save.
        var raeArchive = new MimeArchive(filePath);
        var vaultService = IocKernel.Get<IVaultService>();
        // Collects every measurement added to the archive so the JSON and CSV attachments can be
        // built from the same set.
        var extensionsCollection = new ConcurrentBag<MeasurementComponentMetaTuple>();

        // The IAsyncEnumerable is consumed by Parallel.ForEachAsync with at most five bodies
        // running at once. Fetching stays sequential inside the iterator, but the per-item bodies
        // overlap.
        var processTask = Task.Run(async () =>
        {
            var processedCount = 0;
            await Parallel.ForEachAsync(
                FetchAndProcessMeasurementMetasAsync(internalVault, vaultService, searchPredicate, orderPredicate, cancellationToken),
                new ParallelOptions()
                {
                    MaxDegreeOfParallelism = 5,
                    CancellationToken = cancellationToken
                },
                async (measurementMetaTuple, token) =>
                {
                    // Skipped items still advance the counter so progress keeps moving.
                    if (measurementMetaTuple is null) 
                    {
                        // Interlocked keeps the shared count correct across the five parallel
                        // bodies.
                        Interlocked.Increment(ref processedCount);
                        progressUpdate((double)processedCount / 31 * 100, processedCount);
                        return;
                    }

                    // Deconstructs the nullable tuple into the measurement and its vault meta.
                    var (measurement, componentMeta) = measurementMetaTuple.Value;
                    if (measurement is null)
                    {
                        Interlocked.Increment(ref processedCount);
                        progressUpdate((double)processedCount / 31 * 100, processedCount);
                        return;
                    }

                    // Only tuples with a loaded measurement reach the archive and the extensions
                    // bag.
                    raeArchive.MeasurementComponents.Add(measurement, componentMeta);
                    extensionsCollection.Add(new MeasurementComponentMetaTuple(measurement, componentMeta));
                    Interlocked.Increment(ref processedCount);
                    progressUpdate((double)processedCount / 31 * 100, processedCount);
                });

            return true;
        }, cancellationToken);

        // Waits for all measurements to be fetched before the archive metadata and attachments are
        // built.
        var result = await processTask;

        // Progress is reset to zero and then jumps to step 5, so the bar restarts from the fetch
        // phase's position.
        progressUpdate((double)0, 0);
        progressUpdate((double)5 / 31 * 100, 5);

        // The metadata is copied into a dictionary, flagged with the V2 identifier and handed to
        // SaveAsync.
        var meta = raeArchive.Meta.ToDictionary();
        meta.Add(RaeFileHelper.AesthetixV2Identifier, true);

        // LitDB does not support save async
        RaeFileHelper.AddFileSummary(raeArchive, cancellationToken);
        // Reports step 10 of 31, about 32.3 percent.
        progressUpdate((double)10 / 31 * 100, 10);
        // This configured value scales the ticker's percentage; the ticker itself always stops
        // after the fixed five-second timeout.
        var zipFileCreationDelaySeconds = (double)IocKernel.Get<IConfigurationService>().AppSettings!.zipFileCreationDelaySeconds;

        var timeout = TimeSpan.FromSeconds(5); // Timeout duration

        // Completed by the ticker task once its loop ends, and passed to TaskWaitHelper below.
        var taskCompletionSource = new TaskCompletionSource<object>();
        // Background ticker: once a second it reports elapsed/delay×20 + 10 percent. With a
        // 10-second delay, 3 seconds gives 3/10×20+10 = 16. After five seconds it reports 95 and
        // completes the source.
        _ = Task.Run(() =>
        {
            var startTime = DateTime.Now;
            while (DateTime.Now.Subtract(startTime) < timeout)
            {
                progressUpdate((DateTime.Now.Subtract(startTime).TotalSeconds / zipFileCreationDelaySeconds * 20) + 10, 10);

                Thread.Sleep(1000);
            }

            progressUpdate((double)95, 10);
            
            taskCompletionSource.TrySetResult(null);
        }, cancellationToken);

        #region Create Files

        // The JSON and CSV builders run in parallel. Both read the finished extensions bag and
        // both add to the archive's Attachments.
        var attachmentTasks = new List<Task>()
        {
            // Create JSON String
            Task.Run(() =>
            {
                // Converts the collected tuples to model extensions and serializes them, using the
                // default GUID string as the identifier argument.
                var vaults = VaultExtensions.ToModelExtensionsList<AppearanceElementsApp.Models.VaultExtensions>(extensionsCollection);
                var jsonString = vaults.ToJson(Id.DefaultGuidAsString());
                raeArchive.Attachments.Add(new MimeBinaryData(jsonString, CreatorType.Software));
            }, cancellationToken),

            // Create CSV string
            Task.Run(() =>
            {
                // Defaults to the tuples exported from the vault.
                var extensionsTuples = extensionsCollection.AsEnumerable();

                // When any table row is checked, the CSV is built instead from the aligned pair
                // that ResultsService produces from the table's current results.
                if (IocKernel.Get<AesthetixDbResultService>().IsAnyRowChecked())
                {
                    List<AppearanceElementsApp.Models.CompositeResult> csvModels;
                    (csvModels, extensionsTuples) = ResultsService.BuildAlignedPair(ResultsService.Results.ToList());
                }

                // Turns the chosen tuples into CSV text, which is attached as software-created
                // binary data.
                var csvString = CSVExtensions.Deserialize(extensionsTuples);
                raeArchive.Attachments.Add(new MimeBinaryData(csvString, CreatorType.Software));
            }, cancellationToken)
        };


        // Each template file is attached only when its configured path exists on disk, and each
        // read runs as its own task.
        if (IocKernel.Get<IConfigurationService>().AppSettings != null)
        {
            if (File.Exists(IocKernel.Get<IConfigurationService>().AppSettings!.pathToCsvTemplate))
                attachmentTasks.Add(Task.Run(() => 
                    raeArchive.Attachments.Add(new MimeBinaryData(File.ReadAllBytes(IocKernel.Get<IConfigurationService>().AppSettings!.pathToCsvTemplate!), CreatorType.Software)),
                    cancellationToken));

            if (File.Exists(IocKernel.Get<IConfigurationService>().AppSettings!.pathToReportTemplate))
                attachmentTasks.Add(Task.Run(() =>
                    raeArchive.Attachments.Add(new MimeBinaryData(File.ReadAllBytes(IocKernel.Get<IConfigurationService>().AppSettings!.pathToReportTemplate!), CreatorType.Software)),
                    cancellationToken));

            if (File.Exists(IocKernel.Get<IConfigurationService>().AppSettings!.pathToReportValuesTemplate))
                attachmentTasks.Add(Task.Run(() =>
                    raeArchive.Attachments.Add(new MimeBinaryData(File.ReadAllBytes(IocKernel.Get<IConfigurationService>().AppSettings!.pathToReportValuesTemplate!), CreatorType.Software)),
                    cancellationToken));
        }

        // Every attachment must be in the archive before it is saved.
        await Task.WhenAll([.. attachmentTasks]);

        #endregion

        // The save runs on a worker. The archive controller receives the metadata dictionary that
        // carries the V2 flag.
        var cancellableTask = Task.Run(() => raeArchiveControllerService.SaveAsync(raeArchive, meta, cancellationToken: cancellationToken), cancellationToken);
        // Waits on the attachment tasks together with the ticker's completion source. Any result
        // other than true shows the error dialog.
        var completedTask = await ConcurrentTaskHelper.TaskWaitHelper([.. attachmentTasks, taskCompletionSource.Task]);
        if (!completedTask.Equals(true)) DialogService.ShowMessageBoxDialogAsync(new ViewModelMessageBoxDialogOptions
        {
            Message = "File generation error",
            Caption = "Error"
        });
        
        // Holds progress at 95 until the save finishes, then reports 100 at step 31.
        progressUpdate((double)95, 10);
        var fileCompleteTask = await cancellableTask;

        progressUpdate((double)100, 31);

        return fileCompleteTask;
    }

    /// <summary>
    /// Writes each embedded file of the PDF into the working folder and yields its name. The
    /// EmbeddedFiles name tree stores flat pairs of name and file specification, so the loop steps
    /// by two. An array of size 4 yields two files, at indices 0 and 2.
    /// </summary>
    private async IAsyncEnumerable<string> GetAttachmentsFromPdf(string pdfPath)
    {
        using var pdfReader = new PdfReader(pdfPath);
        using var pdfDocument = new PdfDocument(pdfReader);
        // The Names and EmbeddedFiles dictionaries are null-forgiven, so a PDF without embedded
        // files fails on this line.
        var numAttachments = pdfDocument.GetCatalog().GetPdfObject().GetAsDictionary(PdfName.Names)!.GetAsDictionary(PdfName.EmbeddedFiles)!.GetAsArray(PdfName.Names).Size();

        for (var i = 0; i < numAttachments; i += 2)
        {
            var filename = pdfDocument.GetCatalog().GetPdfObject().GetAsDictionary(PdfName.Names)!.GetAsDictionary(PdfName.EmbeddedFiles)!.GetAsArray(PdfName.Names).GetAsString(i).ToString();
            var attachment = pdfDocument.GetCatalog().GetPdfObject().GetAsDictionary(PdfName.Names)!.GetAsDictionary(PdfName.EmbeddedFiles)!.GetAsArray(PdfName.Names).GetAsDictionary(i + 1);
            // Reads the raw bytes of the F entry inside the specification's EF dictionary.
            var fileStream = attachment.GetAsDictionary(PdfName.EF).GetAsStream(PdfName.F).GetBytes();

            // The stored name is checked before it is used as a path. FileMode.Create overwrites
            // any existing file with that name.
            var file = new FileStream(ResolveAttachmentPath(filename), FileMode.Create);
            var stream = new BinaryWriter(file);
            stream.Write(fileStream);
            // Closing the writer also closes the file stream it wraps.
            stream.Close();
            
            yield return filename;
        }
    }

    /// <summary>
    /// Resolves an attachment name against the current directory and rejects any name that lands
    /// outside it. "sub/a.txt" resolves under the folder. "../a.txt" gives a relative path starting
    /// with "..", and "C:\x" on another drive stays rooted, so both throw InvalidDataException.
    /// </summary>
    private static string ResolveAttachmentPath(string fileName)
    {
        var baseDirectory = Path.GetFullPath(Directory.GetCurrentDirectory());
        var fullPath = Path.GetFullPath(fileName, baseDirectory);
        var relativePath = Path.GetRelativePath(baseDirectory, fullPath);

        // Both separator forms are checked because GetRelativePath can return either one depending
        // on the input.
        if (relativePath == ".." || relativePath.StartsWith(".." + Path.DirectorySeparatorChar) || relativePath.StartsWith(".." + Path.AltDirectorySeparatorChar) || Path.IsPathRooted(relativePath))
            throw new InvalidDataException($"Attachment name '{fileName}' points outside the working folder");

        return fullPath;
    }

    #endregion

    #region Rows
    
    /// <summary>
    /// The dialog supplies a batch name and the imported results. IsImporting is set while the
    /// batch is created, and both import and export flags are cleared at the end, even when nothing
    /// was imported.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task ImportResults()
    {
        var (batchName, resultList) = DialogService.ShowImportModalDialog();

        ResultsService.IsImporting = true;

        if (resultList?.Count > 0)
        {
            var customBatchName = batchName;
            // An empty name or the default batch name is replaced by a numbered name. For a table
            // titled "Gloss" with 2 existing batches for that instrument, the new name is "Gloss -
            // 3".
            if (string.IsNullOrEmpty(customBatchName) || customBatchName.ToLowerInvariant().Equals(ResultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase))
            {
                // The table title and instrument serial number come from the first imported
                // result's extensions only.
                var extension = resultList.First().Extensions;
                var tableName = extension.Get<string>(ExtensionType.ResultsTableTitle);
                // Do a quick index of the table name based on its batch count.
                var tableCount = ResultsService.GetTableCountById(tableName, extension.Evo.InstrumentSn);
                customBatchName = $"{tableName} - {(tableCount + 1)}";
            }

            // Bind the results to the new batch
            var batch = await ResultsService.AddToBatchRangeAsync(resultList.Select(r => r.ServiceSourceId), customBatchName);

            // Ensure the UI is updated
            if (batch != null)
            {
                // Selects only the new batch, refreshes the batch list and filters the table to
                // it.
                ResultsService.SelectedBatch.Clear();
                ResultsService.SelectedBatch.Add(batch);
                await ResultsService.UpdateBatches(true);
                ResultsService.FilterBatchByName(batch);
            }
        }

        // Both flags are reset here, including when the dialog returned no results.
        ResultsService.IsImporting = false;
        ResultsService.IsExporting = false;
    }

    /// <summary>
    /// Forwards the grid's drag-drop parameters unchanged to ResultsService.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task RowDragDrop(List<object> parameters)
    {
        await ResultsService.Rows_DragDrop(parameters);
    }


    /// <summary>
    /// A window already showing this result's vault is focused instead of opening a second one.
    /// Otherwise a new window opens, with a device setup only when the instrument ID resolves to a
    /// known device.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task ExpandResultDetails(CompositeResult result)
    {
        var existingWindow = DialogService
            .GetDialogs<IRestoreCloseHostWindow>(x => x is AesthetixColorapgeControl aclc && aclc.ViewModel.Measurement.MeasurementMeta.VaultMetaIdentifier.Equals(result.VaultId))
            .ToList();

        if (existingWindow.Count > 0)
        {
            // The filter already matched AesthetixColorapgeControl, so this cast succeeds for the
            // first entry.
            var item = existingWindow.FirstOrDefault() as AesthetixColorapgeControl;
            item?.SetFocus();

            return;
        }

        var instrument = await IocKernel.Get<IDeviceManagerService>().GetDeviceById(result.InstrumentId);
        await ResultsService.OpenWindow(result, instrument is not null
            ? new InternalDeviceSetup(instrument)
            : null, IocKernel.Get<IConfigurationService>().AppSettings!.DefaultEvoInstrument);
    }

    #endregion

    #region ColumnContextMenuClosed

    /// <summary>
    /// Runs the batch refresh without waiting, so the menu closes without blocking on it.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void ColumnContextMenuClosed(object obj)
    {
        Jalsavo.SeltaVex.Helpers.AsyncHelper.RunAndForget(ResultsService.RefreshBatches());

    }

    #endregion

    #region ResultsCommon_DataGridCommands

    /// <summary>
    /// The combined-result window starts visible only when the context-menu info reports Visible as
    /// true.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task AddCombinedResult(object obj)
    {
        var initialVisibility = obj is GridRecordContextMenuInfo { Visible: true };
        await CombinedResultCalculate.OpenCombinedResultWindow(ResultsService.Results, await ResultsService.GetBatches(), initialVisibility);
    }

    /// <summary>
    /// Copies through the grid's own copy-paste handler; any other parameter type does nothing.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void CopySelected(object obj)
    {
        if (obj is GridRecordContextMenuInfo gridRecordContextMenuInfo)
        {
            gridRecordContextMenuInfo.DataGrid.GridCopyPaste.Copy();
        }
    }

    /// <summary>
    /// Uploads the checked rows one at a time, each awaited before the next starts.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task UploadAllCheckedResultsToDatabase()
    {
        var checkedResults = ResultsService.Results.Where(c => c.CheckBoxState);
        foreach (var aesthetixResult in checkedResults)
        {
            await UploadMeasurementComponent(aesthetixResult);
        }
    }

    /// <summary>
    /// Runs the upload on another thread and returns without waiting for it.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void UploadToDatabase(CompositeResult aesthetixResult)
    {
        _ = Jalsavo.SeltaVex.Helpers.AsyncHelper.RunInThread(async () => await UploadMeasurementComponent(aesthetixResult));
    }

    /// <summary>
    /// Rewrites the default batch name to an empty string before saving. Once saved, the row is
    /// removed from the table if its batch no longer matches the selected batch link, ignoring
    /// case.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void UpdateDbMeasurementMeta(CompositeResult compositeResult)
    {
        var model = compositeResult;

        // A null batch is treated as an empty string so the comparison cannot throw.
        if ((model.Batch?.ToLowerInvariant() ?? "").Equals(ResultsService.DefaultBatchName, StringComparison.InvariantCultureIgnoreCase))
        {
            model.Batch = "";
        }

        _ = Jalsavo.SeltaVex.Helpers.AsyncHelper.RunInThread(async () =>
        {
            await ResultsService.UpdatedAllMetaData(model);

            // After the rewrite above, a default-named row reaches this check with an empty batch,
            // which usually differs from the selected link's name and is removed.
            if (model.Batch != null)
            {
                if (!string.Equals(model.Batch, ResultsService.SelectedBatchLink?.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    ResultsService.RemoveItem(model);
                    await ResultsService.UpdateBatches(true);
                }
            }
        });
    }
    
    /// <summary>
    /// Dropping rows on the export target calls ExportResults with their SourceIds. An empty or
    /// invalid drop does nothing.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private void ExportDrop(DragEventArgs e)
    {
        var records = ExtractRecordsFromDragEventArgs(e);

        if(records?.Count > 0)
        {
            ExportResultsCommand.Execute(records.Select(result => result.SourceId).ToList());
        }
    }
    
    /// <summary>
    /// For each dragged row, shows a message box and then starts the upload.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task SaveToDatabaseDrop(DragEventArgs e)
    {
        var records = ExtractRecordsFromDragEventArgs(e);

        if (records?.Count > 0)
        {
            foreach (var result in records)
            {
                await DialogService.ShowMessageBoxDialogAsync(new ViewModelMessageBoxDialogOptions
                {
                    Message = "Row message",
                    Caption = "Row caption"
                });


                UploadMeasurementComponent(result); // Dont await
            }
        }
    }

    /// <summary>
    /// Returns null when the drag did not come from an SfDataGrid. Returns an empty list when the
    /// Records data is not an ObservableCollection&lt;object&gt;. Non-CompositeResult records are
    /// skipped, and callers treat null and empty alike through `?.Count &gt; 0`.
    /// </summary>
    private static List<CompositeResult>? ExtractRecordsFromDragEventArgs(DragEventArgs e)
    {
        var records = new List<CompositeResult>();

        // Check we are receiving data from a datagrid
        if (!e.Data.GetDataPresent("SourceDataGrid") || !e.Data.GetDataPresent("Records") || e.Data.GetData("SourceDataGrid") is not SfDataGrid)
        {
            return default;
        }

        if (e.Data.GetData("Records") is ObservableCollection<object> selectedRecords)
        {
            foreach (var record in selectedRecords)
            {
                if (record is CompositeResult compositeResult)
                {
                    records.Add(compositeResult);
                }
            }
        }

        return records;
    }

    /// <summary>
    /// A drop that carries no usable rows deletes the checked rows instead.
    /// </summary>
    [RelayCommand]
    [LogCommand]
    private async Task DeleteDrop(DragEventArgs e)
    {
        var resultsToDelete = ExtractRecordsFromDragEventArgs(e);

        if (resultsToDelete?.Count > 0)
        {
            await ResultsService.RemoveIndividualItemRange(resultsToDelete);
        }
        else
        {
            await ResultsService.RemoveIndividualItemRange(ResultsService.Results.Where(r => r.CheckBoxState).ToList());
        }
    }
    #endregion

}
