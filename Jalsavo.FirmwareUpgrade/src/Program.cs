/*
 * Runs the interactive upgrade loop: pick a device, pick one of its firmware candidates,
 * optionally confirm, then run the upgrade and report the outcome. Each menu appends a blank
 * spacer and a final Exit or Back entry; because ConsoleMenu counts only non-empty entries, that
 * last entry comes back as the list's count. Escape leaves the program from the device menu and
 * returns to it from the firmware menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jalsavo.FirmwareUpgrade.Devices;

namespace Jalsavo.FirmwareUpgrade;

public static class Program
{
    public static async Task Main()
    {
        Console.WriteLine();

        var devices = new List<IFirmwareUpgradeDevice>()
        {
            new AesthetixUpgradeDevice()
        };

        while (true)
        {
            // Display available options in the menu
            var options = devices
                .Select(d => d.Name)
                .Append("")
                .Append("Exit")
                .ToList();

            var deviceChoice = ConsoleMenu.Show("Welcome to RIFUS - the Jalsavo Instruments Firmware Upgrade Software.\n\nPlease select a device to upgrade:", options);

            // With one device the options are [name, "", "Exit"], so Exit returns 1, equal to
            // devices.Count.
            if (deviceChoice == devices.Count || deviceChoice == ConsoleMenu.CancelIndex)
            {
                break;
            }

            var device = devices[deviceChoice];
            var firmwares = await device.FindFirmwareAsync();

            if (firmwares.Count == 0)
            {
                Console.WriteLine("No firmware found. Press any key to continue...");
                Console.ReadKey(true);
                continue;
            }

            var options2 = firmwares
                .Select(GetFirmwareLabel)
                .Append("")
                .Append("Back")
                .ToList();

            var firmwareChoice = ConsoleMenu.Show("Please select firmware:", options2);
            if (firmwareChoice == firmwares.Count || firmwareChoice == ConsoleMenu.CancelIndex)
            {
                continue;
            }

            var firmware = firmwares[firmwareChoice];

            int option = 0;

            // Labels starting with ':' install without asking; otherwise only Yes (0) proceeds,
            // while No (1) and Escape (-1) skip the upgrade.
            if (!options2[firmwareChoice].StartsWith(':'))
            {
                option = ConsoleMenu.Show($"Install {Path.GetFileName(firmware.FilePath)} on {device.Name}?", ["Yes", "No"]);
            }

            if (option == 0)
            {
                var result = await device.UpgradeFirmwareAsync(firmware);
                // Null means the device produced no result, as when manual selection is cancelled.
                if (!result.HasValue)
                {
                    Console.WriteLine("Press any key to continue...");
                }
                else if (result == 0)
                {
                    Console.WriteLine("Finished. Press any key to continue...");
                }
                else
                {
                    Console.WriteLine($"The firmware upgrade failed with the error code {result}.\nPress any key to continue...");
                }

                Console.ReadKey(true);
            }
        }
    }

    private static string GetFirmwareLabel(FirmwareCandidate firmwareCandidate)
    {
        var filename = Path.GetFileName(firmwareCandidate.FilePath);
        // A candidate with no directory part, such as the manual-selection label, is shown as is;
        // a full path shows as its file name followed by the path in parentheses.
        if (filename == firmwareCandidate.FilePath)
        {
            return filename;
        }

        return $"{filename} ({firmwareCandidate.FilePath})";
    }
}
