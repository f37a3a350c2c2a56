/*
 * Runs the export flow for measurement results. It offers recovery, lets the user pick a format
 * and a target file, and builds a MeasurementMeta filter from explicit identifiers, the checked
 * cached results or the current view. It then resolves the internal vault and runs the RAA, CSV or
 * PDF export on a worker thread under a progress window. One CancellationTokenSource is attached
 * to that window and its token is passed to the export call. The finally block resets IsSaving and
 * closes the progress window on every exit, including the early returns.
 */
using AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared;
using Jalsavo.SeltaVex.Helpers;
using System.Data.Common;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using System.Linq.Expressions;
using System.Windows;
using AppearanceElementsApp.Business.Services;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using PdfExport;
using HorizontalAlignment = QuestPDF.Infrastructure.HorizontalAlignment;
using ModuleAdaptingTableControl = AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl;

namespace AppearanceElementsApp.UI.User_Controls.ID.Modules.StandardMeasurement;

public partial class IdStandardMeasurementModuleViewModel
{
    /// <summary>
    /// The command can only run while HasResults is true; the toolkit generates
    /// ExportAndCloseCommand from this method.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasResults))]
    private async Task ExportAndClose(List<string>? sourceIdentifiers)
    {
        await AppearanceElementsApp.UI.Windows.ExportWindow.ExportRecoveryPrompt.Offer(_dialogService);

        var exportView = new UI.Windows.ExportWindow.ExportWindow();

        // ShowDialog blocks until the export window closes, so Result is read only after the user
        // has finished choosing; a null result means the window was dismissed.
        _dialogService.ShowDialog(exportView);
        var exportConfiguration = exportView.Result;

        if (exportConfiguration == null) return;

        // An Xyz configuration is not exported here; it gets the same canceled message that a
        // failed export shows.
        if (exportConfiguration is XyzConfiguration)
        {
            _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);
            return;
        }
        else
        {
            // Declared outside the try so the finally block can close the progress window even
            // when an exception is thrown.
            IProcessProgressHandler? processControl = null;
            CancellationTokenSource? cancellationTokenSource = null;

            try
            {
                var sfd = new Microsoft.Win32.SaveFileDialog
                {
                    CheckFileExists = false,
                    AddExtension = true,
                    Filter = exportConfiguration.FileFilter
                };

                // ShowDialog returns a nullable bool, so both false and null count as a canceled
                // file choice.
                if (sfd.ShowDialog() is not true) return;

                var filePath = sfd.FileName;

                IsSaving = true;

                bool exportSuccessful = false;

                processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Exporting"));

                // The same source's token goes to whichever export runs below, so cancelling
                // through it reaches that export.
                cancellationTokenSource = new CancellationTokenSource();
                processControl.CancellationTokenSource = cancellationTokenSource;

                // With no explicit identifiers, the checked rows decide the filter. With 5 cached
                // results and 2 checked, only those 2 are exported. With 5 of 5 checked, the list
                // stays empty and the current-view predicate is used. With none checked, a warning
                // is shown and the export stops.
                if (sourceIdentifiers == null || sourceIdentifiers.Count <= 0)
                {
                    // Snapshotting the cache with ToList lets the checked count and the total
                    // count come from the same list.
                    var cachedCompositeResults = _resultsService.CachedCompositeResults.ToList();

                    var checkedIds = cachedCompositeResults
                        .Where(r => r.IsChecked)
                        .Select(r => r.SourceId)
                        .ToList();

                    if (checkedIds.Count == 0)
                    {
                        _dialogService.ShowMessageBox("LOC_Warning", "LOC_No_Results_Selected", MessageIcons.Warning);
                        return;
                    }

                    if (checkedIds.Count < cachedCompositeResults.Count)
                    {
                        sourceIdentifiers = checkedIds;
                    }
                }

                // Every row maps to the same key, so this ordering imposes no particular order.
                Expression<Func<MeasurementMeta, object>> orderPredicate = m => true;

                Expression<Func<MeasurementMeta, bool>> searchPredicate;
                if (sourceIdentifiers != null && sourceIdentifiers.Count > 0)
                {
                    // Copying to a local makes the expression tree capture this list rather than
                    // the parameter variable.
                    var ids = sourceIdentifiers;
                    searchPredicate = meta => meta.SourceIdentifier != null && ids.Contains(meta.SourceIdentifier);
                }
                else
                {
                    var predicate = _resultsService.BuildCurrentViewPredicate();

                    // A null predicate aborts with a save error before any vault work, and the
                    // finally block still closes the progress window.
                    if (predicate == null)
                    {
                        RLog.Error("No active module predicate available; aborting export.");
                        _dialogService.ShowMessageBox("LOC_Error", "LOC_Save_Error", MessageIcons.Error);
                        return;
                    }

                    searchPredicate = predicate;
                }

                var vaultService = Ioc.Resolve<IVaultService>();
                var vault = await vaultService.GetInternalVault();
                var vaultIdentifier = vault?.Identifier;

                // A missing vault only logs and returns, without a message box.
                if (vaultIdentifier == null)
                {
                    RLog.Error("Internal vault is null.");
                    return;
                }

                // Unlike the CSV and PDF branches, the boolean comes back as the RunInThread
                // result instead of being assigned inside the lambda. The return keeps the later
                // branches from running.
                if (exportConfiguration is RaaConfiguration)
                {
                    processControl.SetSteps(["LOC_Export_Raa_Step1"]);
                    exportSuccessful = await AsyncHelper.RunInThread(async () =>
                    {
                        return await _exportService.ExportRaeArchive(filePath, new RaeExportContext(vaultIdentifier, searchPredicate, orderPredicate), processControl.SetProgress, cancellationTokenSource.Token);
                    });

                    IsSaving = false;

                    processControl.Close();

                    if (!exportSuccessful)
                    {
                        _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);
                    }

                    return;
                }

                var csvConfiguration = exportConfiguration as CsvConfiguration;
                if (csvConfiguration != null)
                {
                    // CSV runs in two progress steps when attachments are included, otherwise in
                    // one.
                    processControl.SetSteps(csvConfiguration.ExportWithAttachments
                        ? ["LOC_Export_Csv_Step1", "LOC_Export_Csv_Step2"]
                        : ["LOC_Export_Csv_Step1"]);

                    await AsyncHelper.RunInThread(async () =>
                    {
                        // StreamToCsv sets the flag from the worker thread; it is read only after
                        // the awaited RunInThread completes.
                        exportSuccessful = await StreamToCsv(
                            vaultIdentifier,
                            searchPredicate,
                            orderPredicate,
                            filePath,
                            new CsvOptions
                            {
                                ExportWithAttachments = csvConfiguration.ExportWithAttachments,
                                Quality = QuestPDF.Infrastructure.ImageCompressionQuality.Medium
                            },
                            cancellationTokenSource.Token, processControl.SetProgress);

                    });

                    IsSaving = false;

                    processControl.Close();

                    if (!exportSuccessful)
                    {
                        _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);
                    }

                    return;
                }

                // Create the streaming tuples
                var asyncMeasurementTuples = _exportService.StreamMeasurementTuplesAsync(
                    vaultIdentifier, searchPredicate, orderPredicate, 10, cancellationTokenSource.Token);

                if (exportConfiguration is PdfConfiguration pdfConfiguration)
                {
                    // PDF runs in three progress steps with attachments, otherwise in two.
                    processControl.SetSteps(pdfConfiguration.ExportWithAttachments
                        ? ["LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2", "LOC_Export_Pdf_Step3"]
                        : ["LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2"]);

                    // The document name is the chosen file name without its folder or extension,
                    // so "C:\out\report.pdf" becomes "report".
                    var info = new ModuleAdaptingTableControl.PdfInformation
                    {
                        Date = DateTime.Now,
                        Name = Path.GetFileNameWithoutExtension(filePath),
                        CompanyName = pdfConfiguration.CompanyName,
                        CompanyAddress = pdfConfiguration.CompanyAddress,
                    };

                    // The serial number and date columns always come first; the metric columns are
                    // appended after them.
                    var dataColumns = new List<PdfExport.PdfData>
                    {
                        new("instrumentSn", "SN"), new("dateCreated", "Date"),
                    };

                    // TableMetrics exports only the columns currently visible in the table; any
                    // other choice exports every available column.
                    var metricSource = pdfConfiguration.MetricSelection == Windows.ExportWindow.PdfMetricSelection.TableMetrics
                        ? VisibleColumns
                        : AvailableColumns;

                    dataColumns.AddRange(AppearanceElementsApp.Business.Services.Shared.PdfColumnFactory.BuildIdColumns(metricSource));

                    var options = new PdfConfig(
                        Metrics: dataColumns,
                        Images: [new("image.id", "Image")],
                        IncludeFiles: pdfConfiguration.ExportWithAttachments,
                        ImageCompressionQuality: QuestPDF.Infrastructure.ImageCompressionQuality.Medium,
                        Footer: new(),
                        Cover: new(PdfAssets.JalsavoInstrumentsLogo, HorizontalAlignment.Center, 200, 200),
                        GeneratedImageProvider: null);

                    await AsyncHelper.RunInThread(async () =>
                    {
                        exportSuccessful = await StreamToPdf(vaultIdentifier, searchPredicate, orderPredicate, filePath, info, options, cancellationTokenSource.Token, processControl.SetProgress);
                    });
                }

                // Reached after the PDF branch, or when the configuration matched none of the
                // formats. In the second case exportSuccessful is still false, so the canceled
                // message is shown.
                IsSaving = false;

                processControl.Close();

                if (!exportSuccessful)
                {
                    _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged and reported as a save error, and
                // the finally block still runs.
                RLog.Error(ex, "exporting measurement components to binary failed!");
                _dialogService.ShowMessageBox("LOC_Error", "LOC_Save_Error", MessageBoxImage.Warning);
            }
            finally
            {
                // Runs after every return inside the try as well, so the no-selection,
                // no-predicate and no-vault paths also reset IsSaving and close the window.
                IsSaving = false;
                processControl?.Close();
            }
        }
    }
}
