/*
 * Imports measurement results into the internal database from a file the user picks. That file can
 * be a .raa zip of result files, a PDF report with a .raa embedded, or any other file read as a
 * single result file. ImportFiles shows a progress window and passes its cancellation token and
 * progress setter to the helpers, which run on a worker thread. Each parsed meta and component
 * pair is added through ResultsService. Extracted files go under a new temporary folder, and
 * GetPathInsideFolder checks every name so it cannot resolve outside that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.UI.Stores;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Porter.Business;
using static System.Threading.Tasks.Task;
using iText.Kernel.Pdf;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.ModuleAdaptingTableControl;

/// <summary>
/// Custom ViewModel for the Module Adapting Table control.
/// </summary>
public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IRecipient<AesthetixDbResultAddedMessage>, IRecipient<AesthetixDbResultRemovedMessage>, IRecipient<ExternalDbResultUpdatedMessage>
{
    private async Task ImportFiles()
    {
        // Holds the chosen extension. The switch compares it case-sensitively, so any other
        // spelling, upper case included, takes the default branch.
        var process = "";
        // Once set, the finally block closes the progress window on every exit, including
        // exceptions and the early return on cancellation.
        Action? closeProgressWindow = null;
        try
        {
            var dialog = new OpenFileDialog()
            {
                CheckFileExists = true,
                Multiselect = false,
                AddExtension = true,
                Filter = "Jalsavo Appearance Elements Files (*.raa; *.rae)|*.raa;*.rae;*.pdf",
                DefaultExt = ".raa"
            };
            if (dialog.ShowDialog() is true)
            {
                var filePath = dialog.FileName;
                process = Path.GetExtension(dialog.FileName);

                IsLoading = true;
                var importSuccessful = true;

                var processControl = _dialogService.ShowProgressWindow(_localizationService.GetStringFromKey("LOC_Importing"));
                // The lambda captures the variable, not the window. Branches that close the window
                // set processControl to null, so the call in finally then does nothing.
                closeProgressWindow = () => processControl?.Close();
                var cancellationTokenSource = new CancellationTokenSource();

                processControl.CancellationTokenSource = cancellationTokenSource;

                switch (process)
                {
                    case ".raa":
                        // Progress arrives as a fraction from 0 to 1 and is shown as a percentage,
                        // so 0.5 becomes 50. False means the import stopped on cancellation, and
                        // results added before that stay in the database.
                        importSuccessful = await AsyncHelper.RunInThread(async () => await ExtractRaaToInternalDb(filePath, value => { processControl.SetProgress((int)Math.Round(100 * value)); }, cancellationTokenSource.Token));
                        IsLoading = false;

                        processControl.Close();
                        processControl = null;

                        _dialogService.ShowMessageBox("LOC_Information", importSuccessful ? "LOC_Import_Complete" : "LOC_Import_Canceled", importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
                        break;
                    
                    case ".pdf":
                        processControl.SetSteps(["LOC_Import_RAA_From_PDF"]);

                        var importRaa = await AsyncHelper.RunInThread(async () =>
                            await ExtractEmbeddedRaaFromPdf(filePath, value =>
                            {
                                processControl.SetProgress((int)Math.Round(100 * value));
                            }, cancellationTokenSource.Token));

                        IsLoading = false;

                        // False means either that no embedded RAA was found or that the read was
                        // cancelled, and the finally block then closes the window.
                        // importSuccessful is not changed in this branch, so it stays true.
                        if (importRaa)
                        {
                            processControl.Close();
                            processControl = null;

                            _dialogService.ShowMessageBox("LOC_Information", importSuccessful ? "LOC_Import_Complete" : "LOC_Import_Canceled", importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
                        }
                        break;
                    default:
                        {
                            // This branch reads and parses on the calling thread. Cancellation is
                            // checked only once, after the read.
                            var buffer = await File.ReadAllBytesAsync(filePath);
                            if (cancellationTokenSource.IsCancellationRequested)
                            {
                                _dialogService.ShowMessageBox("LOC_Information", "LOC_Import_Canceled", MessageBoxImage.Warning);
                                return;
                            }
                            var (_, measurementList) = await new RaeFileImporter().ImportMeasurementsFromByteArray(buffer);
                            foreach (var metaComponentTuple in measurementList)
                            {
                                //remove identifiers to not factor in to record id generation 
                                metaComponentTuple.Meta.Identifier = null;
                                metaComponentTuple.Component.Identifier = null;
                                await ResultsService.AddExternalResultToInternalDb(metaComponentTuple.Meta, metaComponentTuple.Component);
                            }
                            importSuccessful = true;
                            IsLoading = false;
                            _dialogService.ShowMessageBox("LOC_Information", importSuccessful ? "LOC_Import_Complete" : "LOC_Import_Canceled", importSuccessful ? MessageBoxImage.Information : MessageBoxImage.Warning);
                        }
                        break;
                }
            }
        }
        catch (Exception e)
        {
            // Errors from every branch land here, including a rejected entry path. The user sees
            // the exception message with the load error text.
            RLog.Error(e, "Importing measurement components to binary failed.");
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Load_Error", e.Message, MessageBoxImage.Warning);
        }
        finally
        {
            IsLoading = false;
            closeProgressWindow?.Invoke();
        }
    }

    private async Task<bool> ExtractRaaToInternalDb(string filePath, Action<double> progressCallback, CancellationToken cancellationToken)
    {
        // A new GUID gives a folder that no earlier import used. The finally block removes it
        // whether the import finishes, is cancelled or throws.
        var tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        try
        {
            RLog.Info($"Extracting RAA {filePath}...");

            Directory.CreateDirectory(tempPath);

            using var inputArchive = ZipFile.OpenRead(filePath);

            var n = 0;
            foreach (var entry in inputArchive.Entries)
            {
                var extractPath = GetPathInsideFolder(tempPath, entry.FullName);
                // Each entry is written out, read back whole and deleted before the next one, so
                // at most one extracted file is in the folder at a time.
                entry.ExtractToFile(extractPath, overwrite: true);

                var buffer = await File.ReadAllBytesAsync(extractPath);
                File.Delete(extractPath);

                // Cancellation is checked once per entry, after reading it and before parsing.
                // Results already added for earlier entries are kept.
                if (cancellationToken.IsCancellationRequested)
                    return false;

                var (_, measurementList) = await new RaeFileImporter().ImportMeasurementsFromByteArray(buffer);

                foreach (var metaComponentTuple in measurementList)
                {
                    //remove identifiers to not factor in to record id generation 
                    metaComponentTuple.Meta.Identifier = null;
                    metaComponentTuple.Component.Identifier = null;
                    await ResultsService.AddExternalResultToInternalDb(metaComponentTuple.Meta, metaComponentTuple.Component);
                }

                // Example: with 4 entries the callback receives 0.25, 0.5, 0.75 and 1.
                progressCallback((double)++n / inputArchive.Entries.Count);
            }

            RLog.Info("RAA extracted.");

            return true;
        }
        finally
        {
            if (Path.Exists(tempPath))
                Directory.Delete(tempPath, true);
        }
    }
    
    /// <summary>
    /// Lazily writes each embedded file of a PDF into a new random temporary folder and yields its
    /// path before reading the next one. A caller that stops early leaves the rest unextracted, and
    /// the reader is disposed when enumeration ends. Only the /Names array directly under
    /// /EmbeddedFiles is read, and specifications without an /EF /F stream are skipped. Entries
    /// with the same name overwrite each other's file.
    /// </summary>
    public async IAsyncEnumerable<string> ExtractEmbeddedFilesAsync(string pdfPath)
    {
        // Create a temporary folder
        string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        if (!Directory.Exists(tempFolder))
            Directory.CreateDirectory(tempFolder);

        using var pdfReader = new PdfReader(pdfPath);
        using var pdfDoc = new PdfDocument(pdfReader);

        var namesTree = pdfDoc.GetCatalog().GetPdfObject().GetAsDictionary(PdfName.Names);
        if (namesTree?.GetAsDictionary(PdfName.EmbeddedFiles) is PdfDictionary embeddedFilesDict)
        {
            PdfArray? namesArray = embeddedFilesDict.GetAsArray(PdfName.Names);
            if (namesArray != null)
            {
                // Step of 2: index i holds the file name and i + 1 its file specification.
                for (int i = 0; i < namesArray.Size(); i += 2)
                {
                    string fileName = namesArray.GetAsString(i)!.ToString();
                    var fileSpec = namesArray.GetAsDictionary(i + 1);

                    if (fileSpec.GetAsDictionary(PdfName.EF)?.GetAsStream(PdfName.F) is not { } embeddedFileStream)
                        continue;

                    byte[] fileBytes = embeddedFileStream.GetBytes();
                    string outputFile = GetPathInsideFolder(tempFolder, fileName);

                    await using (var outFile = new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true))
                    {
                        await outFile.WriteAsync(fileBytes);
                    }

                    // Yield the extracted file path
                    yield return outputFile;
                }
            }
        }
    }


    /// <summary>
    /// GetFullPath collapses '..' segments, and a rooted name replaces the folder. With folder
    /// C:\Temp\x, the name ..\a.rae resolves to C:\Temp\a.rae, which lacks the prefix C:\Temp\x\
    /// and throws. An empty name resolves to the folder itself and is rejected as well. Case is
    /// ignored.
    /// </summary>
    private static string GetPathInsideFolder(string folder, string name)
    {
        var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        var fullPath = Path.GetFullPath(Path.Combine(basePath, name));
        if (!fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException($"Entry '{name}' lies outside of the target folder.");
        return fullPath;
    }

    /// <summary>
    /// Import an RAA file that is embedded into a PDF
    /// </summary>
    private async Task<bool> ExtractEmbeddedRaaFromPdf(string pdfPath, Action<double> progressCallback, CancellationToken cancellationToken)
    {
        // Starts as the PDF path, so if no embedded file ends in .raa the check below still sees
        // .pdf and reports that none was found. Only the first match is used, and the break stops
        // extraction of the rest.
        var filePath = pdfPath;
        await foreach (var embeddedFile in ExtractEmbeddedFilesAsync(pdfPath))
        {
            if (embeddedFile.EndsWith(".raa", StringComparison.OrdinalIgnoreCase))
            {
                filePath = embeddedFile;
                break;
            }
        }
        if (!filePath.EndsWith(".raa", StringComparison.OrdinalIgnoreCase))
        {
            _dialogService.ShowMessageBox("LOC_Information", $"No embedded RAA found for the selected report: [{Path.GetFileName(pdfPath)}]", MessageBoxImage.Warning);
            return false;
        }

        try
        {
            RLog.Info($"Extracting RAA {filePath}...");

            var buffer = await File.ReadAllBytesAsync(filePath);

            // The token is observed only here, after the read. The extraction loop above does not
            // check it.
            if (cancellationToken.IsCancellationRequested)
                return false;

            var (_, measurementList) = await new RaeFileImporter().ImportMeasurementsFromByteArray(buffer);

            foreach (var metaComponentTuple in measurementList)
            {
                //remove identifiers to not factor in to record id generation 
                metaComponentTuple.Meta.Identifier = null;
                metaComponentTuple.Component.Identifier = null;
                await ResultsService.AddExternalResultToInternalDb(metaComponentTuple.Meta, metaComponentTuple.Component);
            }

            RLog.Info("RAA extracted.");

        }
        catch (Exception e)
        {
            // Import errors are only logged and the method still returns true, so true means that
            // an RAA was found, not that it was imported.
            RLog.Error(e, "Importing measurement components to binary failed.");
        }

        return true;
    }
}
