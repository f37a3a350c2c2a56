using Quartz.Logging;
using Serilog.Context;
using LogContext = Serilog.Context.LogContext;

namespace AppearanceElementsApp.Business.Services.Scheduling;

public partial class SchedulingLogProvider
{
    /// <summary>Adds a property to the log events written while the returned scope is open.</summary>
    public IDisposable OpenMappedContext(string key, object value, bool destructure = false) =>
        LogContext.PushProperty(key, value, destructure);

    /// <summary>Adds a nested context message to the log events written while the returned scope is open.</summary>
    public IDisposable OpenNestedContext(string message) =>
        LogContext.PushProperty("NestedContext", message);
}
