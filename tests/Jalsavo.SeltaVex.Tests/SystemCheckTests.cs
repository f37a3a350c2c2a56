/*
 * Drives SystemCheckService end to end. A run comes from SpawnSystemCheckRun, checks are added as
 * types with optional SystemCheckOptions (string settings plus an ErrorIsWarning switch), and
 * RunChecks fills run.Results in the order the checks were added. The tests cover a default run
 * built from a list of types, port availability against real loopback sockets, and the version and
 * architecture thresholds. Outcomes depend on the host, so the asserts that hold only off Windows
 * are guarded.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository.ConcreteTests;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Tests;

public class SystemCheckTests
{
    private readonly SystemCheckService _service = new();

    private static SystemCheckOptions With(string key, string value, bool errorIsWarning = false)
    {
        var options = new SystemCheckOptions { ErrorIsWarning = errorIsWarning };
        options.Options[key] = value;
        return options;
    }

    /// <summary>
    /// Each check is named after its type. RunChecks must return true even when checks fail, as the
    /// last test shows, so that value is not the run's pass state.
    /// </summary>
    private async Task<List<SystemCheckResult>> Run(params (Type Check, SystemCheckOptions? Options)[] checks)
    {
        SystemCheckRun run = _service.SpawnSystemCheckRun();
        foreach (var (check, options) in checks)
        {
            _service.AddCheck(run, check, options, check.Name);
        }

        Assert.True(await _service.RunChecks(run));
        return run.Results;
    }

    [Fact]
    public async Task The_view_models_checks_run_to_an_outcome_with_details_and_report_each_step()
    {
        Type[] checks =
        [
            typeof(OperatingSystemCheck), typeof(DotNetRuntimeCheck), typeof(ProcessorArchitectureCheck),
            typeof(Usb3PortInventoryCheck), typeof(UsbPnpInventoryCheck), typeof(UsbStorageAccessCheck),
            typeof(PortAvailabilityCheck), typeof(FirewallCheck), typeof(AntivirusInfoCheck)
        ];
        // This overload builds the run straight from the types, so each check runs with its
        // default options.
        SystemCheckRun run = _service.SpawnSystemCheckRun(checks);
        List<SystemCheckStatus> reported = [];

        await _service.RunChecks(run, result => reported.Add(result.Status));

        // Four reports per check means the callback fires four times for every check during the
        // run.
        Assert.Equal(checks.Length * 4, reported.Count);
        // Every final status must rank at or above Passed in the enum, and every result must carry
        // details.
        Assert.All(run.Results, r => Assert.True(r.Status >= SystemCheckStatus.Passed && !string.IsNullOrEmpty(r.Details)));
        // Results follow the list order, so index 6 is PortAvailabilityCheck, whose default run
        // mentions both of these ports.
        Assert.Contains("45681", run.Results[6].Details);
        Assert.Contains("45680", run.Results[6].Details);
        if (!OperatingSystem.IsWindows())
        {
            // Off Windows the operating system check fails and the USB storage check reports that
            // it cannot run, so the run as a whole does not pass.
            Assert.Equal(SystemCheckStatus.Failed, run.Results[0].Status);
            Assert.Contains("not available on this platform", run.Results[5].Details);
            Assert.False(run.Passed);
        }
    }

    [Fact]
    public async Task A_port_in_use_fails_and_a_free_one_passes()
    {
        // held keeps one port bound for the whole test, while probe only finds a free port and
        // then releases it.
        var held = new TcpListener(IPAddress.Loopback, 0);
        held.Start();
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int freePort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        try
        {
            int busyPort = ((IPEndPoint)held.LocalEndpoint).Port;
            // The first check lists both ports, so the one busy port is enough to fail it; the
            // second lists only the free port and passes.
            var results = await Run(
                (typeof(PortAvailabilityCheck), With("ports", $"{busyPort},{freePort}")),
                (typeof(PortAvailabilityCheck), With("ports", $"{freePort}")));

            Assert.Equal(SystemCheckStatus.Failed, results[0].Status);
            Assert.Contains($"Port {busyPort} is not available", results[0].Details);
            Assert.Equal(SystemCheckStatus.Passed, results[1].Status);
        }
        finally
        {
            held.Stop();
        }
    }

    [Fact]
    public async Task Version_and_architecture_checks_hold_to_their_thresholds_and_a_failure_can_be_a_warning()
    {
        string here = RuntimeInformation.OSArchitecture.ToString();
        // other is always an architecture different from the host's: Arm64 on an x64 host,
        // otherwise x64.
        string other = RuntimeInformation.OSArchitecture == Architecture.X64 ? "Arm64" : "x64";

        // Minimum 10.0 passes and 99.0 fails. The allow list is split on ";" with spaces and
        // letter case ignored, so it passes, while a list of only the other architecture fails.
        // The operating system minimum of 10.0 passes only on Windows. The last entry repeats the
        // failing runtime check, but ErrorIsWarning turns Failed into Warning.
        var results = await Run(
            (typeof(DotNetRuntimeCheck), With("minimum", "10.0")),
            (typeof(DotNetRuntimeCheck), With("minimum", "99.0")),
            (typeof(ProcessorArchitectureCheck), With("allow", $"{other}; {here.ToLowerInvariant()}")),
            (typeof(ProcessorArchitectureCheck), With("allow", other)),
            (typeof(OperatingSystemCheck), With("minimum", "10.0")),
            (typeof(OperatingSystemCheck), With("minimum", "99.0")),
            (typeof(DotNetRuntimeCheck), With("minimum", "99.0", errorIsWarning: true)));

        Assert.Equal(
            [
                SystemCheckStatus.Passed, SystemCheckStatus.Failed,
                SystemCheckStatus.Passed, SystemCheckStatus.Failed,
                OperatingSystem.IsWindows() ? SystemCheckStatus.Passed : SystemCheckStatus.Failed, SystemCheckStatus.Failed,
                SystemCheckStatus.Warning
            ],
            results.Select(r => r.Status));
    }
}
