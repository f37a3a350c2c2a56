/*
 * Adapts Quartz logging to the app logger. Each logger it returns is a delegate that ignores
 * exception-free calls below Info level or without a message function. Otherwise it formats the
 * message with any parameters and writes it as an error or info entry.
 */
using System;
using Quartz.Logging;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.Scheduling;

public partial class SchedulingLogProvider : ILogProvider
{
    public Logger GetLogger(string name)
    {
        return (level, func, exception, parameters) =>
        {
            // Skip trace and debug logs
            if (exception is null && (level < LogLevel.Info || func is null)) return true;

            // Get message
            var message = func?.Invoke() ?? "no-func";

            // Format message
            if (parameters is not null && parameters.Length > 0)
                try
                {
                    message = string.Format(message, parameters);
                }
                catch (FormatException e)
                {
                    RLog.Warning(e, "Quartz log message '{Message}' could not be formatted.", message);
                    message += " " + string.Join(", ", parameters);
                }

            // Calls that carry an exception are logged as errors at any Quartz level, even trace
            // or debug, because the filter above only skips exception-free calls. A missing
            // message function then shows as "no-func".
            if (exception is not null)
                RLog.Error(exception, "[{Level}] {Message}", level, message);
            else
                RLog.Info("[{Level}] {Message}", level, message);

            return true;
        };
    }
}
