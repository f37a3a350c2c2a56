namespace Jalsavo.SeltaVex.Logger;

/// <summary>
/// Configuration options for the RLog initialization process.
/// </summary>
public class RLogOptions
{
    /// <summary>
    /// Gets the minimum log event level to be written.
    /// </summary>
    /// <remarks>
    /// Use this property to specify the minimum level of log events that will be processed by the logger.
    /// Common values include Verbose, Debug, Information, Warning, Error, and Fatal.
    /// </remarks>
    public MinimumLevel MinimumLevel { get; init; }
    
    /// <summary>
    /// Gets a value indicating whether console logging should be enabled.
    /// </summary>
    /// <remarks>
    /// When enabled, log events will be written to the console window.
    /// This is particularly useful during development and debugging.
    /// </remarks>
    public bool UseConsole { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether file logging should be enabled.
    /// </summary>
    /// <remarks>
    /// When enabled, log events will be written to log files.
    /// Requires a valid <see cref="LogPath"/> to be specified.
    /// </remarks>
    public bool UseFile { get; init; } = true;

    /// <summary>
    /// Gets the path where log files should be stored.
    /// </summary>
    /// <remarks>
    /// This path must be specified when <see cref="UseFile"/> is true.
    /// Example: "Logs" or @"C:\ApplicationLogs\MyApp"
    /// </remarks>
    public string? LogPath { get; init; }
    
    /// <summary>
    /// Gets the filename for the log file.
    /// </summary>
    /// <remarks>
    /// If not specified, a timestamp-based filename will be generated automatically.
    /// </remarks>
    public string? LogFilename { get; init; }
}
