/*
 * Tests firmware discovery and upgrade with the working directory set to a temporary folder and
 * the updater replaced by a shell script. The tests therefore need Unix file modes and a POSIX
 * shell. Dispose restores the working directory before deleting the folder.
 */
using System.Globalization;
using Jalsavo.FirmwareUpgrade.Devices;
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.FirmwareUpgrade.Tests;

public sealed class AesthetixUpgradeDeviceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("rifus-").FullName;
    private readonly string _previousDirectory = Environment.CurrentDirectory;

    public void Dispose()
    {
        Environment.CurrentDirectory = _previousDirectory;
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// The fake updater keeps the executable's name but is a shell script marked user-executable.
    /// SetUnixFileMode is not supported on Windows.
    /// </summary>
    private static string WriteUpdater(string folder, string script)
    {
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "AesthetixUpdater.exe");
        File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    [Fact]
    public async Task FindFirmwareAsync_lists_each_uf2_beside_a_kernel_updater_then_manual_selection()
    {
        // On Linux the Program Files folder is "", so the tool searches below the working directory
        string bin = Path.Combine(_root, "Jalsavo Instruments Ltd", "AE2", "Aesthetix_Kernel", "bin");
        WriteUpdater(bin, "exit 0");
        File.WriteAllText(Path.Combine(bin, "a.uf2"), "");
        File.WriteAllText(Path.Combine(bin, "b.uf2"), "");
        // Another folder with its own updater and uf2 file checks that firmware outside the
        // kernel's bin folder is not listed.
        string other = Path.Combine(_root, "Jalsavo Instruments Ltd", "Other");
        WriteUpdater(other, "exit 0");
        File.WriteAllText(Path.Combine(other, "ignored.uf2"), "");
        Environment.CurrentDirectory = _root;

        List<FirmwareCandidate> found = await new AesthetixUpgradeDevice().FindFirmwareAsync();

        // The order of found files isn't fixed, so names are sorted. The last entry is left out
        // here because it is the manual-selection choice.
        Assert.Equal(["a.uf2", "b.uf2"], found.SkipLast(1).Select(c => Path.GetFileName(c.FilePath)).Order().ToList());
        Assert.All(found.SkipLast(1), c => Assert.EndsWith(Path.Combine("Aesthetix_Kernel", "bin", "AesthetixUpdater.exe"), c.ExecutablePath));
        // The manual-selection choice carries an empty executable path.
        Assert.Equal(new FirmwareCandidate(":Select manually...", ""), found[^1]);
    }

    [Fact]
    public async Task FindFirmwareAsync_offers_only_manual_selection_without_the_install_folder()
    {
        Environment.CurrentDirectory = _root;

        // Without the install folder, the manual-selection choice is the only candidate.
        Assert.Equal([new FirmwareCandidate(":Select manually...", "")], await new AesthetixUpgradeDevice().FindFirmwareAsync());
    }

    [Fact]
    public async Task UpgradeFirmwareAsync_runs_the_updater_with_the_file_and_the_daily_password_and_returns_its_exit_code()
    {
        string argsFile = Path.Combine(_root, "args.txt");
        // The script appends each argument on its own line and exits with 7, so the test can check
        // both the arguments passed and that the exit code is returned.
        string updater = WriteUpdater(Path.Combine(_root, "bin"), $"for a in \"$@\"; do echo \"$a\" >> '{argsFile}'; done\nexit 7");
        string firmware = Path.Combine(_root, "bin", "fw.uf2");

        int? exitCode = await new AesthetixUpgradeDevice().UpgradeFirmwareAsync(new FirmwareCandidate(firmware, updater));

        // The expected password is recomputed from the current UTC day in the same format and then
        // hashed with ToSha256.
        string password = ("ril-" + DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).ToSha256();
        Assert.Equal(7, exitCode);
        Assert.Equal(["--fw-upgrade", firmware, "--fw-password=" + password], File.ReadAllLines(argsFile));
    }
}
