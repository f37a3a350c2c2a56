/*
 * Declares export and import over measurement vaults: RAE archive import and export, batched
 * streaming of measurement tuples, CSV and XYZ writers for Aesthetix, ID and Tams results, and
 * Tams map export. Each of these reports progress through a callback and returns success as a
 * bool. IExportRecoveryService handles interrupted exports, and ILicensorSettingsService stores
 * licensor strings.
 */
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.UI.Windows;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Tuples;
using ExportWindow = AppearanceElementsApp.UI.Windows.ExportWindow;

namespace AppearanceElementsApp.Business.Services;

public interface IExportService
{
      
    /// <summary>
    /// Imports a RAE archive into core-vault-app.
    /// </summary>
    /// <param name="filePath">RAE archive file path.</param>
    /// <param name="importMeasurementAsync">Delegate that imports one measurement.</param>
    /// <param name="progressCallback">Overall progress callback</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns><see langword="true"/> if the import completes successfully.</returns>
    Task<bool> ImportRaeArchive(
        string filePath,
        Func<MeasurementMeta, MeasurementComponent, Task> importMeasurementAsync,
        Action<double> progressCallback,
        CancellationToken cancellationToken);
        
    /// <summary>
    /// The progress callback takes a double and an int, the same shape used by every CSV, XYZ and
    /// map export below.
    /// </summary>
    Task<bool> ExportRaeArchive(
        string filePath,
        RaeExportContext context,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken);
        
    /// <summary>
    /// Yields component and meta pairs that match searchPredicate, ordered by orderPredicate and
    /// fetched batchSize at a time (default 10). Both predicates are expression trees rather than
    /// compiled delegates, so an implementation can translate them into a store query.
    /// </summary>
    IAsyncEnumerable<MeasurementComponentMetaTuple> StreamMeasurementTuplesAsync(
        string vaultIdentifier,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, bool>> searchPredicate,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, object>> orderPredicate,
        int batchSize = 10,
        CancellationToken cancellationToken = default);
        
    /// <summary>
    /// All CSV writers share one shape: a path and file name, the vault, filter and sort
    /// expressions, whether to export files too, the delimiter, time format, decimal separator and
    /// encoding enums from ExportWindow, progress, and cancellation.
    /// </summary>
    Task<bool> SaveAesthetixResultsToCsv(
        string path,
        string csvFilename,
        string vaultIdentifier,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, bool>> searchPredicate,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, object>> orderPredicate,
        bool exportFiles,
        ExportWindow.CsvDelimiter delimiter,
        ExportWindow.CsvTimeFormat timeFormat,
        ExportWindow.CsvDecimalSeparator decimalSeparator,
        ExportWindow.CsvFileEncoding fileEncoding,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken);
        
    /// <summary>
    /// Same parameters as the Aesthetix CSV export, applied to ID results.
    /// </summary>
    Task<bool> SaveIdResultsToCsv(
        string path,
        string csvFilename,
        string vaultIdentifier,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, bool>> searchPredicate,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, object>> orderPredicate,
        bool exportFiles,
        ExportWindow.CsvDelimiter delimiter,
        ExportWindow.CsvTimeFormat timeFormat,
        ExportWindow.CsvDecimalSeparator decimalSeparator,
        ExportWindow.CsvFileEncoding fileEncoding,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken);
        
    /// <summary>
    /// XYZ exports take one selected path and no file name or formatting options.
    /// </summary>
    Task<bool> SaveAesthetixResultsToXyz(
        string selectedPath,
        string vaultIdentifier,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, bool>> searchPredicate,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, object>> orderPredicate,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken);
        
    Task<bool> SaveTamsResultsToCsv(
        string path,
        string csvFilename,
        string vaultIdentifier,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, bool>> searchPredicate,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, object>> orderPredicate,
        bool exportFiles,
        ExportWindow.CsvDelimiter delimiter,
        ExportWindow.CsvTimeFormat timeFormat,
        ExportWindow.CsvDecimalSeparator decimalSeparator,
        ExportWindow.CsvFileEncoding fileEncoding,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken);
        
    Task<bool> SaveTamsResultsToXyz(
        string selectedPath,
        string vaultIdentifier,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, bool>> searchPredicate,
        System.Linq.Expressions.Expression<System.Func<MeasurementMeta, object>> orderPredicate,
        Action<double, int> progressUpdate,
        CancellationToken cancellationToken);
        
    /// <summary>
    /// Unlike the other exports, this one takes no cancellation token and works from already-built
    /// plot data for a single band instead of a vault query.
    /// </summary>
    Task<bool> SaveTamsMaps(string folderPath, AppearanceElementsApp.Backend.Data_Management.Graphing._3DPlotData plotData, string band, Action<double, int> progressUpdate);
}

/// <summary>
/// Find lists interrupted exports, FinishArchive completes one at targetPath and returns an int,
/// and Discard drops one.
/// </summary>
public interface IExportRecoveryService
{
    IReadOnlyList<RecoverableExport> Find();

    Task<int> FinishArchive(RecoverableExport export, string targetPath, CancellationToken cancellationToken);

    void Discard(RecoverableExport export);
}

/// <summary>
/// Reads and saves the licensor company and user as plain strings.
/// </summary>
public interface ILicensorSettingsService
{
    string GetLicensorCompany();

    string GetLicensorUser();

    void SaveLicensorSettings(string company, string user);
}
