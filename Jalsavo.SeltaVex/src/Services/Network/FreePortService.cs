using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Jalsavo.SeltaVex.Services.Network;

/// <summary>
/// Tries each preferred port by binding it on 127.0.0.1 and releasing it at once; a port in use is replaced
/// by one the system assigns, and no port is picked twice.
/// </summary>
public class FreePortService : IFreePortService
{
    public PortReservation ReserveLoopbackPorts(int[] preferredPorts)
    {
        List<PortSelection> selections = [];
        StringBuilder failures = new();

        foreach (int preferredPort in preferredPorts)
        {
            string conflict = "";
            int? port = null;

            // A preferred port already chosen for an earlier entry is not bound again and goes to
            // a system-assigned port.
            if (selections.All(s => s.Port != preferredPort))
            {
                port = TryBind(preferredPort, out conflict);
            }
            else
            {
                conflict = $"Port {preferredPort} is already picked for another service.";
            }

            // The system assigns a free port; take another if it was picked already
            for (int attempt = 0; port == null && attempt < 10; attempt++)
            {
                // Port 0 makes the system pick a free port; up to 10 tries for one not already
                // chosen.
                int? assigned = TryBind(0, out string error);
                if (assigned == null)
                {
                    failures.AppendLine($"No free port instead of {preferredPort}: {error}");
                    break;
                }

                if (selections.All(s => s.Port != assigned))
                {
                    port = assigned;
                }
            }

            if (port == null)
            {
                // Stops at the first entry without a port; Ports holds only the ones chosen before
                // it.
                return new PortReservation { Success = false, FailureDetails = failures.ToString().Trim(), Ports = selections };
            }

            // An empty conflict means the preferred port itself was taken.
            selections.Add(new PortSelection { Port = port.Value, PreferredPort = preferredPort, PreferredPortConflict = conflict });
        }

        return new PortReservation { Success = true, Ports = selections };
    }

    private static int? TryBind(int port, out string error)
    {
        try
        {
            TcpListener listener = new(IPAddress.Loopback, port);
            listener.Start();
            int bound = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped at once, so nothing holds the port after this returns.
            listener.Stop();
            error = "";
            return bound;
        }
        catch (SocketException ex)
        {
            error = $"Port {port}: {ex.SocketErrorCode} ({ex.Message})";
            return null;
        }
    }
}
