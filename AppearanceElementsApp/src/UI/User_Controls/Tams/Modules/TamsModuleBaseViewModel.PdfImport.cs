using System.IO;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules;

/// <summary>
/// The import of a PDF report's measurements: the archives the report carries as attachments (its export.raa) go
/// into the table and the internal vault like an imported archive.
/// </summary>
public abstract partial class TamsModuleBaseViewModel
{
    #region Import from PDF

    /// <summary>
    /// Imports each measurement archive attached to the PDF, one after the other. Attachments that are not archives
    /// are logged and skipped; each extracted attachment is deleted once read.
    /// </summary>
    /// <param name="pdfPath">The PDF report.</param>
    /// <param name="cancellationToken">Stops the import between measurements.</param>
    /// <param name="progressCallback">Told the share (0 to 1) of the current archive imported.</param>
    /// <returns>Whether an archive was imported whole (false when cancelled or when the PDF carries none).</returns>
    private async Task<bool> ImportArchivesFromPdf(string pdfPath, CancellationToken cancellationToken, Action<double> progressCallback)
    {
        var imported = false;
        // The deferred refresh is disposed when the method leaves, including the early return on
        // cancellation.
        await using var deferred = _resultsService.BeginDeferredRefresh(_resultsService.CurrentModule);

        await foreach (var attachmentPath in ExtractGlbFromPdfAsync(pdfPath))
        {
            try
            {
                // Holds the outcome of the last archive that finished. An attachment rejected with
                // InvalidDataException leaves the earlier value in place.
                imported = await ImportRaeArchive(attachmentPath, cancellationToken, progressCallback);
            }
            catch (InvalidDataException exception)
            {
                RLog.Warning(exception, "The attachment {Attachment} of {PdfPath} holds no measurements.", Path.GetFileName(attachmentPath), pdfPath);
            }
            finally
            {
                // The extracted file is deleted even when the import throws; exceptions other than
                // InvalidDataException still propagate after the delete.
                File.Delete(attachmentPath);
            }

            // Cancellation is only looked at between attachments, after the current one has been
            // deleted.
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
        }

        return imported;
    }

    #endregion
}
