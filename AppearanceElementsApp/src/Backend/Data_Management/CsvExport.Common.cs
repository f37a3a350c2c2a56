/*
 * Exports measurements from a vault to a delimited text file and, on request, saves each
 * measurement's images and 3D plot data as separate files. SaveToCsv pages through the matching
 * metadata ten records at a time and converts each measurement with a function the caller
 * supplies. It writes the collected rows to a temporary file using a class map the caller
 * supplies. RemovedEmptyColumns then rewrites that file to the final path, dropping columns that
 * are blank in every row. If files are requested, a second paging pass hands each converted object
 * to GenerateResourceFilesAndImages. BuildCulture, ToDelimiterChar and ToEncoding turn the export
 * options into the settings used for both writing and rewriting.
 */
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.UI.Windows.ExportWindow;
using CsvHelper;
using CsvHelper.Configuration;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CsvConfiguration = CsvHelper.Configuration.CsvConfiguration;

namespace AppearanceElementsApp.Backend.Data_Management
{
    internal static class CsvExportBase
    {
        /// <summary>
        /// These columns survive the empty-column pass even when every row leaves them blank; they
        /// are matched by exact header name.
        /// </summary>
        private static readonly string[] _columnsToKeep = { "SourceIdentifier", "Sample", "Batch", "Module", "Comments" };

        /// <summary>
        /// Returns false if cancellation is seen in either pass or if an exception occurs after the
        /// row collection. Exceptions thrown while the rows are being collected are not caught here
        /// and reach the caller.
        /// </summary>
        internal static async Task<bool> SaveToCsv<TResult>(
                                                string path,
                                                string csvFilename,
                                                IVaultService vaultService,
                                                string vaultIdentifier,
                                                Expression<Func<MeasurementMeta, bool>> searchPredicate,
                                                Expression<Func<MeasurementMeta, object>> orderPredicate,
                                                bool exportFiles,
                                                CsvDelimiter delimiter,
                                                CsvTimeFormat timeFormat,
                                                CsvDecimalSeparator decimalSeparator,
                                                CsvFileEncoding fileEncoding,
                                                Func<MeasurementComponentMetaTuple, bool, TResult> convertFn,
                                                Func<CultureInfo, CsvDateTimeConverter, ClassMap<TResult>> classMapFactory,
                                                Func<TResult, string> getSourceId,
                                                Func<TResult, string> getBatch,
                                                Action<double, int> progressUpdate,
                                                CancellationToken cancellationToken)
        {
            // Attachments go in a folder next to the table, named after it. csvFilename is used
            // unchanged for the table path, so any extension must already be part of it.
            string attachmentsFolder = Path.Combine(path, csvFilename + "-Resources");
            string tempFile = Path.GetTempFileName();
            string baseFilePath = Path.Combine(path, csvFilename);

            // The count sets both the paging bound and the progress denominator.
            int totalMetas = await vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);
            var resultList = new List<TResult>();

            // Pages of 10: with 25 matches the offsets are 0, 10 and 20, and the last page holds 5
            // metas.
            for (int i = 0; i < totalMetas; i += 10)
            {
                var metas = await vaultService.GetMeasurementsMetas(vaultIdentifier, searchPredicate, orderPredicate, true, i, 10);

                int j = 0;
                foreach (var meta in metas)
                {
                    // Checked once per meta, so a cancellation here returns before anything is
                    // written to the output path.
                    if (cancellationToken.IsCancellationRequested)
                        return false;

                    j++;
                    // Metas without a measurement identifier produce no row, but they still
                    // advance the progress count.
                    if (meta.MeasurementIdentifier != null)
                    {
                        var comp = new MeasurementComponentMetaTuple
                        {
                            Meta = meta,
                            Component = await vaultService.GetMeasurement(vaultIdentifier, meta.MeasurementIdentifier, false)
                        };

                        // The false flag and the measurement fetched with false mark this as the
                        // table pass; a null result drops the row.
                        var dto = convertFn(comp, false);
                        if (dto != null) 
                            resultList.Add(dto); 
                    }

                    // Example: i = 10, j = 3, total 25 gives 0.52. The second argument is 0 for
                    // this pass and 1 for the file pass.
                    progressUpdate((double)(i + j) / totalMetas, 0);
                }

            }

            try
            {
                CultureInfo culture = BuildCulture(decimalSeparator);
                char delimiterChar = ToDelimiterChar(delimiter);
                Encoding encoding = ToEncoding(fileEncoding);

                // Only Iso8601Local selects local time; every other format writes UTC.
                CsvDateTimeConverter dateConverter =
                    timeFormat == CsvTimeFormat.Iso8601Local
                    ? CsvDateTimeConverter.ForLocal()
                    : CsvDateTimeConverter.ForUtc();

                // The same culture goes into the writer configuration and the class map, so
                // numbers use the chosen decimal separator.
                var config = new CsvConfiguration(culture)
                {
                    Delimiter = delimiterChar.ToString()
                };
                await using (var writer = new StreamWriter(tempFile, false, encoding))
                {
                    await using (var csv = new CsvWriter(writer, config))
                    {
                        // The class map has to be registered before WriteRecordsAsync, because it
                        // decides which columns are written and how they are formatted.
                        csv.Context.RegisterClassMap(
                            classMapFactory(culture, dateConverter)
                        );

                        await csv.WriteRecordsAsync(resultList, cancellationToken);
                        // Flushing and leaving this block push all rows to disk before the
                        // temporary file is read again by path.
                        await csv.FlushAsync();
                    }

                    // The final file at baseFilePath is produced only by this rewrite; the
                    // temporary file is removed afterwards.
                    await RemovedEmptyColumns(tempFile, baseFilePath, delimiterChar, encoding);
                    File.Delete(tempFile);

                    // Reports the table as complete before the optional file pass starts.
                    progressUpdate(1, 0);

                    if (!exportFiles)
                        return true;

                    // The rows are no longer needed. The second pass repeats the same query and
                    // paging, and fetches measurements with the flag set to true.
                    resultList.Clear();

                    for (int i = 0; i < totalMetas; i += 10)
                    {
                        var metas = await vaultService.GetMeasurementsMetas(vaultIdentifier, searchPredicate, orderPredicate, true, i, 10);

                        int j = 0;
                        foreach (var meta in metas)
                        {
                            if (cancellationToken.IsCancellationRequested)
                                return false;

                            j++;
                            if (meta.MeasurementIdentifier != null)
                            {
                                var comp = new MeasurementComponentMetaTuple
                                {
                                    Meta = meta,
                                    Component = await vaultService.GetMeasurement(vaultIdentifier, meta.MeasurementIdentifier, true)
                                };

                                var dto = convertFn(comp, true);
                                if (dto != null)
                                    await GenerateResourceFilesAndImages(attachmentsFolder, getSourceId(dto), getBatch(dto), dto as object);
                            }

                            progressUpdate((double)(i + j) / totalMetas, 1);
                        }

                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; the caller sees nothing but false.
                Serilog.Log.Error("Saving Error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses reflection over the object's public properties. Files are placed under
        /// attachmentsFolder/batch/sourceId; for example, an empty batch with source "S1" gives
        /// …/NoBatch/S1/Images and …/NoBatch/S1/ResFiles.
        /// </summary>
        internal static async Task GenerateResourceFilesAndImages(string attachmentsFolder, string sourceId, string batch, object compositeResult)
        {
            string resultFolder = Path.Combine(attachmentsFolder, !string.IsNullOrEmpty(batch) ? batch : "NoBatch", sourceId);
            string imagesFolder = Path.Combine(resultFolder, "Images");
            if (!Directory.Exists(imagesFolder)) 
                Directory.CreateDirectory(imagesFolder);

            var properties = compositeResult.GetType().GetProperties();

            // Matches the property type exactly, so a property declared as BitmapSource is not
            // picked up. Each value must be a BitmapSource, because the cast below throws for any
            // other ImageSource.
            foreach (var property in properties.Where(x => x.PropertyType == typeof(ImageSource)))
            {
                var value = property.GetValue(compositeResult) as ImageSource;
                if (value == null)
                    continue;

                // Freezing makes the image read-only so it can be encoded from any thread.
                if(!value.IsFrozen)
                    value.Freeze();

                // FileMode.Create overwrites an existing file, so exporting again replaces images
                // with the same name.
                await using (var fileStream = new FileStream(Path.Combine(imagesFolder, property.Name + ".png"), FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create((BitmapSource)value));
                    encoder.Save(fileStream);
                }
            }

            foreach (var property in properties.Where(x => x.PropertyType == typeof(List<ImageSource>)))
            {
                var values = property.GetValue(compositeResult) as List<ImageSource>;
                if (values == null)
                    continue;
                // The index also advances for null entries, so file names keep their list
                // positions; with a null at index 1 the files are _0 and _2.
                int i = 0;
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (!value.IsFrozen)
                            value.Freeze();

                        await using (var fileStream = new FileStream(Path.Combine(imagesFolder, $"{property.Name}_{i}.png"), FileMode.Create))
                        {
                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)value));
                            encoder.Save(fileStream);
                        }
                    }
                    i++;
                }
            }

            string resFolder = Path.Combine(resultFolder, "ResFiles");
            // Nothing happens if the folder already exists.
            Directory.CreateDirectory(resFolder);

            // Each non-null property of exactly this type is converted and saved as a .res file
            // named after the property.
            foreach (var property in compositeResult.GetType().GetProperties().Where(x => x.PropertyType == typeof(Graphing._3DPlotData)))
            {
                var threedData = property.GetValue(compositeResult) as Graphing._3DPlotData;
                if (threedData != null)
                {
                    ResFileManager.ResFileData res = ResFileManager.Convert_3DPlotData_To_ResFile(threedData);
                    // These header fields are overwritten after conversion and before the file is
                    // saved.
                    res.Header.NumericType = -7;
                    res.Header.ConversionFactor = 1;

                    ResFileManager.SaveFile(Path.Combine(resFolder, property.Name + ".res"), res);
                }
            }
        }

        /// <summary>
        /// Reads the file with the invariant culture and the given delimiter, drops columns that
        /// are blank in every row unless they are kept, and writes the result with the given
        /// encoding. For example, a Notes column holding only "" and " " is removed, while an
        /// all-empty Comments column stays.
        /// </summary>
        internal static async Task RemovedEmptyColumns(string filename, string outputFilename, char delimiter, Encoding encoding)
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString()
            };

            List<IDictionary<string, object>> recordList;

            using (var reader = new StreamReader(filename))
            using (var csv = new CsvReader(reader, config))
            {
                // The rows are materialised here because the reader has to be fully read before it
                // is disposed.
                var records = csv.GetRecords<dynamic>().ToList();
                recordList = records.Cast<IDictionary<string, object>>().ToList();

                // A column is removed only if every row lacks it, holds null, or holds whitespace,
                // and its name is not in the keep list.
                var columnsToRemove = recordList
                    .SelectMany(dict => dict.Keys) // Flatten the list of keys across all rows
                    .Distinct()
                    .ToList()
                    .Where(column => recordList.All(record => !_columnsToKeep.Contains(column) && (!record.ContainsKey(column) || record[column] == null || string.IsNullOrWhiteSpace(record[column]?.ToString()))))
                    .ToList();

                foreach (var record in recordList)
                {
                    foreach (var column in columnsToRemove)
                    {
                        record.Remove(column);
                    }
                }

                var configWriter = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = delimiter.ToString()
                };

                await using (var writer = new StreamWriter(outputFilename, false, encoding))
                await using (var csvWriter = new CsvWriter(writer, configWriter))
                {
                    // With no rows, the output file is still created but receives no header.
                    if (recordList.Count == 0)
                        return;

                    // All rows share the same keys after removal, so the header taken from the
                    // first row fits every row.
                    await csvWriter.WriteRecordsAsync(recordList);
                }
            }
        }

        internal static CultureInfo BuildCulture(CsvDecimalSeparator decimalSeparator)
        {
            // The invariant culture is read-only, so a clone is changed instead. Only the decimal
            // separators change; all other number settings stay invariant.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();

            if (decimalSeparator == CsvDecimalSeparator.Comma)
            {
                culture.NumberFormat.NumberDecimalSeparator = ",";
                culture.NumberFormat.CurrencyDecimalSeparator = ",";
            }

            return culture;
        }

        internal static char ToDelimiterChar(CsvDelimiter delimiter)
        {
            switch (delimiter)
            {
                case CsvDelimiter.Semicolon:
                    return ';';
                case CsvDelimiter.Tab:
                    return '\t';
                default:
                    // Comma and any unlisted value both map to a comma.
                    return ',';
            }
        }

        internal static Encoding ToEncoding(CsvFileEncoding fileEncoding)
        {
            // Only Utf8Bom writes the byte order mark; every other value gives UTF-8 without one.
            if (fileEncoding == CsvFileEncoding.Utf8Bom)
                return new UTF8Encoding(encoderShouldEmitUTF8Identifier: true);

            return new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        }
    }
}
