using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;

/// <summary>
/// Checks that the loopback TCP ports given under "ports" (default 45681 and 45680, those of the Aesthetix kernel)
/// are free, by binding each on 127.0.0.1 and releasing it at once.
/// </summary>
public class PortAvailabilityCheck : BaseSystemCheck
{
    public override string Name => "PortAvailabilityCheck";

    public override Task<bool> Initialize()
    {
        //No initialization needed for this check
        return Task.FromResult(true);
    }

    public override Task<(SystemCheckStatus, string?)> Run()
    {
        StringBuilder sb = new();
        var passed = true;
        foreach (string port in Options.GetOptionList("ports", "45681,45680"))
        {
            string? error = int.TryParse(port, out int number) ? TryBind(number) : "not a port number";
            passed = passed && error == null;
            sb.AppendLine(error == null
                ? $"{PassedSymbol} Port {port} is available"
                : $"{FailedSymbol} Port {port} is not available: {error}");
        }

        return Task.FromResult<(SystemCheckStatus, string?)>((Options.ToStatus(passed), sb.ToString().Trim()));
    }

    private static string? TryBind(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        try
        {
            if (OperatingSystem.IsWindows())
            {
                listener.ExclusiveAddressUse = true;
            }

            listener.Start();
            return null;
        }
        catch (SocketException ex)
        {
            return ex.Message;
        }
        finally
        {
            listener.Stop();
        }
    }
}
