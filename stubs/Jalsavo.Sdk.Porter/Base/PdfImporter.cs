// Stand-in for Jalsavo.Sdk.Porter.Base.PdfImporter of the maker's porter SDK: looks through a PDF report's embedded
// attachments (read with PDFsharp) for measurement archives and reports what each one carries.
using System.IO.Compression;
using Jalsavo.Sdk.Porter.Result;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Jalsavo.Sdk.Porter.Base;

/// <summary>
/// Reads the attachments of a PDF report and reports, for each, whether it is a measurement archive (RAA) holding
/// measurement files (RAE).
/// </summary>
public static class PdfImporter
{
    #region Methods

    /// <summary>
    /// Looks through the PDF's embedded attachments. Each attachment is reported as <c>"progress"</c> with what it
    /// carries, or as <c>"error"</c> when it cannot be read.
    /// </summary>
    /// <param name="filePath">The PDF file.</param>
    /// <param name="cancellationToken">Stops the import between attachments.</param>
    /// <param name="progress">Told the share (0 to 1) of attachments looked at.</param>
    /// <param name="report">Told, per attachment: the message type, what it carries, the attachment and an error text.</param>
    /// <returns>Whether an attachment with measurement data was found (false when cancelled).</returns>
    public static Task<bool> Run(
        string filePath,
        CancellationToken cancellationToken,
        Action<double>? progress = null,
        Action<string, MessageHasMeasurementDataFlags, PdfImportDocument, string?>? report = null)
    {
        return Task.Run(() =>
        {
            using var document = PdfReader.Open(filePath, PdfDocumentOpenMode.Import);
            var attachments = ReadAttachments(document);
            var found = false;

            for (var index = 0; index < attachments.Count; index++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                var (name, data) = attachments[index];
                var meta = new PdfImportDocument(name);
                try
                {
                    var flags = Inspect(data);
                    found |= flags.HasFlag(MessageHasMeasurementDataFlags.MeasurementData);
                    report?.Invoke("progress", flags, meta, null);
                }
                catch (InvalidDataException exception)
                {
                    report?.Invoke("error", MessageHasMeasurementDataFlags.Attachment | MessageHasMeasurementDataFlags.Archive, meta, exception.Message);
                }

                progress?.Invoke((index + 1d) / attachments.Count);
            }

            return found;
        }, cancellationToken);
    }

    /// <summary>What an attachment carries: an archive, and RAE files (gzip streams) in it.</summary>
    /// <exception cref="InvalidDataException">The attachment looks like an archive but cannot be read.</exception>
    private static MessageHasMeasurementDataFlags Inspect(byte[] data)
    {
        var flags = MessageHasMeasurementDataFlags.Attachment;
        if (data.Length < 4 || data[0] != (byte)'P' || data[1] != (byte)'K')
        {
            return flags;
        }

        flags |= MessageHasMeasurementDataFlags.Archive;
        using var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
        foreach (var entry in archive.Entries.Where(entry => entry.Name.EndsWith(".rae", StringComparison.OrdinalIgnoreCase)))
        {
            using var stream = entry.Open();
            if (stream.ReadByte() == 0x1f && stream.ReadByte() == 0x8b)
            {
                flags |= MessageHasMeasurementDataFlags.MeasurementData;
            }
        }

        return flags;
    }

    /// <summary>The name and bytes of every file in the PDF's embedded-files name tree.</summary>
    private static List<(string Name, byte[] Data)> ReadAttachments(PdfDocument document)
    {
        var attachments = new List<(string, byte[])>();
        var names = document.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles")?.Elements.GetArray("/Names");
        if (names is null)
        {
            return attachments;
        }

        for (var index = 0; index + 1 < names.Elements.Count; index += 2)
        {
            var name = names.Elements.GetString(index);
            if (names.Elements.GetDictionary(index + 1)?.Elements.GetDictionary("/EF")?.Elements.GetDictionary("/F") is { Stream: not null } file)
            {
                attachments.Add((name, file.Stream.UnfilteredValue));
            }
        }

        return attachments;
    }

    #endregion
}
