// Stand-in for Ometrix.Services.OmetrixBridgeService of the maker's Ometrix libraries: opens the Ometrix viewer
// on a measurement bundle. The viewer is a separate program that is not here, so nothing opens.
using System.Diagnostics;

namespace Ometrix.Services;

/// <summary>Opens the Ometrix viewer on a bundle; without the viewer, the request is checked and ends at once.</summary>
public class OmetrixBridgeService
{
    #region Methods

    /// <summary>Opens the viewer on a bundle, as if the user closed it straight away.</summary>
    /// <param name="bundleId">The bundle to show.</param>
    /// <param name="title">The viewer window's title.</param>
    /// <param name="config">How to open it.</param>
    public Task Open(string bundleId, string title, OmetrixBridgeConfig config)
    {
        ArgumentException.ThrowIfNullOrEmpty(bundleId);
        ArgumentNullException.ThrowIfNull(config);
        Trace.TraceWarning("The Ometrix viewer is not installed: \"{0}\" was not opened on bundle {1}.", title, bundleId);
        return Task.CompletedTask;
    }

    #endregion Methods
}
