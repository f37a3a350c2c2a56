/*
 * Finds and installs firmware for one device by running an external updater executable. Discovery
 * searches the vendor folder under Program Files, hidden and system entries included, for updater
 * copies inside an Aesthetix_Kernel bin directory, and offers each .uf2 file beside one, paired
 * with that updater. A ':Select manually...' entry with an empty executable path is always added
 * last; upgrading it routes through console file browsing to pick both files. The upgrade passes
 * the firmware path and a password derived from the current UTC date to the updater and returns
 * its exit code, or null when selection is cancelled.
 */
using Jalsavo.SeltaVex.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Jalsavo.FirmwareUpgrade.Devices;

public class AesthetixUpgradeDevice : IFirmwareUpgradeDevice
{
    private const string _upgradeExecutable = "AesthetixUpdater.exe";

    public string Name => "Jalsavo Aesthetix";

    public Task<List<FirmwareCandidate>> FindFirmwareAsync()
    {
        List<FirmwareCandidate> result = [];

        var jalsavoDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Jalsavo Instruments Ltd");
        if (!Directory.Exists(jalsavoDirectoryPath))
        {
            // Without the folder manual selection is the only offer, so the returned list is never
            // empty.
            result.Add(new FirmwareCandidate(":Select manually...", ""));
            return Task.FromResult(result);
        }

        var upgradeFilePaths = Directory.EnumerateFiles(jalsavoDirectoryPath, _upgradeExecutable, new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 })
            .Where(p => p.Contains(Path.Combine("Aesthetix_Kernel", "bin"), StringComparison.OrdinalIgnoreCase));

        foreach (var upgradeFilePath in upgradeFilePaths)
        {
            var executablePath = Path.GetDirectoryName(upgradeFilePath);
            if (string.IsNullOrEmpty(executablePath))
            {
                continue;
            }

            var files = Directory.EnumerateFiles(executablePath, "*.uf2");
            foreach (var file in files)
            {
                result.Add(new FirmwareCandidate(file, upgradeFilePath));
            }
        }

        // The empty ExecutablePath sends this entry to manual selection in UpgradeFirmwareAsync,
        // and the ':' prefix makes Program skip the install confirmation.
        result.Add(new FirmwareCandidate(":Select manually...", ""));

        return Task.FromResult(result);
    }

    public async Task<int?> UpgradeFirmwareAsync(FirmwareCandidate firmwareCandidate)
    {
        // with { } makes a shallow copy, so reassigning the local never touches the caller's
        // record.
        FirmwareCandidate candidate = firmwareCandidate with { };

        if (string.IsNullOrEmpty(candidate.ExecutablePath))
        {
            // For a record class default is null, so this catches any failed or cancelled manual
            // selection.
            candidate = ManuallySelectUpgradeFile(candidate) ?? default;
            if (candidate == default)
            {
                return null;
            }
        }

        var upgradeDate = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // The hash input changes each UTC day, so the updater gets a date-bound value.
        var upgradeSecret = CryptoHelper.ToSha256("ril-" + upgradeDate);

        var upgradeParameter = $"--fw-upgrade \"{candidate.FilePath}\" --fw-password=\"{upgradeSecret}\"";
        var (exitCode, _, _, exception) = await ShellHelper.StartProcess(candidate.ExecutablePath, upgradeParameter, Console.WriteLine, Console.WriteLine);
        // A helper exception is printed, not rethrown; the exit code is returned either way.
        if (exception != null)
        {
            Console.WriteLine($"Exception {exception.GetType().Name}: {exception.Message}");
        }

        return exitCode;
    }

    private FirmwareCandidate? ManuallySelectUpgradeFile(FirmwareCandidate candidate)
    {
        // A null start folder opens the browser at the drive list.
        var firmwarePath = FileBrowser.Browse("Please select *.uf2 file.", null, "*.uf2");
        if (string.IsNullOrEmpty(firmwarePath))
        {
            Console.WriteLine("User cancelled the file selection.");
            return null;
        }

        if (!File.Exists(firmwarePath))
        {
            Console.WriteLine($"File {firmwarePath} does not exist.");
            return null;
        }

        var rootPath = Path.GetDirectoryName(firmwarePath);

        // The firmware path names an existing file, so its directory is non-null here.
        var executablePath = Path.Combine(rootPath!, _upgradeExecutable);

        // The updater is first sought beside the firmware; only if absent is the user asked to
        // browse, starting in that folder and listing only files with the updater's name.
        if (!File.Exists(executablePath))
        {
            executablePath = FileBrowser.Browse("Please select the AesthetixUpdater.exe file.", rootPath, _upgradeExecutable);
            if (string.IsNullOrEmpty(executablePath))
            {
                Console.WriteLine("User cancelled the file selection.");
                return null;
            }
        }

        // Covers a path typed through the browser as well as one found beside the firmware.
        if (!File.Exists(executablePath))
        {
            Console.WriteLine($"File {executablePath} does not exist.");
            return null;
        }

        candidate = candidate with { ExecutablePath = executablePath, FilePath = firmwarePath };

        return candidate;
    }
}
