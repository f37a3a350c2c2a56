namespace Jalsavo.SeltaVex.Services.Network;

/// <summary>
/// Finds free TCP ports on the loopback interface for programs the application starts.
/// </summary>
public interface IFreePortService
{
    /// <summary>
    /// Picks one free loopback port for each preferred port: the preferred port itself when it is free,
    /// otherwise one the system assigns.
    /// </summary>
    PortReservation ReserveLoopbackPorts(int[] preferredPorts);
}

/// <summary>The ports picked by <see cref="IFreePortService.ReserveLoopbackPorts"/>, in the order asked for.</summary>
public sealed class PortReservation
{
    public bool Success { get; init; }
    public string FailureDetails { get; init; } = "";
    public IReadOnlyList<PortSelection> Ports { get; init; } = [];
}

/// <summary>One picked port and why the preferred one was not taken.</summary>
public sealed class PortSelection
{
    public int Port { get; init; }
    public int PreferredPort { get; init; }
    public bool IsPreferredPort => Port == PreferredPort;
    public string PreferredPortConflict { get; init; } = "";
}
