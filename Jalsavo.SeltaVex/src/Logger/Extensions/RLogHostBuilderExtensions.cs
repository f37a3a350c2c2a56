/*
 * Gives IHostBuilder UseRLog overloads that pass each argument unchanged to Serilog's UseSerilog,
 * which registers Serilog as the host's logging provider.
 */
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Extensions.Logging;

namespace Jalsavo.SeltaVex.Logger.Extensions;

public static class RLogHostBuilderExtensions
{
    /// <summary>
    /// With a null logger, Serilog falls back to the static Log.Logger.
    /// </summary>
    public static IHostBuilder UseRLog(
        this IHostBuilder builder,
        ILogger? logger = null,
        bool dispose = false) =>
        builder.UseSerilog(logger, dispose);

    public static IHostBuilder UseRLog(
        this IHostBuilder builder,
        Action<HostBuilderContext, LoggerConfiguration>? configureLogger,
        bool preserveStaticLogger = false,
        bool writeToProviders = false) =>
        builder.UseSerilog(configureLogger, preserveStaticLogger, writeToProviders);

    /// <summary>
    /// The callback also receives the service provider, so logger configuration can resolve
    /// registered services.
    /// </summary>
    public static IHostBuilder UseRLog(
        this IHostBuilder builder,
        Action<HostBuilderContext, System.IServiceProvider, LoggerConfiguration>? configureLogger,
        bool preserveStaticLogger = false,
        bool writeToProviders = false) =>
        builder.UseSerilog(configureLogger, preserveStaticLogger, writeToProviders);
}
