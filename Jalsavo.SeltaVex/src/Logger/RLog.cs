using System.Linq;
using System.Reflection;
using Jalsavo.SeltaVex.Helpers;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Sinks.SystemConsole.Themes;

namespace Jalsavo.SeltaVex.Logger;

/// <summary>
/// Provides static access to Serilog logging functionality with custom settings.
/// </summary>
public static class RLog
{
    public static string? LogFilename { get; internal set; }
    public static bool IsActive { get; private set; }

    public static void Initialize(RLogOptions options)
    {
        IsActive = true;

        // Create base logger configuration with common settings
        var loggerConfig = new LoggerConfiguration()
            .Enrich.With(new UtcTimestampEnricher())
            .Enrich.WithActivityId()
            .MinimumLevel.Override("Microsoft.AspNetCore", Serilog.Events.LogEventLevel.Warning);

        // Configure based on specified minimum level
        switch (options.MinimumLevel)
        {
            case MinimumLevel.Verbose:
                loggerConfig = loggerConfig.MinimumLevel.Verbose();
                break;
            case MinimumLevel.Debug:
                loggerConfig = loggerConfig.MinimumLevel.Debug();
                break;
            case MinimumLevel.Information:
                loggerConfig = loggerConfig.MinimumLevel.Information();
                break;
            case MinimumLevel.Warning:
                loggerConfig = loggerConfig.MinimumLevel.Warning();
                break;
            case MinimumLevel.Error:
                loggerConfig = loggerConfig.MinimumLevel.Error();
                break;
            case MinimumLevel.Fatal:
                loggerConfig = loggerConfig.MinimumLevel.Fatal();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(options), options.MinimumLevel, "Invalid minimum level.");
        }

        if (options.UseConsole)
        {
            loggerConfig = loggerConfig.WriteTo.Console(
                outputTemplate: "[{UtcTimestampTime} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                theme: AnsiConsoleTheme.Sixteen
            );
        }

        if (options.UseFile && !string.IsNullOrEmpty(options.LogPath))
        {
            loggerConfig = loggerConfig.WriteTo.File(
                path: Path.Combine(options.LogPath, options.LogFilename ?? $"{DateTime.UtcNow:yyyyMMdd-HHmmss}.log"),
                outputTemplate: "[{UtcTimestampDateTime} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                hooks: new LogFileLifecycleHook()
            );
        }

        Log.Logger = loggerConfig.CreateLogger();

        Info("Application start: {AppStart}", System.Diagnostics.Process.GetCurrentProcess().StartTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff zzz"));
        Info("Command line: {CommandLine}", Environment.CommandLine);
        Info("Log filename: {Filename}", LogFilename ?? "");

        try
        {
            Info("Version: {Version}", GetCurrentVersion());

            // Get OS information
            OperatingSystem os = Environment.OSVersion;
            string os_info = $"{os.Platform}, {os.Version}, {(!String.IsNullOrEmpty(os.ServicePack) ? " (" + os.ServicePack + "), " : "")}{(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}";
            Info("Operating System: {OS} ({OsInfo})", SystemHelper.GetOsInfoWindows(), os_info);

            // Network/machine information
            Info("Machine name: {MachineName}", Environment.MachineName);
            Info("Hardware ID: {HardwareId}", SystemHelper.GetUniqueHardwareId() ?? "---");

            // User and system information
            Info("User name: {UserName} ({UserDomainName})", Environment.UserName, Environment.UserDomainName);
            Info("Company: {Company}", SystemHelper.GetCompanyName());
            Info("Privileged: {Privileged}", Environment.IsPrivilegedProcess);

            // TickCount64, TimeSpan.FromMilliseconds
            Info("System uptime: {Uptime}", TimeSpan.FromMilliseconds(System.Environment.TickCount64));

            // Get hardware information
            Info("Processor: {CPU} ({Count} processors)",  SystemHelper.GetProcessorInfoWindows(), Environment.ProcessorCount);
            Info("RAM: {RAM:F1} GiB (working set {WorkingSet:F1} GiB)", SystemHelper.GetRamInfoWindows(), Environment.WorkingSet / 1073741824.0);
            Info("Free Memory: {FreeMemory:F1} GiB", SystemHelper.GetFreeMemoryWindows());
            Info("AV software: {AntiVirusSoftware}", SystemHelper.GetAntivirusName());

            // Language/culture information
            Info("System language: {Language} - {CultureName}", System.Globalization.CultureInfo.CurrentUICulture.DisplayName,
                System.Globalization.CultureInfo.CurrentCulture.DisplayName);
            Info("Decimal separator: {Separator}", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            string groupSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator.Select(c => $"\\u{(int)c:X4}").Aggregate("", (current, separator) => current + separator);

            Info("Group separator: {Separator}", groupSeparator);

            // GPU information
            Info("GPU: {Gpu}", SystemHelper.GetGpuInfo());

            // .NET runtime information
            Info("Runtime version: {Version}", Environment.Version);

            // Directory locations
            Dictionary<string, string> paths = new()
            {
                { "Current directory", Environment.CurrentDirectory },
                { "Local application data", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) },
                { "Temp path", System.IO.Path.GetTempPath() },
            };

            int pathPaddingLength = paths.Keys.Max(key => key.Length);

            foreach (var (path, pathInfo) in paths)
            {
                Info("{Path}:{Spaces} {PathInfo}", path, new string(' ', pathPaddingLength - path.Length), pathInfo);
            }

            // Log drive information for all relevant paths
            var drivePathsToCheck = paths.Values.Select(System.IO.Path.GetPathRoot).Distinct().Where(p => !string.IsNullOrEmpty(p)).ToList();

            foreach (var root in drivePathsToCheck)
            {
                DriveInfo di = new(root!);
                Info("Disk {Root}: {UserFree} free to user ({UserFreePercent}), {Free} total free ({FreePercent}), {Total} disk total", root.Replace(@":\", ""),
                    $"{di.AvailableFreeSpace / 1048576:N0} MiB", $"{(double)di.AvailableFreeSpace / di.TotalSize:P1}",
                    $"{di.TotalFreeSpace / 1048576:N0} MiB", $"{(double)di.TotalFreeSpace / di.TotalSize:P1}", $"{di.TotalSize / 1048576:N0} MiB");
            }

            // Build configuration
#if RELEASE
            Info("Build configuration: Release");
#else
            Info("Build configuration: Debug");
#endif
            Info("Debugger attached: {Attached}", System.Diagnostics.Debugger.IsAttached ? "yes" : "no");
            Info("GC Total Memory: {Memory} KiB", System.GC.GetTotalMemory(false) / 1024);
            Info("GC Latency Mode: {Mode}", System.Runtime.GCSettings.LatencyMode);
            Info("GC Server: {IsServer}", System.Runtime.GCSettings.IsServerGC);
        }
        catch (Exception ex)
        {
            Error(ex, "Unable to load system information.");
        }
    }

    public static void Close()
    {
        Info("Log closed.");
        IsActive = false;
        Log.CloseAndFlush();
    }

    private static string GetCurrentVersion()
    {
        Assembly? assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        string version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? assembly.GetName().Version?.ToString() ?? "0.0.0";
        if (version == "0.0.0")
        {
            version = "0.0.0+devmachine";
        }

        // Split off anything after the '+' sign
        string[]? versionParts = version.Split("+");
        string[]? versionNumbers = versionParts.First().Split(".");
        version = $"{versionNumbers[0]}.{versionNumbers[1]}.{versionNumbers[2]}";

        if (versionParts.Length > 1)
        {
            version += $"+{versionParts[1]}";
        }

        return version;
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Info(string messageTemplate, params object[] values)
    {
        Log.Information(messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Info(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Information(exception, messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Warning(string messageTemplate, params object[] values)
    {
        Log.Warning(messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Debug(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Debug(exception, messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Debug(string messageTemplate, params object[] values)
    {
        Log.Debug(messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Warning(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Warning(exception, messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Error(string messageTemplate, params object[] values)
    {
        Log.Error(messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Error(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Error(exception, messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Fatal(string messageTemplate, params object[] values)
    {
        Log.Fatal(messageTemplate, values);
    }

    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Fatal(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Fatal(exception, messageTemplate, values);
    }
}
