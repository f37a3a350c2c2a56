/*
 * Runs a measurement export and extracts embedded files from PDFs. The export first awaits
 * ExportRecoveryPrompt.Offer and shows an export window. It then asks for a target folder or file
 * and builds a filter from the given source identifiers or from the results service's current
 * search. After resolving the internal vault, it dispatches on the configuration type to a RAA,
 * CSV, XYZ or PDF export, each run through AsyncHelper.RunInThread behind a progress window whose
 * cancellation token is passed along. IsSaving and the progress window are reset in each branch
 * and again in finally. The extraction method writes each embedded file of a PDF into a new temp
 * folder and yields its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AppearanceElementsApp.Business.Services.Shared;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using PdfExport;
using QuestPDF.Infrastructure;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Syncfusion.UI.Xaml.Grid;
using PdfMetricSelection = AppearanceElementsApp.UI.Windows.ExportWindow.PdfMetricSelection;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules
{
    public abstract partial class TamsModuleBaseViewModel : ObservableRecipient, IRecipient<TakeMeasurementIntentMessage>, IDisposable
    {
        #region Commands

        /// <summary>
        /// A non-empty sourceIdentifiers list limits the RAA, XYZ and PDF exports to those sources,
        /// while a null or empty list falls back to the results service's search predicate, or to
        /// every measurement if that is null.
        /// </summary>
        private async Task Export(List<string> sourceIdentifiers)
        {
            await ExportRecoveryPrompt.Offer(_dialogService);

            var exportWindow = new ExportWindow();
            _dialogService.ShowDialog(exportWindow);
            // A null Result means the export window closed without a choice, so the method returns
            // before any file dialog or progress window appears.
            var configuration = exportWindow.Result;
            if (configuration is null)
                return;

            IProcessProgressHandler? processControl = null;
            string? filePath = null;
            try
            {
                switch (configuration)
                {
                    // The XYZ export writes into a folder, so it gets a folder picker, while every
                    // other configuration gets a save dialog filtered by its own FileFilter.
                    case XyzConfiguration:
                    {
                        var folderDialog = new OpenFolderDialog { Multiselect = false };

                        // ShowDialog returns bool?, so both false and null count as a cancel, and
                        // this return still passes through finally.
                        if (folderDialog.ShowDialog() != true)
                            return;

                        filePath = folderDialog.FolderName;
                        break;
                    }
                    default:
                    {
                        var saveFileDialog = new SaveFileDialog
                        {
                            CheckFileExists = false,
                            AddExtension = true,
                            Filter = configuration.FileFilter
                        };

                        if (saveFileDialog.ShowDialog() != true)
                            return;

                        filePath = saveFileDialog.FileName;
                        break;
                    }
                }

                IsSaving = true;

                var exportSuccessful = false;

                processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Exporting"), null);

                // The token source is handed to the progress control and its Token is passed to
                // each export call, so a cancel requested through the control can reach the
                // running export.
                var cancellationTokenSource = new CancellationTokenSource();
                processControl.CancellationTokenSource = cancellationTokenSource;

                // The ordering expression returns the same value for every measurement.
                Expression<Func<MeasurementMeta, object>> orderPredicate = m => true;

                Expression<Func<MeasurementMeta, bool>> searchPredicate;
                List<string>? ids = null;

                if (sourceIdentifiers is not null && sourceIdentifiers.Count > 0)
                {
                    ids = sourceIdentifiers;

                    // The null check comes before Contains, so a measurement without a
                    // SourceIdentifier never matches; with ids ["A","B"], a meta with "B" matches
                    // and one with null does not.
                    searchPredicate = meta => meta.SourceIdentifier != null && ids.Contains(meta.SourceIdentifier);
                }
                else
                    searchPredicate = _resultsService.SearchPredicate ?? (meta => true);

                var vaultService = Ioc.Resolve<IVaultService>();
                var vault = await vaultService.GetInternalVault();
                var vaultIdentifier = vault?.Identifier;

                // Without an internal vault, the method logs and returns without a message box,
                // leaving finally to close the progress window and clear IsSaving.
                if (vaultIdentifier == null)
                {
                    RLog.Error("Internal vault is null.");
                    return;
                }

                switch (configuration)
                {
                    case RaaConfiguration:
                        processControl.SetSteps(["LOC_Export_Raa_Step1"]);

                        // The RAA and CSV branches pass false to RunInThread and take its return
                        // value, while the XYZ and PDF branches set exportSuccessful inside the
                        // lambda instead.
                        exportSuccessful = await AsyncHelper.RunInThread(async () =>
                        {
                            return await ExportToRaaFileAsync(filePath, searchPredicate, orderPredicate, processControl, cancellationTokenSource.Token);
                        }, false);

                        IsSaving = false;
                        processControl.Close();

                        // A false result is reported as a cancellation with an information
                        // message, while exceptions go to the catch block and its error message.
                        if (!exportSuccessful)
                            _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled");

                        break;
                    case CsvConfiguration csvConfiguration:
                        // The step list matches the work done, giving two steps when attachments
                        // are exported and one otherwise.
                        processControl.SetSteps(csvConfiguration.ExportWithAttachments ? new List<string> { "LOC_Export_Csv_Step1", "LOC_Export_Csv_Step2" } : new List<string> { "LOC_Export_Csv_Step1" });

                        exportSuccessful = await AsyncHelper.RunInThread(async () =>
                        {
                            // CSV export filters by the identifier list rather than by
                            // searchPredicate, and a null list becomes an empty one.
                            return await ExportToCsvFileAsync(
                                                                filePath,
                                                                sourceIdentifiers ?? new List<string?>(),
                                                                csvConfiguration.ExportWithAttachments,
                                                                processControl,
                                                                cancellationTokenSource.Token
                                                             );
                        }, false);

                        IsSaving = false;
                        processControl.Close();

                        if (!exportSuccessful)
                            _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled");

                        break;
                    case XyzConfiguration:
                        processControl.SetSteps(["LOC_Export_Xyz_Step1"]);

                        await AsyncHelper.RunInThread(async () =>
                        {
                            exportSuccessful = await ExportToXyzFileAsync(
                                                        filePath,
                                                        searchPredicate,
                                                        10,
                                                        processControl,
                                                        cancellationTokenSource.Token
                                                      );
                        });

                        IsSaving = false;
                        processControl.Close();

                        if (!exportSuccessful)
                            _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled");

                        break;

                    default:
                        {
                            var memoryIdentifier = vault.Identifier;

                            var measurements = _exportService.StreamMeasurementTuplesAsync(
                                                                                            memoryIdentifier,
                                                                                            searchPredicate,
                                                                                            orderPredicate,
                                                                                            batchSize: 10,
                                                                                            cancellationToken: cancellationTokenSource.Token
                                                                                          );

                            switch (configuration)
                            {

                                case PdfConfiguration pdfConfiguration:
                                    // PDF export has three steps with attachments and two without.
                                    processControl.SetSteps(pdfConfiguration.ExportWithAttachments ? new List<string>() { "LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2", "LOC_Export_Pdf_Step3" } : new List<string>() { "LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2" });

                                    var info = new PdfInformation()
                                    {
                                        Date = DateTime.Now,
                                        Name = System.IO.Path.GetFileNameWithoutExtension(filePath),
                                        CompanyName = pdfConfiguration.CompanyName,
                                        CompanyAddress = pdfConfiguration.CompanyAddress
                                    };

                                    List<PdfData> columns;
                                    // TableMetrics takes the columns currently visible in the
                                    // user-configured module's table, or an empty Columns set when
                                    // there is no such module, while any other selection asks the
                                    // module service for the current module's PDF columns.
                                    if (pdfConfiguration.MetricSelection == PdfMetricSelection.TableMetrics)
                                    {
                                        var tableGrid = CurrentUserConfiguredTamsModule?.VisibleColumns ?? new Columns();
                                        var shownCols = PdfColumnFactory.ShownColumns(tableGrid);
                                        columns = PdfColumnFactory.BuildTamsColumns(shownCols);
                                    }
                                    else
                                    {
                                        columns = _tamsModuleService.GetPdfColumnsFor(_resultsService.CurrentModule.Guid);
                                    }

                                    var options = new PdfConfig(
                                        Metrics: columns,
                                        Images: _tamsModuleService.GetPdfImagesFor(_resultsService.CurrentModule.Guid),
                                        IncludeFiles: pdfConfiguration.ExportWithAttachments,
                                        ImageCompressionQuality: ImageCompressionQuality.Medium,
                                        Footer: new PdfFooter(),
                                        Cover: new PdfCover(PdfAssets.JalsavoInstrumentsLogo, Alignment: HorizontalAlignment.Center, MaxWidth: 200, MaxHeight: 200)
                                    );

                                    await AsyncHelper.RunInThread(async () =>
                                    {
                                        exportSuccessful = await ExportToPdfFileAsync(filePath, searchPredicate, orderPredicate, info, options, processControl, cancellationTokenSource.Token);
                                    });
                                    break;

                                // A configuration other than PDF that reaches this switch runs no
                                // export, so exportSuccessful stays false and the cancellation
                                // message is shown.
                                default:
                                    break;
                            }

                            IsSaving = false;
                            processControl.Close();

                            if (!exportSuccessful)
                                _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled");
                            break;
                        }
                }
            }
            catch (Exception exception)
            {
                // Failures from the dialogs, the vault lookup or any export end here and are
                // logged and shown as a save error, and finally still runs afterwards.
                RLog.Error(exception, "exporting measurement components to binary failed!");
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Save_Error");
            }
            finally
            {
                // The repeated reset covers early returns and exceptions, and on the normal paths
                // Close is called a second time here.
                IsSaving = false;
                processControl?.Close();
            }
        }

        /// <summary>
        /// Nothing happens until the result is enumerated, and the PDF reader stays open until
        /// enumeration finishes or the enumerator is disposed, so a caller that stops early leaves
        /// the remaining embedded files unwritten.
        /// </summary>
        private async IAsyncEnumerable<string> ExtractGlbFromPdfAsync(string pdfPath)
        {
            // GetRandomFileName gives each call its own folder under the system temp path, so
            // separate extractions do not overwrite each other's files.
            var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            if (!Directory.Exists(tempDir))
                Directory.CreateDirectory(tempDir);

            using var reader = new iText.Kernel.Pdf.PdfReader(pdfPath);
            using var pdf = new iText.Kernel.Pdf.PdfDocument(reader);

            var embeddedFiles = pdf.GetCatalog().GetPdfObject()
                                   .GetAsDictionary(iText.Kernel.Pdf.PdfName.Names)
                                   ?.GetAsDictionary(iText.Kernel.Pdf.PdfName.EmbeddedFiles);

            // Only the Names array held directly in the EmbeddedFiles dictionary is read, and a
            // PDF without a Names or EmbeddedFiles entry yields nothing.
            var namesArray = embeddedFiles?.GetAsArray(iText.Kernel.Pdf.PdfName.Names);

            if (namesArray is not null)
            {
                // The trailing separator makes the prefix check exact, so with root "C:\Temp\abc"
                // a path in the sibling folder "C:\Temp\abcd" is not accepted.
                var tempRoot = Path.GetFullPath(tempDir);
                if (!Path.EndsInDirectorySeparator(tempRoot))
                    tempRoot += Path.DirectorySeparatorChar;

                // The array alternates a name and its file specification, giving name at 0, spec
                // at 1, name at 2 and so on, hence the step of two.
                for (var i = 0; i < namesArray.Size(); i += 2)
                {
                    var filename = namesArray.GetAsString(i).ToString();
                    var spec = namesArray.GetAsDictionary(i + 1);
                    var efDict = spec.GetAsDictionary(iText.Kernel.Pdf.PdfName.EF);
                    // Entries whose specification has no EF dictionary or no F stream are skipped
                    // without yielding anything.
                    var stream = efDict?.GetAsStream(iText.Kernel.Pdf.PdfName.F);

                    if (stream is not null)
                    {
                        var bytes = stream.GetBytes();
                        // GetFullPath resolves ".." segments, so a name such as "..\x.glb" lands
                        // outside the folder, fails the case-insensitive prefix check and is
                        // skipped.
                        var fullPath = Path.GetFullPath(Path.Combine(tempDir, filename));
                        if (!fullPath.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
                            continue;
                        var fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true);

                        await fs.WriteAsync(bytes);

                        // The stream is disposed before the path is yielded, so the file is
                        // complete and closed when the caller receives it.
                        await fs.DisposeAsync();

                        yield return fullPath;
                    }
                }
            }

            yield break;
        }

        #endregion
    }
}
