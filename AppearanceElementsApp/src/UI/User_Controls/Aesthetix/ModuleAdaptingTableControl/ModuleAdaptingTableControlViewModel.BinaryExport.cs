/*
 * Runs the measurement export flow of this view model. It shows an export dialog, asks for a
 * target folder or file, and then dispatches on the chosen configuration type to a Raa, CSV, Xyz
 * or PDF exporter, each run through AsyncHelper.RunInThread. A non-empty list of source
 * identifiers narrows the query; otherwise the results service's current search predicate is used.
 * A progress window shares its cancellation token source with the exporters, and most branches
 * judge success by whether cancellation was requested. GetComponents is an async stream that walks
 * vault metas page by page and pairs each one with its loaded measurement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.Aesthetix;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Core.Base.Windows.ProcessProgressWindow;
using AppearanceElementsApp.UI.Stores;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using iText.Kernel.Pdf;
using Microsoft.Win32;
using PdfExport;
using QuestPDF.Infrastructure;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;


namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient,
     IRecipient<AesthetixDbResultAddedMessage>,
        IRecipient<AesthetixDbResultRemovedMessage>,
        IRecipient<ExternalDbResultUpdatedMessage>
{
    /// <summary>
    /// Command for exporting the measurements to csv, pdf or any other supported format
    /// </summary>
    [RelayCommand]
    public async Task ExportMeasurementsBinaryAsyncCommand(List<string>? sourceIdentifiers)
    {
        // The modal export window supplies the configuration; a null Result ends the command
        // before any file dialog or progress window appears.
        var exportWindow = new ExportWindow();

        _dialogService.ShowDialog(exportWindow);
        var exportConfiguration = exportWindow.Result;

        if (exportConfiguration == null)
            return;

        // Declared outside the try so the finally block can close the window on every exit path,
        // including early returns and exceptions.
        IProcessProgressWindowHandler processControl = null;

        try
        {
            string filePath = string.Empty;

            // Xyz export targets a folder, so a folder picker is used; every other format saves to
            // one file whose filter comes from the configuration.
            if (exportConfiguration is XyzConfiguration)
            {
                var openDialog = new OpenFolderDialog { Multiselect = false };

                // Cancelling the picker returns before IsSaving is set or a progress window
                // exists.
                if (openDialog.ShowDialog() != true)
                    return;

                filePath = openDialog.FolderName;
            }
            else
            {
                SaveFileDialog saveFileDialog = new()
                {
                    CheckFileExists = false,
                    AddExtension = true,
                    Filter = exportConfiguration.FileFilter
                };

                if (saveFileDialog.ShowDialog() != true)
                    return;

                filePath = saveFileDialog.FileName;
            }

            // IsSaving stays true until a branch or the finally block resets it.
            IsSaving = true;

            var exportSuccessful = false;
            processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Exporting"));

            // The same source goes to the progress window, and its token goes to the exporters.
            // Checking IsCancellationRequested afterwards is how the CSV, Xyz and PDF branches
            // decide whether the export succeeded.
            var cancellationTokenSource = new CancellationTokenSource();

            processControl.CancellationTokenSource = cancellationTokenSource;

            // If the user has selected a source identifier to export, filter by that identifier
            var orderPredicate = (Expression<Func<MeasurementMeta, object>>)(x => true);
            // The order predicate is the constant x => true. For sourceIdentifiers ["A","B"], only
            // metas whose SourceIdentifier is non-null and equal to A or B match. A null or empty
            // list falls back to ResultsService.SearchPredicate.
            Expression<Func<MeasurementMeta, bool>> searchPredicate = sourceIdentifiers != null && sourceIdentifiers.Count > 0 ? 
                meta => meta.SourceIdentifier != null && sourceIdentifiers.Contains(meta.SourceIdentifier) : this.ResultsService.SearchPredicate;

            // Resolved from the IoC container, separately from the _vaultService field that the
            // PDF branch uses.
            var vaultService = Jalsavo.SeltaVex.Services.Ioc.Ioc.Resolve<IVaultService>();
            var internalVault = await vaultService.GetInternalVault();
            var vaultIdentifier = internalVault?.Identifier;
            // Without an internal vault identifier the export only logs and returns; the finally
            // block then clears IsSaving and closes the progress window, and no message box is
            // shown.
            if (vaultIdentifier == null)
            {
                RLog.Error("Internal vault is null.");
                return;
            }
            if (exportConfiguration is RaaConfiguration)
            {
                processControl.SetSteps(new[] { "LOC_Export_Raa_Step1" });
                // Raa success comes from the exporter's boolean result rather than from the token,
                // and no progress callback or token is passed.
                var result = await AsyncHelper.RunInThread(async () => await ExportMeasurementsRaaAsync(filePath,sourceIdentifiers,searchPredicate));
                exportSuccessful = result;
                
                IsSaving = false;
                processControl.Close();

                if (!exportSuccessful)
                    _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);

            }
            else if (exportConfiguration is CsvConfiguration csvConfiguration)
            {
                processControl.SetSteps(csvConfiguration.ExportWithAttachments ?
                    new[] { "LOC_Export_Csv_Step1", "LOC_Export_Csv_Step2" } :
                    new[] { "LOC_Export_Csv_Step1" });

                // The callback turns counts into a percentage; total 8 and current 2 report 25. A
                // zero total is skipped so no non-finite value is reported.
                await AsyncHelper.RunInThread(async () => await ExportMeasurementResultsCsvAsync(filePath, searchPredicate, orderPredicate, csvConfiguration.ExportWithAttachments, cancellationTokenSource.Token, (total, current) =>
                {
                    if (total == 0) return;
                    processControl.Progress((double)current * 100 / total);
                }));
                // Only cancellation marks the export as failed here; thrown errors reach the catch
                // block instead.
                exportSuccessful = !cancellationTokenSource.IsCancellationRequested;
                IsSaving = false;
                processControl.Close();

                if (!exportSuccessful)
                    _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);

            }
            else if (exportConfiguration is XyzConfiguration)
            {
                processControl.SetSteps(new[] { "LOC_Export_Xyz_Step1" });

                // Same progress arithmetic and zero-total guard as the CSV branch, writing into
                // the chosen folder.
                await AsyncHelper.RunInThread(async () => await ExportMeasurementsBinaryAsync(filePath, searchPredicate, orderPredicate, cancellationTokenSource.Token, (total, current) =>
                {
                    if (total == 0) return;
                    processControl.Progress((double)current * 100 / total);
                }));
                exportSuccessful = !cancellationTokenSource.IsCancellationRequested;
                IsSaving = false;
                processControl.Close();

                if (!exportSuccessful)
                    _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);

            }
            else
            {
                // Built for every configuration not handled above, but only a PdfConfiguration
                // consumes it. Any other type reaches the shared close with exportSuccessful still
                // false and so shows the canceled message.
                var asyncMeasurementTuples = FetchAndProcessMeasurementMetasAsync(internalVault, _vaultService, searchPredicate, orderPredicate, cancellationTokenSource.Token);

                if (exportConfiguration is PdfConfiguration pdfConfiguration)
                {
                    // The attachment option adds a third localized step to the progress window.
                    processControl.SetSteps(pdfConfiguration.ExportWithAttachments ?
                        new[] { "LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2", "LOC_Export_Pdf_Step3" } :
                        new[] { "LOC_Export_Pdf_Step1", "LOC_Export_Pdf_Step2" });

                    // The document name is the chosen file name without its extension, stamped
                    // with the current local time.
                    var info = new PdfInformation()
                    {
                        Date = DateTime.Now,
                        Name = Path.GetFileNameWithoutExtension(filePath),
                        CompanyName = pdfConfiguration.CompanyName,
                        CompanyAddress = pdfConfiguration.CompanyAddress
                    };

                    // The two fixed columns come first, then columns specific to the currently
                    // selected module are appended after them.
                    var fixedColumns = new List<PdfData>(2)
                    {
                        new("instrumentSn", "SN"),
                        new("dateCreated", "Date")
                    };

                    fixedColumns.AddRange(ModuleFactory.GetPdfColumnsFor(AesthetixService.Instance.CurrentSelectedModule.Guid));

                    // The four image entries are passed alongside the ExportWithAttachments flag,
                    // with medium image compression and a centered 200 by 200 logo.
                    var options = new PdfConfig
                    (
                        fixedColumns,
                        new(4)
                        {
                            new("spotImage", "Spot"),
                            new("surfaceImage", "Surface"),
                            new("wavinessImage", "Waviness"),
                            new("scratchOverlay", "Scratch", "scratchImage")
                        },
                        pdfConfiguration.ExportWithAttachments,
                        ImageCompressionQuality.Medium,
                        new(),
                        new(PdfAssets.JalsavoInstrumentsLogo, QuestPDF.Infrastructure.HorizontalAlignment.Center, 200f, 200f)
                    );


                    // The PDF exporter reports progress as a single value that is forwarded to the
                    // progress window unchanged.
                    await AsyncHelper.RunInThread(async () => await ExportMeasurement.ExportAsPdf(filePath, info, asyncMeasurementTuples, options, x => { processControl.Progress(x); }, cancellationTokenSource.Token));
                    exportSuccessful = !cancellationTokenSource.IsCancellationRequested;
                }

                IsSaving = false;
                processControl.Close();

                if (!exportSuccessful)
                    _dialogService.ShowMessageBox("LOC_Information", "LOC_Export_Canceled", MessageBoxImage.Warning);
            }
        }
        catch (Exception ex)
        {
            // Any exception from a dialog, the vault or an exporter is logged and shown as a save
            // error; the finally block then resets the UI state.
            RLog.Error(ex, "exporting measurement components to binary failed!");
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Save_Error", MessageBoxImage.Warning);
        }
        finally
        {
            IsSaving = false;
            
            if (processControl != null)
                processControl.Close();
        }
    }

    /// <summary>
    /// Ends at once when the vault has no identifier. Otherwise it loops page numbers from 0 up to
    /// ResultsService.PagerTotalMeasurementCount, passing 1 as the final argument, so it makes as
    /// many meta queries as that count.
    /// </summary>
    private async IAsyncEnumerable<MeasurementComponentMetaTuple> GetComponents(Vault internalVault, IVaultService vaultService, Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate, CancellationToken cancellationToken = default)
    {
        if (internalVault?.Identifier == null)
            yield break;

        for (int pageNumber = 0; pageNumber < ResultsService.PagerTotalMeasurementCount; pageNumber++)
        {
            var metas = await vaultService.GetMeasurementsMetas(internalVault.Identifier, searchPredicate, orderPredicate, true, pageNumber, 1);
            foreach (var meta in metas)
            {
                // Cancellation is checked before each meta and ends the stream quietly instead of
                // throwing.
                if (cancellationToken.IsCancellationRequested)
                    yield break;

                // Metas without a measurement identifier are skipped because their component
                // cannot be loaded.
                if (meta.MeasurementIdentifier == null)
                    continue;

                // Each component needs its own vault call, made only as the consumer pulls the
                // next item.
                yield return new MeasurementComponentMetaTuple
                {
                    Meta = meta,
                    Component = await vaultService.GetMeasurement(internalVault.Identifier, meta.MeasurementIdentifier, true)
                };
            }
        }
    }
}
