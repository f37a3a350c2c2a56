/*
 * Per-device contract: menu name, firmware discovery, and an upgrade returning an exit code or
 * null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalsavo.FirmwareUpgrade.Devices;

public interface IFirmwareUpgradeDevice
{
    string Name { get; }

    Task<List<FirmwareCandidate>> FindFirmwareAsync();
    Task<int?> UpgradeFirmwareAsync(FirmwareCandidate candidate);
}
