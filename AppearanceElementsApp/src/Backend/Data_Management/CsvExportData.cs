/*
 * Exports the vault measurements that match a search predicate to files on disk. The CSV export
 * reads the matching metadata in pages of ten and converts each measurement into a
 * CompositeResult. It writes all the results to a temporary CSV, then RemovedEmptyColumns copies
 * that file to the chosen name without the columns that are blank in every row. If requested, a
 * second pass fetches each measurement again and writes its PNG images and .res files into
 * per-result folders through GenerateResourceFilesAndImages. The XYZ export makes a single pass
 * and writes a .xyz file for each 3D plot property. Both exports report progress as a fraction
 * plus a pass index, and return false on cancellation or error.
 */
using AppearanceElementsApp.Business.Converters;
using AppearanceElementsApp.Business.Factories;
using AppearanceElementsApp.Business.Services.Vault;
using AppearanceElementsApp.Models;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Serilog;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reflection.Metadata;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppearanceElementsApp.Backend.Data_Management;

public static class CsvExportData
{
    /// <summary>
    /// Header names that RemovedEmptyColumns keeps even when every row is blank in that column.
    /// </summary>
    private static readonly string[] _columnsToKeep = { "SourceIdentifier", "Sample", "Batch", "Module", "Comments" };

    public static async Task<bool> SaveCompositeResultsToCsv(string path, string csvFilename, IVaultService vaultService, string vaultIdentifier, Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate, bool exportFiles, Action<double, int> progressUpdate, CancellationToken cancellationToken)
    {
        bool success;
        // For csvFilename "run.csv" the resources go to path/run.csv-Resources.
        string attachmentsFolder = Path.Combine(path, $"{csvFilename}-Resources");
        // GetTempFileName creates an empty file and returns its path; the full CSV is written here
        // first and only the filtered copy reaches outputFilename.
        string tempFilename = Path.GetTempFileName();
        string outputFilename = Path.Combine(path, csvFilename);

        // The count bounds both paging loops and is the denominator of every progress fraction.
        int totalCount = await vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);
        List<CompositeResult> compositeResults = new List<CompositeResult>();

        ////first pass to save the CSV without the images and res files
        for (int page = 0; page < totalCount; page += 10)
        {
            // Each request passes the loop variable and a size of 10, in ascending order by
            // orderPredicate.
            var results = await vaultService.GetMeasurementsMetas(vaultIdentifier, searchPredicate, orderPredicate, ascending: true, page, 10);
            int i = 0;
            foreach (var result in results)
            {
                // Cancellation here returns before any CSV has been written.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // i counts every meta, including skipped ones, so progress still advances for
                // metas without an identifier.
                i++;
                if (result.MeasurementIdentifier is not null)
                {
                    var measurementMetaTuple = new MeasurementComponentMetaTuple();
                    measurementMetaTuple.Meta = result;
                    measurementMetaTuple.Component = await vaultService.GetMeasurement(vaultIdentifier, result.MeasurementIdentifier, false);
                    // Conversion can return null; those measurements produce no CSV row.
                    var convertedResult = MeasurementComponentToResultConverter.ConvertToResult(measurementMetaTuple.Meta, measurementMetaTuple.Component, false);
                    if (convertedResult is not null)
                    {
                        compositeResults.Add(convertedResult);
                    }
                }

                // Pass 0 progress; with page 10, i 3 and totalCount 25 this reports 13/25 = 0.52.
                progressUpdate((page + i) / (double)totalCount, 0);
            }
        }

        // Only the writing stage and the second pass are inside this try, so exceptions from the
        // first pass reach the caller.
        try
        {
            // Reads CsvHelper configuration attributes declared on CompositeResult, using
            // invariant culture so numbers do not depend on the machine locale.
            var csvConfig = CsvConfiguration.FromAttributes<CompositeResult>(CultureInfo.InvariantCulture);
            using (var writer = new StreamWriter(tempFilename))            
            await using (var csv = new CsvWriter(writer, csvConfig))
            {
                // The class map decides which CompositeResult members become columns and what they
                // are called.
                csv.Context.RegisterClassMap<CsvExportDataMap>();

                // The T and Z are literals in the format, so the stored value is written without
                // time-zone conversion; nullable dates need their own entry on the next line.
                csv.Context.TypeConverterOptionsCache.AddOptions<DateTime>(new TypeConverterOptions { Formats = new[] { "yyyy-MM-dd\\THH:mm:ss\\Z" } });
                csv.Context.TypeConverterOptionsCache.AddOptions<DateTime?>(new TypeConverterOptions { Formats = new[] { "yyyy-MM-dd\\THH:mm:ss\\Z" } });

                await csv.WriteRecordsAsync(compositeResults, cancellationToken);
                // Flushing before the writers are disposed leaves the temp file complete before
                // RemovedEmptyColumns reads it.
                await csv.FlushAsync();
            }
            
            ///remove then the empty columns
            await RemovedEmptyColumns(tempFilename, outputFilename);
            File.Delete(tempFilename);

            // Marks pass 0 complete, whatever exportFiles is.
            progressUpdate(1, 0);

            //now add the resources and images
            if (exportFiles)
            {
                // The second pass does not collect results; each converted result is written to
                // disk and then dropped.
                compositeResults.Clear();
                for (int page = 0; page < totalCount; page += 10)
                {
                    var results = await vaultService.GetMeasurementsMetas(vaultIdentifier, searchPredicate, orderPredicate, ascending: true, page, 10);
                    int i = 0;
                    foreach (var result in results)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        i++;
                        if (result.MeasurementIdentifier is not null)
                        {
                            var measurementMetaTuple = new MeasurementComponentMetaTuple();
                            measurementMetaTuple.Meta = result;
                            // Unlike the first pass, this fetch and the conversion below pass
                            // true, which the image and .res export depends on.
                            measurementMetaTuple.Component = await vaultService.GetMeasurement(vaultIdentifier, result.MeasurementIdentifier, true);
                            var convertedResult = MeasurementComponentToResultConverter.ConvertToResult(measurementMetaTuple.Meta, measurementMetaTuple.Component, exportFiles);
                            if (convertedResult is not null)
                            {
                                // Awaited one result at a time, so the files are written
                                // sequentially.
                                await CsvExportData.GenerateResourceFilesAndImages(attachmentsFolder, convertedResult);
                            }
                        }

                        // Pass index 1 lets the caller show attachment progress separately from
                        // the CSV pass.
                        progressUpdate((page + i) / (double)totalCount, 1);
                    }
                }

            }

            success = true;
            return success;
        }
        catch (Exception ex)
        {
            // Only the message is logged; the method then returns false.
            Log.Error("Saving Error: " + ex.Message);            
        }

        success = false;
        return success;
    }

    /// <summary>
    /// Writes files under attachmentsFolder/&lt;Batch or NoBatch&gt;/&lt;SourceId&gt;/, with Images
    /// and ResFiles subfolders. Reflection over the result's public properties finds the values to
    /// export, and a property is picked only when its declared type matches exactly.
    /// </summary>
    private static async Task GenerateResourceFilesAndImages(string attachmentsFolder, CompositeResult compositeResult)
    {
        // A null or empty Batch is filed under "NoBatch".
        string batchName = !string.IsNullOrEmpty(compositeResult.Batch) ? compositeResult.Batch : "NoBatch";
        string mainFolderPath = Path.Combine(attachmentsFolder, batchName, compositeResult.SourceId);
        string imagesFolderPath = Path.Combine(mainFolderPath, "Images");
        // CreateDirectory also creates any missing parent folders, such as the batch folder.
        if (!Directory.Exists(imagesFolderPath))
        {
            Directory.CreateDirectory(imagesFolderPath);
        }

        var properties = compositeResult.GetType().GetProperties();
        // Only properties declared as ImageSource match; a property declared as BitmapSource or
        // another subtype is skipped.
        var imageSourceProperties = properties.Where(x => x.PropertyType == typeof(ImageSource)).ToArray();
        for (int i = 0; i < imageSourceProperties.Length; i++)
        {
            var property = imageSourceProperties[i];
            var imageSource = property.GetValue(compositeResult) as ImageSource;
            if (imageSource is not null)
            {
                // Freezing makes the image read-only and usable from any thread; Freeze throws for
                // an image that cannot be frozen, and the exception ends up in the caller's catch.
                if (!imageSource.IsFrozen)
                {
                    imageSource.Freeze();
                }

                // FileMode.Create overwrites an existing file with the same property name.
                await using (FileStream stream = new FileStream(Path.Combine(imagesFolderPath, $"{property.Name}.png"), FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    // The cast throws for an ImageSource that is not a BitmapSource.
                    encoder.Frames.Add(BitmapFrame.Create((BitmapSource)imageSource));
                    encoder.Save(stream);
                }
            }
        }

        properties = compositeResult.GetType().GetProperties();
        // Only properties declared exactly as List<ImageSource> match; other collection types are
        // not exported.
        imageSourceProperties = properties.Where(x => x.PropertyType == typeof(List<ImageSource>)).ToArray();
        for (int i = 0; i < imageSourceProperties.Length; i++)
        {
            var property = imageSourceProperties[i];
            var imageSources = property.GetValue(compositeResult) as List<ImageSource>;
            if (imageSources is not null)
            {
                int j = 0;
                foreach (var imageSource in imageSources)
                {
                    if (imageSource is not null)
                    {
                        if (!imageSource.IsFrozen)
                        {
                            imageSource.Freeze();
                        }

                        // j follows the list position rather than the count of saved images; for
                        // [a, null, c] the files are _0 and _2.
                        var jString = j.ToString();

                        await using (FileStream stream = new FileStream(Path.Combine(imagesFolderPath, $"{property.Name}_{jString}.png"), FileMode.Create))
                        {
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)imageSource));
                            encoder.Save(stream);
                        }
                    }

                    j++;
                }
            }
        }

        var resFilesFolderPath = Path.Combine(mainFolderPath, "ResFiles");
        // The ResFiles folder is created even when the result has no 3D plot data.
        Directory.CreateDirectory(resFilesFolderPath);
        var plot3DProperties = compositeResult.GetType().GetProperties().Where(x => x.PropertyType == typeof(_3DPlotData)).ToArray();
        foreach (var plot3DProperty in plot3DProperties)
        {
            var plot3DData = plot3DProperty.GetValue(compositeResult) as _3DPlotData;
            if (plot3DData is not null)
            {
                var resFileData = ResFileManager.Convert_3DPlotData_To_ResFile(plot3DData);
                // Sets these two header fields on the converted data just before saving, replacing
                // the converter's values.
                resFileData.Header.NumericType = -7;
                resFileData.Header.ConversionFactor = 1.0d;
                ResFileManager.SaveFile(Path.Combine(resFilesFolderPath, $"{plot3DProperty.Name}.res"), resFileData);
            }
        }
    }

    /// <summary>
    /// Loads the whole CSV into memory, drops columns that are blank in every row unless they are
    /// listed in _columnsToKeep, and writes the remaining records to outputFilename.
    /// </summary>
    private static async Task RemovedEmptyColumns(string filename, string outputFilename)
    {
        using (var reader = new StreamReader(filename))
        using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
        {
            // CsvHelper's dynamic records are ExpandoObjects, which implement IDictionary<string,
            // object>, so keys can be removed per row.
            var records = csv.GetRecords<dynamic>().ToList();
            var recordList = records.Cast<IDictionary<string, object>>().ToList();

            // Identify columns with all empty values
            var columnsToRemove = recordList
                .SelectMany(dict => dict.Keys)
                .Distinct()
                .ToList()
                .Where(column => recordList.All(record => 
                !_columnsToKeep.Contains(column) && (!record.ContainsKey(column) || record[column] == null || string.IsNullOrWhiteSpace(record[column]?.ToString()))))
                .ToList();

            // Remove these columns from the records
            foreach (var record in recordList)
            {
                foreach (var column in columnsToRemove)
                {
                    // Removing from every row keeps the rows consistent, since the written header
                    // comes from the record keys.
                    record.Remove(column);
                }
            }

            using (var writer = new StreamWriter(outputFilename))
            await using (var csvWriter = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {                
                // Write records to the output file
                if (recordList.Count > 0)
                {
                    // With no records nothing is written, so the output file is created empty.
                    await csvWriter.WriteRecordsAsync(recordList);
                }
            }
        }
    }

    /// <summary>
    /// Writes one .xyz file per non-null 3D plot property of each matching measurement into
    /// selectedPath, creating the folder if needed. Unlike the CSV export, any exception in this
    /// method is caught and turned into false.
    /// </summary>
    public static async Task<bool> SaveCompositeResultsToXyz(string selectedPath, string xyzFilename, IVaultService vaultService, string vaultIdentifier, Expression<Func<MeasurementMeta, bool>> searchPredicate, Expression<Func<MeasurementMeta, object>> orderPredicate, Action<double, int> progressUpdate, CancellationToken cancellationToken)
    {
        bool success;
        string filenameWithoutExtension = Path.GetFileNameWithoutExtension(xyzFilename);

        try
        {
            if (!Directory.Exists(selectedPath))
            {
                Directory.CreateDirectory(selectedPath);
            }

            int totalCount = await vaultService.GetMeasurementsMetaCount(vaultIdentifier, searchPredicate);
          
            for (int page = 0; page < totalCount; page += 10)
            {
                var results = await vaultService.GetMeasurementsMetas(vaultIdentifier, searchPredicate, orderPredicate, ascending: true, page, 10);

                int i = 0;
                foreach (var result in results)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    i++;
                    if (result.MeasurementIdentifier is not null)
                    {
                        var measurementMetaTuple = new MeasurementComponentMetaTuple();
                        measurementMetaTuple.Meta = result;
                        measurementMetaTuple.Component = await vaultService.GetMeasurement(vaultIdentifier, result.MeasurementIdentifier, true);
                        var convertedResult = MeasurementComponentToResultConverter.ConvertToResult(measurementMetaTuple.Meta, measurementMetaTuple.Component, true);
                        if (convertedResult is not null)
                        {
                            var plot3DProperties = convertedResult.GetType().GetProperties().Where(x => x.PropertyType == typeof(_3DPlotData)).ToArray();
                            foreach (var plot3DProperty in plot3DProperties)
                            {
                                var plot3DData = plot3DProperty.GetValue(convertedResult) as _3DPlotData;
                                if (plot3DData is not null)
                                {
                                    // The name is the four-digit padded MeasurementIndex plus
                                    // SourceId; index 7 with SourceId "A1" gives "0007-A1.xyz".
                                    XyzFileFactory.ExportXyzFile(Path.Combine(selectedPath, $"{convertedResult.MeasurementIndex:0000}-{convertedResult.SourceId}.xyz"), plot3DData);
                                }
                            }
                        }
                    }
                    // Reports only pass 0, since this export has a single pass.
                    progressUpdate((page + i) / (double)totalCount, 0);
                }
            }

            success = true;
            return success;
        }
        catch (Exception ex)
        {
            Log.Error("Saving Error: " + ex.Message);
            success = false;
            return success;
        }
    }
}
