using System.Collections.Generic;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.DeviceServices;

/// <summary>
/// Registry of the device result services alive in the process, so that their
/// running operations can be cancelled on shutdown.
/// </summary>
public static class ResultsServices
{
    private static readonly List<ICancellableResultsService> _live = new();
    private static readonly object _gate = new();

    public static void Register(ICancellableResultsService service)
    {
        lock (_gate)
        {
            // A duplicate registration is ignored, so CancelAll calls each service once.
            if (!_live.Contains(service))
            {
                _live.Add(service);
            }
        }
    }

    public static void CancelAll()
    {
        ICancellableResultsService[] snapshot;
        // The list is copied under the lock and the services are cancelled outside it. A Register
        // made during cancellation does not change the loop.
        lock (_gate)
        {
            snapshot = _live.ToArray();
        }

        foreach (var service in snapshot)
        {
            // A failing service is logged, and the remaining ones are still cancelled.
            try
            {
                service.CancelRunningOperations();
            }
            catch (System.Exception ex)
            {
                RLog.Error(ex, "Cancelling {Service} on shutdown failed.", service.GetType().Name);
            }
        }
    }
}
